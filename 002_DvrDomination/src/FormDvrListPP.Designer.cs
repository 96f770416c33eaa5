namespace DvrDomination
{
	partial class FormDvrListPP
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxUserName = new System.Windows.Forms.TextBox();
            this.labelUserNAme = new System.Windows.Forms.Label();
            this.buttonReconnect = new System.Windows.Forms.Button();
            this.labelMainProps = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(121, 57);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(108, 20);
            this.textBoxPassword.TabIndex = 11;
            this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(67, 60);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(48, 13);
            this.labelPassword.TabIndex = 10;
            this.labelPassword.Text = "Пароль:";
            // 
            // textBoxUserName
            // 
            this.textBoxUserName.Location = new System.Drawing.Point(121, 31);
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.Size = new System.Drawing.Size(137, 20);
            this.textBoxUserName.TabIndex = 9;
            this.textBoxUserName.TextChanged += new System.EventHandler(this.textBoxUserName_TextChanged);
            // 
            // labelUserNAme
            // 
            this.labelUserNAme.AutoSize = true;
            this.labelUserNAme.Location = new System.Drawing.Point(9, 34);
            this.labelUserNAme.Name = "labelUserNAme";
            this.labelUserNAme.Size = new System.Drawing.Size(106, 13);
            this.labelUserNAme.TabIndex = 8;
            this.labelUserNAme.Text = "Имя пользователя:";
            // 
            // buttonReconnect
            // 
            this.buttonReconnect.Location = new System.Drawing.Point(121, 83);
            this.buttonReconnect.Name = "buttonReconnect";
            this.buttonReconnect.Size = new System.Drawing.Size(153, 23);
            this.buttonReconnect.TabIndex = 13;
            this.buttonReconnect.Text = "Подключиться повторно";
            this.buttonReconnect.UseVisualStyleBackColor = true;
            this.buttonReconnect.Click += new System.EventHandler(this.buttonReconnect_Click);
            // 
            // labelMainProps
            // 
            this.labelMainProps.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelMainProps.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelMainProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelMainProps.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelMainProps.Location = new System.Drawing.Point(0, 0);
            this.labelMainProps.Name = "labelMainProps";
            this.labelMainProps.Size = new System.Drawing.Size(318, 22);
            this.labelMainProps.TabIndex = 65;
            this.labelMainProps.Text = "Параметры подключения видеорегистраторов";
            this.labelMainProps.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormDvrListPP
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(318, 119);
            this.Controls.Add(this.labelMainProps);
            this.Controls.Add(this.buttonReconnect);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxUserName);
            this.Controls.Add(this.labelUserNAme);
            this.Name = "FormDvrListPP";
            this.Text = "Domination";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
	}
}
