/*
 * Connection page of the wizard: the Firebird server, port, database file and SYSDBA password of
 * the old system's database, and the folder the XML files go to. Next checks the database through
 * a new WaitForm; on a failed check it shows why and stays, otherwise it hands the server list and
 * the export folder to Program and moves on. Closing follows the _isHiding rule: no question after
 * navigation, otherwise a Yes/No exit prompt.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TorvoLin {
    public class ConnectSettingsForm : Form {
        /// <summary>
        /// Set once the form is hidden for navigation, so the next FormClosing skips the exit
        /// prompt; that handler clears the flag again.
        /// </summary>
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
        private Label serverLabel;
        private TextBox serverTextBox;
        private Label portLabel;
        private TextBox portTextBox;
        private Label databaseFileLabel;
        private TextBox databaseFileTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Label exportFolderLabel;
        private TextBox exportFolderTextBox;

        public ConnectSettingsForm() {
            InitializeComponent();
            // The default export folder is Export under the application's base directory.
            exportFolderTextBox.Text = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Export" );
        }

        /// <summary>
        /// Takes over the shared wizard position and clears the flag, so closing after a return to
        /// this page asks again.
        /// </summary>
        private void ConnectSettingsForm_Shown( object sender, EventArgs e ) {
            Location = Program.FormLocation;
            _isHiding = false;
        }

        /// <summary>
        /// Each try gets a new WaitForm, because its results are read-only properties set once.
        /// </summary>
        private void NextButton_Click( object sender, EventArgs e ) {
            ushort port;
            // ushort rejects negatives, anything above 65535 and non-numbers; for example "70000"
            // fails here.
            if ( !ushort.TryParse( portTextBox.Text.Trim(), out port ) ) {
                MessageBox.Show( "Порт должен быть целым числом от 0 до 65535.", Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }

            // Only checks that the folder is named; ExportContext creates the folder when it does
            // not exist.
            if ( exportFolderTextBox.Text.Trim() == "" ) {
                MessageBox.Show( "Укажите папку, в которую будут записаны файлы экспорта.", Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }

            using ( var waitForm = new WaitForm() ) {
                waitForm.SetConnectionParams( passwordTextBox.Text, databaseFileTextBox.Text.Trim(),
                    serverTextBox.Text.Trim(), port );
                // Modal: returns only after the WaitForm closes, when its results are ready.
                waitForm.ShowDialog( this );

                // Duplicate card numbers get a fixed message that points to the log file instead
                // of the form's ErrorMessage.
                if ( waitForm.CheckFailed ) {
                    var message = waitForm.ShowCardErrorDialog
                        ? "В базе данных найдены карты доступа с одинаковыми номерами. " +
                          $"Их список записан в журнал: {Logger.CardDuplicatesLogPath}"
                        : waitForm.ErrorMessage;
                    MessageBox.Show( message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return;
                }

                // Next calls Any() on the list, so it is set first.
                Program.ServerNameList = waitForm.ServerNameList;
            }

            Program.ExportFolder = exportFolderTextBox.Text.Trim();
            Program.Next();
            Program.FormLocation = Location;
            Hide();
            // Set after Hide so that a later Close of this hidden form skips the exit prompt.
            _isHiding = true;
        }

        private void LastButton_Click( object sender, EventArgs e ) {
            // Back takes the same hide path as Next, but skips the checks.
            Program.Last();
            Program.FormLocation = Location;
            Hide();
            _isHiding = true;
        }

        private void ExportCancelButton_Click( object sender, EventArgs e ) {
            // Goes through FormClosing, so Cancel also asks before it exits.
            Close();
        }

        private void ConnectSettingsForm_FormClosing( object sender, FormClosingEventArgs e ) {
            if ( _isHiding ) {
                _isHiding = false;
                return;
            }

            var result = MessageBox.Show( "Вы действительно хотите выйти из программы?", Application.ProductName,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question );

            if ( result == DialogResult.No ) {
                // Cancelling the close keeps the form open on this page.
                e.Cancel = true;
                return;
            }

            // Only a confirmed exit sets the application state to Exit.
            Program.State = AppState.Exit;
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The label goes at x 40, 3 pixels below the box, and takes tabIndex; the box takes
        /// tabIndex + 1, so the fields use the pairs 2/3 through 10/11.
        /// </summary>
        private static void SetUpField( Label label, TextBox textBox, string name, string caption, int top, int tabIndex ) {
            label.AutoSize = true;
            label.Location = new Point( 40, top + 3 );
            label.Text = caption;
            label.TabIndex = tabIndex;
            textBox.Name = name;
            textBox.Location = new Point( 190, top );
            textBox.Size = new Size( 260, 20 );
            textBox.TabIndex = tabIndex + 1;
        }

        /// <summary>
        /// SetUpField makes every box 260 wide, so the port box is narrowed after its call;
        /// swapping those two lines would undo the width.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager( typeof( ConnectSettingsForm ) );
            FooterPanel = new Panel();
            LastButton = new Button();
            NextButton = new Button();
            ExportCancelButton = new Button();
            startPagePanel = new Panel();
            panel1 = new Panel();
            label5 = new Label();
            label4 = new Label();
            serverLabel = new Label();
            serverTextBox = new TextBox();
            portLabel = new Label();
            portTextBox = new TextBox();
            databaseFileLabel = new Label();
            databaseFileTextBox = new TextBox();
            passwordLabel = new Label();
            passwordTextBox = new TextBox();
            exportFolderLabel = new Label();
            exportFolderTextBox = new TextBox();
            FooterPanel.SuspendLayout();
            startPagePanel.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // FooterPanel
            // 
            FooterPanel.Controls.Add( LastButton );
            FooterPanel.Controls.Add( NextButton );
            FooterPanel.Controls.Add( ExportCancelButton );
            FooterPanel.Location = new Point( 0, 309 );
            FooterPanel.Name = "FooterPanel";
            FooterPanel.Size = new Size( 494, 46 );
            FooterPanel.TabIndex = 0;
            LastButton.Location = new Point( 245, 11 );
            LastButton.Name = "LastButton";
            LastButton.Size = new Size( 75, 23 );
            LastButton.TabIndex = 1;
            LastButton.Text = "Назад";
            LastButton.UseVisualStyleBackColor = true;
            LastButton.Click += new EventHandler( LastButton_Click );
            NextButton.Location = new Point( 326, 11 );
            NextButton.Name = "NextButton";
            NextButton.Size = new Size( 75, 23 );
            NextButton.TabIndex = 2;
            NextButton.Text = "Далее";
            NextButton.UseVisualStyleBackColor = true;
            NextButton.Click += new EventHandler( NextButton_Click );
            ExportCancelButton.Location = new Point( 407, 11 );
            ExportCancelButton.Name = "ExportCancelButton";
            ExportCancelButton.Size = new Size( 75, 23 );
            ExportCancelButton.TabIndex = 3;
            ExportCancelButton.Text = "Отмена";
            ExportCancelButton.UseVisualStyleBackColor = true;
            ExportCancelButton.Click += new EventHandler( ExportCancelButton_Click );
            // 
            // startPagePanel
            // 
            startPagePanel.Controls.Add( panel1 );
            startPagePanel.Controls.Add( serverLabel );
            startPagePanel.Controls.Add( serverTextBox );
            startPagePanel.Controls.Add( portLabel );
            startPagePanel.Controls.Add( portTextBox );
            startPagePanel.Controls.Add( databaseFileLabel );
            startPagePanel.Controls.Add( databaseFileTextBox );
            startPagePanel.Controls.Add( passwordLabel );
            startPagePanel.Controls.Add( passwordTextBox );
            startPagePanel.Controls.Add( exportFolderLabel );
            startPagePanel.Controls.Add( exportFolderTextBox );
            startPagePanel.Location = new Point( 0, 0 );
            startPagePanel.Name = "startPagePanel";
            startPagePanel.Size = new Size( 493, 312 );
            startPagePanel.TabIndex = 1;
            // 
            // panel1
            // 
            panel1.BackgroundImage = (Image) resources.GetObject( "panel1.BackgroundImage" );
            panel1.Controls.Add( label5 );
            panel1.Controls.Add( label4 );
            panel1.Location = new Point( 0, 0 );
            panel1.Name = "panel1";
            panel1.Size = new Size( 492, 60 );
            panel1.TabIndex = 0;
            label5.AutoSize = true;
            label5.BackColor = Color.White;
            label5.Location = new Point( 53, 34 );
            label5.Name = "label5";
            label5.TabIndex = 1;
            label5.Text = "Укажите базу данных, из которой будут экспортированы данные";
            label4.AutoSize = true;
            label4.BackColor = Color.White;
            label4.Font = new Font( "Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 204 );
            label4.Location = new Point( 39, 9 );
            label4.Name = "label4";
            label4.TabIndex = 0;
            label4.Text = "Параметры подключения";
            // 
            // fields
            // 
            SetUpField( serverLabel, serverTextBox, "serverTextBox", "Сервер:", 90, 2 );
            serverTextBox.Text = "localhost";
            SetUpField( portLabel, portTextBox, "portTextBox", "Порт:", 120, 4 );
            portTextBox.Size = new Size( 60, 20 );
            portTextBox.Text = "3050";
            SetUpField( databaseFileLabel, databaseFileTextBox, "databaseFileTextBox", "Файл базы данных:", 150, 6 );
            SetUpField( passwordLabel, passwordTextBox, "passwordTextBox", "Пароль SYSDBA:", 180, 8 );
            passwordTextBox.UseSystemPasswordChar = true;
            SetUpField( exportFolderLabel, exportFolderTextBox, "exportFolderTextBox", "Папка для файлов XML:", 210, 10 );
            // 
            // ConnectSettingsForm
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
            Name = "ConnectSettingsForm";
            Text = "Утилита экспорта данных";
            FormClosing += new FormClosingEventHandler( ConnectSettingsForm_FormClosing );
            Shown += new EventHandler( ConnectSettingsForm_Shown );
            FooterPanel.ResumeLayout( false );
            startPagePanel.ResumeLayout( false );
            startPagePanel.PerformLayout();
            panel1.ResumeLayout( false );
            panel1.PerformLayout();
            ResumeLayout( false );
        }
    }
}
