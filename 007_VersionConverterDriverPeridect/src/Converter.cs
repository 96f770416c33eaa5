/*
 * Reads the devices stored under one driver number in a Firebird database and turns them into four
 * XML trees: drivers with their nested device lists, device groups, device links with message code
 * pairs, and per-device-type action code pairs. ExportDriver does all the work, and GetAddr (with
 * GetDeviceNo) turns each stored number into a device address. A single running tempId counter is
 * shared by the driver and list nodes. Group entries refer back to those nodes either by tempId or
 * by the oldSdn attribute written on devices, so each group entry must be built right after the
 * node it names. If a section query returns no rows, the export stops with false and nothing is
 * saved.
 */
namespace VersionConverter.Driver.Peridect
{
    using FirebirdSql.Data.FirebirdClient;
    using System.Xml.Linq;
    using VersionConverter.Common;

    /// <summary>
    /// Конвертер драйвера.
    /// </summary>
    public class Converter : IDriverConverter
    {
        /// <summary>
        /// Устаревший ID драйвера.
        /// </summary>
        private const int OldDriverID = 0x53000000;

        /// <summary>
        /// ID драйвера.
        /// </summary>
        public const int DriverId = 0x53000000;

        /// <summary>
        /// Тип списка в драйвере.
        /// </summary>
        private const byte ListDevType = 43;
        
        /// <summary>
        /// Выделить номер абонента из ASDN.
        /// </summary>
        /// <param name="ASDN">ASDN.</param>
        /// <returns>Номер абонента.</returns>
        private int GetDeviceNo(int ASDN) { return ASDN & 0xFFFF; }

        /// <summary>
        /// Выделить адрес из ASDN.
        /// </summary>
        /// <param name="ASDN">ASDN.</param>
        /// <param name="ADevType">Тип устройства.</param>
        /// <returns>Адрес.</returns>
        private int GetAddr(int ASDN, int ADevType)
        {
            // Any device type not handled below, such as the list type 43, leaves the address at
            // 0.
            int result = 0;
            switch (ADevType)
            {
                // Takes bits 10 to 15 of the low half. For example, ASDN 0x00012C00 gives
                // GetDeviceNo 0x2C00 = 11264, and 11264 >> 10 = 11.
                case 5: // Модуль PIO 01
                    result = GetDeviceNo(ASDN) >> 10;
                    break;
                // These three types share one rule, so the cases fall through to a single
                // assignment.
                case 6: // Вход PIO
                case 10: // Выход PIO
                case 12: // Датчик PDS
                    // Keeps only the low byte. For example, ASDN 0x00010305 gives 0x0305, then &
                    // 0xFF gives 5.
                    result = GetDeviceNo(ASDN) & 0xFF;
                    break;
                case 13: // Периметр
                    // Keeps the low 15 bits. For example, ASDN 0x00008003 gives 0x8003, then &
                    // 0x7FFF gives 3.
                    result = GetDeviceNo(ASDN) & 0x7FFF;
                    break;
            }
            // The result is never negative, because every branch masks or shifts a value that
            // already fits in 16 bits.
            return result;
        }

        /// <summary>
        /// Экспорт драйвера.
        /// </summary>
        /// <param name="Context">Контекст экспорта драйвера.</param>
        /// <returns>True - успех.</returns>
        public bool ExportDriver(IExportContext Context)
        {
            // Progress grows by a step of 12 * driverId / countDrivers at several points in each
            // driver and each panel, and is then set to fixed values (85, 95, 100) after the loop.
            int progress = 0;
            // This starting value is replaced by the count from the first query. It is then the
            // divisor of every progress step, and the early return on 0 keeps that division valid.
            int countDrivers = 1;
            // Every use goes through tempId += 1, so the first value handed out is 1. Each later
            // group entry reads tempId (or tempId - 1) straight after the increment that numbered
            // its node.
            int tempId = 0;

            // The start is logged before any query. The early returns below then leave no matching
            // end entry in the log.
            Context.LogEvent("Экспорт начат");

            using (FbCommand command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // Counts the device rows with the driver number. The constant is built into the
                // query text.
                command.CommandText = "SELECT count(*) FROM devices WHERE driverno=" + OldDriverID;

                using (FbDataReader reader = command.ExecuteReader())
                {
                    // COUNT(*) normally returns one row. The check only covers a reader that
                    // yields none.
                    if (!reader.Read())
                        return false;
                    countDrivers = reader.GetInt32(0);
                    // With no matching devices the method returns false before anything is built,
                    // so an empty export is treated as a failure.
                    if (countDrivers == 0)
                        return false;
                }
            }

            // These three roots collect entries across all drivers and are saved together only at
            // the end.
            XElement driverList = new XElement("driverList");
            XElement deviceGroupList = new XElement("deviceGroupList");
            XElement sourceRecipientAssociations = new XElement("deviceLinkList");

            using (FbCommand command = Context.Connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                // Each returned row becomes one driver element: socket port, name, and port
                // number, which is also used as the COM port number.
                command.CommandText = "SELECT socketport,devicename,deviceportno FROM devices WHERE driverno=" + OldDriverID;

                using (FbDataReader reader = command.ExecuteReader())
                {
                    // HasRows is checked before reading. An empty result here ends the export the
                    // same way as a zero count.
                    if (!reader.HasRows)
                        return false;

                    // A 1-based sequence number for drivers in read order. It is written as the id
                    // attribute and also scales the progress step.
                    int driverId = 1;

                    // Everything up to driverId += 1 at the end of this loop describes one driver.
                    // Every nested query reuses the same connection while this reader is still
                    // open.
                    while (reader.Read())
                    {
                        // Запишем ID сокета
                        int socketId = reader.GetInt32(0);
                        // Название драйвера
                        string driverName = reader.GetString(1);
                        // Номер порта драйвера
                        int deviceAddress = reader.GetInt32(2);

                        Context.LogEvent("Добавление драйвера " + driverName);

                        // The tempId += 1 inside the constructor runs first, so the driver gets
                        // the next counter value. For port 3, the comPort name is "COM3" and its
                        // address is 3.
                        XElement driver = new XElement("driver",
                            new XAttribute("name", driverName),
                            new XAttribute("socketId", socketId),
                            new XAttribute("id", driverId),
                            new XAttribute("tempId", tempId += 1),
                            new XElement("comPort",
                                new XAttribute("name", string.Format("COM{0}", deviceAddress)),
                                new XAttribute("address", deviceAddress)));

                        // Saved because tempId keeps moving through the panel sections. The
                        // perimeter group near the end of the driver uses this value to point back
                        // to the driver.
                        int driverTempId = tempId;

                        // The multiplication happens before the integer division. With
                        // countDrivers 2, the step is 12 * 1 / 2 = 6 for driver 1 and 12 * 2 / 2 =
                        // 12 for driver 2. With countDrivers 3 and driver 1, it is 12 / 3 = 4.
                        progress += 12 * driverId / countDrivers;
                        Context.ReportProgress(progress);

                        Context.LogEvent("Добавление панелей драйвера " + driverName);

                        // A hidden list node of type ListDevType that holds the driver's panels.
                        // It takes tempId driverTempId + 1.
                        XElement panelList = new XElement("device",
                            new XAttribute("address", 0),
                            new XAttribute("name", "Приборы"),
                            new XAttribute("visible", false),
                            new XAttribute("devType", ListDevType),
                            new XAttribute("tempId", tempId += 1));

                        // At this point tempId - 1 equals driverTempId, so this entry pairs the
                        // driver as owner with the panel list as member under typeId 6.
                        deviceGroupList.Add(new XElement("deviceGroup",
                            new XAttribute("tempId", tempId - 1),
                            new XAttribute("typeId", 6),
                            new XElement("member", new XAttribute("tempId", tempId))));

                        using (FbCommand subCommand = Context.Connection.CreateCommand())
                        {
                            subCommand.CommandType = System.Data.CommandType.Text;
                            // Selects the panels linked to this port and socket, in ascending
                            // subdevice number. The values are joined into the query text
                            // directly.
                            subCommand.CommandText = "SELECT s.subdeviceno,s.subdevicename,s.visible,s.subdevicetype" +
                                " FROM subdevid s,peridect_panels p WHERE s.subdeviceno=p.panelno AND" +
                                " p.portno=" + deviceAddress + " AND p.socketno=" + socketId + " ORDER BY s.subdeviceno";

                            using (FbDataReader subReader = subCommand.ExecuteReader())
                            {
                                // A driver with no panels makes the whole export return false.
                                if (!subReader.HasRows)
                                    return false;

                                // Each panel gets five list sections (inputs, outputs, PDS
                                // sensors, PIO modules, and a link pass over its zones and
                                // modules), each followed by a progress step.
                                while (subReader.Read())
                                {
                                    // Запишем ASDN
                                    int panelASDN = subReader.GetInt32(0);
                                    // Имя панели
                                    string panelName = subReader.GetString(1).TrimEnd();
                                    // TrimEnd removes trailing padding. An empty result is
                                    // replaced by one space, so the name attribute never ends up
                                    // empty.
                                    if (panelName == "" )
                                        panelName = " ";
                                    // Видимость
                                    bool panelVisible = subReader.GetBoolean(2);
                                    // Тип устройства
                                    int panelDevType = subReader.GetInt32(3);

                                    // Индекс устройства в списке устройств
                                    int panelAddress = GetAddr(panelASDN, panelDevType);

                                    // oldSdn keeps the raw stored number. Group entries with
                                    // ownerOldSdn and link entries use it to find this device.
                                    XElement device = new XElement("device",
                                        new XAttribute("oldSdn", panelASDN),
                                        new XAttribute("address", panelAddress),
                                        new XAttribute("name", panelName),
                                        new XAttribute("visible", panelVisible),
                                        new XAttribute("devType", panelDevType));

                                    // This step repeats for every panel and every section, so the
                                    // total depends on how many panels each driver has, not only
                                    // on the number of drivers.
                                    progress += 12 * driverId / countDrivers;
                                    Context.ReportProgress(progress);

                                    Context.LogEvent("Добавление входов панели драйвера " + driverName);

                                    // A hidden list node for the panel's inputs. The group entry
                                    // just below names it by the tempId it gets here.
                                    XElement zoneList = new XElement("device",
                                        new XAttribute("address", 0),
                                        new XAttribute("name", "Список входов"),
                                        new XAttribute("visible", false),
                                        new XAttribute("devType", ListDevType),
                                        new XAttribute("tempId", tempId += 1));

                                    // The owner is named by the panel's oldSdn rather than a
                                    // tempId, because panel elements never receive a tempId. The
                                    // member is this list node, under typeId 2.
                                    deviceGroupList.Add(new XElement("deviceGroup",
                                        new XAttribute("ownerOldSdn", panelASDN ),
                                        new XAttribute("typeId", 2),
                                        new XElement("member", new XAttribute("tempId", tempId))));

                                    using (FbCommand zoneCommand = Context.Connection.CreateCommand())
                                    {
                                        zoneCommand.CommandType = System.Data.CommandType.Text;
                                        // Selects the panel's inputs from peridect_zones, joined
                                        // to subdevid for name, visibility and type, ordered by
                                        // number.
                                        zoneCommand.CommandText = "SELECT s.subdeviceno,s.subdevicename,s.visible,s.subdevicetype" +
                                            " FROM subdevid s,peridect_zones z WHERE s.subdeviceno=z.zoneno AND z.panelno=" + panelASDN + " ORDER BY s.subdeviceno";

                                        using (FbDataReader zoneReader = zoneCommand.ExecuteReader())
                                        {
                                            // A panel without inputs makes the whole export return
                                            // false, not just skip the section.
                                            if (!zoneReader.HasRows)
                                                return false;

                                            while (zoneReader.Read())
                                            {
                                                // Запишем ASDN
                                                int zoneASDN = zoneReader.GetInt32(0);
                                                // Имя входа
                                                string zoneName = zoneReader.GetString(1).TrimEnd();
                                                // Same rule as for panel names: trailing spaces are
                                                // dropped, and an empty name becomes a single space.
                                                if (zoneName == "")
                                                    zoneName = " ";
                                                // Видимость
                                                bool zoneVisible = zoneReader.GetBoolean(2);

                                                // Индекс устройства в списке устройств
                                                int zoneAddress = GetAddr(zoneASDN, zoneReader.GetInt32(3));

                                                // Input devices carry oldSdn, so link entries and
                                                // groups can refer to them by number.
                                                XElement subDevice = new XElement("device",
                                                    new XAttribute("oldSdn", zoneASDN),
                                                    new XAttribute("address", zoneAddress),
                                                    new XAttribute("name", zoneName),
                                                    new XAttribute("visible", zoneVisible),
                                                    new XAttribute("devType", 6));

                                                zoneList.Add(subDevice);
                                            }
                                        }
                                    }

                                    // The input list is attached to the panel only after it is
                                    // filled. It therefore ends up as the panel's first child.
                                    device.Add (zoneList);

                                    progress += 12 * driverId / countDrivers;
                                    Context.ReportProgress(progress);

                                    Context.LogEvent("Добавление выходов панели драйвера " + driverName);

                                    // A hidden list node for the panel's outputs. Its tempId
                                    // becomes the member of the typeId 3 group below.
                                    XElement relayList = new XElement("device",
                                        new XAttribute("address", 0),
                                        new XAttribute("name", "Список выходов"),
                                        new XAttribute("visible", false),
                                        new XAttribute("devType", ListDevType),
                                        new XAttribute("tempId", tempId += 1));

                                    deviceGroupList.Add(new XElement("deviceGroup",
                                        new XAttribute("ownerOldSdn", panelASDN),
                                        new XAttribute("typeId", 3),
                                        new XElement("member", new XAttribute("tempId", tempId))));

                                    using (FbCommand relayCommand = Context.Connection.CreateCommand())
                                    {
                                        relayCommand.CommandType = System.Data.CommandType.Text;
                                        // Selects the panel's outputs from peridect_relays,
                                        // ordered by number. Here the stored type is written to
                                        // devType as is.
                                        relayCommand.CommandText = "SELECT s.subdeviceno,s.subdevicename,s.visible,s.subdevicetype" +
                                            " FROM subdevid s,peridect_relays r WHERE s.subdeviceno=r.relayno AND r.panelno=" + panelASDN + " ORDER BY s.subdeviceno";

                                        using (FbDataReader relayReader = relayCommand.ExecuteReader())
                                        {
                                            // A panel without outputs makes the export return
                                            // false.
                                            if (!relayReader.HasRows)
                                                return false;

                                            while (relayReader.Read())
                                            {
                                                // Запишем ASDN
                                                int relayASDN = relayReader.GetInt32(0);
                                                // Имя выхода
                                                string relayName = relayReader.GetString(1).TrimEnd();
                                                if (relayName == "")
                                                    relayName = " ";
                                                // Видимость
                                                bool relayVisible = relayReader.GetBoolean(2);
                                                // Тип устройства
                                                int relayDevType = relayReader.GetInt32(3);

                                                // Индекс устройства в списке устройств
                                                int relayAddress = GetAddr(relayASDN, relayDevType);

                                                XElement subDevice = new XElement("device",
                                                    new XAttribute("oldSdn", relayASDN),
                                                    new XAttribute("address", relayAddress),
                                                    new XAttribute("name", relayName),
                                                    new XAttribute("visible", relayVisible),
                                                    new XAttribute("devType", relayDevType));

                                                relayList.Add(subDevice);
                                            }
                                        }
                                    }

                                    // The output list goes in as the panel's second child, after
                                    // the inputs.
                                    device.Add(relayList);

                                    progress += 12 * driverId / countDrivers;
                                    Context.ReportProgress(progress);

                                    Context.LogEvent("Добавление датчиков PDS панели драйвера " + driverName);

                                    // A hidden list node for the panel's PDS sensors, which are
                                    // the rows with sensortype 0. Its group entry uses typeId 4.
                                    XElement sensorList = new XElement("device",
                                        new XAttribute("address", 0),
                                        new XAttribute("name", "Список датчиков PDS"),
                                        new XAttribute("visible", false),
                                        new XAttribute("devType", ListDevType),
                                        new XAttribute("tempId", tempId += 1));

                                    deviceGroupList.Add(new XElement("deviceGroup",
                                        new XAttribute("ownerOldSdn", panelASDN),
                                        new XAttribute("typeId", 4),
                                        new XElement("member", new XAttribute("tempId", tempId))));

                                    using (FbCommand sensorCommand = Context.Connection.CreateCommand())
                                    {
                                        sensorCommand.CommandType = System.Data.CommandType.Text;
                                        // The INNER JOIN requires a sensor row. The LEFT JOIN to
                                        // the perimeter table may add a null number. A sensor
                                        // listed under several perimeters comes back once per
                                        // perimeter row.
                                        sensorCommand.CommandText = "SELECT s.subdeviceno,s.subdevicename,s.visible,s.subdevicetype,p.distance,pr.number" +
                                            " FROM subdevid s INNER JOIN peridect_sensors p ON p.sensorno=s.subdeviceno LEFT JOIN peridect_Perimeters pr ON pr.sensorno=s.subdeviceno WHERE p.sensortype=0 AND p.panelno=" +
                                            panelASDN+" ORDER BY s.subdeviceno";

                                        using (FbDataReader sensorReader = sensorCommand.ExecuteReader())
                                        {
                                            // A panel with no sensortype 0 rows makes the export
                                            // return false.
                                            if (!sensorReader.HasRows)
                                                return false;

                                            while (sensorReader.Read())
                                            {
                                                // Запишем ASDN
                                                int sensorASDN = sensorReader.GetInt32(0);
                                                // Имя датчика
                                                string sensorName = sensorReader.GetString(1).TrimEnd();
                                                if (sensorName == "")
                                                    sensorName = " ";
                                                // Видимость
                                                bool sensorVisible = sensorReader.GetBoolean(2);
                                                // Тип устройства
                                                int sensorDevType = sensorReader.GetInt32(3);

                                                // Индекс устройства в списке устройств
                                                int sensorAddress = GetAddr(sensorASDN, sensorDevType);

                                                // параметры датчиков
                                                double distance = sensorReader.GetDouble(4);
                                                // A sensor with no perimeter row has a null number
                                                // column, which is written as 0.
                                                int number = sensorReader.IsDBNull(5) ? 0 : sensorReader.GetInt32(5);

                                                XElement subDevice = new XElement("device",
                                                    new XAttribute("oldSdn", sensorASDN),
                                                    new XAttribute("address", sensorAddress),
                                                    new XAttribute("name", sensorName),
                                                    new XAttribute("visible", sensorVisible),
                                                    new XAttribute("devType", sensorDevType));

                                                // The outer SpecificParams element wraps an inner
                                                // one of the same name, which holds the typed
                                                // values. Each value names its type in a "type"
                                                // attribute.
                                                XElement specificParamsList = new XElement("SpecificParams");

                                                XElement specificParams = new XElement("SpecificParams");

                                                // The double is written through the XElement content
                                                // conversion, which formats it without regard to the
                                                // current culture.
                                                specificParams.Add(new XElement("Distance",
                                                    distance,
                                                    new XAttribute("type", "Double")));

                                                specificParams.Add(new XElement("Number",
                                                     number,
                                                     new XAttribute("type", "Int32")));

                                                specificParamsList.Add(specificParams);
                                                subDevice.Add(specificParamsList);
                                                // The sensor element, with its parameter block
                                                // attached, is added to the sensor list, one element
                                                // per row read.
                                                sensorList.Add(subDevice);
                                            }
                                        }
                                    }

                                    // The sensor list goes in as the panel's third child.
                                    device.Add(sensorList);

                                    progress += 12 * driverId / countDrivers;
                                    Context.ReportProgress(progress);

                                    Context.LogEvent("Добавление PIO-модулей панели драйвера " + driverName);

                                    // A hidden list node for the panel's PIO modules. Its group
                                    // entry uses typeId 1.
                                    XElement moduleList = new XElement("device",
                                        new XAttribute("address", 0),
                                        new XAttribute("name", "Список модулей PIO"),
                                        new XAttribute("visible", false),
                                        new XAttribute("devType", ListDevType),
                                        new XAttribute("tempId", tempId += 1));

                                    deviceGroupList.Add(new XElement("deviceGroup",
                                        new XAttribute("ownerOldSdn", panelASDN),
                                        new XAttribute("typeId", 1),
                                        new XElement("member", new XAttribute("tempId", tempId))));

                                    using (FbCommand moduleCommand = Context.Connection.CreateCommand())
                                    {
                                        moduleCommand.CommandType = System.Data.CommandType.Text;
                                        // Each row is a sensor with sensortype 1 and sensorzone 0,
                                        // taken as a module's input. The four subselects fetch the
                                        // subdevid row numbered 128 higher as its output. For
                                        // example, input 300 is paired with output 428.
                                        moduleCommand.CommandText = "SELECT s.subdeviceno,s.subdevicename,s.visible,s.subdevicetype," +
                                            "(select ts.subdeviceno from subdevid ts where ts.subdeviceno=s.subdeviceno+128) as outsubdeviceno," +
                                            "(select ts.subdevicename from subdevid ts where ts.subdeviceno=s.subdeviceno+128) as outsubdevicename," +
                                            "(select ts.visible from subdevid ts where ts.subdeviceno=s.subdeviceno+128) as outvisible," +
                                            "(select ts.subdevicetype from subdevid ts where ts.subdeviceno=s.subdeviceno+128) as outsubdevicetype" +
                                            " FROM subdevid s,peridect_sensors p WHERE s.subdeviceno=p.sensorno AND p.sensortype=1 AND p.sensorzone=0 AND p.panelno=" +
                                            panelASDN + " ORDER BY s.subdeviceno";

                                        using (FbDataReader moduleReader = moduleCommand.ExecuteReader())
                                        {
                                            // A panel with no such modules makes the export return
                                            // false.
                                            if (!moduleReader.HasRows)
                                                return false;

                                            while (moduleReader.Read())
                                            {
                                                // Запишем ASDN
                                                int moduleInASDN = moduleReader.GetInt32(0);
                                                // Columns 4 to 6 come from the +128 row and are read
                                                // with no null check, so that row is expected to
                                                // exist for every module.
                                                int moduleOutASDN = moduleReader.GetInt32(4);
                                                // Имя входа
                                                string moduleInName = moduleReader.GetString(1).TrimEnd();
                                                if (moduleInName == "")
                                                    moduleInName = " ";
                                                // Видимость
                                                bool moduleInVisible = moduleReader.GetBoolean(2);
                                                // Адрес модуля
                                                int moduleAddress = GetAddr(moduleInASDN, 6) + 0xF6;
                                                // Имя выхода
                                                string moduleOutName = moduleReader.GetString(5).TrimEnd();
                                                if (moduleOutName == "")
                                                    moduleOutName = " ";
                                                // Видимость
                                                bool moduleOutVisible = moduleReader.GetBoolean(6);

                                                // The module is named from its computed address, for
                                                // example "Модуль PIO 01.249". Module elements carry
                                                // no oldSdn and no tempId, so no group entry refers
                                                // to them.
                                                XElement module = new XElement("device",
                                                    new XAttribute("address", moduleAddress),
                                                    new XAttribute("name", "Модуль PIO 01." + moduleAddress),
                                                    new XAttribute("visible", moduleInVisible),
                                                    new XAttribute("devType", 5));

                                                // Inside the module, a hidden input list at address
                                                // 1 holds exactly one input, the module's own input,
                                                // at address 1 with devType 6.
                                                XElement zone = new XElement("device",
                                                    new XAttribute("address", 1),
                                                    new XAttribute("name", "Входы PIO"),
                                                    new XAttribute("visible", false),
                                                    new XAttribute("devType", ListDevType));

                                                zone.Add(new XElement("device",
                                                    new XAttribute("oldSdn", moduleInASDN),
                                                    new XAttribute("address", 0x01),
                                                    new XAttribute("name", moduleInName),
                                                    new XAttribute("visible", moduleInVisible),
                                                    new XAttribute("devType", 6)));

                                                module.Add(zone);

                                                // A hidden output list at address 2 holds exactly
                                                // one output, the +128 row, at address 1 with
                                                // devType 10.
                                                XElement relay = new XElement("device",
                                                    new XAttribute("address", 2),
                                                    new XAttribute("name", "Выходы PIO"),
                                                    new XAttribute("visible", false),
                                                    new XAttribute("devType", ListDevType));

                                                relay.Add(new XElement("device",
                                                    new XAttribute("oldSdn", moduleOutASDN),
                                                    new XAttribute("address", 0x01),
                                                    new XAttribute("name", moduleOutName),
                                                    new XAttribute("visible", moduleOutVisible),
                                                    new XAttribute("devType", 10)));
                                                
                                                module.Add(relay);

                                                // Each module is finished (input list first, then
                                                // output list) before it goes into the module list.
                                                moduleList.Add(module);
                                            }
                                        }
                                    }

                                    // The module list goes in as the panel's last device child.
                                    device.Add(moduleList);
                             
                                    // The panel joins the driver's panel list only after all four
                                    // sections are attached.
                                    panelList.Add(device);

                                    using (FbCommand message2Command = Context.Connection.CreateCommand())
                                    {
                                        message2Command.CommandType = System.Data.CommandType.Text;
                                        // Reads the same inputs as the input query, numbers only,
                                        // and builds one link entry per input. Donor and recipient
                                        // are the same oldSdn.
                                        message2Command.CommandText = "SELECT s.subdeviceno FROM subdevid s,peridect_zones z WHERE s.subdeviceno=z.zoneno AND z.panelno=" + panelASDN + " ORDER BY s.subdeviceno";

                                        using (FbDataReader zoneReader = message2Command.ExecuteReader())
                                        {
                                            // This check mirrors the one in the input section. A
                                            // panel that reaches here already has inputs, so it
                                            // does not fail at this point.
                                            if (!zoneReader.HasRows)
                                                return false;

                                            while (zoneReader.Read())
                                            {
                                                // Запишем ASDN
                                                int zoneASDN = zoneReader.GetInt32(0);

                                                XElement dependentDevice = new XElement("device",
                                                    new XAttribute("donorOldSdn", zoneASDN),
                                                    new XAttribute("recipientOldSdn", zoneASDN));

                                                XElement messageList = new XElement("messageList");

                                                // Each link entry carries the same two
                                                // oldCode-to-newCode pairs, written as plain
                                                // numbers.
                                                messageList.Add(new XElement("message",
                                                       new XAttribute("oldCode", 0x09),
                                                       new XAttribute("newCode", 5)));

                                                messageList.Add(new XElement("message",
                                                       new XAttribute("oldCode", 0x0a),
                                                       new XAttribute("newCode", 7)));

                                                dependentDevice.Add(messageList);

                                                // Link entries from every panel of every driver
                                                // collect under the one deviceLinkList root.
                                                sourceRecipientAssociations.Add(dependentDevice);
                                            }
                                        }
                                    }

                                    using (FbCommand message2Command = Context.Connection.CreateCommand())
                                    {
                                        message2Command.CommandType = System.Data.CommandType.Text;
                                        // Uses the same sensortype 1 and sensorzone 0 conditions
                                        // as the module query, but with no join and no ORDER BY.
                                        // It gives one self-link per module input.
                                        message2Command.CommandText = "select sr.sensorno from peridect_sensors sr where sr.panelno=" + panelASDN + " and sr.sensortype=1 and sr.sensorzone=0";

                                        using (FbDataReader zoneReader = message2Command.ExecuteReader())
                                        {
                                            // This also mirrors the module section's check. Such a
                                            // panel has already passed it, since the conditions
                                            // are the same.
                                            if (!zoneReader.HasRows)
                                                return false;

                                            while (zoneReader.Read())
                                            {
                                                // Запишем ASDN
                                                int zoneASDN = zoneReader.GetInt32(0);

                                                XElement dependentDevice = new XElement("device",
                                                    new XAttribute("donorOldSdn", zoneASDN),
                                                    new XAttribute("recipientOldSdn", zoneASDN));

                                                XElement messageList = new XElement("messageList");

                                                // The same two code pairs as for inputs are given to
                                                // module inputs.
                                                messageList.Add(new XElement("message",
                                                       new XAttribute("oldCode", 0x09),
                                                       new XAttribute("newCode", 5)));

                                                messageList.Add(new XElement("message",
                                                       new XAttribute("oldCode", 0x0a),
                                                       new XAttribute("newCode", 7)));

                                                dependentDevice.Add(messageList);

                                                sourceRecipientAssociations.Add(dependentDevice);
                                            }
                                        }
                                    }


                                }
                            }

                        }

                        // The panel list becomes the driver's first child, after the comPort
                        // element.
                        driver.Add(panelList);

                        // One more progress step per driver, using the same 12 * driverId /
                        // countDrivers formula.
                        progress += 12 * driverId / countDrivers;
                        Context.ReportProgress(progress);

                        Context.LogEvent("Добавление периметров драйвера " + driverName);

                        // A hidden list node for the driver's perimeters, numbered with the next
                        // tempId.
                        XElement perimeterList = new XElement("device",
                            new XAttribute("address", 0),
                            new XAttribute("name", "Периметры"),
                            new XAttribute("visible", false),
                            new XAttribute("devType", ListDevType),
                            new XAttribute("tempId", tempId += 1));

                        // The owner is the driver, found through driverTempId, because tempId has
                        // moved on by one per list node created for each panel. The member is the
                        // perimeter list, under typeId 7.
                        deviceGroupList.Add(new XElement("deviceGroup",
                            new XAttribute("tempId", driverTempId),
                            new XAttribute("typeId", 7),
                            new XElement("member", new XAttribute("tempId", tempId))));

                        using (FbCommand subCommand = Context.Connection.CreateCommand())
                        {
                            subCommand.CommandType = System.Data.CommandType.Text;
                            // Perimeters come straight from subdevid by port and socket with
                            // subdevicetype 13, so GetAddr always uses its 0x7FFF rule here.
                            subCommand.CommandText = "SELECT s.subdeviceno,s.subdevicename,s.visible,s.subdevicetype" +
                                " FROM subdevid s WHERE s.deviceno=" + deviceAddress + " AND s.socketport=" +
                                socketId + " AND s.subdevicetype=13 ORDER BY s.subdeviceno";

                            using (FbDataReader subReader = subCommand.ExecuteReader())
                            {
                                // A driver with no perimeters makes the export return false.
                                if (!subReader.HasRows)
                                    return false;

                                while (subReader.Read())
                                {
                                    // Запишем ASDN
                                    int perimeterASDN = subReader.GetInt32(0);
                                    // Имя периметра
                                    string perimeterName = subReader.GetString(1).TrimEnd();
                                    if (perimeterName == "")
                                        perimeterName = " ";
                                    // Видимость
                                    bool perimeterVisible = subReader.GetBoolean(2);
                                    // Тип устройства
                                    int perimeterDevType = subReader.GetInt32(3);

                                    // Индекс устройства в списке устройств
                                    int perimeterAddress = GetAddr(perimeterASDN, perimeterDevType);

                                    // Perimeter elements carry oldSdn, which the typeId 5 groups
                                    // built after the loop use as their owner.
                                    XElement device = new XElement("device",
                                        new XAttribute("oldSdn", perimeterASDN),
                                        new XAttribute("address", perimeterAddress),
                                        new XAttribute("name", perimeterName),
                                        new XAttribute("visible", perimeterVisible),
                                        new XAttribute("devType", perimeterDevType));

                                    perimeterList.Add(device);
                                }
                            }
                        }

                        // The perimeter list goes in after the panel list, as the driver's last
                        // child.
                        driver.Add(perimeterList);

                        // The driver joins driverList only when every section for it has been read
                        // without an early return.
                        driverList.Add(driver);

                        // driverId rises once per driver row. It feeds both the id attribute and
                        // the progress step of the next driver.
                        driverId += 1;
                    }
                }
            }
            // Progress is set to 85 whatever the steps added up to, so the value shown can move
            // down as well as up.
            progress = 85;
            Context.ReportProgress(progress);

            Context.LogEvent("Заполнение периметров датчиками PDS");

            using (FbCommand perimeterIdCommand = Context.Connection.CreateCommand())
            {
                perimeterIdCommand.CommandType = System.Data.CommandType.Text;
                // Perimeter membership is read from the whole table, not per driver. Every
                // distinct perimeter number gets a group, even one whose perimeter was not
                // exported above.
                perimeterIdCommand.CommandText = "SELECT DISTINCT p.perimeterno FROM peridect_perimeters p ORDER BY p.perimeterno";

                using (FbDataReader perimeterIdReader = perimeterIdCommand.ExecuteReader())
                {
                    // An empty perimeter table makes the export return false, even after all
                    // drivers were built.
                    if (!perimeterIdReader.HasRows)
                        return false;

                    while (perimeterIdReader.Read())
                    {
                        int id = perimeterIdReader.GetInt32(0);

                        // The group names its owner by the perimeter number as oldSdn, and each
                        // member by a sensor's oldSdn, under typeId 5.
                        XElement perimeterMemberList = new XElement("deviceGroup",
                            new XAttribute("ownerOldSdn", id),
                            new XAttribute("typeId", 5));

                        using (FbCommand perimeterMemberCommand = Context.Connection.CreateCommand())
                        {
                            perimeterMemberCommand.CommandType = System.Data.CommandType.Text;
                            // One query per perimeter number, listing its sensors in ascending
                            // order.
                            perimeterMemberCommand.CommandText = "SELECT p.sensorno FROM peridect_perimeters p WHERE p.perimeterno=" + id + " ORDER BY p.sensorno";

                            using (FbDataReader perimeterMemberReader = perimeterMemberCommand.ExecuteReader())
                            {
                                // A distinct number found by the first query always has at least
                                // one row here.
                                if (!perimeterMemberReader.HasRows)
                                    return false;

                                while (perimeterMemberReader.Read())
                                {
                                    XElement member = new XElement("member",
                                        new XAttribute("oldSdn", perimeterMemberReader.GetInt32(0)));

                                    perimeterMemberList.Add(member);
                                }
                            }
                            // The group is added once its reader has been read to the end, giving
                            // one group per distinct perimeter number.
                            deviceGroupList.Add(perimeterMemberList);
                        }
                    }
                }
            }

            // A second fixed progress value, set once the groups are done.
            progress = 95;
            Context.ReportProgress(progress);

            Context.LogEvent("Добавление событий и действий");

            // Action code pairs are keyed by the devType ids 6 and 10, which are used on inputs
            // and on PIO outputs above.
            XElement devTypeList = new XElement("devTypeList");
            XElement devType;
            XElement actionList;

            // PDS
            devType = new XElement("devType", new XAttribute("id", 6));
            actionList = new XElement("actionList");
            actionList.Add(new XElement("action",
                new XAttribute("oldCode", 0x54),
                new XAttribute("newCode", 5)));

            devType.Add(actionList);
            devTypeList.Add(devType);

            // PIO
            devType = new XElement("devType", new XAttribute("id", 10));
            actionList = new XElement("actionList");

            actionList.Add(new XElement("action",
                new XAttribute("oldCode", 0x00),
                new XAttribute("newCode", 4)));

            actionList.Add(new XElement("action",
                new XAttribute("oldCode", 0x01),
                new XAttribute("newCode", 3)));

            devType.Add(actionList);
            devTypeList.Add(devType);

            // All four trees are saved only after every query succeeded. Any earlier return false
            // leaves nothing saved.
            Context.SaveEntity(EntityType.DriverList, driverList);
            Context.SaveEntity(EntityType.DeviceGroupList, deviceGroupList);
            Context.SaveEntity(EntityType.DevTypeList, devTypeList);
            Context.SaveEntity(EntityType.DeviceLinkList, sourceRecipientAssociations);

            // The last fixed value, reported before the end is logged and true is returned.
            progress = 100;
            Context.ReportProgress(progress);

            Context.LogEvent("Экспорт окончен");

            return true;
        }

    }
}
