/*
 * Camera-list property page that lists only camera objects. While the recorder is still fetching
 * its available cameras, it animates a progress label on each DoUpdate call.
 */
using System;
using System.Runtime.InteropServices;
using BDvrCnfg;
using BDvrLib;
using BObjLib;

namespace DvrIndigoVision
{
    [Guid("24BB2452-C375-4560-81B7-60D8AE29AF05")]
    public class FormCameraListPP : FormBDvrCameraListPP
    {
        private Int32 updateAvailableCount;

        /// <summary>
        /// Ten suffixes with each dot count repeated, so the dots change every second call; the
        /// index wraps from 9 back to 0.
        /// </summary>
        private String[] updateAvailableStrings = new String[]{"", "", ".", ".", "..", "..", "...", "...", "....", "...."};

        public FormCameraListPP()
        {
            this.InitializeComponent();
            // An empty label means no fetch is being shown, and DoUpdate uses it as that flag.
            labelUpdateAvailable.Text=null;
        }

        protected override void AddListViewItem(IBObj Source)
        {
            if (Source is IBDvrCamera)
            {
                base.AddListViewItem(Source);
            }
        }

        public override void DoUpdate()
        {
            base.DoUpdate();

            if ((Obj as IBDvr).State == BDvrState.bdsExist)
            {
                if ((Obj as IDvrIndigoVision).UpdateAvailableCamerasComplite)
                {
                    // A non-empty label marks a fetch that has just finished, so the available
                    // cameras are reloaded once and the label is cleared.
                    if (!String.IsNullOrEmpty(labelUpdateAvailable.Text))
                    {
                        labelUpdateAvailable.Text = null;
                        base.UpdateAvailableCameras();
                    }
                }
                else
                {
                    labelUpdateAvailable.Text = "Идет получение" + updateAvailableStrings[updateAvailableCount];
                    updateAvailableCount = (updateAvailableCount + 1) % updateAvailableStrings.Length;
                }
            }
            else
            {
                labelUpdateAvailable.Text = null;
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelUpdateAvailable;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelUpdateAvailable = new System.Windows.Forms.Label();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            this.listViewAvailable.Size = new System.Drawing.Size(298, 322);
            this.buttonUpdateAvailable.Location = new System.Drawing.Point(0, 432);
            this.listView.Location = new System.Drawing.Point(395, 0);
            this.listView.Size = new System.Drawing.Size(296, 426);
            this.labelMainProps.Size = new System.Drawing.Size(718, 22);
            this.panel.Controls.Add(this.labelUpdateAvailable);
            this.panel.Size = new System.Drawing.Size(694, 455);
            this.panel.Controls.SetChildIndex(this.listViewAvailable, 0);
            this.panel.Controls.SetChildIndex(this.listView, 0);
            this.panel.Controls.SetChildIndex(this.buttonUpdateAvailable, 0);
            this.panel.Controls.SetChildIndex(this.labelUpdateAvailable, 0);
            this.labelUpdateAvailable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelUpdateAvailable.AutoSize = true;
            this.labelUpdateAvailable.Location = new System.Drawing.Point(91, 437);
            this.labelUpdateAvailable.Name = "labelUpdateAvailable";
            this.labelUpdateAvailable.Size = new System.Drawing.Size(35, 13);
            this.labelUpdateAvailable.TabIndex = 67;
            this.labelUpdateAvailable.Text = "label1";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(718, 501);
            this.Name = "FormCameraListPP";
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
