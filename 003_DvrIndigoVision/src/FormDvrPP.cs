/*
 * Connection page that shows the client path, checks that the client file exists and limits the
 * password length. Each check writes its error into a message label. ValidateAll then enables
 * Connect only while the object is disconnected and every message label is empty, so the labels
 * double as the page's error state.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using BObjLib;
using BObjUtils;
using BObjCnfg;

using BDvrLib;
using BDvrCnfg;

namespace DvrIndigoVision
{
    [Guid("8EC124CC-9B45-43c9-ACCC-D32709FE3078")]
    public partial class FormDvrPP : FormBDvrPP
    {
        public FormDvrPP()
            : base()
        {
            InitializeComponent();

            EnabledEmptyPassword = true;

            // Clearing the designer's placeholder text matters: ValidateAll treats any non-empty
            // message label as an error and would keep Connect disabled.
            labelClientPathMessage.Text = null;
        }

        public override void DoInit()
        {
            base.DoInit();

            textBoxInstallDir.Text = (Obj as IDvrIndigoVision).ClientPath;

            // DoInit runs the path check once on load; the path box is read-only, so the result
            // holds for the page's lifetime.
            ValidateClientPath(textBoxInstallDir.Text);
        }

        protected override void ValidateAll()
        {
            buttonConnect.Enabled = !(Obj as IBDvr).Connected 
                && String.IsNullOrEmpty(labelClientPathMessage.Text)
                && String.IsNullOrEmpty(labelUserNameMessage.Text)
                && String.IsNullOrEmpty(labelPasswordMessage.Text);
        }

        private bool ValidateClientPath(string Value)
        {
            labelClientPathMessage.Text = null;

            // With no list, or with more than one object selected, the check is skipped and the
            // method returns true.
            if (UnknownList != null && UnknownList.Count == 1)
            {
                // Не найден файл
                if (!System.IO.File.Exists((Obj as IDvrIndigoVision).ClientPath))
                {
                    // The check reads the object's ClientPath from disk each time.
                    labelClientPathMessage.Text = "Не найден файл '" + (Obj as IDvrIndigoVision).ClientPath + "'";
                }

                ValidateAll();
            }

            return String.IsNullOrEmpty(labelClientPathMessage.Text);
        }

        protected override bool ValidatePassword(string Value)
        {
            labelPasswordMessage.Text = null;

            // A 15-character password sets the message, so ValidateAll disables Connect and the
            // method returns false. A 14-character password passes.
            if (UnknownList != null && UnknownList.Count == 1)
            {
                // Длина пароля
		        if (Value.Length > 14)
		        {
                    labelPasswordMessage.Text = "Длинна пароля должна быть не более 14 символов";
		        }            

                ValidateAll();
            }

            return String.IsNullOrEmpty(labelPasswordMessage.Text);
        }
    }
}
