/*
 * Server-selection page of the wizard. On Shown it fills the checked list from ServerList and
 * ticks each name already in Exporter.ExportServerNameList. Back and Next both write the ticked
 * names through Exporter.SetExportServerNameList before calling Program.Last or Program.Next,
 * saving the position and hiding. The choice is saved in either direction and re-read on every
 * show, so returning to the page restores the ticks. Closing follows the _isHiding rule: no
 * question after navigation, otherwise a Yes/No exit prompt.
 */
namespace TorvoLin
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    public class SelectServersForm : Form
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
        private Label label5;
        private Label label4;
        private Label label1;
        private CheckedListBox serversCheckedListBox;

        public SelectServersForm()
        {
            this.InitializeComponent();
        }

        private void SelectServersForm_Shown(object sender, EventArgs e)
        {
            this.Location = Program.FormLocation;
            this._isHiding = false;


            // With a null ServerList, the items and ticks already in the list stay as they were.
            if (ServerList == null)
                return;

            // Clearing first stops items piling up on each show; a name given twice in ServerList
            // still appears twice.
            this.serversCheckedListBox.Items.Clear();
            foreach (var server in ServerList)
            {
                // Example: ServerList {"A","B"} with ExportServerNameList {"B"} shows A unticked
                // and B ticked.
                this.serversCheckedListBox.Items.Add(server, Exporter.ExportServerNameList.Contains(server));
            }
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // Checked items are the strings added in Shown, so ToString returns the server names;
            // with nothing ticked an empty sequence is passed.
            Exporter.SetExportServerNameList(
                serversCheckedListBox.CheckedItems.Cast<object>().Select(server => server.ToString()));

            Program.Next();
            Program.FormLocation = this.Location;
            this.Hide();
            this._isHiding = true;
        }

        private void LastButton_Click(object sender, EventArgs e)
        {
            // The selection is saved on Back too, so the ticks survive a trip to the previous page
            // and back.
            Exporter.SetExportServerNameList(
                serversCheckedListBox.CheckedItems.Cast<object>().Select(server => server.ToString()));

            Program.Last();
            Program.FormLocation = this.Location;
            this.Hide();
            this._isHiding = true;
        }

        private void ExportCancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Same rule as the confirmation page: after a navigation hide the flag is cleared;
        /// otherwise No keeps the form open and Yes sets AppState.Exit.
        /// </summary>
        private void SelectServersForm_FormClosing(object sender, FormClosingEventArgs e)
        {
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectServersForm));
            this.FooterPanel = new Panel();
            this.LastButton = new Button();
            this.NextButton = new Button();
            this.ExportCancelButton = new Button();
            this.startPagePanel = new Panel();
            this.serversCheckedListBox = new CheckedListBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.label5 = new Label();
            this.label4 = new Label();
            this.FooterPanel.SuspendLayout();
            this.startPagePanel.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.FooterPanel.Controls.Add(this.LastButton);
            this.FooterPanel.Controls.Add(this.NextButton);
            this.FooterPanel.Controls.Add(this.ExportCancelButton);
            this.FooterPanel.Location = new Point(0, 0x135);
            this.FooterPanel.Name = "FooterPanel";
            this.FooterPanel.Size = new Size(0x1ee, 0x2e);
            this.FooterPanel.TabIndex = 0;
            this.LastButton.Location = new Point(0xf5, 0xb);
            this.LastButton.Name = "LastButton";
            this.LastButton.Size = new Size(0x4b, 0x17);
            this.LastButton.TabIndex = 1;
            this.LastButton.Text = "Назад";
            this.LastButton.UseVisualStyleBackColor = true;
            this.LastButton.Click += new EventHandler(this.LastButton_Click);
            this.NextButton.Location = new Point(0x146, 0xb);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new Size(0x4b, 0x17);
            this.NextButton.TabIndex = 2;
            this.NextButton.Text = "Далее";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new EventHandler(this.NextButton_Click);
            this.ExportCancelButton.Location = new Point(0x197, 0xb);
            this.ExportCancelButton.Name = "ExportCancelButton";
            this.ExportCancelButton.Size = new Size(0x4b, 0x17);
            this.ExportCancelButton.TabIndex = 3;
            this.ExportCancelButton.Text = "Отмена";
            this.ExportCancelButton.UseVisualStyleBackColor = true;
            this.ExportCancelButton.Click += new EventHandler(this.ExportCancelButton_Click);
            this.startPagePanel.Controls.Add(this.serversCheckedListBox);
            this.startPagePanel.Controls.Add(this.label1);
            this.startPagePanel.Controls.Add(this.panel1);
            this.startPagePanel.Location = new Point(0, 0);
            this.startPagePanel.Name = "startPagePanel";
            this.startPagePanel.Size = new Size(0x1ed, 312);
            this.startPagePanel.TabIndex = 1;
            this.serversCheckedListBox.CheckOnClick = true;
            this.serversCheckedListBox.FormattingEnabled = true;
            this.serversCheckedListBox.Location = new Point(0x2b, 0x5e);
            this.serversCheckedListBox.Name = "serversCheckedListBox";
            this.serversCheckedListBox.Size = new Size(410, 0xd6);
            this.serversCheckedListBox.TabIndex = 3;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(40, 0x4d);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x138, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Выберите серверы, записи которых будут экспортированы:";
            this.panel1.BackgroundImage = (Image)resources.GetObject("panel1.BackgroundImage");
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x1ec, 60);
            this.panel1.TabIndex = 0;
            this.label5.AutoSize = true;
            this.label5.BackColor = Color.White;
            this.label5.Location = new Point(0x35, 0x22);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0x170, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Необходимо выбрать серверы, записи которых будут экспортированы";
            this.label4.AutoSize = true;
            this.label4.BackColor = Color.White;
            this.label4.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.label4.Location = new Point(0x27, 9);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0xbc, 20);
            this.label4.TabIndex = 0;
            this.label4.Text = "Серверы репликации";
            base.AcceptButton = this.NextButton;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1ee, 0x163);
            base.Controls.Add(this.startPagePanel);
            base.Controls.Add(this.FooterPanel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SelectServersForm";
            this.Text = "Утилита экспорта данных АПК \"Бастион\"";
            base.FormClosing += new FormClosingEventHandler(this.SelectServersForm_FormClosing);
            base.Shown += new EventHandler(this.SelectServersForm_Shown);
            this.FooterPanel.ResumeLayout(false);
            this.startPagePanel.ResumeLayout(false);
            this.startPagePanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// This is read only in Shown, so a new value takes effect the next time the page is shown.
        /// </summary>
        public IEnumerable<string> ServerList { get; set; }
    }
}
