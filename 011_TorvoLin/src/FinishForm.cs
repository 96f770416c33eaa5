/*
 * Last page of the wizard: it tells whether the export succeeded and where the files went, or
 * shows Program.FailMessage when the export failed. Closing it, by the button or the window's
 * close box, ends the wizard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorvoLin {
    /// <summary>
    /// When shown, reads the shared Program state to choose the heading and result text. Its
    /// FormClosing handler sets Program.State to Exit, so the button and the close box both end the
    /// wizard by the same path.
    /// </summary>
    public class FinishForm : Form {
        private IContainer components;
        private Panel FooterPanel;
        private Button FinishButton;
        private Panel panel1;
        private Label label4;
        private Label resultLabel;

        public FinishForm() {
            InitializeComponent();
        }

        private void FinishForm_Shown( object sender, EventArgs e ) {
            // Opens at the position the previous page saved, unless that is (-1, -1).
            if ( Program.FormLocation != new Point( -1, -1 ) ) Location = Program.FormLocation;

            // The failure text shows Program.FailMessage and the success text shows
            // Program.ExportFolder, each on its own line under the label.
            if ( Program.MainOperationFailed ) {
                label4.Text = "Экспорт данных не выполнен";
                resultLabel.Text = "При экспорте данных произошла ошибка:" + Environment.NewLine + Program.FailMessage;
            }
            else {
                label4.Text = "Экспорт данных завершён";
                resultLabel.Text = "Данные успешно экспортированы в папку:" + Environment.NewLine + Program.ExportFolder;
            }
        }

        private void FinishButton_Click( object sender, EventArgs e ) {
            // Close raises FormClosing, which is where the wizard's state is set.
            Close();
        }

        private void FinishForm_FormClosing( object sender, FormClosingEventArgs e ) {
            // Runs on every close and never cancels it.
            Program.State = AppState.Exit;
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            var resources = new ComponentResourceManager( typeof( FinishForm ) );
            FooterPanel = new Panel();
            FinishButton = new Button();
            panel1 = new Panel();
            label4 = new Label();
            resultLabel = new Label();
            FooterPanel.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // FooterPanel
            // 
            FooterPanel.Controls.Add( FinishButton );
            FooterPanel.Location = new Point( 0, 309 );
            FooterPanel.Name = "FooterPanel";
            FooterPanel.Size = new Size( 494, 46 );
            FooterPanel.TabIndex = 0;
            FinishButton.Location = new Point( 407, 11 );
            FinishButton.Name = "FinishButton";
            FinishButton.Size = new Size( 75, 23 );
            FinishButton.TabIndex = 0;
            FinishButton.Text = "Готово";
            FinishButton.UseVisualStyleBackColor = true;
            FinishButton.Click += new EventHandler( FinishButton_Click );
            // 
            // panel1
            // 
            panel1.BackgroundImage = (Image) resources.GetObject( "panel1.BackgroundImage" );
            panel1.Controls.Add( label4 );
            panel1.Location = new Point( 0, 0 );
            panel1.Name = "panel1";
            panel1.Size = new Size( 492, 60 );
            panel1.TabIndex = 1;
            label4.AutoSize = true;
            label4.BackColor = Color.White;
            label4.Font = new Font( "Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 204 );
            label4.Location = new Point( 24, 22 );
            label4.Name = "label4";
            label4.TabIndex = 0;
            // 
            // resultLabel
            // 
            resultLabel.Location = new Point( 41, 81 );
            resultLabel.Name = "resultLabel";
            resultLabel.Size = new Size( 413, 200 );
            resultLabel.TabIndex = 2;
            // 
            // FinishForm
            // 
            AcceptButton = FinishButton;
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 494, 355 );
            Controls.Add( panel1 );
            Controls.Add( resultLabel );
            Controls.Add( FooterPanel );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon) resources.GetObject( "$this.Icon" );
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FinishForm";
            Text = "Утилита экспорта данных";
            FormClosing += new FormClosingEventHandler( FinishForm_FormClosing );
            Shown += new EventHandler( FinishForm_Shown );
            FooterPanel.ResumeLayout( false );
            panel1.ResumeLayout( false );
            panel1.PerformLayout();
            ResumeLayout( false );
        }
    }
}
