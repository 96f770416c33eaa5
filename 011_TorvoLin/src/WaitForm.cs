/*
 * Modal progress dialog that checks the database on a background task. Checking starts as soon as
 * the dialog is shown: it connects, checks the version, checks for duplicate cards, checks for
 * empty operator passwords and reads the replication server names. The checks run in that order
 * and stop at the first failure. Results are not returned; they are left in the public read-only
 * properties, and the dialog then closes itself through Invoke. Code that shows the dialog must
 * call SetConnectionParams first and read CheckFailed, ErrorMessage, ShowCardErrorDialog and
 * ServerNameList after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using VersionConverter.Common;

namespace TorvoLin {
    public class WaitForm : Form {
        private ushort _port;
        private string _server;
        private string _databaseFile;
        private string _password;

        private System.ComponentModel.IContainer components;
        private ProgressBar progressBar1;
        private Label currentOperationLabel;

        public WaitForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Only stores the values; the connection is opened when the dialog is shown.
        /// </summary>
        public void SetConnectionParams( string password, string databaseFile, string server, ushort port ) {
            _password = password;
            _databaseFile = databaseFile;
            _server = server;
            _port = port;
        }

        public List<string> ServerNameList { get; private set; }

        /// <summary>
        /// Stays false only when every check passed; any failing step sets it before closing.
        /// </summary>
        public bool CheckFailed { get; private set; }

        /// <summary>
        /// Set only for duplicate cards. In that case ErrorMessage is not filled, because the
        /// duplicates go to Logger.SaveCardDuplicates instead.
        /// </summary>
        public bool ShowCardErrorDialog { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Runs on the task thread, so it re-enters itself on the UI thread through Invoke before
        /// it touches the label.
        /// </summary>
        private void SetCurrentOperation( string text ) {
            if ( InvokeRequired ) {
                Invoke( new Action<string>( SetCurrentOperation ), text );
                return;
            }

            currentOperationLabel.Text = text;
        }

        private void WaitForm_Shown( object sender, EventArgs e ) {
            // The checks run off the UI thread so the marquee bar keeps animating. Each exit path
            // closes the form through Invoke, because Close must run on the UI thread.
            var task = new Task( () => {
                SetCurrentOperation( "Проверка подключения к базе данных.." );

                try {
                    FireBirdConnectionPart.SetConnectionParams( _password, _databaseFile, _server, _port );
                }
                catch ( Exception ex ) {
                    CheckFailed = true;
                    ErrorMessage = "При подключении к базе данных произошла ошибка: " + ex.Message;
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                SetCurrentOperation( "Проверка версии базы данных.." );

                string currentVersion;
                // The version is compared by Exporter; currentVersion is put into the message so
                // the user sees what was found.
                if ( !Exporter.CheckDatabaseVersion( out currentVersion ) ) {
                    CheckFailed = true;
                    ErrorMessage =
                        $"Версия базы данных несоответствует требуемой: " +
                        $"требуется {Exporter.RequiredDatabaseVersion}, версия базы данных {currentVersion}. {Environment.NewLine}" +
                        "Необходимо обновить базу данных.";
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                SetCurrentOperation( "Проверка отсутствия дубликатов карт доступа.." );

                List<string> cardDuplicatesList;
                bool cardsUnique;
                try {
                    cardsUnique = Exporter.CheckCardDuplicate( out cardDuplicatesList );
                }
                catch ( Exception ex ) {
                    CheckFailed = true;
                    ErrorMessage = "При проверке дубликатов карт доступа произошла ошибка: " + ex.Message;
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                if ( !cardsUnique ) {
                    CheckFailed = true;
                    ShowCardErrorDialog = true;
                    Logger.SaveCardDuplicates( cardDuplicatesList );
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                SetCurrentOperation( "Проверка паролей операторов.." );

                List<string> operNameList;
                bool passwordsSet;
                try {
                    passwordsSet = Exporter.CheckOpersPasswords( out operNameList );
                }
                catch ( Exception ex ) {
                    CheckFailed = true;
                    ErrorMessage = "При проверке паролей операторов произошла ошибка: " + ex.Message;
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                // Every operator name with an empty password is joined one per line, so the user
                // can fix them all in one pass.
                if ( !passwordsSet ) {
                    CheckFailed = true;
                    ErrorMessage =
                        $"Следующие операторы имеют пустые пароли: {Environment.NewLine}" +
                        $"{String.Join( "," + Environment.NewLine, operNameList )}{Environment.NewLine}" +
                        $"Необходимо заполнить пароли для данных операторов.";
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                SetCurrentOperation( "Получение списка серверов репликации.." );

                // On success this is the list that Program later hands to the server selection
                // page; it is left unset by every earlier failure.
                try {
                    ServerNameList = Exporter.GetServerNameList();
                }
                catch ( Exception ex ) {
                    CheckFailed = true;
                    ErrorMessage =
                        $"При получении списка серверов репликации произошла ошибка: {ex.Message}{Environment.NewLine}" +
                        $"Необходимо привести структуру базы данных к эталонной.";
                    Invoke( new MethodInvoker( Close ) );
                    return;
                }

                // Success path: CheckFailed stays false and the form closes with the properties
                // filled.
                Invoke( new MethodInvoker( Close ) );
            } );

            task.Start();
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            progressBar1 = new ProgressBar();
            currentOperationLabel = new Label();
            SuspendLayout();
            // 
            // progressBar1
            // 
            progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.Location = new Point( 12, 36 );
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size( 470, 23 );
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.TabIndex = 0;
            // 
            // currentOperationLabel
            // 
            currentOperationLabel.AutoSize = true;
            currentOperationLabel.Location = new Point( 13, 13 );
            currentOperationLabel.Name = "currentOperationLabel";
            currentOperationLabel.Size = new Size( 209, 13 );
            currentOperationLabel.TabIndex = 1;
            currentOperationLabel.Text = "Проверка подключения к базе данных..";
            // 
            // WaitForm
            // 
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 494, 71 );
            ControlBox = false;
            Controls.Add( currentOperationLabel );
            Controls.Add( progressBar1 );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "WaitForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Утилита экспорта данных АПК \"Бастион\"";
            Shown += new EventHandler( WaitForm_Shown );
            ResumeLayout( false );
            PerformLayout();
        }
    }
}
