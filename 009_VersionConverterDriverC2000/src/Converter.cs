/*
 * Reads the configuration of the old C2000 driver from database tables and from one windows-1251
 * text file per driver, and turns it into six XML lists handed to the export context: drivers with
 * their device trees, device groups, event and action code tables, access-level groups, pass
 * records and device links. ExportDriver is the only public method and does the work; GetAddr,
 * GetDeviceNo, ConvertDevType and FillParams are helpers it calls per row. One counter hands out
 * tempIds that tie group members to tree nodes across all drivers. Nothing is saved until the end,
 * so an early false return saves none of the lists.
 */
namespace VersionConverter.Driver.C2000
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using FirebirdSql.Data.FirebirdClient;
    using VersionConverter.Common;

    /// <summary>
    /// Converter for the C2000 driver, reached through IDriverConverter. It keeps no fields, only
    /// constants, so each ExportDriver call starts from empty XML roots and counters held as
    /// locals, and repeated calls share no ids or progress.
    /// </summary>
    public class Converter : IDriverConverter
    {
        /// <summary>
        /// Driver number matched against devices.driverno. Both constants carry the same value;
        /// this one is spliced into the SQL text of ExportDriver's count and driver queries, while
        /// DriverId is bound as a parameter in CheckIfDriversExists. Changing one without the other
        /// makes the existence check and the export look at different rows.
        /// </summary>
        private const int OldDriverID = 0x18000000;
        public const int DriverId = 0x18000000;

        /// <summary>
        /// Holds one row of the device-type table read from a driver's text file. ExportDriver
        /// builds a fresh list of these for each driver, and FillParams finds an entry by comparing
        /// Type with the output of ConvertDevType, so Type must use the converted numbering, not
        /// the raw database type.
        /// </summary>
        public class TConfigType
        {
            /// <summary>
            /// First number on the table line; matched by FillParams against the converted type
            /// number.
            /// </summary>
            public int Type;
            /// <summary>
            /// Second number on the line, written out as the visible param named Число шлейфов.
            /// </summary>
            public int Inputs;
            /// <summary>
            /// Third number on the line, written out as the visible param named Число реле.
            /// </summary>
            public int Outputs;
            /// <summary>
            /// Text after the line's first double quote, without the line's last character; written
            /// as the visible param Тип прибора. Empty when the line has no quote.
            /// </summary>
            public string Desc;
        }
		
        /// <summary>
        /// Device type for hidden list containers (devices, zones, relays, partitions and groups).
        /// </summary>
        private const byte ListDevType = 0x2B;

        /// <summary>
        /// Получить номер прибора в приборе из адреса устройства
        /// </summary>
        /// <param name="ASDN">Адрес устройства</param>
        /// <returns></returns>
        private int GetDeviceNo(int ASDN)
        {
            // Keeps the low 16 bits of the address and drops the rest. For 0x12345678 the result
            // is 0x5678; GetAddr masks further from there.
            return ASDN & 0xFFFF;
        }

        /// <summary>
        /// Получить номер устройства из адреса устройства
        /// </summary>
        /// <param name="ASDN">Адрес устройства</param>
        /// <param name="ADevType">Тип устройства</param>
        /// <returns></returns>
        private int GetAddr(int ASDN, int ADevType)
        {
            // Starts at 0, which is also the result for types 7, 11 and 12 and for any type not
            // listed, so those subdevices get address 0 in the export.
            int result = 0;
            // Each case picks a bit field of the low 16 bits. With input 0x12345678, GetDeviceNo
            // gives 0x5678: types 5 and 27 take bits 8 to 14, giving 0x56 = 86; types 6, 8, 9, 14
            // and 15 take the low byte, 0x78 = 120; type 13 keeps 15 bits, 0x5678 = 22136.
            switch (ADevType)
            {
                case 5:
                    result = (GetDeviceNo(ASDN) >> 8) & 0x7F;
                    break;
                case 6:
                    result = GetDeviceNo(ASDN) & 0xFF;
                    break;
                case 7:
                    break;
                case 8:
                    result = GetDeviceNo(ASDN) & 0xFF;
                    break;
                case 9:
                    result = GetDeviceNo(ASDN) & 0xFF;
                    break;
                case 10:
                    result = GetDeviceNo(ASDN) & 0xFF;
                    // A low byte of 161 to 168 is shifted down by 160, so 0xA3 (163) becomes 3;
                    // 160 and 169 fall outside the strict bounds and stay as they are. Both
                    // operands of & are bool here, so both comparisons are evaluated, with the
                    // same result as &&.
                    if ((result > 160) & (result < 169))
                    {
                        result -= 160;
                    }
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 13:
                    result = GetDeviceNo(ASDN) & 0x7FFF;
                    break;
                case 14:
                    result = GetDeviceNo(ASDN) & 0xFF;
                    break;
                case 15:
                    result = GetDeviceNo(ASDN) & 0xFF;
                    break;
                case 27:
                    result = (GetDeviceNo(ASDN) >> 8) & 0x7F;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Конвертер типов приборов C2000
        /// </summary>
        /// <param name="AOldDevType">Тип прибора в C2000</param>
        /// <returns></returns>
        private static int ConvertDevType(int AOldDevType)
        {
            // Maps the type number read from c2000_devices.devicetype to the numbering used in the
            // driver file's type table and in the exported params. Any value not listed, including
            // 0 and negatives, maps to 0, for which FillParams finds a config entry only if the
            // file lists type 0.
            int result = 0;
            switch (AOldDevType)
            {
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 3;
                    break;
                case 4:
                    result = 4;
                    break;
                case 5:
                    result = 11;
                    break;
                case 6:
                    result = 9;
                    break;
                // Both 7 and 11 map to 250, the number FillParams takes as the console type;
                // ExportDriver writes the same 250 for the console node it adds when no such
                // device was found.
                case 7:
                    result = 250;
                    break;
                case 8:
                    result = 7;
                    break;
                case 9:
                    result = 10;
                    break;
                case 10:
                    result = 14;
                    break;
                case 11:
                    result = 250;
                    break;
                case 12:
                    result = 15;
                    break;
                case 13:
                    result = 26;
                    break;
                case 14:
                    result = 34;
                    break;
                case 15:
                    result = 31;
                    break;
                case 16:
                    result = 13;
                    break;
                // Several old types share a result: 1 and 18 both give 1, and 9 and 17 both give
                // 10.
                case 17:
                    result = 10;
                    break;
                case 18:
                    result = 1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Добавление конфигурации прибора к параметрам
        /// </summary>
        /// <param name="ANode">Параметры</param>
        /// <param name="AConfigList">Конфигурация</param>
        /// <param name="AC2000DevType">Тип прибора в C2000</param>
        /// <param name="AIsPultExists">Пульт существует в конфигурации</param>
        /// <returns>Параметры</returns>
        private XElement FillParams(XElement ANode, List<TConfigType> AConfigList, int AC2000DevType, ref bool AIsPultExists)
        {
            // Converts first, because both the console check and the config lookup use the
            // converted number.
            var devType = ConvertDevType(AC2000DevType);

            // The flag is only ever set here, never cleared: once one device of the driver maps to
            // 250 it stays true for the rest of that driver's devices, and ExportDriver then skips
            // adding its own console node.
            if (!AIsPultExists)
            {
                AIsPultExists = devType == 250;
            }

            // List.Find returns the first entry with that Type, or null when none matches; if the
            // file lists a type twice, the later line is never used.
            var configItem = AConfigList.Find(x => x.Type == devType);

            // The converted type number is always written, hidden, even when it is 0 because the
            // old type was not in ConvertDevType's table.
            ANode.Add(new XElement("param",
                new XElement("name", "Номер типа прибора"),
                new XElement("value", devType),
                new XElement("visible", "False")));

            // Fixed value 1 under the name Тип устройства; the zone, relay, partition and
            // partition-group params in ExportDriver write 3, 4, 5 and 6 under the same name.
            ANode.Add(new XElement("param",
                new XElement("name", "Тип устройства"),
                new XElement("value", 1),
                new XElement("visible", "False")));

            // With a match, the table line supplies the visible type name and the two counts; no
            // counts are written otherwise.
            if (configItem != null)
            {
                ANode.Add(new XElement("param",
                    new XElement("name", "Тип прибора"),
                    new XElement("value", configItem.Desc),
                    new XElement("visible", "True")));

                ANode.Add(new XElement("param",
                    new XElement("name", "Число шлейфов"),
                    new XElement("value", configItem.Inputs),
                    new XElement("visible", "True")));

                ANode.Add(new XElement("param",
                    new XElement("name", "Число реле"),
                    new XElement("value", configItem.Outputs),
                    new XElement("visible", "True")));
            }
            else
            {
                // Without a match the visible type name is the console string whatever the
                // converted number was, so a device whose type is missing from the file's table,
                // including 0 for unmapped types, is labeled the same way as a real console.
                ANode.Add(new XElement("param",
                    new XElement("name", "Тип прибора"),
                    new XElement("value", "Пульт С2000/С2000М"),
                    new XElement("visible", "True")));
            }

            // Returns the same element it was given, now with its params appended; the caller's
            // reassignment points at the same object.
            return ANode;
        }

        /// <summary>
        /// Проверяет наличие драйверов С2000 в конфигурации
        /// </summary>
        /// <param name="AContext"></param>
        /// <returns></returns>
        private static bool CheckIfDriversExists(IExportContext AContext)
        {
            // Counts devices rows with this driver number, bound as a parameter. ExportDriver
            // calls this first and returns false at once when it fails, before logging anything or
            // reading any file.
            using (var command = AContext.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = "SELECT count(*) " +
                                       "FROM devices " +
                                       "WHERE driverno=@DriverID";
                command.Parameters.Add("DriverID", DriverId);
                using (var reader = command.ExecuteReader())
                {
                    // A missing row and a zero count both give false; Read must run before
                    // GetInt32 can access the column.
                    return reader.Read() && reader.GetInt32(0) != 0;
                }
            }
        }

        /// <summary>
        /// Экспортирует конфигурацию драйвера
        /// </summary>
        /// <param name="Context">Контекст экспорта</param>
        public bool ExportDriver(IExportContext Context)
        {
            // With no devices rows for the driver the export ends with false, and nothing is
            // logged or saved.
            if (!CheckIfDriversExists(Context))
            {
                return false;
            }

            // Progress grows by 10 / driverCount at six points per driver, with integer division.
            // With one driver each step adds 10 and the drivers finish at 60; with three drivers
            // each adds 3, totaling 54; with more than ten drivers each adds 0. The fixed values
            // 70, 80, 90 and 100 set later take over either way.
            int progress = 0;
            // Starts at 1 and is replaced by the count query below; it is used only as the divisor
            // of the progress steps.
            int driverCount = 1;
            // Shared across all drivers, so tempIds are unique in the whole export. Each use is
            // ++entityCounter, and the node and the group member pointing to it read the same
            // value. For the first driver: driver node 1, settings node 2, device list 3, then two
            // per device for its zone and relay lists (4 and 5 for the first device), then the
            // partition list and the partition-group list.
            int entityCounter = 0;

            Context.LogEvent("Экспорт начат");

            // Six roots collect the output of all drivers and reach SaveEntity only at the end of
            // the method.
            var driversXml = new XElement("driverList");

            var groupsXml = new XElement("deviceGroupList");
            var opsGroupXml = new XElement("opsGroupList");
            var devicesXml = new XElement("deviceLinkList");
            using (var command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // Counts the same rows as CheckIfDriversExists, this time with the number written
                // into the SQL text; the count only sets the progress step.
                command.CommandText = "SELECT count(*) " +
                                      "FROM devices " +
                                      "WHERE driverno=" + OldDriverID;
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return false;
                    }

                    // The count query yields a single row, so driverCount ends as the number of
                    // devices rows for this driver.
                    while (reader.Read())
                    {
                        driverCount = reader.GetInt32(0);
                    }
                }
            }

            using (var command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // One row per driver: devices rows of this driver joined to c2000_drvopt on port
                // and socket. socketport becomes the socket id, devicename the driver name and
                // file base name, and deviceportno the COM port number used by every later
                // per-driver query.
                command.CommandText = "SELECT d.socketport, d.devicename, d.deviceportno " +
                                      "FROM devices d, c2000_drvopt o " +
                                      "WHERE d.driverno=" + OldDriverID + " " +
                                      "AND d.deviceportno=o.portno " +
                                      "AND d.socketport=o.socketno";
                using (var reader = command.ExecuteReader())
                {
                    // No joined driver row ends the export with false; none of the lists are
                    // saved.
                    if (!reader.HasRows)
                    {
                        return false;
                    }

                    // driverId starts at 1 and follows row order; it becomes the driver's id
                    // attribute and the driverId of its access-level groups.
                    int driverId = 1;
                    // The increment sits in the for header, so a row skipped with continue still
                    // uses up an id and the next driver gets the following number.
                    for (; reader.Read(); driverId++)
                    {
                        int port = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        int comPort = reader.GetInt32(2);

                        // The file name is the driver name plus .txt with no folder, so
                        // File.Exists and the reads below resolve it against the process's current
                        // directory.
                        string driverPath = name + ".txt";
                        // A driver without its file is logged and skipped; the export goes on with
                        // the next driver instead of failing.
                        if (!File.Exists(driverPath))
                        {
                            Context.LogEvent("Драйвер не экспортирован: не найден файл конфигурации '" + name + ".txt'");
                            continue;
                        }

                        Context.LogEvent("Добавление драйвера " + name);

                        // Reset per driver; FillParams sets it when any of this driver's devices
                        // converts to the console type 250.
                        bool isPultExists = false;

                        // The driver node takes the next tempId, which is kept in driverTempId so
                        // the driver-level groups below can name it as owner after the counter has
                        // moved on.
                        var driverXml = new XElement("driver",
                           new XAttribute("name", name),
                           new XAttribute("socketId", port),
                           new XAttribute("id", driverId),
                           new XAttribute("tempId", ++entityCounter));

                        var driverTempId = entityCounter;

                        // Name and address come from the same number, so port 3 gives name COM3
                        // and address 3.
                        driverXml.Add(new XElement("comPort",
                           new XAttribute("name", string.Format("COM{0}", comPort)),
                           new XAttribute("address", comPort)));

                        // First of six progress steps for this driver; the step size comes from
                        // driverCount as traced at progress above.
                        progress += (10 / driverCount);
                        Context.ReportProgress(progress);

                        // Hidden settings node at address 0 with its own tempId; the driver's file
                        // travels inside it. The group added next links it to the driver with
                        // typeId 12.
                        var deviceOXml = new XElement("device",
                                    new XAttribute("address", 0),
                                    new XAttribute("name", "Настройки"),
                                    new XAttribute("visible", false),
                                    new XAttribute("devType", 0x1A),
                                    new XAttribute("tempId", ++entityCounter));

                        // Groups owned by a driver name the owner by tempId; groups owned by a
                        // device, added further down, name it by ownerOldSdn instead.
                        groupsXml.Add(new XElement("deviceGroup",
                            new XAttribute("tempId", driverTempId),
                            new XAttribute("typeId", 12),
                            new XElement("member", new XAttribute("tempId", entityCounter))));

                        var settingsSpecificParams = new XElement("SpecificParams");
                        // Two nested SpecificParams elements wrap the values; baudrate and
                        // cardtype are fixed strings, each tagged with its type name.
                        var settingsSpecificParams2 = new XElement("SpecificParams");
                        settingsSpecificParams2.Add(new XElement("baudrate", "9600",
                           new XAttribute("type", "Int32")));
                        settingsSpecificParams2.Add(new XElement("cardtype", "0",
                           new XAttribute("type", "Int32")));

                        // The whole driver file is embedded as one string. The file is read as
                        // windows-1251, the code page of the old system, to keep its Cyrillic
                        // names.
                        settingsSpecificParams2.Add(new XElement("config", File.ReadAllText(driverPath, Encoding.GetEncoding(1251)),
                           new XAttribute("type", "String")));
                        settingsSpecificParams.Add(settingsSpecificParams2);
                        deviceOXml.Add(settingsSpecificParams);

                        driverXml.Add(deviceOXml);

                        // Filled from the file's type table and used only by FillParams for this
                        // driver's devices.
                        List<TConfigType> configList = new List<TConfigType>();

                        // The file is read a second time, now as lines, with the same windows-1251
                        // encoding as the embedded copy.
                        string[] lines = File.ReadAllLines(driverPath, Encoding.GetEncoding(1251));
                        // The table is taken from fixed line indexes 8 to 41, the ninth to the
                        // forty-second line, at most 34 entries. The file needs at least nine
                        // lines, or lines[8] throws; if every line up to the end of a shorter file
                        // is a table line, lines[i] throws past the end.
                        for (int i = 8; i <= 41; i++)
                        {
                            // Stops at the first line of 11 characters or fewer, or whose first 11
                            // characters are not Тип_прибора (itself 11 characters long); lines
                            // after that point are never read, even if they match.
                            if (lines[i].Length <= 11 || !(lines[i].Remove(11) == "Тип_прибора")) break;
                            // The first three numbers on the line are taken as type, inputs and
                            // outputs, in that order. A line with fewer than three numbers throws
                            // when numbers[1] or numbers[2] is read.
                            MatchCollection matches = Regex.Matches(lines[i], @"\d+");
                            // Every run of digits is collected, including digits inside the quoted
                            // name, but only the first three are used.
                            List<int> numbers = new List<int>();
                            foreach (var match in matches)
                            {
                                numbers.Add(Convert.ToInt32(match.ToString()));
                            }
                            string desc = "";
                            // Finds the first double quote; desc is everything after it except the
                            // last character of the line. For a line ending in "ABC" with the
                            // closing quote last, the substring starts after the opening quote and
                            // has length 3, giving ABC.
                            for (int j = 0; j < lines[i].Length; j++)
                            {
                                if (lines[i][j] == '"')
                                {
                                    desc = lines[i].Substring(j + 1, lines[i].Length - j - 2);
                                    break;
                                }
                            }
                            var configType = new TConfigType()
                            {
                                Type = numbers[0],
                                Desc = desc,
                                Inputs = numbers[1],
                                Outputs = numbers[2],
                            };
                            configList.Add(configType);
                        }

                        // Second progress step, after the file is embedded and parsed.
                        progress += 10 / driverCount;
                        Context.ReportProgress(progress);

                        Context.LogEvent("Добавление приборов драйвера " + name);

                        // Hidden container for this driver's devices, with the next tempId; the
                        // group after it ties it to the driver with typeId 0.
                        var deviceListXml = new XElement("device",
                            new XAttribute("address", 0),
                            new XAttribute("name", "Приборы"),
                            new XAttribute("visible", false),
                            new XAttribute("devType", ListDevType),
                            new XAttribute("tempId", ++entityCounter));

                        groupsXml.Add(new XElement("deviceGroup",
                            new XAttribute("tempId", driverTempId),
                            new XAttribute("typeId", 0),
                            new XElement("member", new XAttribute("tempId", entityCounter))));

                        using (var devicesCommand = Context.Connection.CreateCommand())
                        {
                            devicesCommand.CommandType = System.Data.CommandType.Text;
                            // Devices of this driver: subdevid rows joined to c2000_devices by
                            // number, filtered by the driver's COM port and socket, in ascending
                            // number order. subdevicetype picks the address rule in GetAddr, while
                            // devicetype goes through ConvertDevType in FillParams.
                            devicesCommand.CommandText = "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype, p.version, p.devicetype " +
                                                          "FROM subdevid s, c2000_devices p " +
                                                          "WHERE s.subdeviceno=p.deviceno " +
                                                          "AND p.portno=@PortNo" +
                                                          " AND p.socketno=@SocketNo" +
                                                          " ORDER BY s.subdeviceno";
                            devicesCommand.Parameters.Add("PortNo", comPort);
                            devicesCommand.Parameters.Add("SocketNo", port);
                            using (var devicesReader = devicesCommand.ExecuteReader())
                            {
                                // A driver with no devices ends the whole export with false; lists
                                // built so far, including those of earlier drivers, are not saved.
                                if (!devicesReader.HasRows)
                                {
                                    return false;
                                }

                                while (devicesReader.Read())
                                {
                                    var oldSdn = devicesReader.GetInt32(0);
                                    // Trailing spaces are trimmed, and a name left empty becomes a
                                    // single space, so name attributes and the Описание param
                                    // never hold an empty string. Zones, relays, partitions and
                                    // partition groups below do the same.
                                    var devName = devicesReader.GetString(1).TrimEnd();
                                    if (devName == "") devName = " ";
                                    var visible = devicesReader.GetBoolean(2);
                                    var oldDevType = devicesReader.GetInt32(3);
                                    var version = devicesReader.GetString(4);
                                    var configDevType = devicesReader.GetInt32(5);

                                    // Inserts a dot before the last two characters when the
                                    // version has at least three. For "123": at i = 0 the
                                    // remaining length is 3, ++i makes i 1 and the dot goes in at
                                    // 1, giving "1.23"; the loop then steps to i = 2 where the
                                    // remaining length is 2, so nothing more is inserted. "1234"
                                    // becomes "12.34"; "12" stays as it is.
                                    for (var i = 0; i < version.Length; i++)
                                    {
                                        if (version.Length - i == 3)
                                        {
                                            version = version.Insert(++i, ".");
                                        }
                                    }

                                    // The address comes from the raw subdevice type, not the
                                    // converted one; for a type GetAddr does not list it is 0.
                                    var addr = GetAddr(oldSdn, oldDevType);

                                    // oldSdn keeps the old subdevice number so groups elsewhere
                                    // can refer to this device by it; devType is the raw
                                    // subdevicetype, not the ConvertDevType result.
                                    var devObj = new XElement("device",
                                        new XAttribute("oldSdn", oldSdn),
                                        new XAttribute("address", addr),
                                        new XAttribute("name", devName),
                                        new XAttribute("visible", visible),
                                        new XAttribute("devType", oldDevType));

                                    var devSpecificParams = new XElement("SpecificParams");
                                    var paramsSpecificParams = new XElement("SpecificParams");

                                    // The params are built as a document only to carry a
                                    // windows-1251 declaration, but the string form of Root leaves
                                    // the declaration out, so the same declaration text is
                                    // prepended by hand below.
                                    var paramsDocument = new XDocument();
                                    paramsDocument.Declaration = new XDeclaration("1.0", "windows-1251", "");
                                    var paramsParams = new XElement("params", "");
                                    // FillParams appends the type params first and may set
                                    // isPultExists; address, version and description follow in
                                    // that order.
                                    paramsParams = FillParams(paramsParams, configList, configDevType, ref isPultExists);
                                    paramsParams.Add(new XElement("param",
                                                new XElement("name", "Адрес"),
                                                new XElement("value", addr),
                                                new XElement("visible", "False")));
                                    paramsParams.Add(new XElement("param",
                                                new XElement("name", "Версия"),
                                                new XElement("value", version),
                                                new XElement("visible", "True")));
                                    paramsParams.Add(new XElement("param",
                                                new XElement("name", "Описание"),
                                                new XElement("value", devName),
                                                new XElement("visible", "False")));

                                    paramsDocument.Add(paramsParams);
                                    // The whole params block becomes a plain string value, the
                                    // declaration text plus Root.ToString(), so when the tree is
                                    // written out its markup is escaped as text rather than kept
                                    // as child elements.
                                    paramsSpecificParams.Add(new XElement("Параметры", "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + paramsDocument.Root,
                                       new XAttribute("type", "String")));
                                    devSpecificParams.Add(paramsSpecificParams);
                                    devObj.Add(devSpecificParams);

                                    Context.LogEvent("Добавление зон прибора " + devName + " драйвера " + name);

                                    // Each device gets a hidden zone container with its own
                                    // tempId, grouped under typeId 2.
                                    var zonesXml = new XElement("device",
                                        new XAttribute("address", 0),
                                        new XAttribute("name", "Зоны"),
                                        new XAttribute("visible", false),
                                        new XAttribute("devType", ListDevType),
                                        new XAttribute("tempId", ++entityCounter));

                                    // Device-level groups name the owner by the old subdevice
                                    // number rather than a tempId, since the device node has no
                                    // tempId of its own.
                                    groupsXml.Add(new XElement("deviceGroup",
                                        new XAttribute("ownerOldSdn", oldSdn),
                                        new XAttribute("typeId", 2),
                                        new XElement("member", new XAttribute("tempId", entityCounter))));

                                    using (var zonesCommand = Context.Connection.CreateCommand())
                                    {
                                        zonesCommand.CommandType = System.Data.CommandType.Text;
                                        // Zones of this device, through c2000_zones, in zone
                                        // number order.
                                        zonesCommand.CommandText = "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                                                      "FROM subdevid s, c2000_zones z " +
                                                                      "WHERE s.subdeviceno=z.zoneno " +
                                                                      "AND z.deviceno=@DeviceNo ORDER BY s.subdeviceno";
                                        zonesCommand.Parameters.Add("DeviceNo", oldSdn);
                                        using (var zonesReader = zonesCommand.ExecuteReader())
                                        {
                                            // A device with no zones ends the export with false;
                                            // the same holds for relays below, so every device of
                                            // every exported driver needs at least one zone and
                                            // one relay.
                                            if (!zonesReader.HasRows)
                                            {
                                                return false;
                                            }

                                            while (zonesReader.Read())
                                            {
                                                var zOldSdn = zonesReader.GetInt32(0);
                                                var zName = zonesReader.GetString(1).TrimEnd();
                                                if (zName == "") zName = " ";
                                                var zVisible = zonesReader.GetBoolean(2);
                                                var zOldDevType = zonesReader.GetInt32(3);
                                                // Old type 21 is treated as type 6 from here on, for
                                                // both the address rule (low byte) and the devType
                                                // written out; 0x12345678 with type 21 thus gets
                                                // address 0x78 = 120.
                                                if (zOldDevType == 21) zOldDevType = 6;
                                                var zAddr = GetAddr(zOldSdn, zOldDevType);

                                                // Zone nodes carry no tempId; the partition groups
                                                // built later find them by oldSdn.
                                                XElement zoneXml = new XElement("device",
                                                    new XAttribute("oldSdn", zOldSdn),
                                                    new XAttribute("address", zAddr),
                                                    new XAttribute("name", zName),
                                                    new XAttribute("visible", zVisible),
                                                    new XAttribute("devType", zOldDevType));

                                                var zonesSpecificParams = new XElement("SpecificParams");
                                                var zonesSpecificParams2 = new XElement("SpecificParams");
                                                var zonesSpecificParams3 = new XDocument();
                                                zonesSpecificParams3.Declaration = new XDeclaration("1.0", "windows-1251", "");
                                                var params2 = new XElement("params", "");
                                                params2.Add(new XElement("param",
                                                                    new XElement("name", "Адрес"),
                                                                    new XElement("value", zAddr),
                                                                    new XElement("visible", "False")));
                                                params2.Add(new XElement("param",
                                                                    new XElement("name", "Описание"),
                                                                    new XElement("value", zName),
                                                                    new XElement("visible", "False")));
                                                // Value 3 marks this params block as a zone.
                                                params2.Add(new XElement("param",
                                                                    new XElement("name", "Тип устройства"),
                                                                    new XElement("value", 3),
                                                                    new XElement("visible", "False")));
                                                zonesSpecificParams3.Add(params2);
                                                zonesSpecificParams2.Add(new XElement("Параметры", "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + zonesSpecificParams3.Root,
                                                    new XAttribute("type", "String")));
                                                zonesSpecificParams.Add(zonesSpecificParams2);
                                                zoneXml.Add(zonesSpecificParams);

                                                zonesXml.Add(zoneXml);
                                            }
                                        }
                                    }

                                    devObj.Add(zonesXml);

                                    Context.LogEvent("Добавление реле прибора " + devName + " драйвера " + name);

                                    var relaysXml = new XElement("device",
                                        new XAttribute("address", 0),
                                        new XAttribute("name", "Реле"),
                                        new XAttribute("visible", false),
                                        new XAttribute("devType", ListDevType),
                                        new XAttribute("tempId", ++entityCounter));

                                    groupsXml.Add(new XElement("deviceGroup",
                                        new XAttribute("ownerOldSdn", oldSdn),
                                        new XAttribute("typeId", 3),
                                        new XElement("member", new XAttribute("tempId", entityCounter))));

                                    // Relays of this device, through c2000_relays, in relay number
                                    // order; each relay node is built like a zone node apart from
                                    // the params kind.
                                    using (var relaysCommand = Context.Connection.CreateCommand())
                                    {
                                        relaysCommand.CommandType = System.Data.CommandType.Text;
                                        relaysCommand.CommandText = "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                                                    "FROM subdevid s, c2000_relays r " +
                                                                    "WHERE s.subdeviceno=r.relayno " +
                                                                        "AND r.deviceno=@DeviceNo ORDER BY s.subdeviceno";
                                        relaysCommand.Parameters.Add("DeviceNo", oldSdn);
                                        using (var relaysReader = relaysCommand.ExecuteReader())
                                        {
                                            if (!relaysReader.HasRows)
                                            {
                                                return false;
                                            }

                                            while (relaysReader.Read())
                                            {
                                                var rOldSdn = relaysReader.GetInt32(0);
                                                var rName = relaysReader.GetString(1).TrimEnd();
                                                if (rName == "") rName = " ";
                                                var rVisible = relaysReader.GetBoolean(2);
                                                var rOldDevType = relaysReader.GetInt32(3);

                                                // Unlike zones, no type is remapped: the raw relay
                                                // type goes straight to GetAddr and into devType.
                                                var rAddr = GetAddr(rOldSdn, rOldDevType);

                                                XElement relayXml = new XElement("device",
                                                    new XAttribute("oldSdn", rOldSdn),
                                                    new XAttribute("address", rAddr),
                                                    new XAttribute("name", rName),
                                                    new XAttribute("visible", rVisible),
                                                    new XAttribute("devType", rOldDevType));

                                                var relaysSpecificParams = new XElement("SpecificParams");
                                                var relaysSpecificParams2 = new XElement("SpecificParams");

                                                var relaysSpecificParams3 = new XDocument();
                                                relaysSpecificParams3.Declaration = new XDeclaration("1.0", "windows-1251", "");
                                                var rParams = new XElement("params", "");
                                                rParams.Add(new XElement("param",
                                                                    new XElement("name", "Адрес"),
                                                                    new XElement("value", rAddr),
                                                                    new XElement("visible", "False")));
                                                rParams.Add(new XElement("param",
                                                                    new XElement("name", "Описание"),
                                                                    new XElement("value", rName),
                                                                    new XElement("visible", "False")));
                                                // Value 4 marks this params block as a relay.
                                                rParams.Add(new XElement("param",
                                                                    new XElement("name", "Тип устройства"),
                                                                    new XElement("value", 4),
                                                                    new XElement("visible", "False")));

                                                relaysSpecificParams3.Add(rParams);
                                                relaysSpecificParams2.Add(new XElement("Параметры", "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + relaysSpecificParams3.Root,
                                                  new XAttribute("type", "String")));
                                                relaysSpecificParams.Add(relaysSpecificParams2);
                                                relayXml.Add(relaysSpecificParams);

                                                relaysXml.Add(relayXml);
                                            }
                                        }
                                    }

                                    devObj.Add(relaysXml);

                                    // The device node, with its params, zones and relays, joins
                                    // the driver's device list only after both child queries have
                                    // succeeded.
                                    deviceListXml.Add(devObj);
                                }

                                // Runs once per driver, after all its devices. If none of them
                                // converted to 250, a console node is added at address 127 with
                                // devType 5; its params repeat those FillParams writes for a
                                // console, with 250 as the type number.
                                if (!isPultExists)
                                {

                                    Context.LogEvent("Добавление пульта в драйвер " + name);

                                    var pultxml = new XElement("device",
                                        new XAttribute("address", 127),
                                        new XAttribute("name", "Пульт С2000/С2000М"),
                                        new XAttribute("visible", true),
                                        new XAttribute("devType", 5));

                                    var pultParams1 = new XElement("SpecificParams");
                                    var pultParams2 = new XElement("SpecificParams");

                                    var pultParams3 = new XDocument();
                                    pultParams3.Declaration = new XDeclaration("1.0", "windows-1251", "");
                                    var pultParams = new XElement("params", "");
                                    // The params element is attached to the document before it is
                                    // filled, and the later adds still show up because the
                                    // document holds that same element. As for the devices above,
                                    // the block is stored as text with the declaration prepended.
                                    pultParams3.Add(pultParams);
                                    pultParams.Add(new XElement("param",
                                                        new XElement("name", "Номер типа прибора"),
                                                        new XElement("value", 250),
                                                        new XElement("visible", "False")));
                                    pultParams.Add(new XElement("param",
                                                        new XElement("name", "Тип устройства"),
                                                        new XElement("value", 1),
                                                        new XElement("visible", "False")));
                                    pultParams.Add(new XElement("param",
                                                        new XElement("name", "Тип прибора"),
                                                        new XElement("value", "Пульт С2000/С2000М"),
                                                        new XElement("visible", "True")));
                                    pultParams.Add(new XElement("param",
                                                        new XElement("name", "Адрес"),
                                                        new XElement("value", 127),
                                                        new XElement("visible", "False")));
                                    pultParams.Add(new XElement("param",
                                                        new XElement("name", "Описание"),
                                                        new XElement("value", "Пульт С2000/С2000М"),
                                                        new XElement("visible", "False")));
                                    pultParams2.Add(new XElement("Параметры",
                                        "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + pultParams3.Root,
                                       new XAttribute("type", "String")));
                                    pultParams1.Add(pultParams2);
                                    pultxml.Add(pultParams1);

                                    // The console's zone and relay containers get no tempId and no
                                    // group, and stay empty.
                                    pultxml.Add(new XElement("device",
                                                    new XAttribute("address", 0),
                                                    new XAttribute("name", "Зоны"),
                                                    new XAttribute("visible", false),
                                                    new XAttribute("devType", ListDevType)));

                                    pultxml.Add(new XElement("device",
                                                    new XAttribute("address", 0),
                                                    new XAttribute("name", "Реле"),
                                                    new XAttribute("visible", false),
                                                    new XAttribute("devType", ListDevType)));

                                    deviceListXml.Add(pultxml);
                                }
                            }

                            // The device list is attached after the console step, so a console
                            // added there is the list's last device.
                            driverXml.Add(deviceListXml);

                            // Third progress step.
                            progress += (10 / driverCount);
                            Context.ReportProgress(progress);

                            Context.LogEvent("Добавление разделов драйвера " + name);

                            // Partitions container, grouped to the driver with typeId 4.
                            var partsOXml = new XElement("device",
                                new XAttribute("address", 0),
                                new XAttribute("name", "Разделы"),
                                new XAttribute("visible", false),
                                new XAttribute("devType", ListDevType),
                                new XAttribute("tempId", ++entityCounter));

                            groupsXml.Add(new XElement("deviceGroup",
                                new XAttribute("tempId", driverTempId),
                                new XAttribute("typeId", 4),
                                new XElement("member", new XAttribute("tempId", entityCounter))));

                            using (var partsCommand = Context.Connection.CreateCommand())
                            {
                                partsCommand.CommandType = System.Data.CommandType.Text;
                                // Partitions are subdevid rows of type 13 whose deviceno equals
                                // this driver's COM port number and whose socketport equals its
                                // socket. GetAddr keeps 15 bits for type 13, so 0x00018005 gives
                                // 0x8005 & 0x7FFF = 5.
                                partsCommand.CommandText = "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                                            "FROM subdevid s " +
                                                            "WHERE s.deviceno=@DeviceNo" +
                                                            " AND s.socketport=@SocketPort" +
                                                            " AND s.subdevicetype=13 " +
                                                            "ORDER BY s.subdeviceno";
                                partsCommand.Parameters.Add("DeviceNo", comPort);
                                partsCommand.Parameters.Add("SocketPort", port);
                                using (var partsReader = partsCommand.ExecuteReader())
                                {
                                    // No partitions for the driver ends the export with false, as
                                    // does an empty result for partition groups, access levels,
                                    // access-level members or links below.
                                    if (!partsReader.HasRows)
                                    {
                                        return false;
                                    }

                                    while (partsReader.Read())
                                    {
                                        var paOldSdn = partsReader.GetInt32(0);
                                        var paName = partsReader.GetString(1).TrimEnd();
                                        if (paName == "") paName = " ";
                                        var paVisible = partsReader.GetBoolean(2);
                                        var paOldDevType = partsReader.GetInt32(3);
                                        var paAddr = GetAddr(paOldSdn, paOldDevType);

                                        XElement partXml = new XElement("device",
                                            new XAttribute("oldSdn", paOldSdn),
                                            new XAttribute("address", paAddr),
                                            new XAttribute("name", paName),
                                            new XAttribute("visible", paVisible),
                                            new XAttribute("devType", paOldDevType));

                                        var partsSpecificParams = new XElement("SpecificParams");
                                        var partsSpecificParams2 = new XElement("SpecificParams");

                                        var partsSpecificParams3 = new XDocument();
                                        partsSpecificParams3.Declaration = new XDeclaration("1.0", "windows-1251", "");
                                        var params2 = new XElement("params", "");

                                        params2.Add(new XElement("param",
                                                            new XElement("name", "Адрес"),
                                                            new XElement("value", paAddr),
                                                            new XElement("visible", "False")));
                                        params2.Add(new XElement("param",
                                                            new XElement("name", "Описание"),
                                                            new XElement("value", paName),
                                                            new XElement("visible", "False")));
                                        // Value 5 marks this params block as a partition.
                                        params2.Add(new XElement("param",
                                                            new XElement("name", "Тип устройства"),
                                                            new XElement("value", 5),
                                                            new XElement("visible", "False")));
                                        partsSpecificParams3.Add(params2);
                                        partsSpecificParams2.Add(new XElement("Параметры", "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + partsSpecificParams3.Root,
                                            new XAttribute("type", "String")));
                                        partsSpecificParams.Add(partsSpecificParams2);
                                        partXml.Add(partsSpecificParams);

                                        partsOXml.Add(partXml);
                                    }
                                }
                            }

                            driverXml.Add(partsOXml);

                            // Fourth progress step.
                            progress += (10 / driverCount);
                            Context.ReportProgress(progress);

                            Context.LogEvent("Добавление групп разделов драйвера " + name);

                            // Partition-group container, grouped to the driver with typeId 6.
                            var groupsOXml = new XElement("device",
                                new XAttribute("address", 0),
                                new XAttribute("name", "Группы разделов"),
                                new XAttribute("visible", false),
                                new XAttribute("devType", ListDevType),
                                new XAttribute("tempId", ++entityCounter));

                            groupsXml.Add(new XElement("deviceGroup",
                                new XAttribute("tempId", driverTempId),
                                new XAttribute("typeId", 6),
                                new XElement("member", new XAttribute("tempId", entityCounter))));

                            using (var groupCommand = Context.Connection.CreateCommand())
                            {
                                groupCommand.CommandType = System.Data.CommandType.Text;
                                // DISTINCT is needed because c2000_partsgroups has one row per
                                // member partition, so the join would repeat a group once for each
                                // partition it holds.
                                groupCommand.CommandText = "SELECT DISTINCT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                                            "FROM subdevid s, c2000_partsgroups p " +
                                                            "WHERE s.deviceno=@DeviceNo" +
                                                            " AND s.socketport=@SocketPort" +
                                                            " AND s.subdeviceno=p.partsgroup_sdn " +
                                                            "ORDER BY s.subdeviceno";
                                groupCommand.Parameters.Add("DeviceNo", comPort);
                                groupCommand.Parameters.Add("SocketPort", port);
                                using (var groupReader = groupCommand.ExecuteReader())
                                {
                                    if (!groupReader.HasRows)
                                    {
                                        return false;
                                    }

                                    while (groupReader.Read())
                                    {
                                        var paOldSdn = groupReader.GetInt32(0);
                                        var paName = groupReader.GetString(1).TrimEnd();
                                        if (paName == "") paName = " ";
                                        var paVisible = groupReader.GetBoolean(2);
                                        var paOldDevType = groupReader.GetInt32(3);
                                        var paAddr = GetAddr(paOldSdn, paOldDevType);

                                        XElement groupXml = new XElement("device",
                                            new XAttribute("oldSdn", paOldSdn),
                                            new XAttribute("address", paAddr),
                                            new XAttribute("name", paName),
                                            new XAttribute("visible", paVisible),
                                            new XAttribute("devType", paOldDevType));

                                        var partsSpecificParams = new XElement("SpecificParams");
                                        var partsSpecificParams2 = new XElement("SpecificParams");

                                        var partsSpecificParams3 = new XDocument();
                                        partsSpecificParams3.Declaration = new XDeclaration("1.0", "windows-1251", "");
                                        var params2 = new XElement("params", "");

                                        params2.Add(new XElement("param",
                                                            new XElement("name", "Адрес"),
                                                            new XElement("value", paAddr),
                                                            new XElement("visible", "False")));
                                        params2.Add(new XElement("param",
                                                            new XElement("name", "Описание"),
                                                            new XElement("value", paName),
                                                            new XElement("visible", "False")));
                                        // Value 6 marks this params block as a partition group.
                                        params2.Add(new XElement("param",
                                                            new XElement("name", "Тип устройства"),
                                                            new XElement("value", 6),
                                                            new XElement("visible", "False")));
                                        partsSpecificParams3.Add(params2);
                                        partsSpecificParams2.Add(new XElement("Параметры", "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + partsSpecificParams3.Root,
                                            new XAttribute("type", "String")));
                                        partsSpecificParams.Add(partsSpecificParams2);
                                        groupXml.Add(partsSpecificParams);

                                        groupsOXml.Add(groupXml);
                                    }
                                }
                            }

                            driverXml.Add(groupsOXml);

                            // The driver node joins the driver list only here, after its devices,
                            // partitions and groups are in place; access levels and links go to
                            // separate lists.
                            driversXml.Add(driverXml);

                            // Fifth progress step.
                            progress += (10 / driverCount);
                            Context.ReportProgress(progress);

                            Context.LogEvent("Добавление ГУО драйвера " + name);

                            using (var gouCommand = Context.Connection.CreateCommand())
                            {
                                gouCommand.CommandType = System.Data.CommandType.Text;
                                // Access levels of this driver, ordered by type; the address
                                // written out is altype + 1, so altype 0 gives address 1.
                                gouCommand.CommandText = "SELECT a.alname, a.alevelid, a.altype+1 AS addr " +
                                                          "FROM c2000_accesslevels a " +
                                                          "WHERE a.portno=@PortNo" +
                                                          " AND a.socketno=@SocketNo" +
                                                          " ORDER BY a.altype";
                                gouCommand.Parameters.Add("PortNo", comPort);
                                gouCommand.Parameters.Add("SocketNo", port);

                                using (var gouReader = gouCommand.ExecuteReader())
                                {
                                    if (!gouReader.HasRows)
                                    {
                                        return false;
                                    }

                                    while (gouReader.Read())
                                    {
                                        // alevelid is both the group's id and the key for its
                                        // members query; the driver is referenced by driverId, not
                                        // by tempId.
                                        var accessLevelId = gouReader.GetInt32(1);
                                        var gouXml = new XElement("hwGroup",
                                        new XAttribute("name", gouReader.GetString(0)),
                                        new XAttribute("id", accessLevelId),
                                        new XAttribute("driverId", driverId),
                                        new XAttribute("canModify", false),
                                        new XAttribute("address", gouReader.GetInt32(2))
                                        );
                                        using (var partsCommand = Context.Connection.CreateCommand())
                                        {
                                            partsCommand.CommandType = System.Data.CommandType.Text;
                                            // Only partitions with rights above 0 become members,
                                            // each named by oldSdn so it matches a partition
                                            // node's oldSdn.
                                            partsCommand.CommandText = "SELECT a.partno, a.rights " +
                                                                           "FROM c2000_accesslevels_content a " +
                                                                           "WHERE a.accesslevelno=@AccessLevelNo " +
                                                                               "AND a.rights>0 " +
                                                                           "ORDER BY a.partno";
                                            partsCommand.Parameters.Add("AccessLevelNo", accessLevelId);
                                            using (var partsReader = partsCommand.ExecuteReader())
                                            {
                                                // An access level with no such partition ends the
                                                // export with false.
                                                if (!partsReader.HasRows)
                                                {
                                                    return false;
                                                }

                                                while (partsReader.Read())
                                                {
                                                    // canDisarm is true only for rights 1 or 3; other
                                                    // positive values such as 2 still add the member,
                                                    // with canDisarm false.
                                                    var canDisarm = (partsReader.GetInt32(1) == 1 || partsReader.GetInt32(1) == 3);
                                                    var gouPartXml = new XElement("member",
                                                        new XAttribute("oldSdn", partsReader.GetInt32(0)),
                                                        new XAttribute("canDisarm", canDisarm));

                                                    gouXml.Add(gouPartXml);
                                                }
                                            }
                                        }

                                        opsGroupXml.Add(gouXml);
                                    }
                                }
                            }

                            // Sixth and last progress step for the driver.
                            progress += (10 / driverCount);
                            Context.ReportProgress(progress);

                            using (var linksCommand = Context.Connection.CreateCommand())
                            {
                                linksCommand.CommandType = System.Data.CommandType.Text;
                                // Subdevices of type 3 on this driver's port and socket, each
                                // turned into one link entry.
                                linksCommand.CommandText = "SELECT s.subdeviceno " +
                                                            "FROM subdevid s " +
                                                            "WHERE s.subdevicetype=3" +
                                                            " AND s.deviceno=@DeviceNo" +
                                                            " AND s.socketport=@SocketPort" +
                                                            " ORDER BY s.subdeviceno";
                                linksCommand.Parameters.Add("DeviceNo", comPort);
                                linksCommand.Parameters.Add("SocketPort", port);
                                using (var linksReader = linksCommand.ExecuteReader())
                                {
                                    if (!linksReader.HasRows)
                                    {
                                        return false;
                                    }

                                    while (linksReader.Read())
                                    {
                                        var recipientSdn = linksReader.GetInt32(0);

                                        // The donor is the subdevice itself and the recipient is
                                        // its number with the low byte cleared: 0x00012A07 gives
                                        // 0x00012A00. The int is widened to long for the & with
                                        // the unsigned mask, so the attribute holds a long. Each
                                        // link carries a single message with old and new code both
                                        // 0x1f.
                                        devicesXml.Add(new XElement("device",
                                            new XAttribute("donorOldSdn", recipientSdn),
                                            new XAttribute("recipientOldSdn", recipientSdn & 0xFFFFFF00),
                                            new XElement("messageList",
                                                new XElement("message",
                                                    new XAttribute("oldCode", 0x1f),
                                                    new XAttribute("newCode", 0x1f)))));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The fixed value replaces whatever the per-driver steps reached.
            progress = 70;
            Context.ReportProgress(progress);

            // Заполнение разделов зонами

            Context.LogEvent("Заполнение разделов зонами");
            using (var command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // Runs once over the whole c2000_parts table after all drivers, not per driver;
                // each distinct partition number becomes a typeId 5 group owned by that
                // partition's old number.
                command.CommandText = "SELECT DISTINCT p.partno FROM c2000_parts p ORDER BY p.partno";
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return false;
                    }

                    while (reader.Read())
                    {
                        var cOldSdn = reader.GetInt32(0);
                        var cXml = new XElement("deviceGroup",
                            new XAttribute("ownerOldSdn", cOldSdn),
                            new XAttribute("typeId", 5));

                        using (var memberCommand = Context.Connection.CreateCommand())
                        {
                            memberCommand.CommandType = System.Data.CommandType.Text;
                            // Members are the partition's zones in zone number order, referenced
                            // through oldSdn so they match the zone nodes built above.
                            memberCommand.CommandText = "SELECT p.zoneno FROM c2000_parts p WHERE p.partno=@PartNo ORDER BY p.zoneno";
                            memberCommand.Parameters.Add("PartNo", cOldSdn);
                            using (var memberReader = memberCommand.ExecuteReader())
                            {
                                if (!memberReader.HasRows)
                                {
                                    return false;
                                }

                                while (memberReader.Read())
                                {
                                    var memberSdn = memberReader.GetInt32(0);
                                    var mXml = new XElement("member", new XAttribute("oldSdn", memberSdn));

                                    cXml.Add(mXml);
                                }
                            }
                        }

                        // The group is added only after all its members, once the member reader is
                        // closed.
                        groupsXml.Add(cXml);
                    }
                }
            }

            Context.LogEvent("Заполнение групп разделов разделами");
            using (var command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // Same pattern for partition groups: each distinct group number owns a typeId 7
                // group listing its partitions by part_sdn.
                command.CommandText = "SELECT DISTINCT p.partsgroup_sdn FROM c2000_partsgroups p ORDER BY p.partsgroup_sdn";
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return false;
                    }

                    while (reader.Read())
                    {
                        var cOldSdn = reader.GetInt32(0);
                        var cXml = new XElement("deviceGroup",
                            new XAttribute("ownerOldSdn", cOldSdn),
                            new XAttribute("typeId", 7));

                        using (var memberCommand = Context.Connection.CreateCommand())
                        {
                            memberCommand.CommandType = System.Data.CommandType.Text;
                            memberCommand.CommandText = "SELECT p.part_sdn FROM c2000_partsgroups p WHERE p.partsgroup_sdn=@PartsGroupSdn ORDER BY p.part_sdn";
                            memberCommand.Parameters.Add("PartsGroupSdn", cOldSdn);
                            using (var memberReader = memberCommand.ExecuteReader())
                            {
                                if (!memberReader.HasRows)
                                {
                                    return false;
                                }

                                while (memberReader.Read())
                                {
                                    var memberSdn = memberReader.GetInt32(0);
                                    var mXml = new XElement("member", new XAttribute("oldSdn", memberSdn));

                                    cXml.Add(mXml);
                                }
                            }
                        }

                        groupsXml.Add(cXml);
                    }
                }
            }

            progress = 80;
            Context.ReportProgress(progress);

            // From here to the step at 90 the event and action tables are fixed in code and do not
            // depend on the database or the drivers. Each devType element, keyed by a subdevice
            // type number, holds a messageList, an actionList or both, each entry pairing an
            // oldCode with a newCode.
            var eventsTypesXml = new XElement("devTypeList");

            Context.LogEvent("Добавление событий и действий");

            // Type 0 carries one message entry, 0x3e to -1.
            var devTypeXml = new XElement("devType", new XAttribute("id", 0));
            var modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x3e),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            // Type 3 maps 0x21 and 0x31 through 0x36 to -1.
            devTypeXml = new XElement("devType", new XAttribute("id", 0x03));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x21),
                   new XAttribute("newCode", -1)));
            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x31),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x32),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x33),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x34),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x35),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x36),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            devTypeXml = new XElement("devType", new XAttribute("id", 0x05));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x04),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x20),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x40),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x45),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x46),
                   new XAttribute("newCode", -1)));

            // The one type 5 message with a non-negative new code: 0x47 becomes 0x45, while 0x45
            // itself maps to -1 just above.
            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x47),
                   new XAttribute("newCode", 0x45)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            devTypeXml = new XElement("devType", new XAttribute("id", 0x06));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x0e),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x11),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x25),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x42),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            // A devType may hold both lists; the actionList is added to the same element after the
            // messageList. Types 6, 8 and 9 share the same actions, 0x10 to 1 and 0x13 to 2.
            modeXml = new XElement("actionList");

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x10),
                    new XAttribute("newCode", 1)));

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x13),
                    new XAttribute("newCode", 2)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            devTypeXml = new XElement("devType", new XAttribute("id", 0x08));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x11),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x25),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x42),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            modeXml = new XElement("actionList");

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x10),
                    new XAttribute("newCode", 1)));

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x13),
                    new XAttribute("newCode", 2)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            devTypeXml = new XElement("devType", new XAttribute("id", 0x09));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x11),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x25),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x42),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            modeXml = new XElement("actionList");

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x10),
                    new XAttribute("newCode", 1)));

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x13),
                    new XAttribute("newCode", 2)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            devTypeXml = new XElement("devType", new XAttribute("id", 0x0A));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x3d),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            modeXml = new XElement("actionList");

            // Type 0x0A actions map 0x00 to 9, 0x01 to 8 and 0x0d to 0xa.
            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x00),
                    new XAttribute("newCode", 9)));
            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x01),
                    new XAttribute("newCode", 8)));
            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x0d),
                    new XAttribute("newCode", 0xa)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            // Type 0x0d has only an actionList, no messageList.
            devTypeXml = new XElement("devType", new XAttribute("id", 0x0d));

            modeXml = new XElement("actionList");

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x10),
                    new XAttribute("newCode", 3)));

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x13),
                    new XAttribute("newCode", 4)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            // Type 0x15 has the longest message list, every entry mapped to -1, and its two
            // actions map to -1 as well.
            devTypeXml = new XElement("devType", new XAttribute("id", 0x15));
            modeXml = new XElement("messageList");

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x01),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x02),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x03),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x04),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x06),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x07),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x08),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x09),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x0A),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                    new XAttribute("oldCode", 0x0B),
                    new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x11),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x19),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x1a),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x1b),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x1c),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x1d),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x1e),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x1f),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x20),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x21),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x24),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x25),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x26),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x27),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x28),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x29),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x2D),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x2E),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x2F),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x30),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x40),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x41),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x42),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x43),
                   new XAttribute("newCode", -1)));

            modeXml.Add(new XElement("message",
                   new XAttribute("oldCode", 0x44),
                   new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            modeXml = new XElement("actionList");

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x10),
                    new XAttribute("newCode", -1)));
            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x13),
                    new XAttribute("newCode", -1)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            // Type 0x1b has only actions: 0x10 to 5 and 0x13 to 6.
            devTypeXml = new XElement("devType", new XAttribute("id", 0x1b));
            modeXml = new XElement("actionList");

            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x10),
                    new XAttribute("newCode", 5)));
            modeXml.Add(new XElement("action",
                    new XAttribute("oldCode", 0x13),
                    new XAttribute("newCode", 6)));

            devTypeXml.Add(modeXml);

            eventsTypesXml.Add(devTypeXml);

            progress = 90;
            Context.ReportProgress(progress);

            // Pass records are read once for the whole database, not per driver.
            var employeesXml = new XElement("passInfoList");

            Context.LogEvent("Добавление пользователей");
            using (var command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // Cards joined to their users, if any; a row is kept when it has a card access
                // level or a password. Columns in order: pass id, card number, password, card
                // access level, user access level.
                command.CommandText = "SELECT c.passid, c.cardno, u.passw, c.alid, u.alevel " +
                                                   "FROM c2000_cards c LEFT JOIN c2000_users u ON u.userid=c.userid WHERE (c.alid!=0 or u.passw!=0) ORDER BY c.passid";
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return false;
                    }

                    while (reader.Read())
                    {
                        var employeeXml = new XElement("passInfo");

                        // The password is read as a string and, when not empty, padded on the left
                        // to four characters with zeros: "7" becomes "   7" and then "0007".
                        // Longer values keep their length, and Replace also turns any inner space
                        // into 0.
                        var pinCode = reader.GetString(2);

                        if (pinCode != "")
                        {
                            pinCode = pinCode.PadLeft(4);
                            pinCode = pinCode.Replace(" ", "0");
                        }

                        // The trimmed card number string must have at least 18 characters; the 12
                        // from index 6 are parsed as hexadecimal. A string whose characters 6 to
                        // 17 are 00000000ABCD gives 0xABCD = 43981. Twelve hex digits always fit
                        // in a long.
                        var cardCode = Convert.ToInt64(reader.GetString(1).Trim().Substring(6, 12), 16);
                        var alid = reader.GetString(3);
                        var alevel = reader.GetString(4);

                        // passId comes first, the type-specific attributes follow, and
                        // identificationType is added last.
                        employeeXml.Add(new XAttribute("passId", reader.GetInt32(0)));

                        string type;
                        // If alid is empty the entry is PIN only and its group comes from
                        // alevel. Otherwise it is card only when alevel is empty, or card plus
                        // PIN, and in both cases the group comes from alid.
                        if (alid == "")
                        {
                            type = "pin";
                            employeeXml.Add(new XAttribute("pin", pinCode));
                            employeeXml.Add(new XAttribute("opsGroupId", alevel));
                        }
                        else
                        {
                            if (alevel == "")
                            {
                                type = "card";
                                employeeXml.Add(new XAttribute("card", cardCode));
                                employeeXml.Add(new XAttribute("opsGroupId", alid));
                            }
                            else
                            {
                                type = "pinAndCard";
                                employeeXml.Add(new XAttribute("card", cardCode));
                                employeeXml.Add(new XAttribute("pin", pinCode));
                                employeeXml.Add(new XAttribute("opsGroupId", alid));
                            }
                        }

                        employeeXml.Add(new XAttribute("identificationType", type));

                        employeesXml.Add(employeeXml);
                    }
                }
            }

            // All six lists are saved only on this path, so an early false return anywhere above
            // leaves the context with none of them.
            Context.SaveEntity(EntityType.DriverList, driversXml);
            Context.SaveEntity(EntityType.DeviceGroupList, groupsXml);
            Context.SaveEntity(EntityType.DevTypeList, eventsTypesXml);
            Context.SaveEntity(EntityType.OpsGroupList, opsGroupXml);
            Context.SaveEntity(EntityType.PassInfoList, employeesXml);
            Context.SaveEntity(EntityType.DeviceLinkList, devicesXml);

            // Reaching 100 and returning true marks a finished export; drivers skipped for a
            // missing file do not change this.
            progress = 100;
            Context.ReportProgress(progress);
            Context.LogEvent("Экспорт окончен");
            return true;
        }
    }
}
