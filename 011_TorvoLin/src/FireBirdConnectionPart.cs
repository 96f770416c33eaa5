/*
 * Holds the one connection to the old system's Firebird database that the checks and the export
 * use. SetConnectionParams opens a new connection (and so checks the parameters) and keeps it.
 */
using FirebirdSql.Data.FirebirdClient;

namespace TorvoLin {
    public static class FireBirdConnectionPart {
        private const string UserName = "SYSDBA";
        private const string Charset = "WIN1251";
        private const int Dialect = 3;

        /// <summary>
        /// The open connection of the last successful SetConnectionParams, or null.
        /// </summary>
        public static FbConnection Connection { get; private set; }

        /// <summary>
        /// Opens a connection with the given parameters; throws when it cannot be opened, and then
        /// no connection is kept.
        /// </summary>
        public static void SetConnectionParams( string password, string databaseFile, string server, ushort port ) {
            var builder = new FbConnectionStringBuilder {
                DataSource = server,
                Port = port,
                Database = databaseFile,
                UserID = UserName,
                Password = password,
                Charset = Charset,
                Dialect = Dialect
            };

            Connection?.Dispose();
            Connection = null;

            var connection = new FbConnection( builder.ConnectionString );
            try {
                connection.Open();
            }
            catch {
                connection.Dispose();
                throw;
            }

            Connection = connection;
        }
    }
}
