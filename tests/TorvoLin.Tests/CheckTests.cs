/*
 * Runs the wait dialog's database checks against sample databases that each test breaks in one
 * way, and checks how the dialog reports the failure. Each test builds its database, alters or
 * extends it, runs the dialog to completion through RunChecks, and then reads the form's result
 * properties (CheckFailed, ErrorMessage, ShowCardErrorDialog) after it has closed.
 */
using System.IO;
using Xunit;

namespace TorvoLin.Tests {
    /// <summary>
    /// The database checks as the wait dialog runs them; the good case is in WizardTests.
    /// </summary>
    public class CheckTests {
        /// <summary>
        /// Builds and shows the dialog on an STA thread through Ui.Run, which blocks until
        /// ShowDialog returns, so the form is returned only after its checks have finished and its
        /// result properties can be read.
        /// </summary>
        private static WaitForm RunChecks( string databaseFile ) {
            // Declared outside the lambda so that the form created on the UI thread is still
            // reachable after Ui.Run returns.
            WaitForm form = null;
            Ui.Run( () => {
                form = new WaitForm();
                form.SetConnectionParams( TestDatabase.Password, databaseFile, TestDatabase.Host, TestDatabase.Port );
                form.ShowDialog();
            } );
            return form;
        }

        [Fact]
        public void WrongVersionFailsNamingBothVersions() {
            using ( var database = new TestDatabase() ) {
                database.Execute( "update BCONSTS set CONST_VALUE = '1.7.4.00' where CONST_NAME = 'DB_VERSION'" );

                var form = RunChecks( database.File );

                Assert.True( form.CheckFailed );
                Assert.Contains( "требуется 1.7.5.07, версия базы данных 1.7.4.00", form.ErrorMessage );
            }
        }

        [Fact]
        public void DuplicateCardFailsAndWritesTheCardsToTheLog() {
            // The extra script is run after the sample script, so the sample data plus the
            // duplicate cards is what gets checked.
            using ( var database = new TestDatabase( "torvolin_card_duplicate.sql" ) ) {
                var form = RunChecks( database.File );

                Assert.True( form.CheckFailed );
                Assert.True( form.ShowCardErrorDialog );
                // Besides failing, the check is expected to write the card number and the ids of
                // both duplicate cards to the card log file.
                Assert.Contains( "Номер карты 66540: карты с идентификаторами 4, 5", File.ReadAllText( Logger.CardDuplicatesLogPath ) );
            }
        }

        [Fact]
        public void SqlErrorInTheCardCheckFailsWithTheErrorNotAsDuplicates() {
            using ( var database = new TestDatabase() ) {
                // Without the CARD table the duplicate query itself fails; the expected outcome is
                // the SQL error message, with no card dialog.
                database.Execute( "drop table CARD" );

                var form = RunChecks( database.File );

                Assert.True( form.CheckFailed );
                Assert.False( form.ShowCardErrorDialog );
                Assert.StartsWith( "При проверке дубликатов карт доступа произошла ошибка", form.ErrorMessage );
            }
        }

        [Fact]
        public void EmptyPasswordFailsNamingTheOperator() {
            using ( var database = new TestDatabase() ) {
                // Only operator 1 gets an empty password, so the message is expected to name that
                // operator and not the other one.
                database.Execute( "update OPERS set PWD = '' where OPERNO = 1" );

                var form = RunChecks( database.File );

                Assert.True( form.CheckFailed );
                Assert.Contains( "пустые пароли", form.ErrorMessage );
                Assert.Contains( "Администратор", form.ErrorMessage );
                Assert.DoesNotContain( "Система", form.ErrorMessage );
            }
        }

        [Fact]
        public void MissingDatabaseFailsWithTheConnectionError() {
            // No file is created at this path, so the connection itself fails before any check
            // runs.
            var form = RunChecks( Path.Combine( Path.GetTempPath(), "torvolin-missing.fdb" ) );

            Assert.True( form.CheckFailed );
            Assert.StartsWith( "При подключении к базе данных произошла ошибка", form.ErrorMessage );
        }
    }
}
