/*
 * Drives the wizard as a state machine: Main builds each page form once and then shows, in a loop,
 * the modal form that matches State. The forms move the wizard by calling Next, Last or Fail and
 * then closing, and the loop stops only when State becomes Exit. The static fields are shared by
 * all pages: the replication server list, the last window location, the export folder and the
 * failure details shown on the finish page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TorvoLin {
    static class Program {
        public static List<string> ServerNameList;
        public static bool MainOperationFailed;
        public static AppState State = AppState.Start;
        /// <summary>
        /// (-1, -1) means no page has stored its position yet.
        /// </summary>
        public static Point FormLocation = new Point(-1, -1);
        public static string ExportFolder { get; set; }

        public static string FailMessage = "";

        /// <summary>
        /// Steps to the following enum value but skips SelectServers when no replication servers
        /// were found. For example, from ConnectSettings with an empty list, the value lands on
        /// SelectServers and is bumped once more to the state after it. ServerNameList must already
        /// be assigned here, because Any() is called on it.
        /// </summary>
        public static void Next() {
            var nextState = (AppState) ( (int) State + 1 );

            if ( nextState == AppState.SelectServers && !ServerNameList.Any() ) nextState++;

            State = nextState;
        }

        /// <summary>
        /// Mirror of Next: stepping back onto SelectServers with an empty list moves one state
        /// further back.
        /// </summary>
        public static void Last() {
            var nextState = (AppState) ( (int) State - 1 );

            if ( nextState == AppState.SelectServers && !ServerNameList.Any() ) nextState--;

            State = nextState;
        }

        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault( false );

            var startForm = new StartForm();
            var connectSettingsForm = new ConnectSettingsForm();
            var selectServersForm = new SelectServersForm();
            var setupEndedForm = new SetupEndedForm();
            var exportProgressForm = new ExportProgressForm();
            var finishForm = new FinishForm();

            // Each ShowDialog blocks until the page closes or hides, and by then its handler has
            // set the next State.
            while ( State != AppState.Exit ) {
                switch ( State ) {
                    case AppState.Start:
                        startForm.ShowDialog();
                        break;
                    case AppState.ConnectSettings:
                        // The list is emptied each time the connection page opens, so servers from
                        // an earlier connection are not carried over into a new check.
                        ServerNameList?.Clear();
                        connectSettingsForm.ShowDialog();
                        break;
                    case AppState.SelectServers:
                        selectServersForm.ServerList = ServerNameList;
                        selectServersForm.ShowDialog();
                        break;
                    case AppState.SetupEnded:
                        setupEndedForm.ShowDialog();
                        break;
                    case AppState.Exporting:
                        exportProgressForm.ShowDialog();
                        break;
                    case AppState.Finish:
                        finishForm.ShowDialog();
                        break;
                    case AppState.Exit:
                        break;
                    default:
                        // Reached only for a State value that none of the cases handle.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Jumps straight to Finish with the message and failure flag that the finish page can
        /// read. The calling form still has to close for the loop to move on.
        /// </summary>
        public static void Fail( string message ) {
            FailMessage = message;
            MainOperationFailed = true;
            State = AppState.Finish;
        }
    }
}
