/*
 * Provides the test harness. SampleDatabase creates a Firebird database in a fresh temp folder and
 * runs a script from Data/ on it, either all statements or only the table creations. Its Export
 * method then runs a converter on an open connection with a context that collects each saved
 * entity by type. ExportFixture does one export per fixture, between the Prepare and Cleanup
 * hooks, and drops the database afterwards. The Xml extensions walk the saved elements and flatten
 * them into strings that the tests compare.
 */
namespace DriverConverters.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using FirebirdSql.Data.FirebirdClient;
    using FirebirdSql.Data.Isql;
    using VersionConverter.Common;

    /// <summary>
    /// A fresh Firebird database built from one of the scripts under Data/, dropped on Dispose.
    /// </summary>
    public sealed class SampleDatabase : IDisposable
    {
        /// <summary>
        /// The folder is unique to each instance and is deleted recursively on Dispose along with
        /// the database file in it.
        /// </summary>
        private readonly string _folder;

        public string ConnectionString { get; }

        public SampleDatabase(string script, bool withRows)
        {
            // The "N" format gives 32 hex digits without hyphens, so fixtures running side by side
            // never share a folder or database file.
            _folder = Path.Combine(Path.GetTempPath(), "drvconv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            // The server runs as its own user and must be able to write the database file.
            if (Path.DirectorySeparatorChar == '/')
                Process.Start("chmod", "0777 " + _folder).WaitForExit();

            // Server settings come from environment variables with local defaults. WIN1251 lets
            // the Cyrillic text in the scripts round-trip. Pooling is off, so a closed connection
            // really detaches and does not hold the database open against DropDatabase.
            ConnectionString = new FbConnectionStringBuilder
            {
                DataSource = Env("FB_HOST", "127.0.0.1"),
                Port = int.Parse(Env("FB_PORT", "3050")),
                UserID = Env("FB_USER", "SYSDBA"),
                Password = Env("FB_PASSWORD", "masterkey"),
                Database = Path.Combine(_folder, "sample.fdb"),
                Charset = "WIN1251",
                Pooling = false,
            }.ToString();
            // The empty database file must exist before the script's statements can run against
            // it.
            FbConnection.CreateDatabase(ConnectionString);

            var parsed = new FbScript(File.ReadAllText(DataFile(script)));
            parsed.Parse();
            using (var connection = new FbConnection(ConnectionString))
            {
                var batch = new FbBatchExecution(connection);
                // With withRows false, only CreateTable statements pass the filter, which gives
                // the empty tables that EmptyDatabaseTests relies on.
                foreach (var statement in parsed.Results.Where(s => withRows || s.StatementType == SqlStatementType.CreateTable))
                    batch.Statements.Add(statement);
                // true asks the batch to auto-commit, so the rows are visible to the separate
                // connection that Export opens later.
                batch.Execute(true);
            }
        }

        public static string DataFile(string name)
        {
            // Resolved against the test's base directory, not the current directory that the C2000
            // converter reads its config from.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        /// <summary>Runs the converter the way the version converter does, on an open connection.</summary>
        public bool Export(IDriverConverter converter, out Dictionary<EntityType, XElement> saved)
        {
            // Each export opens its own connection and closes it on return, so nothing stays
            // attached when Dispose drops the database.
            using (var connection = new FbConnection(ConnectionString))
            {
                connection.Open();
                var context = new TestExportContext(connection);
                var result = converter.ExportDriver(context);
                // saved is filled only after ExportDriver returns; if the converter throws, the
                // exception propagates and no result is returned.
                saved = context.Saved;
                return result;
            }
        }

        public void Dispose()
        {
            try
            {
                // The finally block still removes the folder when the drop fails, and the drop's
                // exception then propagates after the cleanup.
                FbConnection.DropDatabase(ConnectionString);
            }
            finally
            {
                Directory.Delete(_folder, true);
            }
        }

        private static string Env(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            // An empty value counts as unset and falls back to the default.
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// Log and progress calls are discarded. Saved entities go into a dictionary through Add,
        /// which throws ArgumentException if a converter saves the same entity type twice.
        /// </summary>
        private sealed class TestExportContext : IExportContext
        {
            public TestExportContext(FbConnection connection)
            {
                Connection = connection;
            }

            public Dictionary<EntityType, XElement> Saved { get; } = new Dictionary<EntityType, XElement>();

            public string DriverName => "test";

            public FbConnection Connection { get; }

            public void LogEvent(string message)
            {
            }

            public void ReportProgress(int percent)
            {
            }

            public void SaveEntity(EntityType type, XElement info)
            {
                Saved.Add(type, info);
            }
        }
    }

    /// <summary>
    /// One export of a sample database, shared by the tests of one converter.
    /// </summary>
    public abstract class ExportFixture
    {
        /// <summary>
        /// The database exists before Prepare runs. Cleanup runs in a finally block, so it also
        /// runs when the export throws, and only then is the database disposed.
        /// </summary>
        protected ExportFixture(string script, IDriverConverter converter)
        {
            using (var database = new SampleDatabase(script, true))
            {
                Prepare();
                try
                {
                    Result = database.Export(converter, out var saved);
                    Saved = saved;
                }
                finally
                {
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// Result and Saved are set once, by the constructor, and then shared read-only by every
        /// test of the fixture.
        /// </summary>
        public bool Result { get; }

        public Dictionary<EntityType, XElement> Saved { get; }

        protected virtual void Prepare()
        {
        }

        protected virtual void Cleanup()
        {
        }
    }

    internal static class Xml
    {
        /// <summary>The child device whose name attribute is the given one.</summary>
        public static XElement Device(this XElement parent, string name)
        {
            // Single throws InvalidOperationException when no child device, or more than one, has
            // that name.
            return parent.Elements("device").Single(d => (string)d.Attribute("name") == name);
        }

        public static string Attr(this XElement element, string name)
        {
            // A missing attribute yields null rather than throwing.
            return (string)element.Attribute(name);
        }

        /// <summary>
        /// Each deviceGroup as "owner:typeId:members", where an owner or member given by tempId is
        /// written tN and one given by old ASDN oN.
        /// </summary>
        public static string[] Groups(this XElement groupList)
        {
            // For example, a deviceGroup with ownerOldSdn 402653952, typeId 2 and one member with
            // tempId 4 becomes "o402653952:2:t4". Several members are joined with commas.
            return groupList.Elements("deviceGroup").Select(g =>
                Ref(g, "tempId", "ownerOldSdn") + ":" + g.Attr("typeId") + ":" +
                string.Join(",", g.Elements("member").Select(m => Ref(m, "tempId", "oldSdn")))).ToArray();
        }

        /// <summary>The name → value pairs of the params text kept in a device's Параметры.</summary>
        public static Dictionary<string, string> Params(this XElement device)
        {
            var text = device.Element("SpecificParams").Element("SpecificParams").Element("Параметры");
            // The Value of Параметры is XML text, parsed as its own document. A repeated param
            // name makes ToDictionary throw ArgumentException.
            return XDocument.Parse(text.Value).Root.Elements("param")
                .ToDictionary(p => (string)p.Element("name"), p => (string)p.Element("value"));
        }

        /// <summary>Each code pair of a devType's list as "oldCode>newCode".</summary>
        public static string[] Codes(this XElement devTypeList, int id, string list)
        {
            // The id is compared as a string, so it must be written in the plain decimal form that
            // int.ToString gives.
            return devTypeList.Elements("devType").Single(t => t.Attr("id") == id.ToString())
                .Element(list).Elements().Select(c => c.Attr("oldCode") + ">" + c.Attr("newCode")).ToArray();
        }

        private static string Ref(XElement e, string tempId, string oldSdn)
        {
            // A tempId wins when present; otherwise the oldSdn is used, and a node with neither
            // yields a bare "o".
            return e.Attribute(tempId) != null ? "t" + e.Attr(tempId) : "o" + e.Attr(oldSdn);
        }
    }
}
