/*
 * Drives the wizard pages and Program's static state machine. Each test first sets Program.State
 * and any other static members the page reads, because those are shared between tests. Pages run
 * through Ui.Run; a Shown handler fills in controls and clicks the accept button, so the modal
 * dialog closes on its own, and the test then checks the state that Program was moved to. The Next
 * and Last tests call Program directly, without a form.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TorvoLin.Tests {
    public class WizardTests {
        [Fact]
        public void StartPageOpensAndNextMovesToConnectSettings() {
            Program.State = AppState.Start;
            // Set before the form is built because the form reads it from Program.
            Program.FormLocation = new Point( -1, -1 );
            var wasVisible = false;

            Ui.Run( () => {
                using ( var form = new StartForm() ) {
                    form.Shown += ( s, e ) => {
                        // Read inside Shown, while the dialog is still open; after ShowDialog
                        // returns the form is no longer visible.
                        wasVisible = form.Visible;
                        // Clicking the accept button is expected both to close the dialog and to
                        // move Program.State on.
                        form.AcceptButton.PerformClick();
                    };
                    form.ShowDialog();
                }
            } );

            Assert.True( wasVisible );
            Assert.Equal( AppState.ConnectSettings, Program.State );
        }

        [Fact]
        public void NextAndLastSkipSelectServersWhenNoServerWasFound() {
            // With an empty server list, Next goes from ConnectSettings straight to SetupEnded,
            // and Last from there back to ConnectSettings.
            Program.ServerNameList = new List<string>();

            Program.State = AppState.ConnectSettings;
            Program.Next();
            Assert.Equal( AppState.SetupEnded, Program.State );

            Program.Last();
            Assert.Equal( AppState.ConnectSettings, Program.State );
        }

        [Fact]
        public void NextAndLastStopAtSelectServersWhenServersWereFound() {
            Program.ServerNameList = new List<string> { "SRV2" };

            Program.State = AppState.ConnectSettings;
            Program.Next();
            Assert.Equal( AppState.SelectServers, Program.State );

            // Set directly so that Last is tested from the page that comes after SelectServers.
            Program.State = AppState.SetupEnded;
            Program.Last();
            Assert.Equal( AppState.SelectServers, Program.State );
        }

        [Fact]
        public void ConnectPageChecksTheDatabaseAndHandsOverServersAndFolder() {
            using ( var database = new TestDatabase() ) {
                var exportFolder = Path.Combine( Path.GetTempPath(), "torvolin-connect-test" );
                Program.State = AppState.ConnectSettings;
                // Cleared so that the server list checked below can only have come from the page's
                // reading of the database.
                Program.ServerNameList = null;

                Ui.Run( () => {
                    using ( var form = new ConnectSettingsForm() ) {
                        form.Shown += ( s, e ) => {
                            // The controls are looked up by name in all child controls; if a
                            // control is renamed, [0] throws and Ui.Run rethrows it as the test
                            // error.
                            form.Controls.Find( "serverTextBox", true )[0].Text = TestDatabase.Host;
                            form.Controls.Find( "portTextBox", true )[0].Text = TestDatabase.Port.ToString();
                            form.Controls.Find( "databaseFileTextBox", true )[0].Text = database.File;
                            form.Controls.Find( "passwordTextBox", true )[0].Text = TestDatabase.Password;
                            form.Controls.Find( "exportFolderTextBox", true )[0].Text = exportFolder;
                            form.AcceptButton.PerformClick();
                        };
                        form.ShowDialog();
                    }
                } );

                Assert.Equal( AppState.SelectServers, Program.State );
                // SRV2 and SRV3 are the servers found in the sample database, in this order.
                Assert.Equal( new[] { "SRV2", "SRV3" }, Program.ServerNameList );
                Assert.Equal( exportFolder, Program.ExportFolder );
            }
        }

        [Fact]
        public void ExportFailureGoesToFinishWithItsMessage() {
            // GetTempFileName creates an empty file, so the export folder path names a file and
            // the export cannot write there.
            var notAFolder = Path.GetTempFileName();
            Program.ExportFolder = notAFolder;
            Program.MainOperationFailed = false;
            Program.State = AppState.Exporting;

            try {
                Ui.Run( () => {
                    using ( var form = new ExportProgressForm() ) {
                        form.ShowDialog();
                    }
                } );
            }
            finally {
                // Deletes the file even when Ui.Run throws or times out.
                File.Delete( notAFolder );
            }

            Assert.Equal( AppState.Finish, Program.State );
            Assert.True( Program.MainOperationFailed );
            // Only a non-empty message is required; its text depends on the error that was raised.
            Assert.NotEqual( "", Program.FailMessage );
        }

        [Fact]
        public void FinishPageShowsTheFailureAndClosingEndsTheWizard() {
            Program.State = AppState.Finish;
            Program.MainOperationFailed = true;
            Program.FailMessage = "Диск переполнен";
            var shownText = "";

            Ui.Run( () => {
                using ( var form = new FinishForm() ) {
                    form.Shown += ( s, e ) => {
                        // Read while the dialog is open, before the accept click closes it.
                        shownText = form.Controls.Find( "resultLabel", true )[0].Text;
                        form.AcceptButton.PerformClick();
                    };
                    form.ShowDialog();
                }
            } );

            Assert.Contains( "Диск переполнен", shownText );
            // Accepting the finish page moves the wizard to Exit whether or not the operation
            // failed.
            Assert.Equal( AppState.Exit, Program.State );
        }
    }
}
