namespace DvrIndigoVision
{
    partial class FormDvrPP
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxInstallDir = new System.Windows.Forms.TextBox();
            this.labelInstallDir = new System.Windows.Forms.Label();
            this.folderBrowserDialogInstallDir2 = new System.Windows.Forms.FolderBrowserDialog();
            this.labelClientPathMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelHostName
            // 
            this.labelHostName.Location = new System.Drawing.Point(15, 219);
            this.labelHostName.Visible = false;
            // 
            // textBoxHostName
            // 
            this.textBoxHostName.Location = new System.Drawing.Point(160, 215);
            this.textBoxHostName.Size = new System.Drawing.Size(159, 20);
            this.textBoxHostName.Visible = false;
            // 
            // textBoxUserName
            // 
            this.textBoxUserName.Location = new System.Drawing.Point(160, 77);
            // 
            // labelUserName
            // 
            this.labelUserName.Location = new System.Drawing.Point(6, 80);
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(160, 103);
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(6, 106);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Location = new System.Drawing.Point(284, 168);
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(160, 168);
            // 
            // textBoxState
            // 
            this.textBoxState.Location = new System.Drawing.Point(160, 139);
            this.textBoxState.Size = new System.Drawing.Size(347, 13);
            // 
            // labelState
            // 
            this.labelState.Location = new System.Drawing.Point(6, 139);
            // 
            // buttonSyncTime
            // 
            this.buttonSyncTime.Location = new System.Drawing.Point(169, 216);
            this.buttonSyncTime.Size = new System.Drawing.Size(79, 33);
            this.buttonSyncTime.Visible = false;
            // 
            // labelPcTime
            // 
            this.labelPcTime.Location = new System.Drawing.Point(154, 216);
            this.labelPcTime.Visible = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 217);
            this.label3.Visible = false;
            // 
            // labelDvrTime
            // 
            this.labelDvrTime.Location = new System.Drawing.Point(160, 219);
            this.labelDvrTime.Visible = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(9, 219);
            this.label1.Visible = false;
            // 
            // labelHostNameMessage
            // 
            this.labelHostNameMessage.Location = new System.Drawing.Point(337, 218);
            this.labelHostNameMessage.Visible = false;
            // 
            // labelUserNameMessage
            // 
            this.labelUserNameMessage.Location = new System.Drawing.Point(304, 80);
            // 
            // labelPasswordMessage
            // 
            this.labelPasswordMessage.Location = new System.Drawing.Point(274, 106);
            // 
            // labelMainProps
            // 
            this.labelMainProps.Size = new System.Drawing.Size(519, 22);
            this.labelMainProps.Text = "Параметры подключения Control Center";
            // 
            // labelSynchTIme
            // 
            this.labelSynchTIme.Location = new System.Drawing.Point(0, 215);
            this.labelSynchTIme.Size = new System.Drawing.Size(502, 22);
            this.labelSynchTIme.Visible = false;
            // 
            // textBoxInstallDir
            // 
            this.textBoxInstallDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxInstallDir.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxInstallDir.Location = new System.Drawing.Point(160, 34);
            this.textBoxInstallDir.Name = "textBoxInstallDir";
            this.textBoxInstallDir.ReadOnly = true;
            this.textBoxInstallDir.Size = new System.Drawing.Size(347, 13);
            this.textBoxInstallDir.TabIndex = 18;
            this.textBoxInstallDir.TabStop = false;
            // 
            // labelInstallDir
            // 
            this.labelInstallDir.AutoSize = true;
            this.labelInstallDir.Location = new System.Drawing.Point(9, 34);
            this.labelInstallDir.Name = "labelInstallDir";
            this.labelInstallDir.Size = new System.Drawing.Size(97, 13);
            this.labelInstallDir.TabIndex = 19;
            this.labelInstallDir.Text = "Папка установки:";
            // 
            // folderBrowserDialogInstallDir2
            // 
            this.folderBrowserDialogInstallDir2.Description = "Выбор папки установки Control Center";
            this.folderBrowserDialogInstallDir2.RootFolder = System.Environment.SpecialFolder.ProgramFilesX86;
            this.folderBrowserDialogInstallDir2.ShowNewFolderButton = false;
            // 
            // labelClientPathMessage
            // 
            this.labelClientPathMessage.AutoSize = true;
            this.labelClientPathMessage.ForeColor = System.Drawing.Color.Red;
            this.labelClientPathMessage.Location = new System.Drawing.Point(160, 50);
            this.labelClientPathMessage.Name = "labelClientPathMessage";
            this.labelClientPathMessage.Size = new System.Drawing.Size(112, 13);
            this.labelClientPathMessage.TabIndex = 60;
            this.labelClientPathMessage.Text = "labelInstallDirMessage";
            // 
            // FormDvrPP
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(519, 314);
            this.Controls.Add(this.labelClientPathMessage);
            this.Controls.Add(this.textBoxInstallDir);
            this.Controls.Add(this.labelInstallDir);
            this.Name = "FormDvrPP";
            this.Text = "Control Center";
            this.Controls.SetChildIndex(this.labelInstallDir, 0);
            this.Controls.SetChildIndex(this.textBoxInstallDir, 0);
            this.Controls.SetChildIndex(this.labelClientPathMessage, 0);
            this.Controls.SetChildIndex(this.labelHostName, 0);
            this.Controls.SetChildIndex(this.textBoxHostName, 0);
            this.Controls.SetChildIndex(this.labelUserName, 0);
            this.Controls.SetChildIndex(this.textBoxUserName, 0);
            this.Controls.SetChildIndex(this.labelPassword, 0);
            this.Controls.SetChildIndex(this.textBoxPassword, 0);
            this.Controls.SetChildIndex(this.labelState, 0);
            this.Controls.SetChildIndex(this.textBoxState, 0);
            this.Controls.SetChildIndex(this.buttonDisconnect, 0);
            this.Controls.SetChildIndex(this.buttonConnect, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.labelDvrTime, 0);
            this.Controls.SetChildIndex(this.labelHostNameMessage, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.labelUserNameMessage, 0);
            this.Controls.SetChildIndex(this.labelPcTime, 0);
            this.Controls.SetChildIndex(this.labelPasswordMessage, 0);
            this.Controls.SetChildIndex(this.buttonSyncTime, 0);
            this.Controls.SetChildIndex(this.labelMainProps, 0);
            this.Controls.SetChildIndex(this.labelSynchTIme, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxInstallDir;
        private System.Windows.Forms.Label labelInstallDir;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogInstallDir2;
        private System.Windows.Forms.Label labelClientPathMessage;
    }
}
