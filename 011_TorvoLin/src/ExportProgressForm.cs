/*
 * Export page of the wizard. As soon as it is shown it runs the whole export on a background task;
 * it cannot be cancelled. It shows the operation under way, the log lines and the overall
 * progress. On success it calls Program.Next, on an exception it logs it and calls Program.Fail
 * with its message; then it hides itself, which ends its ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using VersionConverter.Common.Logger;

namespace TorvoLin {
    /// <summary>
    /// Builds an ExportContext on a background task, wires its log, operation and progress events
    /// to helpers that update the controls through OnUiThread, and then runs Exporter.Export with
    /// SetOverallProgress as its overall progress callback. The _isExporting flag is shared between
    /// the Shown handler, Finish and the FormClosing handler: it is set before the task starts and
    /// cleared only in Finish, so closing is refused for the whole run.
    /// </summary>
    public class ExportProgressForm : Form {
        /// <summary>
        /// Set while the export runs, so that no close can end it half way.
        /// </summary>
        private bool _isExporting;

        private IContainer components;
        private Panel panel1;
        private Label label4;
        private Label currentOperationLabel;
        private ProgressBar operationProgressBar;
        private ListBox logListBox;
        private Label overallLabel;
        private ProgressBar overallProgressBar;

        public ExportProgressForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the action on the UI thread, waiting for it when called from the export task.
        /// </summary>
        private void OnUiThread( Action action ) {
            // Invoke is synchronous, so the export task waits until each control update is done
            // and the updates happen in the order they were raised.
            if ( InvokeRequired ) {
                Invoke( action );
                return;
            }

            action();
        }

        private void AddLogLine( string line ) {
            OnUiThread( () => {
                logListBox.Items.Add( line );
                // Scrolls the list so the newest line stays in view.
                logListBox.TopIndex = logListBox.Items.Count - 1;
            } );
        }

        /// <summary>
        /// Percentage and the other measured types show the reported progress; Indeterminate and
        /// SimpleOperation, which report none, show a running marquee.
        /// </summary>
        private void StartOperation( string name, OperationProgressType operationProgressType ) {
            OnUiThread( () => {
                currentOperationLabel.Text = name;
                // Starts each operation's bar again from zero.
                operationProgressBar.Value = 0;
                operationProgressBar.Style =
                    operationProgressType == OperationProgressType.Indeterminate ||
                    operationProgressType == OperationProgressType.SimpleOperation
                        ? ProgressBarStyle.Marquee
                        : ProgressBarStyle.Continuous;
            } );
            AddLogLine( name );
        }

        private void SetOperationProgress( int percent ) {
            // The bar's default range is 0 to 100 and Value throws outside it, so a reported 150
            // shows as 100 and -5 as 0.
            OnUiThread( () => operationProgressBar.Value = Math.Max( 0, Math.Min( 100, percent ) ) );
        }

        private void SetOverallProgress( int percent ) {
            // Not clamped: Exporter.Export reports (i + 1) * 100 / 30 for its 30 steps, so the
            // values run from 3 up to exactly 100.
            OnUiThread( () => overallProgressBar.Value = percent );
        }

        private void ExportProgressForm_Shown( object sender, EventArgs e ) {
            // Keeps each wizard page at the previous page's screen position; (-1, -1) counts as no
            // saved position.
            if ( Program.FormLocation != new Point( -1, -1 ) ) Location = Program.FormLocation;
            _isExporting = true;

            Task.Run( () => {
                // Declared outside the try so the catch can tell whether the context was ever
                // created.
                ExportContext context = null;
                try {
                    var connection = FireBirdConnectionPart.Connection;
                    context = new ExportContext( connection, Program.ExportFolder, Exporter.GetExportServerNames( connection ) );
                    // The context may raise these events from the export task, which is why each
                    // handler goes through OnUiThread.
                    context.EventLogged += AddLogLine;
                    context.ExceptionLogged += ex => AddLogLine( "Ошибка: " + ex.Message );
                    context.OperationStarted += StartOperation;
                    context.ProgressReported += SetOperationProgress;

                    Exporter.Export( context, SetOverallProgress );
                    // Program.Next is called before Finish hides the form, so the outcome is
                    // recorded before ShowDialog returns.
                    OnUiThread( () => {
                        Program.Next();
                        Finish();
                    } );
                }
                catch ( Exception ex ) {
                    // Without a context (the folder could not be made) the error goes to the log
                    // list directly.
                    if ( context != null ) context.LogException( ex );
                    else AddLogLine( "Ошибка: " + ex.Message );
                    OnUiThread( () => {
                        Program.Fail( ex.Message );
                        Finish();
                    } );
                }
            } );
        }

        private void Finish() {
            // Cleared before hiding so the form can be closed once the export is over; the
            // location is saved for the next page to reuse.
            _isExporting = false;
            Program.FormLocation = Location;
            Hide();
        }

        private void ExportProgressForm_FormClosing( object sender, FormClosingEventArgs e ) {
            // While the export runs, every close is cancelled whatever its reason.
            if ( _isExporting ) e.Cancel = true;
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            var resources = new ComponentResourceManager( typeof( ExportProgressForm ) );
            panel1 = new Panel();
            label4 = new Label();
            currentOperationLabel = new Label();
            operationProgressBar = new ProgressBar();
            logListBox = new ListBox();
            overallLabel = new Label();
            overallProgressBar = new ProgressBar();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackgroundImage = (Image) resources.GetObject( "panel1.BackgroundImage" );
            panel1.Controls.Add( label4 );
            panel1.Location = new Point( 0, 0 );
            panel1.Name = "panel1";
            panel1.Size = new Size( 492, 60 );
            panel1.TabIndex = 0;
            label4.AutoSize = true;
            label4.BackColor = Color.White;
            label4.Font = new Font( "Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 204 );
            label4.Location = new Point( 24, 22 );
            label4.Name = "label4";
            label4.TabIndex = 0;
            label4.Text = "Экспорт данных";
            // 
            // currentOperationLabel
            // 
            currentOperationLabel.AutoSize = true;
            currentOperationLabel.Location = new Point( 12, 72 );
            currentOperationLabel.Name = "currentOperationLabel";
            currentOperationLabel.TabIndex = 1;
            currentOperationLabel.Text = "Подготовка к экспорту..";
            // 
            // operationProgressBar
            // 
            operationProgressBar.Location = new Point( 12, 92 );
            operationProgressBar.Name = "operationProgressBar";
            operationProgressBar.Size = new Size( 470, 18 );
            operationProgressBar.Style = ProgressBarStyle.Marquee;
            operationProgressBar.TabIndex = 2;
            // 
            // logListBox
            // 
            logListBox.FormattingEnabled = true;
            logListBox.HorizontalScrollbar = true;
            logListBox.Location = new Point( 12, 120 );
            logListBox.Name = "logListBox";
            logListBox.Size = new Size( 470, 173 );
            logListBox.TabIndex = 3;
            // 
            // overallLabel
            // 
            overallLabel.AutoSize = true;
            overallLabel.Location = new Point( 12, 303 );
            overallLabel.Name = "overallLabel";
            overallLabel.TabIndex = 4;
            overallLabel.Text = "Общий ход экспорта:";
            // 
            // overallProgressBar
            // 
            overallProgressBar.Location = new Point( 12, 322 );
            overallProgressBar.Name = "overallProgressBar";
            overallProgressBar.Size = new Size( 470, 23 );
            overallProgressBar.TabIndex = 5;
            // 
            // ExportProgressForm
            // 
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 494, 355 );
            ControlBox = false;
            Controls.Add( panel1 );
            Controls.Add( currentOperationLabel );
            Controls.Add( operationProgressBar );
            Controls.Add( logListBox );
            Controls.Add( overallLabel );
            Controls.Add( overallProgressBar );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon) resources.GetObject( "$this.Icon" );
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExportProgressForm";
            Text = "Утилита экспорта данных";
            FormClosing += new FormClosingEventHandler( ExportProgressForm_FormClosing );
            Shown += new EventHandler( ExportProgressForm_Shown );
            panel1.ResumeLayout( false );
            panel1.PerformLayout();
            ResumeLayout( false );
            PerformLayout();
        }
    }
}
