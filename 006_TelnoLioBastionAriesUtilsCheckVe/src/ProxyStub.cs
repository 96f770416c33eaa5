/*
 * Checks the .ddt driver files under the Drivers folder against the driver rows in PostgreSQL and
 * reports the outcome as an exit code. DoTheStaff parses the switches, fills
 * ConnectionPart.ConnectionSource, opens one connection and loads the existing drivers. It then
 * picks UpdateDrivers when rows exist or InsertDrivers when none do. Both walk the files in order
 * and give each insert or upgrade its own transaction, so a failed file is logged, counted in the
 * shared errorCount and skipped while later files still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities;
using Npgsql;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml  {
    internal static class ProxyStub
    {
        /// <summary>
        /// Search pattern for driver description files, matched in every subfolder of Drivers.
        /// </summary>
        private const string DriverInfoFileExtension = "*.ddt";

        /// <summary>
        /// Optional entropy for DPAPI; the --ccs value only decrypts if the same Windows user
        /// protected it with these same bytes.
        /// </summary>
        private static readonly byte[] NotAKey = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

        /// <summary>
        /// True when any argument starts with --switchName, ignoring case; matching is by prefix,
        /// so --DebugModeX also counts.
        /// </summary>
        private static bool FindSwitch(IEnumerable<string> args, string switchName) {
            return args.Count(x => x.StartsWith($"--{switchName}", StringComparison.OrdinalIgnoreCase)) != 0;
        }
        
        /// <summary>
        /// Takes the first argument starting with --switchName and returns the text after a
        /// following '='. For --port=5432 the value is 5432, while --port alone, or --port 5432
        /// given as two arguments, yields false and an empty value.
        /// </summary>
        private static bool FindSwitchValue(IEnumerable<string> args, string switchName, out string switchValue) {
            var keyValue = args.FirstOrDefault(x => x.StartsWith($"--{switchName}", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(keyValue)) {
                keyValue = keyValue.Remove(0, $"--{switchName}".Length);
                if (keyValue.StartsWith(@"=")) {
                    switchValue = keyValue.Remove(0, 1);
                    return true;
                }
            }

            switchValue = "";
            return false;
        }

        /// <summary>
        /// Builds the connection settings either from --ccs, a Base64 DPAPI blob holding a full
        /// connection string, or from the user, password, dataBase, host and port switches. When
        /// --ccs is present the separate switches are never read, even if decrypting fails. Every
        /// failure is logged and returned as false with a null builder.
        /// </summary>
        private static bool ParseConnectionParams(string[] args, out NpgsqlConnectionStringBuilder connectionSource)
        {
            try
            {
                if (FindSwitchValue(args, "ccs", out var keyValue))
                {
                    // Malformed Base64 throws here, outside the inner try, and is handled by the
                    // outer catch.
                    var encData = Convert.FromBase64String(keyValue);
                    try
                    {
                        var unprotectedData = ProtectedData.Unprotect(encData, NotAKey, DataProtectionScope.CurrentUser);
                        connectionSource = new NpgsqlConnectionStringBuilder(Encoding.UTF8.GetString(unprotectedData));
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning("Can't get DB connection params: " + ex.Message);
                        connectionSource = null;
                        return false;
                    }
                }

                // Each missing switch, or a non-numeric port, throws so the outer catch logs which
                // one was at fault.
                if (!FindSwitchValue(args, "user", out var userName))
                {
                    throw new Exception("can't find \"user\" in arguments list");
                }

                if (!FindSwitchValue(args, "password", out var password))
                {
                    throw new Exception("can't find \"password\" in arguments list");
                }

                if (!FindSwitchValue(args, "dataBase", out var database))
                {
                    throw new Exception("can't find \"dataBase\" in arguments list");
                }

                if (!FindSwitchValue(args, "host", out var host))
                {
                    throw new Exception("can't find \"host\" in arguments list");
                }

                if (!FindSwitchValue(args, "port", out var portStr))
                {
                    throw new Exception("can't find \"port\" in arguments list");
                }

                if (!int.TryParse(portStr, out var port))
                {
                    throw new Exception("wrong format in \"port\" argument");
                }

                connectionSource = new NpgsqlConnectionStringBuilder
                {
                    Username = userName,
                    Password = password,
                    Database = database,
                    Host = host,
                    Port = port
                };

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Can't get DB connection params: " + ex.Message);
                connectionSource = null;
                return false;
            }
        }
       
        /// <summary>
        /// Entry point called inside the worker domain. Returns -1 before any database work when
        /// the connection settings, the Drivers folder or the connection are missing, and 0 when
        /// the folder holds no .ddt files.
        /// </summary>
        public static int DoTheStaff(string[] args)
        {
            if (FindSwitch(args, "DebugMode")) {
                System.Diagnostics.Debugger.Launch();
            }

            // Writes the settings straight into the ConnectionPart.ConnectionSource field before
            // GetConnection is called below.
            if (!ParseConnectionParams(args, out ConnectionPart.ConnectionSource))
            {
                return -1;
            }

            var exitCode = 0;
            var errorCount = 0;
            
            var driversPath = Path.Combine(Directory.GetCurrentDirectory(), "Drivers");
            if (!Directory.Exists(driversPath))
            {
                Logger.LogInfo("Checking drivers versions failed: directory " + driversPath+ " not found");
                return -1;
            }
           
            var driverUpdateFiles = Directory.EnumerateFiles(driversPath, DriverInfoFileExtension, SearchOption.AllDirectories).ToList();
            if (driverUpdateFiles.Count == 0)
            {
                Logger.LogInfo("Checking drivers versions completed: no driver version files found");
                return  exitCode;
            }

            // One connection serves every file and is disposed when the block ends, early returns
            // included.
            using (var conn = ConnectionPart.GetConnection())
            {
                if (conn == null)
                {
                    Logger.LogInfo("Checking drivers versions failed: can't connect to DB");
                    return -1;
                }
                
                var driverList = Driver.Load(conn);
                if (!driverList.Item1)
                {
                    Logger.LogInfo("Checking drivers versions failed: error during loading drivers from DB");
                    return -1;
                }

                // With no existing rows every file is inserted without comparison; otherwise each
                // file is matched against the loaded list.
                if (driverList.Item2 != null && driverList.Item2.Count > 0)
                {
                    exitCode = UpdateDrivers(conn, driverList.Item2, driverUpdateFiles, ref errorCount);
                }
                else
                {
                    exitCode = InsertDrivers(conn, driverUpdateFiles, ref errorCount);
                }
            }

            // Errors only downgrade a run that changed nothing: two commits plus one parse failure
            // still return 1, while zero commits plus one failure return -1.
            if (exitCode == 0 && errorCount > 0)
            {
                exitCode = -1;
            }
            
            Logger.LogInfo($"Checking drivers versions is completed, exit code: {exitCode}, error count: {errorCount}");
            return exitCode;
        }

        /// <summary>
        /// Returns 1 once any insert or upgrade commits, else 0; failures only raise errorCount.
        /// driverList is the snapshot loaded before the loop, so a driver inserted from one file is
        /// not seen when a later file has the same key.
        /// </summary>
        private static int UpdateDrivers(NpgsqlConnection conn, List<Driver> driverList, IEnumerable<string> driverUpdateFiles, ref int errorCount)
        {
            var exitCode = 0;
            var updater = new DriverInfoUpdater();
            var driverKeyComparer = new DriverKeyComparer();
            foreach (var driverUpdateFile in driverUpdateFiles)
            {
                Driver newDriver;
                try
                {
                    var newDriverXml = XElement.Load(driverUpdateFile);
                    newDriver = Driver.GetFromXml(newDriverXml);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"Error during parsing XML file {driverUpdateFile}: ");
                    errorCount++;
                    continue;
                }
                
                Logger.LogInfo($"Detect Driver {newDriver.Name} Id: {newDriver.Id}, Version: {newDriver.Version}");

                // Matching uses DriverKeyComparer equality and takes the first hit, so only one
                // stored row is ever compared.
                var driver = driverList.Where(x => driverKeyComparer.Equals(x, newDriver)).FirstOrDefault();
                if (driver != null)
                {
                    // Versions compare component by component, so 1.2.10 beats 1.2.9; an equal or
                    // older file is skipped without further logging, one that is not a version is
                    // logged and counted like an unreadable file.
                    Version newVersion, oldVersion;
                    if (!Version.TryParse(newDriver.Version, out newVersion) || !Version.TryParse(driver.Version, out oldVersion))
                    {
                        Logger.LogError($"Driver {newDriver.Name} Id: {newDriver.Id}: version {newDriver.Version} or installed version {driver.Version} is not a version");
                        errorCount++;
                        continue;
                    }
                    if (newVersion.CompareTo(oldVersion) <= 0)
                    {
                        continue;
                    }

                    Logger.LogInfo($"Updating Driver {newDriver.Name} Id: {newDriver.Id}, from version {driver.Version} to {newDriver.Version}");
                    // Each driver gets its own transaction, so a failure rolls back only that
                    // driver's changes and the loop moves on.
                    var transaction = conn.BeginTransaction();
                    try
                    {
                        updater.UpdateDriver(conn, driver, newDriver);
                        transaction.Commit();
                        exitCode = 1;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        Logger.LogException(ex, "Error during updating driver: ");
                        errorCount++;
                    }
                }
                else
                {
                    var transaction = conn.BeginTransaction();
                    try
                    {
                        Logger.LogInfo($"Inserting Driver {newDriver.Name} Id: {newDriver.Id}, Version: {newDriver.Version}");
                        newDriver.Insert(conn);
                        transaction.Commit();
                        exitCode = 1;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        Logger.LogException(ex, "Error during inserting driver: ");
                        errorCount++;
                    }
                }
            }

            return exitCode;
        }

        /// <summary>
        /// Used when the database holds no drivers: every parsed file is inserted in its own
        /// transaction, returning 1 if any commit succeeds and 0 otherwise.
        /// </summary>
        private static int InsertDrivers(NpgsqlConnection conn, IEnumerable<string> driverUpdateFiles, ref int errorCount)
        {
            var exitCode = 0;

            foreach (var driverUpdateFile in driverUpdateFiles)
            {
                Driver newDriver;
                try
                {
                    // An unreadable or malformed file is logged, counted and skipped before any
                    // transaction starts.
                    var newDriverXml = XElement.Load(driverUpdateFile);
                    newDriver = Driver.GetFromXml(newDriverXml);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"Error during parsing XML file {driverUpdateFile}: ");
                    errorCount++;
                    continue;
                }

                var transaction = conn.BeginTransaction();
                try
                {
                    Logger.LogInfo($"Detect Driver {newDriver.Name} Id: {newDriver.Id}, Version: {newDriver.Version}");
                    Logger.LogInfo($"Inserting Driver {newDriver.Name} Id: {newDriver.Id}, Version: {newDriver.Version}");
                    newDriver.Insert(conn);
                    transaction.Commit();
                    exitCode = 1;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Logger.LogException(ex, "Error during inserting driver : ");
                    errorCount++;
                }
            }

            return exitCode;
        }

    }
}
