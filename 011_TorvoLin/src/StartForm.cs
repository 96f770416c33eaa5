/*
 * First page of the wizard: it shows a welcome panel, and it hands control back to the state loop
 * in Program by advancing Program.State and then hiding itself. Hiding ends the modal ShowDialog,
 * and the same closing handler runs for both Next and Cancel, so the _isHiding flag tells the two
 * cases apart. Only a real close asks for confirmation and can end the program.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorvoLin {
    public class StartForm : Form {
        private bool _isHiding;

        private System.ComponentModel.IContainer components;
        private Panel FooterPanel;
        private Panel startPagePanel;
        private Label label2;
        private Label label1;
        private Button NextButton;
        private Button ExportCancelButton;

        public StartForm() {
            InitializeComponent();
        }

        /// <summary>
        /// State is advanced before Hide so that when ShowDialog returns, the loop in Main already
        /// sees the next step. The location is stored so the next page opens where this one stood.
        /// </summary>
        private void NextButton_Click( object sender, EventArgs e ) {
            Program.Next();
            Program.FormLocation = Location;
            Hide();
            _isHiding = true;
        }

        private void StartForm_Shown( object sender, EventArgs e ) {
            // (-1, -1) is the "nothing stored yet" value from Program, so the first showing keeps
            // CenterScreen placement.
            if ( Program.FormLocation != new Point( -1, -1 ) ) Location = Program.FormLocation;
            _isHiding = false;
        }

        private void ExportCancelButton_Click( object sender, EventArgs e ) {
            Close();
        }

        /// <summary>
        /// When Next hid the form, the flag is consumed and closing goes ahead with no prompt. Any
        /// other close, including the Cancel button, asks the user; No cancels the close and leaves
        /// State unchanged.
        /// </summary>
        private void StartForm_FormClosing( object sender, FormClosingEventArgs e ) {
            if ( _isHiding ) {
                _isHiding = false;
                return;
            }

            var result = MessageBox.Show( "Вы действительно хотите выйти из программы?", Application.ProductName,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question );

            if ( result == DialogResult.No ) {
                e.Cancel = true;
                return;
            }

            // Setting Exit is what stops the while loop in Program.Main once this dialog returns.
            Program.State = AppState.Exit;
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            var resources = new System.ComponentModel.ComponentResourceManager( typeof( StartForm ) );
            FooterPanel = new Panel();
            NextButton = new Button();
            ExportCancelButton = new Button();
            startPagePanel = new Panel();
            label2 = new Label();
            label1 = new Label();
            FooterPanel.SuspendLayout();
            startPagePanel.SuspendLayout();
            SuspendLayout();
            // 
            // FooterPanel
            // 
            FooterPanel.Controls.Add( NextButton );
            FooterPanel.Controls.Add( ExportCancelButton );
            FooterPanel.Location = new Point( 0, 309 );
            FooterPanel.Name = "FooterPanel";
            FooterPanel.Size = new Size( 494, 46 );
            FooterPanel.TabIndex = 0;
            // 
            // NextButton
            // 
            NextButton.Location = new Point( 326, 11 );
            NextButton.Name = "NextButton";
            NextButton.Size = new Size( 75, 23 );
            NextButton.TabIndex = 0;
            NextButton.Text = "Далее";
            NextButton.UseVisualStyleBackColor = true;
            NextButton.Click += new EventHandler( NextButton_Click );
            // 
            // ExportCancelButton
            // 
            ExportCancelButton.Location = new Point( 407, 11 );
            ExportCancelButton.Name = "ExportCancelButton";
            ExportCancelButton.Size = new Size( 75, 23 );
            ExportCancelButton.TabIndex = 1;
            ExportCancelButton.Text = "Отмена";
            ExportCancelButton.UseVisualStyleBackColor = true;
            ExportCancelButton.Click += new EventHandler( ExportCancelButton_Click );
            // 
            // startPagePanel
            // 
            startPagePanel.BackgroundImage = (Image) resources.GetObject( "startPagePanel.BackgroundImage" );
            startPagePanel.Controls.Add( label2 );
            startPagePanel.Controls.Add( label1 );
            startPagePanel.Location = new Point( 0, 0 );
            startPagePanel.Name = "startPagePanel";
            startPagePanel.Size = new Size( 493, 312 );
            startPagePanel.TabIndex = 1;
            // 
            // label2
            // 
            label2.BackColor = Color.White;
            label2.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte) ( 204 ) ) );
            label2.Location = new Point( 164, 112 );
            label2.Name = "label2";
            label2.Size = new Size( 318, 107 );
            label2.TabIndex = 3;
            label2.Text = resources.GetString( "label2.Text" );
            // 
            // label1
            // 
            label1.BackColor = Color.White;
            label1.Font = new Font( "Microsoft Sans Serif", 18F, FontStyle.Regular, GraphicsUnit.Point, ( (byte) ( 204 ) ) );
            label1.Location = new Point( 142, 42 );
            label1.Name = "label1";
            label1.Size = new Size( 320, 70 );
            label1.TabIndex = 2;
            label1.Text = "Вас приветствует утилита\r\nэкспорта данных";
            // 
            // StartForm
            // 
            AcceptButton = NextButton;
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 494, 355 );
            Controls.Add( startPagePanel );
            Controls.Add( FooterPanel );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon) resources.GetObject( "$this.Icon" );
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StartForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Утилита экспорта данных АПК \"Бастион\"";
            FormClosing += new FormClosingEventHandler( StartForm_FormClosing );
            Shown += new EventHandler( StartForm_Shown );
            FooterPanel.ResumeLayout( false );
            startPagePanel.ResumeLayout( false );
            ResumeLayout( false );
        }
    }
}
