namespace DvrDrarerex
{
    partial class FormClosePanel
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonCloseLive;
        private System.Windows.Forms.Button buttonCloseArchive;
        private System.Windows.Forms.Button buttonCloseAlarm;
        private System.Windows.Forms.Button buttonCloseAll;
        private System.Windows.Forms.Timer timer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormClosePanel));
            this.buttonCloseLive = new System.Windows.Forms.Button();
            this.buttonCloseArchive = new System.Windows.Forms.Button();
            this.buttonCloseAlarm = new System.Windows.Forms.Button();
            this.buttonCloseAll = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // buttonCloseLive
            // 
            this.buttonCloseLive.Location = new System.Drawing.Point(3, 7);
            this.buttonCloseLive.Name = "buttonCloseLive";
            this.buttonCloseLive.Size = new System.Drawing.Size(105, 23);
            this.buttonCloseLive.TabIndex = 0;
            this.buttonCloseLive.Text = "\"Живое\" видео";
            this.buttonCloseLive.UseVisualStyleBackColor = true;
            this.buttonCloseLive.Click += new System.EventHandler(this.buttonCloseLive_Click);
            // 
            // buttonCloseArchive
            // 
            this.buttonCloseArchive.Location = new System.Drawing.Point(3, 65);
            this.buttonCloseArchive.Name = "buttonCloseArchive";
            this.buttonCloseArchive.Size = new System.Drawing.Size(105, 23);
            this.buttonCloseArchive.TabIndex = 1;
            this.buttonCloseArchive.Text = "Архивное видео";
            this.buttonCloseArchive.UseVisualStyleBackColor = true;
            this.buttonCloseArchive.Click += new System.EventHandler(this.buttonCloseArchive_Click);
            // 
            // buttonCloseAlarm
            // 
            this.buttonCloseAlarm.Location = new System.Drawing.Point(3, 36);
            this.buttonCloseAlarm.Name = "buttonCloseAlarm";
            this.buttonCloseAlarm.Size = new System.Drawing.Size(105, 23);
            this.buttonCloseAlarm.TabIndex = 2;
            this.buttonCloseAlarm.Text = "Тревожное видео";
            this.buttonCloseAlarm.UseVisualStyleBackColor = true;
            this.buttonCloseAlarm.Click += new System.EventHandler(this.buttonCloseAlarm_Click);
            // 
            // buttonCloseAll
            // 
            this.buttonCloseAll.Location = new System.Drawing.Point(114, 7);
            this.buttonCloseAll.Name = "buttonCloseAll";
            this.buttonCloseAll.Size = new System.Drawing.Size(34, 81);
            this.buttonCloseAll.TabIndex = 3;
            this.buttonCloseAll.Text = "Все";
            this.buttonCloseAll.UseVisualStyleBackColor = true;
            this.buttonCloseAll.Click += new System.EventHandler(this.buttonCloseAll_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 300;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // FormClosePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(155, 94);
            this.Controls.Add(this.buttonCloseAll);
            this.Controls.Add(this.buttonCloseAlarm);
            this.Controls.Add(this.buttonCloseArchive);
            this.Controls.Add(this.buttonCloseLive);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(48, 500);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormClosePanel";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Закрыть...";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormCloseMonitor_FormClosed);
            this.Move += new System.EventHandler(this.FormCloseMonitor_Move);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
