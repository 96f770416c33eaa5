namespace DvrIndigoVision
{
    partial class FormCameraPP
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
            this.labelPresetDelay = new System.Windows.Forms.Label();
            this.labelPresetQueueSize = new System.Windows.Forms.Label();
            this.comboBoxPresetDelay = new System.Windows.Forms.ComboBox();
            this.comboBoxPresetQueueSize = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxInput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonLive
            // 
            this.buttonLive.Location = new System.Drawing.Point(12, 56);
            // 
            // labelInput
            // 
            this.labelInput.Location = new System.Drawing.Point(9, 98);
            this.labelInput.Size = new System.Drawing.Size(117, 13);
            this.labelInput.Text = "Номер видеокамеры:";
            // 
            // comboBoxInput
            // 
            this.comboBoxInput.Location = new System.Drawing.Point(68, 416);
            this.comboBoxInput.Visible = false;
            // 
            // checkBoxAlarmEnabled
            // 
            this.checkBoxAlarmEnabled.Location = new System.Drawing.Point(12, 32);
            // 
            // comboBoxRecordingDuration
            // 
            this.comboBoxRecordingDuration.Location = new System.Drawing.Point(119, 416);
            this.comboBoxRecordingDuration.Visible = false;
            // 
            // labelRecordingDuration
            // 
            this.labelRecordingDuration.Location = new System.Drawing.Point(14, 451);
            this.labelRecordingDuration.Visible = false;
            // 
            // comboBoxRecordingRate
            // 
            this.comboBoxRecordingRate.Location = new System.Drawing.Point(311, 416);
            // 
            // labelRecordingRate
            // 
            this.labelRecordingRate.Location = new System.Drawing.Point(14, 470);
            // 
            // labelMainProps
            // 
            this.labelMainProps.Size = new System.Drawing.Size(485, 22);
            // 
            // labelRecordProps
            // 
            this.labelRecordProps.Location = new System.Drawing.Point(9, 379);
            this.labelRecordProps.Size = new System.Drawing.Size(559, 22);
            // 
            // comboBoxFrameRate
            // 
            this.comboBoxFrameRate.Location = new System.Drawing.Point(214, 416);
            // 
            // labelFrameRate
            // 
            this.labelFrameRate.Location = new System.Drawing.Point(147, 470);
            // 
            // labelAdjustProps
            // 
            this.labelAdjustProps.Location = new System.Drawing.Point(12, 346);
            this.labelAdjustProps.Size = new System.Drawing.Size(627, 22);
            // 
            // labelPresetDelay
            // 
            this.labelPresetDelay.AutoSize = true;
            this.labelPresetDelay.Location = new System.Drawing.Point(9, 172);
            this.labelPresetDelay.Name = "labelPresetDelay";
            this.labelPresetDelay.Size = new System.Drawing.Size(205, 13);
            this.labelPresetDelay.TabIndex = 50;
            this.labelPresetDelay.Text = "Задержка выполнения предустановок:";
            // 
            // labelPresetQueueSize
            // 
            this.labelPresetQueueSize.AutoSize = true;
            this.labelPresetQueueSize.Location = new System.Drawing.Point(9, 199);
            this.labelPresetQueueSize.Name = "labelPresetQueueSize";
            this.labelPresetQueueSize.Size = new System.Drawing.Size(280, 13);
            this.labelPresetQueueSize.TabIndex = 52;
            this.labelPresetQueueSize.Text = "Максимальное количество предустановок в очереди:";
            // 
            // comboBoxPresetDelay
            // 
            this.comboBoxPresetDelay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPresetDelay.FormattingEnabled = true;
            this.comboBoxPresetDelay.Items.AddRange(new object[] {
            "Без задержки",
            "1 сек",
            "2 сек",
            "3 сек",
            "4 сек",
            "5 сек",
            "10 сек",
            "15 сек",
            "20 сек",
            "25 сек",
            "30 сек"});
            this.comboBoxPresetDelay.Location = new System.Drawing.Point(300, 169);
            this.comboBoxPresetDelay.Name = "comboBoxPresetDelay";
            this.comboBoxPresetDelay.Size = new System.Drawing.Size(106, 21);
            this.comboBoxPresetDelay.TabIndex = 57;
            this.comboBoxPresetDelay.SelectedIndexChanged += new System.EventHandler(this.comboBoxPresetDelay_SelectedIndexChanged);
            // 
            // comboBoxPresetQueueSize
            // 
            this.comboBoxPresetQueueSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPresetQueueSize.FormattingEnabled = true;
            this.comboBoxPresetQueueSize.Items.AddRange(new object[] {
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.comboBoxPresetQueueSize.Location = new System.Drawing.Point(300, 196);
            this.comboBoxPresetQueueSize.Name = "comboBoxPresetQueueSize";
            this.comboBoxPresetQueueSize.Size = new System.Drawing.Size(39, 21);
            this.comboBoxPresetQueueSize.TabIndex = 58;
            this.comboBoxPresetQueueSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxPresetQueueSize_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label1.Location = new System.Drawing.Point(-1, 135);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(668, 22);
            this.label1.TabIndex = 65;
            this.label1.Text = "Предустановки";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxInput
            // 
            this.textBoxInput.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxInput.Location = new System.Drawing.Point(132, 98);
            this.textBoxInput.MaxLength = 4;
            this.textBoxInput.Name = "textBoxInput";
            this.textBoxInput.ReadOnly = true;
            this.textBoxInput.Size = new System.Drawing.Size(38, 13);
            this.textBoxInput.TabIndex = 68;
            this.textBoxInput.Text = "1024";
            // 
            // FormCameraPP
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(485, 492);
            this.Controls.Add(this.textBoxInput);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxPresetQueueSize);
            this.Controls.Add(this.comboBoxPresetDelay);
            this.Controls.Add(this.labelPresetQueueSize);
            this.Controls.Add(this.labelPresetDelay);
            this.Name = "FormCameraPP";
            this.Controls.SetChildIndex(this.labelFrameRate, 0);
            this.Controls.SetChildIndex(this.comboBoxFrameRate, 0);
            this.Controls.SetChildIndex(this.labelAdjustProps, 0);
            this.Controls.SetChildIndex(this.labelRecordingRate, 0);
            this.Controls.SetChildIndex(this.comboBoxRecordingRate, 0);
            this.Controls.SetChildIndex(this.labelMainProps, 0);
            this.Controls.SetChildIndex(this.labelRecordProps, 0);
            this.Controls.SetChildIndex(this.labelRecordingDuration, 0);
            this.Controls.SetChildIndex(this.comboBoxRecordingDuration, 0);
            this.Controls.SetChildIndex(this.labelInput, 0);
            this.Controls.SetChildIndex(this.comboBoxInput, 0);
            this.Controls.SetChildIndex(this.checkBoxAlarmEnabled, 0);
            this.Controls.SetChildIndex(this.labelPresetDelay, 0);
            this.Controls.SetChildIndex(this.labelPresetQueueSize, 0);
            this.Controls.SetChildIndex(this.comboBoxPresetDelay, 0);
            this.Controls.SetChildIndex(this.comboBoxPresetQueueSize, 0);
            this.Controls.SetChildIndex(this.buttonLive, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.textBoxInput, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelPresetDelay;
        private System.Windows.Forms.Label labelPresetQueueSize;
        private System.Windows.Forms.ComboBox comboBoxPresetDelay;
        private System.Windows.Forms.ComboBox comboBoxPresetQueueSize;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxInput;
    }
}
