/*
 * Final confirmation page of the wizard. When shown, it moves to the position saved in
 * Program.FormLocation. The export and back buttons call Program.Next or Program.Last, save the
 * window position and hide the form. FormClosing asks before exiting. The _isHiding flag is set
 * after each such hide, so the next FormClosing skips the question; Shown clears it.
 */
namespace TorvoLin
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class SetupEndedForm : Form
    {
        // Fields
        private bool _isHiding;
        private IContainer components;
        private Panel FooterPanel;
        private Panel startPagePanel;
        private Button NextButton;
        private Button ExportCancelButton;
        private Button LastButton;
        private Panel panel1;
        private Label label4;
        private Label label1;
        private PictureBox warningPictureBox;
        private Label label2;

        public SetupEndedForm()
        {
            this.InitializeComponent();
            // The warning icon is taken from SystemIcons at runtime rather than from the form's
            // resources.
            warningPictureBox.Image = SystemIcons.Warning.ToBitmap();
        }

        private void SetupEndedForm_Shown(object sender, EventArgs e)
        {
            this.Location = Program.FormLocation;
            this._isHiding = false;
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            Program.Next();
            Program.FormLocation = this.Location;
            // The position is saved before hiding so the next page opens where this one stood; the
            // flag then marks the hide as navigation rather than exit.
            this.Hide();
            this._isHiding = true;
        }

        private void LastButton_Click(object sender, EventArgs e)
        {
            Program.Last();
            Program.FormLocation = this.Location;
            this.Hide();
            this._isHiding = true;
        }

        private void SetupEndedForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // After navigation the question is skipped and the flag reset. Otherwise No cancels
            // the close, and Yes sets Program.State to AppState.Exit before the form closes.
            if (this._isHiding)
            {
                this._isHiding = false;
            }
            else if (MessageBox.Show(
                "Вы действительно хотите выйти из программы?",
                Application.ProductName,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                Program.State = AppState.Exit;
            }
        }

        private void ExportCancelButton_Click(object sender, EventArgs e)
        {
            // Cancel goes through Close, so it meets the same exit question as the window's close
            // box.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SetupEndedForm));
            this.FooterPanel = new Panel();
            this.LastButton = new Button();
            this.NextButton = new Button();
            this.ExportCancelButton = new Button();
            this.startPagePanel = new Panel();
            this.label2 = new Label();
            this.warningPictureBox = new PictureBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.label4 = new Label();
            this.FooterPanel.SuspendLayout();
            this.startPagePanel.SuspendLayout();
            ((ISupportInitialize)(this.warningPictureBox)).BeginInit();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.FooterPanel.Controls.Add(this.LastButton);
            this.FooterPanel.Controls.Add(this.NextButton);
            this.FooterPanel.Controls.Add(this.ExportCancelButton);
            this.FooterPanel.Location = new Point(0, 0x135);
            this.FooterPanel.Name = "FooterPanel";
            this.FooterPanel.Size = new Size(0x1ee, 0x2e);
            this.FooterPanel.TabIndex = 0;
            this.LastButton.Location = new Point(0xc7, 0xb);
            this.LastButton.Name = "LastButton";
            this.LastButton.Size = new Size(0x4b, 0x17);
            this.LastButton.TabIndex = 2;
            this.LastButton.Text = "Назад";
            this.LastButton.UseVisualStyleBackColor = true;
            this.LastButton.Click += new EventHandler(this.LastButton_Click);
            this.NextButton.Location = new Point(0x118, 0xb);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new Size(0x79, 0x17);
            this.NextButton.TabIndex = 0;
            this.NextButton.Text = "Экспортировать";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new EventHandler(this.NextButton_Click);
            this.ExportCancelButton.Location = new Point(0x197, 0xb);
            this.ExportCancelButton.Name = "ExportCancelButton";
            this.ExportCancelButton.Size = new Size(0x4b, 0x17);
            this.ExportCancelButton.TabIndex = 1;
            this.ExportCancelButton.Text = "Отмена";
            this.ExportCancelButton.UseVisualStyleBackColor = true;
            this.ExportCancelButton.Click += new EventHandler(this.ExportCancelButton_Click);
            this.startPagePanel.Controls.Add(this.label2);
            this.startPagePanel.Controls.Add(this.warningPictureBox);
            this.startPagePanel.Controls.Add(this.label1);
            this.startPagePanel.Controls.Add(this.panel1);
            this.startPagePanel.Location = new Point(0, 0);
            this.startPagePanel.Name = "startPagePanel";
            this.startPagePanel.Size = new Size(0x1ed, 312);
            this.startPagePanel.TabIndex = 1;
            this.label2.Location = new Point(0x56, 140);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x169, 0x21);
            this.label2.TabIndex = 3;
            this.label2.Text = "Во время выполнения операция не может быть приостановлена или отменена.";
            this.warningPictureBox.Location = new Point(0x2c, 0x88);
            this.warningPictureBox.Name = "warningPictureBox";
            this.warningPictureBox.Size = new Size(0x24, 0x24);
            this.warningPictureBox.TabIndex = 2;
            this.warningPictureBox.TabStop = false;
            this.label1.Location = new Point(0x29, 0x51);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x19d, 0x2f);
            this.label1.TabIndex = 1;
            this.label1.Text = "Нажмите кнопку \"Экспортировать\", чтобы начать экспорт. Нажмите кнопку \"Назад\", чтобы проверить или изменить параметры экспорта. Нажмите кнопку \"Отмена\", чтобы выйти из утилиты экспорта.";
            this.panel1.BackgroundImage = (Image)resources.GetObject("panel1.BackgroundImage");
            this.panel1.Controls.Add(this.label4);
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x1ec, 60);
            this.panel1.TabIndex = 0;
            this.label4.AutoSize = true;
            this.label4.BackColor = Color.White;
            this.label4.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.label4.Location = new Point(0x18, 0x16);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x109, 20);
            this.label4.TabIndex = 0;
            this.label4.Text = "Всё готово к экспорту данных";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1ee, 0x163);
            base.Controls.Add(this.startPagePanel);
            base.Controls.Add(this.FooterPanel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SetupEndedForm";
            this.Text = "Утилита экспорта данных АПК \"Бастион\"";
            base.FormClosing += new FormClosingEventHandler(this.SetupEndedForm_FormClosing);
            base.Shown += new EventHandler(this.SetupEndedForm_Shown);
            this.FooterPanel.ResumeLayout(false);
            this.startPagePanel.ResumeLayout(false);
            ((ISupportInitialize)(this.warningPictureBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
