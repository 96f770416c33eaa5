/*
 * Exports a driver's settings by first registering a driver DLL with RegAsm. It then runs an
 * external converter on the Firebird database, using credentials taken from the connection string,
 * and loads the settings XML that this produces. The bytes of DomConverted.stg are embedded as
 * base64 in that XML's Config element, and the driver list is saved along with a fixed table that
 * remaps message and action codes per device type. Convert later works from DomConverted.stg: it
 * writes old-to-new SDN pairs to text files and runs ChangeSDN.exe on a temporary copy of the stg.
 * The result is embedded in the supplied parameters. Both methods exchange data only through files
 * in the entry assembly's directory, and Convert returns null while DomConverted.stg is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace VersionConverter.Driver.Domination
{
    public class DominationConverter : IDriverConverter, ISpecificParamsSdnConverter
    {
        /// <summary>
        ///     ИД старого драйвера
        /// </summary>
        private const int OldDriverId = 0x42000000;

        /// <summary>
        ///     ИД нового драйвера
        /// </summary>
        public const int DriverId = 0x70000000;

        /// <summary>
        ///     Путь до настроек драйвера
        /// </summary>
        string SettingsPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        private static class SqlSelectDrivers
        {
            public const string QueryText =
                "select SOCKETPORT, DEVICENAME, DEVICEPORTNO from DEVICES where DRIVERNO = @pDriverId";

            public const int Socket = 0;
            public const int Name = 1;
            public const int Port = 2;

            public const string ParamDriverId = "pDriverId";
        }

        /// <summary>
        /// Returns false without any side effect when DominSrv.stg is missing. It also returns
        /// false when the converter gives no usable output. Otherwise it saves two entities through
        /// the context and reports progress at 5, 90 and 100.
        /// </summary>
        public bool ExportDriver(IExportContext context)
        {

            if (!File.Exists(Path.Combine(SettingsPath, "DominSrv.stg")))
            {
                return false;
            }

            context.LogEvent("Export started");
            context.ReportProgress(5);

            // Builds the Firebird-style "host:path" target for the converter, for example
            // "localhost" and "C:\db\base.fdb" give "localhost:C:\db\base.fdb".
            string connectionInfo = context.Connection.DataSource + ":" + context.Connection.Database;
            string User;
            string Password;

            try
            {
                // Takes the text after "User=" in the connection string up to the first character
                // outside the allowed set, such as ';'; an '=' inside the value stays in it. When
                // there is no match, Value is empty, Split gives one element, and [1] throws, which
                // selects the default.
                User = Regex.Match(context.Connection.ConnectionString, @"User=([а-яА-Я\w\s!@#$%^&*()\-=+?\/\\:\.<>,]*)").Value.Split(new[] { '=' }, 2)[1];
            }
            catch
            {
                User = "APP_ADMIN";
            }

            try
            {
                Password = Regex.Match(context.Connection.ConnectionString, @"Password=([а-яА-Я\w\s!@#$%^&*()\-=+?\/\\:\.<>,]*)").Value.Split(new[] { '=' }, 2)[1];
            }
            catch
            {
                Password = "<password>";
            }

            Process RegDll = new Process();

            // The RegAsm path comes from the "RegAsmPath" app setting in this assembly's own
            // config file. When that key is absent, the path in the code is used.
            RegDll.StartInfo.FileName = System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(DominationConverter).Assembly.Location).AppSettings.Settings["RegAsmPath"]?.Value ?? "C:\\Windows\\Microsoft.NET\\Framework\\v4.0.30319\\RegAsm.exe";
            RegDll.StartInfo.Arguments = QuoteArgument(Path.Combine(SettingsPath, "DvrDomination.dll")) + " /codebase";
            RegDll.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            RegDll.Start();
            // Registration must finish before the converter starts, because the converter runs
            // only after this wait; RegAsm's exit code is not checked.
            RegDll.WaitForExit();
            RegDll.Dispose();

            // выполняем преобразование
            Process convertProcess = new Process();
            convertProcess.StartInfo.FileName = Path.Combine(SettingsPath, "DomKSVintoDomination.exe");
            // Each argument goes through QuoteArgument, so spaces, quotes or trailing backslashes
            // in the user name, password or path reach the converter as single, intact arguments.
            convertProcess.StartInfo.Arguments = QuoteArgument(User) + " " + QuoteArgument(Password) + " " + QuoteArgument(connectionInfo);
            convertProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            convertProcess.Start();
            convertProcess.WaitForExit();
            int exitCode = convertProcess.ExitCode;
            convertProcess.Dispose();

            // Export stops only when the converter exits with a negative code and no settings XML
            // exists. In every other case the XML file is loaded, including one left from an
            // earlier run.
            if (exitCode < 0 && !File.Exists(Path.Combine(SettingsPath, "DominationSettings.xml")))
            {
                return false;
            }

            System.Xml.Linq.XDocument settings = XDocument.Load(Path.Combine(SettingsPath, "DominationSettings.xml"));

            // Takes the first Config element at any depth. Its content is replaced below rather
            // than appended to.
            System.Xml.Linq.XElement configSettingsElement = settings.Descendants("Config").FirstOrDefault();

            // загружаем stg драйвера в base64
            byte[] DominConverted = File.ReadAllBytes(Path.Combine(SettingsPath, "DomConverted.stg"));
            // Assigning Value replaces all child content of Config with the base64 text of the
            // converted stg.
            configSettingsElement.Value = System.Convert.ToBase64String(DominConverted);

            context.ReportProgress(90);

            // добавляем в основную конфигурацию
            context.SaveEntity(EntityType.DriverList, settings.Element("driverList"));
            // Each devType below carries the device type id as "id", with a list of oldCode to
            // newCode pairs for messages and, for two types, actions.
            System.Xml.Linq.XElement typeGroup = new System.Xml.Linq.XElement("devTypeList");


            System.Xml.Linq.XElement DominationDevType1 = new System.Xml.Linq.XElement("devType",
                new System.Xml.Linq.XAttribute("id", 0)
                );
            System.Xml.Linq.XElement DominationMessageList1 = new System.Xml.Linq.XElement("messageList");
            DominationMessageList1.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 6), new System.Xml.Linq.XAttribute("newCode", 10)));
            DominationMessageList1.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 7), new System.Xml.Linq.XAttribute("newCode", 12)));
            DominationMessageList1.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 8), new System.Xml.Linq.XAttribute("newCode", 11)));

            DominationDevType1.Add(DominationMessageList1);
            typeGroup.Add(DominationDevType1);

            System.Xml.Linq.XElement DominationDevType2 = new System.Xml.Linq.XElement("devType",
              new System.Xml.Linq.XAttribute("id", 1)
              );
            System.Xml.Linq.XElement DominationMessageList2 = new System.Xml.Linq.XElement("messageList");
            DominationMessageList2.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 11), new System.Xml.Linq.XAttribute("newCode", 1)));
            DominationMessageList2.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 12), new System.Xml.Linq.XAttribute("newCode", 2)));
            DominationMessageList2.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 13), new System.Xml.Linq.XAttribute("newCode", 3)));
            DominationDevType2.Add(DominationMessageList2);
            
            System.Xml.Linq.XElement DominationActionList2 = new System.Xml.Linq.XElement("actionList");
            DominationActionList2.Add(new System.Xml.Linq.XElement("action", new XAttribute("oldCode", 50), new System.Xml.Linq.XAttribute("newCode", 86)));
            DominationActionList2.Add(new System.Xml.Linq.XElement("action", new XAttribute("oldCode", 43), new System.Xml.Linq.XAttribute("newCode", -1)));
            DominationActionList2.Add(new System.Xml.Linq.XElement("action", new XAttribute("oldCode", 44), new System.Xml.Linq.XAttribute("newCode", -1)));
            DominationActionList2.Add(new System.Xml.Linq.XElement("action", new XAttribute("oldCode", 46), new System.Xml.Linq.XAttribute("newCode", -1)));
            DominationActionList2.Add(new System.Xml.Linq.XElement("action", new XAttribute("oldCode", 47), new System.Xml.Linq.XAttribute("newCode", -1)));
            DominationDevType2.Add(DominationActionList2);
            typeGroup.Add(DominationDevType2);

            System.Xml.Linq.XElement DominationDevType3 = new System.Xml.Linq.XElement("devType",
             new System.Xml.Linq.XAttribute("id", 26)
             );
            System.Xml.Linq.XElement DominationMessageList3 = new System.Xml.Linq.XElement("messageList");
            DominationMessageList3.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 1), new System.Xml.Linq.XAttribute("newCode", 3)));
            DominationMessageList3.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 2), new System.Xml.Linq.XAttribute("newCode", 5)));
            DominationMessageList3.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 3), new System.Xml.Linq.XAttribute("newCode", 4)));
            DominationMessageList3.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 4), new System.Xml.Linq.XAttribute("newCode", 6)));
            DominationMessageList3.Add(new System.Xml.Linq.XElement("message", new XAttribute("oldCode", 5), new System.Xml.Linq.XAttribute("newCode", 2)));
            DominationDevType3.Add(DominationMessageList3);

            System.Xml.Linq.XElement DominationActionList3 = new System.Xml.Linq.XElement("actionList");
            DominationActionList3.Add(new System.Xml.Linq.XElement("action", new XAttribute("oldCode", 82), new System.Xml.Linq.XAttribute("newCode", 89)));
            DominationDevType3.Add(DominationActionList3);
            typeGroup.Add(DominationDevType3);

            // The three device types are saved as one devTypeList entity after the driver list.
            context.SaveEntity(EntityType.DevTypeList, typeGroup);
            
            context.LogEvent("Export ended");
            context.ReportProgress(100);
            return true;

        }

        /// <summary>
        /// Rewrites SDN references inside the stored driver settings and returns the same
        /// specificParams instance, modified in place. The two dictionaries are merged into one
        /// pair of parallel files for ChangeSDN.exe.
        /// </summary>
        public XElement Convert(XElement specificParams, Dictionary<int, int> oldSdnNewSdnDictionary, Dictionary<int, int> tempIdNewSdnDictionary)
        {
            if (!File.Exists(Path.Combine(SettingsPath, "DomConverted.stg")))
            {
                return null;
            }

            // The two files are written in step, so line n of DominOldSdn.txt and line n of
            // DominNewSdn.txt always form one pair; both files are overwritten on each call.
            using (StreamWriter oldWriter = new StreamWriter(Path.Combine(SettingsPath, "DominOldSdn.txt")))
                using (StreamWriter newWriter = new StreamWriter(Path.Combine(SettingsPath, "DominNewSdn.txt")))
            {
                    foreach (KeyValuePair<int, int> kvp in oldSdnNewSdnDictionary)
                {
                        oldWriter.WriteLine(kvp.Key);
                        newWriter.WriteLine(kvp.Value);
                }
                foreach (KeyValuePair<int, int> kvp in tempIdNewSdnDictionary)
                {
                        // Temporary ids are written negated. For example, a temp id 5 mapping to
                        // SDN 300 gives "-5" in the old file and "300" in the new file.
                        oldWriter.WriteLine(-kvp.Key);
                        newWriter.WriteLine(kvp.Value);
                    }
                }

                // меняем SDN
                File.Copy(Path.Combine(SettingsPath, "DomConverted.stg"), Path.Combine(SettingsPath, "tmpDomConverted.stg"), true);
                    Process changeStgProcess = new Process
                    {
                        StartInfo =
                        {
                            FileName = Path.Combine(SettingsPath, "ChangeSDN.exe"),
                            WorkingDirectory = SettingsPath,
                            Arguments = "\"tmpDomConverted.stg\" \"DominOldSdn.txt\" \"DominNewSdn.txt\"",
                            WindowStyle = ProcessWindowStyle.Minimized
                        }
                    };
                    changeStgProcess.Start();
                    changeStgProcess.WaitForExit();
                    // ChangeSDN's exit code is not read, so whatever the copy holds after it ends
                    // is embedded.
                    changeStgProcess.Dispose();

            System.Xml.Linq.XElement configSettingsElement = specificParams.Descendants("Config").FirstOrDefault();

            // загружаем stg драйвера в base64
            byte[] DominConverted = File.ReadAllBytes(Path.Combine(SettingsPath, "tmpDomConverted.stg"));
            configSettingsElement.Value = System.Convert.ToBase64String(DominConverted);
            // A failure to delete the temporary copy is ignored; the next call overwrites it
            // anyway.
            try
            {
                File.Delete(Path.Combine(SettingsPath, "tmpDomConverted.stg"));
            }
            catch { }

            return specificParams;
        }

        /// <summary>
        /// Wraps a value in double quotes under the Windows argument-parsing rules. A run of
        /// backslashes before a quote is doubled and gets one more backslash to escape the quote. A
        /// run before any other character is kept as it is. For example, a\"b becomes "a\\\"b",
        /// C:\dir\ becomes "C:\dir\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    // Backslashes are only counted here, because how many to emit depends on the
                    // character that follows them.
                    continue;
                }
                if (ch == '"')
                    builder.Append('\\', backslashes * 2 + 1);
                else
                    builder.Append('\\', backslashes);
                builder.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote added next is not read as
            // escaped.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}
