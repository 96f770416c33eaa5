using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using Xunit;

// The wizard keeps its state in static members (Program, Exporter, FireBirdConnectionPart).
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace TorvoLin.Tests {
    /// <summary>
    /// A fresh Firebird database built from the scripts in Data/, dropped on Dispose. Server
    /// settings come from FB_HOST, FB_PORT, FB_USER and FB_PASSWORD.
    /// </summary>
    internal sealed class TestDatabase : IDisposable {
        public static readonly string Host = Env( "FB_HOST", "127.0.0.1" );
        public static readonly ushort Port = ushort.Parse( Env( "FB_PORT", "3050" ) );
        public static readonly string User = Env( "FB_USER", "SYSDBA" );
        public static readonly string Password = Env( "FB_PASSWORD", "masterkey" );

        private static string Env( string name, string defaultValue ) {
            var value = Environment.GetEnvironmentVariable( name );
            return string.IsNullOrEmpty( value ) ? defaultValue : value;
        }

        private readonly string _folder;

        public string File { get; }

        private string ConnectionString => new FbConnectionStringBuilder {
            DataSource = Host, Port = Port, Database = File, UserID = User, Password = Password,
            Charset = "WIN1251", Dialect = 3, Pooling = false
        }.ToString();

        /// <summary>
        /// Runs the sample script and then the given scripts of Data/.
        /// </summary>
        public TestDatabase( params string[] extraScripts ) {
            _folder = NewTempFolder( "torvolin-db-" );
            File = Path.Combine( _folder, "sample.fdb" );
            FbConnection.CreateDatabase( ConnectionString, 8192, false, true );

            using ( var connection = new FbConnection( ConnectionString ) ) {
                connection.Open();
                foreach ( var name in new[] { "torvolin_sample.sql" }.Concat( extraScripts ) ) {
                    var script = new FbScript( System.IO.File.ReadAllText(
                        Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data", name ) ) );
                    script.Parse();
                    var batch = new FbBatchExecution( connection );
                    batch.AppendSqlStatements( script );
                    batch.Execute( true );
                }
            }
        }

        public void Execute( string sql ) {
            using ( var connection = new FbConnection( ConnectionString ) ) {
                connection.Open();
                using ( var cmd = connection.CreateCommand() ) {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A new folder the Firebird server (another user) can write to.
        /// </summary>
        public static string NewTempFolder( string prefix ) {
            var folder = Path.Combine( Path.GetTempPath(), prefix + Guid.NewGuid().ToString( "N" ) );
            Directory.CreateDirectory( folder );
            if ( Environment.OSVersion.Platform == PlatformID.Unix ) {
                Process.Start( "chmod", "0777 " + folder ).WaitForExit();
            }
            return folder;
        }

        public void Dispose() {
            FireBirdConnectionPart.Connection?.Dispose();
            FbConnection.ClearAllPools();
            FbConnection.DropDatabase( ConnectionString );
            Directory.Delete( _folder, true );
        }
    }

    internal static class Ui {
        /// <summary>
        /// Runs the action on a new STA thread, as the wizard's forms expect, and rethrows what it
        /// throws. A form left waiting (a dialog that never closes) fails the test after a minute.
        /// </summary>
        public static void Run( Action action ) {
            Exception error = null;
            var thread = new Thread( () => {
                try {
                    action();
                }
                catch ( Exception ex ) {
                    error = ex;
                }
            } );
            thread.SetApartmentState( ApartmentState.STA );
            thread.IsBackground = true;
            thread.Start();

            Assert.True( thread.Join( TimeSpan.FromMinutes( 1 ) ), "The form did not close within a minute." );
            if ( error != null ) throw new AggregateException( error );
        }
    }
}
