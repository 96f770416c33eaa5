using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BDvrCnfg;

namespace DvrDrarerex
{
	public partial class FormDvrPP
	{
		#region Designer generated code

		private IContainer components;
        private Label labelIidkId;
		private Label labelIidkIdMessage;
        private TextBox textBoxIidk;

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
			labelIidkId = new System.Windows.Forms.Label();
			labelIidkIdMessage = new System.Windows.Forms.Label();
            textBoxIidk = new System.Windows.Forms.TextBox();
			SuspendLayout();
			// 
			// labelHostName
			// 
			labelHostName.Size = new System.Drawing.Size(86, 13);
			labelHostName.Text = "Адрес сервера:";
			// 
			// textBoxUserName
			// 
			textBoxUserName.Location = new System.Drawing.Point(160, 219);
			textBoxUserName.Visible = false;
			// 
			// labelUserName
			// 
			labelUserName.Location = new System.Drawing.Point(6, 218);
			labelUserName.Visible = false;
			// 
			// textBoxPassword
			// 
			textBoxPassword.Location = new System.Drawing.Point(160, 245);
			textBoxPassword.Visible = false;
			// 
			// labelPassword
			// 
			labelPassword.Location = new System.Drawing.Point(6, 244);
			labelPassword.Visible = false;
			// 
			// buttonDisconnect
			// 
			buttonDisconnect.Location = new System.Drawing.Point(287, 110);
			// 
			// buttonConnect
			// 
			buttonConnect.Location = new System.Drawing.Point(163, 110);
			// 
			// textBoxState
			// 
			textBoxState.Location = new System.Drawing.Point(163, 85);
			textBoxState.Size = new System.Drawing.Size(455, 13);
			// 
			// labelState
			// 
			labelState.Location = new System.Drawing.Point(9, 85);
			// 
			// buttonSyncTime
			// 
			buttonSyncTime.Location = new System.Drawing.Point(163, 271);
			buttonSyncTime.Visible = false;
			// 
			// labelPcTime
			// 
			labelPcTime.Location = new System.Drawing.Point(160, 242);
			labelPcTime.Visible = false;
			// 
			// label3
			// 
			label3.Location = new System.Drawing.Point(9, 242);
			label3.Visible = false;
			// 
			// labelDvrTime
			// 
			labelDvrTime.Location = new System.Drawing.Point(160, 222);
			labelDvrTime.Visible = false;
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(9, 222);
			label1.Visible = false;
			// 
			// labelUserNameMessage
			// 
			labelUserNameMessage.Location = new System.Drawing.Point(307, 218);
			labelUserNameMessage.Visible = false;
			// 
			// labelPasswordMessage
			// 
			labelPasswordMessage.Location = new System.Drawing.Point(307, 244);
			labelPasswordMessage.Visible = false;
			// 
			// labelMainProps
			// 
			labelMainProps.Size = new System.Drawing.Size(630, 22);
			// 
			// labelSynchTIme
			// 
			labelSynchTIme.Location = new System.Drawing.Point(6, 179);
			labelSynchTIme.Size = new System.Drawing.Size(613, 22);
			labelSynchTIme.Visible = false;
			// 
			// labelIidkId
			// 
			labelIidkId.AutoSize = true;
			labelIidkId.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			labelIidkId.Location = new System.Drawing.Point(9, 59);
			labelIidkId.Name = "labelIidkId";
			labelIidkId.Size = new System.Drawing.Size(68, 13);
			labelIidkId.TabIndex = 1;
			labelIidkId.Text = "Номер IIDK:";
			// 
			// labelIidkIdMessage
			// 
			labelIidkIdMessage.AutoSize = true;
			labelIidkIdMessage.ForeColor = System.Drawing.Color.Red;
			labelIidkIdMessage.Location = new System.Drawing.Point(277, 59);
			labelIidkIdMessage.Name = "labelIidkIdMessage";
			labelIidkIdMessage.Size = new System.Drawing.Size(98, 13);
			labelIidkIdMessage.TabIndex = 58;
			labelIidkIdMessage.Text = "labelIidkIdMessage";
			// 
			// textBoxIidk
			// 
			textBoxIidk.Location = new System.Drawing.Point(163, 56);
			textBoxIidk.MaxLength = 16;
            textBoxIidk.Name = "textBoxIidk";
            textBoxIidk.Size = new System.Drawing.Size(108, 20);
            textBoxIidk.TabIndex = 66;
            textBoxIidk.Text = "9999999999999999";
            textBoxIidk.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            textBoxIidk.TextChanged += new System.EventHandler(this.textBoxIidk_TextChanged);
			textBoxIidk.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxIidk_Validating);
			// 
			// FormDvr
			// 
#pragma warning disable 612
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
#pragma warning restore 612
			BackColor = System.Drawing.SystemColors.Control;
			ClientSize = new System.Drawing.Size(630, 530);
			Controls.Add(textBoxIidk);
			Controls.Add(labelIidkIdMessage);
			Controls.Add(labelIidkId);
			Name = "FormDvr";
			Controls.SetChildIndex(labelMainProps, 0);
			Controls.SetChildIndex(labelSynchTIme, 0);
			Controls.SetChildIndex(labelIidkId, 0);
			Controls.SetChildIndex(labelHostName, 0);
			Controls.SetChildIndex(textBoxHostName, 0);
			Controls.SetChildIndex(labelUserName, 0);
			Controls.SetChildIndex(textBoxUserName, 0);
			Controls.SetChildIndex(labelPassword, 0);
			Controls.SetChildIndex(textBoxPassword, 0);
			Controls.SetChildIndex(labelState, 0);
			Controls.SetChildIndex(textBoxState, 0);
			Controls.SetChildIndex(buttonDisconnect, 0);
			Controls.SetChildIndex(buttonConnect, 0);
			Controls.SetChildIndex(label1, 0);
			Controls.SetChildIndex(labelDvrTime, 0);
			Controls.SetChildIndex(labelHostNameMessage, 0);
			Controls.SetChildIndex(label3, 0);
			Controls.SetChildIndex(labelUserNameMessage, 0);
			Controls.SetChildIndex(labelPcTime, 0);
			Controls.SetChildIndex(labelPasswordMessage, 0);
			Controls.SetChildIndex(buttonSyncTime, 0);
			Controls.SetChildIndex(labelIidkIdMessage, 0);
			Controls.SetChildIndex(textBoxIidk, 0);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
