/*
 * Every test runs the CheckVersionAppXml executable and then checks the result. xUnit builds a new
 * instance of the class for each test, so each test gets its own database and working folder,
 * which Dispose removes afterwards. Run passes the connection switches, RunWith first copies one
 * data set's driver files into the folder, and Rows turns each row of a query into fields joined
 * by "|" for comparison. The tests expect exit code 1 after a run that changes drivers, 0 when
 * nothing changes and -1 on any failure. DriverXmlTests only round-trips XML elements of the
 * driver classes and needs no database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Npgsql;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities;
using Xunit;

namespace CheckVersionAppXml.Tests
{
    /// <summary>
    /// Starts the built CheckVersionAppXml.exe (under Mono on Linux) in a temporary working folder
    /// holding Drivers/, against a fresh PostgreSQL database made from the part's schema.sql and
    /// Data/seed.sql, then checks the exit code and the tables.
    /// </summary>
    public sealed class CheckVersionAppXmlTests : IDisposable
    {
        /// <summary>
        /// The executable, schema.sql and the Data folder are all read from the test output folder.
        /// </summary>
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Each setting comes from an environment variable with a local default; Port stays a
        /// string because it is passed as switch text, and ConnString parses it, so a non-numeric
        /// PG_PORT throws FormatException there.
        /// </summary>
        private static readonly string Host = Env("PG_HOST", "127.0.0.1");
        private static readonly string Port = Env("PG_PORT", "5432");
        private static readonly string User = Env("PG_USER", "postgres");
        private static readonly string Password = Env("PG_PASSWORD", "postgres");

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name is "cv006_" plus 32
        /// characters, 38 in all, which stays under PostgreSQL's 63-character identifier limit.
        /// </summary>
        private readonly string _dbName = "cv006_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// A second Guid, so the folder name does not match the database name.
        /// </summary>
        private readonly string _workDir = Path.Combine(Path.GetTempPath(), "cv006_" + Guid.NewGuid().ToString("N"));

        public CheckVersionAppXmlTests()
        {
            // CREATE DATABASE runs on the "postgres" database because the new one does not exist
            // yet; the schema has to be loaded before the seed, whose inserts need its tables.
            Exec(ConnString("postgres"), $"CREATE DATABASE \"{_dbName}\"");
            Exec(ConnString(_dbName), File.ReadAllText(Path.Combine(BaseDir, "schema.sql")));
            Exec(ConnString(_dbName), File.ReadAllText(Path.Combine(BaseDir, "Data", "seed.sql")));
            // Only the empty folder is made here; Drivers appears only through CopyDrivers, which
            // NoDriversFolder_ExitMinus1 depends on.
            Directory.CreateDirectory(_workDir);
        }

        public void Dispose()
        {
            // Pooled connections left open by Rows would keep the database in use, so they are
            // closed first, and WITH (FORCE) drops it even if other sessions are still connected.
            NpgsqlConnection.ClearAllPools();
            Exec(ConnString("postgres"), $"DROP DATABASE IF EXISTS \"{_dbName}\" WITH (FORCE)");
            if (Directory.Exists(_workDir)) Directory.Delete(_workDir, true);
        }

        [Fact]
        public void EmptyDatabase_InsertsEveryDriver_Exit1()
        {
            Assert.Equal(1, RunWith("v1"));

            Assert.Equal(new[] { "100|Alpha|1.0", "200|Beta|2.0" }, Rows("select driver_type_id, name, version from driver.driver_types order by 1"));
            Assert.Equal(new[] { "1|Panels", "2|Readers" }, Rows("select group_type_id, name from driver.group_types where driver_type_id = 100 order by 1"));
            // Rows uses Convert.ToString, so a NULL column shows as an empty field (the trailing
            // "|" in "Door opened|3|") and a boolean shows as True or False.
            Assert.Equal(new[] { "100|10|1|Door opened|3|", "100|10|2|Access granted|-1|True", "100|11|1|Reader offline|-1|", "200|20|7|Alarm|-1|" },
                Rows("select driver_type_id, device_type_id, code, text, new_state, pass_direction from driver.message_types order by 1, 2, 3"));
            Assert.Equal(new[] { "10|5|Seconds|1|1|60|4", "10|6|||||", "11|1|||||" },
                Rows("select device_type_id, code, parameter_name, parameter_type, parameter_min_value, parameter_max_value, image_index from driver.action_types order by 1, 2"));
            Assert.Equal(new[] { "5|0|Open|0|True", "6|1|Lock|0|False" },
                Rows("select action_code, menu_order, caption, verify_type, default_action from driver.device_menu where device_type_id = 10 order by 2"));
            Assert.Equal(new[] { "1|Access|100" }, Rows("select internal_id, name, driver_type_id from staff.profile_types"));
            Assert.Equal(new[] { "Staff|True|1" }, Rows("select p.name, p.predifined, s.setid from staff.profiles p join staff.profile_pass_sets s using (staff_profile_id)"));
            // Set 1 takes visible passes of type 1 with card status 0..2: pass 3 is blocked (5), pass 4 is of type 2.
            Assert.Equal(new[] { "Staff|1", "Staff|2" }, Rows("select p.name, pp.pass_id from staff.profile_passes pp join staff.profiles p using (staff_profile_id) order by 2"));
        }

        [Fact]
        public void SameFilesAgain_ChangeNothing_Exit0()
        {
            Assert.Equal(1, RunWith("v1"));
            // Snapshot holds the whole text of every row in the nine tables, so a change to any
            // column makes the final comparison fail.
            var before = Snapshot();

            Assert.Equal(0, RunWith("v1"));

            Assert.Equal(before, Snapshot());
        }

        [Fact]
        public void NewerVersion_UpgradesDriver_Exit1()
        {
            Assert.Equal(1, RunWith("v1"));

            // CopyDrivers empties Drivers first, so this run sees only the v11 files.
            Assert.Equal(1, RunWith("v11"));

            Assert.Equal(new[] { "100|1.1", "200|2.0" }, Rows("select driver_type_id, version from driver.driver_types order by 1"));
            Assert.Equal(new[] { "Door forced open" }, Rows("select text from driver.message_types where driver_type_id = 100 and device_type_id = 10 and code = 1"));
            Assert.Equal(new[] { "5|Open door||||" }, Rows("select code, name, parameter_name, parameter_type, parameter_min_value, parameter_max_value from driver.action_types where device_type_id = 10 and code = 5"));
            // After v1, device type 11 had a message row and an action row; all three counts of 0
            // show that the upgrade leaves none of its rows.
            Assert.Equal(new[] { "0|0|0" }, Rows("select (select count(*) from driver.message_types where device_type_id = 11), (select count(*) from driver.action_types where device_type_id = 11), (select count(*) from driver.device_menu where device_type_id = 11)"));
            Assert.Equal(new[] { "2" }, Rows("select count(*) from driver.device_menu where device_type_id = 10"));
            Assert.Equal(new[] { "Guests|True|2", "Staff|True|1" }, Rows("select p.name, p.predifined, s.setid from staff.profiles p join staff.profile_pass_sets s using (staff_profile_id) order by 1"));
            // The kept profile's new description updates its row in place.
            Assert.Equal(new[] { "Guests|Guest access", "Staff|Staff and contractors" }, Rows("select name, description from staff.profiles order by 1"));
            // Pass 4, the type-2 pass that set 1 leaves out, goes to Guests, whose set is 2.
            Assert.Equal(new[] { "Guests|4" }, Rows("select p.name, pp.pass_id from staff.profile_passes pp join staff.profiles p using (staff_profile_id) where p.name = 'Guests'"));
        }

        [Fact]
        public void MalformedFiles_CommitNothing_ExitMinus1()
        {
            // alpha.ddt parses but repeats a message code, so its insert fails after the driver row;
            // beta.ddt is cut short and does not parse.
            Assert.Equal(-1, RunWith("bad"));

            // Both counts are zero even though alpha's driver row was inserted before its failure,
            // so the test needs every write of the run rolled back together.
            Assert.Equal(new[] { "0|0" }, Rows("select (select count(*) from driver.driver_types), (select count(*) from driver.message_types)"));
        }

        [Fact]
        public void ProtectedConnectionString_Connects_Exit1()
        {
            CopyDrivers("v1");
            // DPAPI with CurrentUser scope binds the blob to the account that runs the tests, so
            // the executable has to run as that same user and use the same entropy to recover the
            // connection string; Base64 turns the bytes into switch text.
            var blob = ProtectedData.Protect(Encoding.UTF8.GetBytes(ConnString(_dbName)), Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER"), DataProtectionScope.CurrentUser);

            Assert.Equal(1, Run("--ccs=" + Convert.ToBase64String(blob)));

            Assert.Equal(new[] { "2" }, Rows("select count(*) from driver.driver_types"));
        }

        [Fact]
        public void MissingSwitch_ExitMinus1()
        {
            CopyDrivers("v1");

            // The database exists and Drivers is filled, but --port is left out, so the -1 and the
            // empty table come from the missing switch and not from the connection.
            Assert.Equal(-1, Run($"--user={User}", $"--password={Password}", $"--dataBase={_dbName}", $"--host={Host}"));

            Assert.Equal(new[] { "0" }, Rows("select count(*) from driver.driver_types"));
        }

        [Fact]
        public void UnknownDatabase_ExitMinus1()
        {
            CopyDrivers("v1");

            // The "_missing" suffix names a database that does not exist, so the connection fails.
            Assert.Equal(-1, Run($"--user={User}", $"--password={Password}", $"--dataBase={_dbName}_missing", $"--host={Host}", $"--port={Port}"));
        }

        [Fact]
        public void NoDriversFolder_ExitMinus1()
        {
            // CopyDrivers is never called, so the working folder has no Drivers folder.
            Assert.Equal(-1, Run($"--user={User}", $"--password={Password}", $"--dataBase={_dbName}", $"--host={Host}", $"--port={Port}"));
        }

        private int RunWith(string dataSet)
        {
            CopyDrivers(dataSet);
            return Run($"--user={User}", $"--password={Password}", $"--dataBase={_dbName}", $"--host={Host}", $"--port={Port}");
        }

        private void CopyDrivers(string dataSet)
        {
            // Deleting Drivers before each copy keeps a later data set from mixing with the files
            // of an earlier one; only *.ddt files are copied.
            var drivers = Path.Combine(_workDir, "Drivers");
            if (Directory.Exists(drivers)) Directory.Delete(drivers, true);
            Directory.CreateDirectory(drivers);
            foreach (var file in Directory.GetFiles(Path.Combine(BaseDir, "Data", dataSet), "*.ddt"))
                File.Copy(file, Path.Combine(drivers, Path.GetFileName(file)));
        }

        /// <summary>
        /// Runs the exe as a user would, from the working folder; exit code -1 comes back as 255 on
        /// Linux, so the code is read as a signed byte.
        /// </summary>
        private int Run(params string[] args)
        {
            var exe = Path.Combine(BaseDir, "CheckVersionAppXml.exe");
            // When the test host runs on Mono, the executable is started through the mono command
            // with its path as the first argument; otherwise it is started directly.
            var onMono = Type.GetType("Mono.Runtime") != null;
            // Each switch is wrapped in double quotes, so a value with spaces reaches the
            // executable as one argument.
            var argLine = string.Join(" ", args.Select(a => "\"" + a + "\""));
            var psi = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + argLine : argLine)
            {
                WorkingDirectory = _workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(psi))
            {
                // Stderr is read asynchronously while stdout is read to its end; reading both
                // synchronously could hang if the process fills one pipe while the test is blocked
                // on the other.
                var stderr = process.StandardError.ReadToEndAsync();
                var stdout = process.StandardOutput.ReadToEnd();
                // 120000 ms is a two-minute limit; on a timeout the assertion fails and shows
                // whatever stdout was read.
                Assert.True(process.WaitForExit(120000), "CheckVersionAppXml did not finish: " + stdout);
                Console.WriteLine(stdout + stderr.Result);
                // On Linux an exit of -1 arrives as 255, and (sbyte)255 is -1; on Windows ExitCode
                // is already -1, and casting it gives -1 again.
                return unchecked((sbyte)process.ExitCode);
            }
        }

        private List<string> Snapshot()
        {
            var tables = new[] { "driver.driver_types", "driver.group_types", "driver.message_types", "driver.action_types", "driver.device_menu",
                "staff.profile_types", "staff.profiles", "staff.profile_pass_sets", "staff.profile_passes" };
            // x::text renders the whole row as one record text; ordering by it makes the list
            // independent of physical row order, and the table name at the front keeps equal rows
            // from different tables apart.
            return tables.SelectMany(t => Rows($"select '{t}', x::text from {t} x order by 2")).ToList();
        }

        /// <summary>
        /// Each call opens its own connection to the test database, and every row becomes a single
        /// string.
        /// </summary>
        private List<string> Rows(string sql)
        {
            var result = new List<string>();
            using (var conn = new NpgsqlConnection(ConnString(_dbName)))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                }
            }
            return result;
        }

        private static void Exec(string connString, string sql)
        {
            using (var conn = new NpgsqlConnection(connString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the database name changes between calls: "postgres" for creating and dropping,
        /// _dbName for everything else.
        /// </summary>
        private static string ConnString(string database) =>
            new NpgsqlConnectionStringBuilder { Host = Host, Port = int.Parse(Port), Username = User, Password = Password, Database = database }.ConnectionString;

        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    /// <summary>
    /// The XML round-trip tests run without the database and without the executable.
    /// </summary>
    public class DriverXmlTests
    {
        [Fact]
        public void ActionsAndMenuItemsWrittenWithDefaultsReadBackTheSame()
        {
            foreach (var xml in new[] { "<action code='5' name='Open' executeInMainThread='true' executeOnServer='false'/>", "<action code='6' name='Lock' isScenarioAction='false'/>" })
            {
                var action = DeviceAction.GetFromXml(XElement.Parse(xml));
                // An action read from attributes, written with ToXml(true) and read back, has to
                // keep its three flags, including those the source XML left out.
                var back = DeviceAction.GetFromXml(action.ToXml(true));
                Assert.Equal(new[] { action.IsScenarioAction, action.ExecuteInMainThread, action.ExecuteOnServer },
                    new[] { back.IsScenarioAction, back.ExecuteInMainThread, back.ExecuteOnServer });
            }

            // A menu item whose XML has no lineBefore or default attributes still reads back as
            // false for both after a write and a second read.
            var item = DeviceMenu.GetFromXml(DeviceMenu.GetFromXml(XElement.Parse("<menuItem actionCode='5' caption='Open'/>"), 0).ToXml(true), 0);
            Assert.False(item.LineBefore);
            Assert.False(item.IsDefaultAction);
        }
    }
}
