/*
 * Adds a port field to the base recorder page and keeps it in step with the port of the first
 * object in the page's list. DoInit loads the stored port after the base page initializes. Each
 * text change writes a valid, different port straight back and sets Changed. Validating hands the
 * range 1..65535 and the stored port to the base check, and editing is shut off together with the
 * base page's controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BDvrCnfg;

namespace DvrDomination
{
    /// <summary>
    /// Страница конфигурации видеорегистратора: адрес сервера (базовая страница) и его порт.
    /// </summary>
    [Guid("4D66C09A-F6BF-4A91-993B-A6E3025381F3")]
    public class FormDvrPP : FormBDvrPP
    {
        private Label labelPort;
        private TextBox textBoxPort;

        public FormDvrPP()
        {
            labelPort = new Label();
            textBoxPort = new TextBox();
            labelPort.Location = new Point(15, 60);
            labelPort.Size = new Size(86, 13);
            labelPort.Text = "Порт сервера:";
            textBoxPort.Location = new Point(160, 57);
            // Five characters are enough for the largest port, 65535.
            textBoxPort.MaxLength = 5;
            textBoxPort.Size = new Size(80, 20);
            textBoxPort.TextChanged += new EventHandler(textBoxPort_TextChanged);
            textBoxPort.Validating += new CancelEventHandler(textBoxPort_Validating);
            Controls.Add(labelPort);
            Controls.Add(textBoxPort);
            Text = ClassCatInfo.DvrName;
        }

        private IDvrDomination Dvr
        {
            // Only the first entry of the list is read, and `as` gives null when that entry is not
            // an IDvrDomination.
            get { return UnknownList[0] as IDvrDomination; }
        }

        public override void DoInit()
        {
            base.DoInit();
            // Setting Text raises TextChanged, but the box then holds the stored port, so the
            // Dvr.Port != port test keeps Changed from being set by loading.
            textBoxPort.Text = Dvr.Port.ToString();
        }

        protected override void EnableControls(bool Enabled)
        {
            // отключаем возможность редактирования настроек при подключении
            base.EnableControls(Enabled);
            // ReadOnly leaves the port visible while it can't be edited.
            textBoxPort.ReadOnly = !Enabled;
        }

        /// <summary>
        /// A port within 1..65535 is stored at once; Changed is set only when it differs.
        /// </summary>
        private void textBoxPort_TextChanged(object sender, EventArgs e)
        {
            IntTextBoxChanged(textBoxPort);
            int port;
            // With a stored port of 80, the text "8080" stores 8080 and sets Changed. The texts
            // "0", "70000", "80" or non-digits change nothing, and neither does a list holding
            // more than one object.
            if (UnknownList != null && UnknownList.Count == 1 && int.TryParse(textBoxPort.Text, out port) && port >= 1 && port <= 65535
                && Dvr.Port != port)
            {
                Dvr.Port = port;
                Changed = true;
            }
        }

        private void textBoxPort_Validating(object sender, CancelEventArgs e)
        {
            // The range is the same one the TextChanged handler accepts.
            IntTextBoxValidate(textBoxPort, 1, 65535, Dvr.Port);
        }
    }
}
