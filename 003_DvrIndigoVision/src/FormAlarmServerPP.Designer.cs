using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DvrIndigoVision
{
    partial class FormAlarmServerPP 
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
            this.textBoxIpAddress = new System.Windows.Forms.TextBox();
            this.textBoxState = new System.Windows.Forms.TextBox();
            this.labelAlarmServerState = new System.Windows.Forms.Label();
            this.labelAlarmServer = new System.Windows.Forms.Label();
            this.labelMainProps = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxIpAddress
            // 
            this.textBoxIpAddress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxIpAddress.Location = new System.Drawing.Point(150, 34);
            this.textBoxIpAddress.MaxLength = 15;
            this.textBoxIpAddress.Name = "textBoxIpAddress";
            this.textBoxIpAddress.ReadOnly = true;
            this.textBoxIpAddress.Size = new System.Drawing.Size(94, 13);
            this.textBoxIpAddress.TabIndex = 62;
            this.textBoxIpAddress.Text = "203.0.113.123";
            // 
            // textBoxState
            // 
            this.textBoxState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxState.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxState.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxState.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.textBoxState.Location = new System.Drawing.Point(150, 57);
            this.textBoxState.Name = "textBoxState";
            this.textBoxState.ReadOnly = true;
            this.textBoxState.Size = new System.Drawing.Size(282, 13);
            this.textBoxState.TabIndex = 68;
            this.textBoxState.TabStop = false;
            // 
            // labelAlarmServerState
            // 
            this.labelAlarmServerState.AutoSize = true;
            this.labelAlarmServerState.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.labelAlarmServerState.Location = new System.Drawing.Point(10, 57);
            this.labelAlarmServerState.Name = "labelAlarmServerState";
            this.labelAlarmServerState.Size = new System.Drawing.Size(134, 13);
            this.labelAlarmServerState.TabIndex = 67;
            this.labelAlarmServerState.Text = "Состояние подключения:";
            // 
            // labelAlarmServer
            // 
            this.labelAlarmServer.AutoSize = true;
            this.labelAlarmServer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.labelAlarmServer.Location = new System.Drawing.Point(10, 34);
            this.labelAlarmServer.Name = "labelAlarmServer";
            this.labelAlarmServer.Size = new System.Drawing.Size(135, 13);
            this.labelAlarmServer.TabIndex = 66;
            this.labelAlarmServer.Text = "IP-адрес сервера тревог:";
            // 
            // labelMainProps
            // 
            this.labelMainProps.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelMainProps.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelMainProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelMainProps.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelMainProps.Location = new System.Drawing.Point(0, 0);
            this.labelMainProps.Name = "labelMainProps";
            this.labelMainProps.Size = new System.Drawing.Size(444, 22);
            this.labelMainProps.TabIndex = 71;
            this.labelMainProps.Text = "Параметры подключения сервера тревог";
            this.labelMainProps.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormAlarmServerPP
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 288);
            this.Controls.Add(this.labelMainProps);
            this.Controls.Add(this.textBoxIpAddress);
            this.Controls.Add(this.textBoxState);
            this.Controls.Add(this.labelAlarmServerState);
            this.Controls.Add(this.labelAlarmServer);
            this.Name = "FormAlarmServerPP";
            this.Text = "Сервер тревог";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TextBox textBoxIpAddress;
        private TextBox textBoxState;
        private Label labelAlarmServerState;
        private Label labelAlarmServer;
        protected Label labelMainProps;
    }
}
