namespace VersionConverter.Driver.Solrilor
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    using FirebirdSql.Data.FirebirdClient;

    using VersionConverter.Common;

    /// <summary>
    /// Builds the four entities ElsConverter saves: the driver tree with every panel's
    /// configuration text, the device type map, the staff profiles and the passes with their
    /// profiles. The driver tree, profile and pass builders return null when the database holds
    /// nothing for their step; the device type map is always returned.
    /// </summary>
    public class SolrilorXML
    {
        /// <summary>
        /// Device numbers come in blocks of 64: a panel's number is a multiple of 64 and its
        /// devices follow it inside the block, so the SQL finds a device's panel as
        /// F_TRUNCATE(sdn / 64) * 64. Parts are numbered outside the blocks.
        /// </summary>
        private const int PanelBlockSize = 64;

        /// <summary>
        /// Gives the device type of a number and, for outputs, whether it is an output group, so
        /// SolrilorGetDevInnerName can pick the prefix ConfigXML gives that device.
        /// </summary>
        private const string qDevInnerType =
"select S.SUBDEVICETYPE, EO.ISOUTGROUP from SUBDEVID S left outer join " +
"     ELSOUTOP EO on (EO.ELSOUTNO = S.SUBDEVICENO) " +
"where S.SUBDEVICENO = @SDN";

        private static readonly string[] PortIntFields =
        {
            "HASINIT", "INITTIME", "GLOBALAPB", "APBON", "CHECKAPBFAULT", "APBFORCE", "DELAYBEFORESENDING",
            "READINTERVAL", "READTOTALCONSTANT", "REPEATCOUNT", "BAUDRATE", "SENDUDPMODE"
        };

        private static readonly string[] PortStringFields = { "PASSKEY" };

        /// <summary>
        /// The columns qMBNetsBySoc and qMBESubnetsBySoc share; a column a query lacks reads as 0.
        /// </summary>
        private static readonly string[] NetIntFields =
        {
            "BAUDRATE", "MULTIMASTER", "OUTADDR", "SENDUDPMODE", "CHECKAPBFAULT", "DELAYTIME", "TIMEOUT",
            "MAXERRCOUNT", "MAXSENDCOUNT", "DELAYBEFORESENDING", "READINTERVAL", "READTOTALCONSTANT",
            "REPEATCOUNT", "VERSION", "PAIRCODE", "APBON", "USEMULTICUEVENTS", "SUBNETNO", "LINKSDN",
            "ISMBESUBNET", "APBFORCE", "NGPROTOCOL", "TCPOFFLINETIMEOUT", "UDPANSWERTIMEOUT"
        };

        private static readonly string[] NetStringFields = { "IP", "SUBNETMASK", "GATEWAY", "MAC" };

        /// <summary>
        /// Attribute name and column of each profile item value.
        /// </summary>
        private static readonly string[,] ProfItemFields =
        {
            { "pinCodeOnly", "PINCODEONLY" }, { "cardOnly", "CARDONLY" }, { "passInRestrict", "PASSINRESTRICT" },
            { "rOnGuard", "RONGUARD" }, { "rOffGuard", "ROFFGUARD" }, { "noAccess", "NOACCESS" },
            { "rOptions", "ROPTIONS" }, { "elsAction", "ELSACTION" }
        };

        /// <summary>
        /// The connection SolrilorGetDevInnerName reads from. It is static because ConfigXML
        /// calls the name helpers statically; one per thread, since an export runs on one thread.
        /// </summary>
        [ThreadStatic]
        private static FbConnection fNameConnection;

        private IExportContext fExportContext;
        private SolrilorLog fLog;
        private SolrilorDB fSolrilorDB;
        private int fTempId;

        public SolrilorXML(IExportContext aExportContext, SolrilorLog aLog)
        {
            this.fExportContext = aExportContext;
            this.fLog = aLog;
            this.fSolrilorDB = new SolrilorDB(aExportContext);
            fNameConnection = aExportContext.Connection;
        }

        /// <summary>
        /// A device's address is its place in its panel's block: sdn 70 in the block of panel 64
        /// is 6. A panel, at the start of its block, gets its block number instead: panel 128 is 2.
        /// </summary>
        public static int SolrilorGetDevAddress(int sdn)
        {
            int addr = sdn - (sdn / PanelBlockSize) * PanelBlockSize;
            return addr == 0 ? sdn / PanelBlockSize : addr;
        }

        /// <summary>
        /// The name ConfigXML gives the device inside its panel's configuration (prefix and
        /// address, e.g. "INP1", "OUTGR5", "MBDEV1"), or "NULL" for no device or a type it does not
        /// name.
        /// </summary>
        public static string SolrilorGetDevInnerName(int sdn)
        {
            string prefix = null;
            if (sdn > 0 && fNameConnection != null)
            {
                using (FbCommand command = fNameConnection.CreateCommand())
                {
                    command.CommandText = qDevInnerType;
                    command.Parameters.Add("@SDN", sdn);
                    using (FbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read() && !reader.IsDBNull(0))
                        {
                            bool isOutGroup = !reader.IsDBNull(1) && Convert.ToInt32(reader[1]) > 0;
                            prefix = GetInnerPrefix(Convert.ToInt32(reader[0]), isOutGroup);
                        }
                    }
                }
            }

            return prefix == null ? "NULL" : prefix + SolrilorGetDevAddress(sdn);
        }

        private static string GetInnerPrefix(int aDevType, bool aIsOutGroup)
        {
            switch (aDevType)
            {
                case SolrilorDB.tpCU:
                    return "MBDEV";
                case SolrilorDB.tpAlarmInput:
                case SolrilorDB.tpZone:
                case SolrilorDB.tp24hAlarmZone:
                    return "INP";
                case SolrilorDB.tpOut:
                    return aIsOutGroup ? "OUTGR" : "OUT";
                case SolrilorDB.tpDoor:
                case SolrilorDB.tpGate:
                case SolrilorDB.tpTurnstation:
                    return "DOOR";
                case SolrilorDB.tpReader:
                    return "RDR";
                case SolrilorDB.tpPart:
                    return "PART";
                default:
                    return null;
            }
        }

        /// <summary>
        /// driverList/driver per socket, with a comPort and a port device per option row, and a
        /// device per network and subnet; panels hang under their port or network.
        /// </summary>
        public XElement GetDriverList()
        {
            Query qSoc = this.fSolrilorDB.GetSocList();
            if (qSoc == null)
            {
                return null;
            }

            this.fLog.StepCount = this.fSolrilorDB.GetPanelCount();
            ConfigXML config = new ConfigXML(this.fExportContext, this.fSolrilorDB);
            XElement driverList = new XElement("driverList");
            int driverId = 0;
            while (qSoc.ReadData())
            {
                int socket = qSoc.GetFieldByNameAsInt32("SOCKETPORT", 0);
                string compName = this.fSolrilorDB.GetCompName(socket);
                this.fLog.LogMsg("Добавление драйвера " + compName);
                XElement driver = new XElement("driver",
                    new XAttribute("name", compName),
                    new XAttribute("socketId", socket),
                    new XAttribute("id", ++driverId),
                    new XAttribute("tempId", ++this.fTempId));

                Query qOpt = this.fSolrilorDB.GetDriverOptBySoc(socket);
                while (qOpt != null && qOpt.ReadData())
                {
                    int port = qOpt.GetFieldByNameAsInt32("PORTNO", 0);
                    driver.Add(new XElement("comPort",
                        new XAttribute("name", string.Format("COM{0}", port)),
                        new XAttribute("address", port)));
                    XElement portDevice = new XElement("device",
                        new XAttribute("address", port),
                        new XAttribute("name", qOpt.GetFieldByNameAsString("DEVICENAME", "")),
                        new XAttribute("visible", false),
                        new XAttribute("devType", SolrilorDB.tpSerialPort),
                        new XAttribute("tempId", ++this.fTempId),
                        GetParams(qOpt, PortIntFields, PortStringFields));
                    if (this.fSolrilorDB.ComportIsUsed(socket, port))
                    {
                        this.AddPanels(portDevice, this.fSolrilorDB.GetComportDevs(socket, port), config);
                    }
                    driver.Add(portDevice);
                }
                qOpt?.Close();

                this.AddNets(driver, this.fSolrilorDB.GetMBNetsBySoc(socket), SolrilorDB.tpSolrilorMBNet, config);
                this.AddNets(driver, this.fSolrilorDB.GetMBESubnetsBySoc(socket), SolrilorDB.tpSolrilorMBESubNet, config);
                driverList.Add(driver);
            }
            qSoc.Close();

            return driverId == 0 ? null : driverList;
        }

        private void AddNets(XElement aDriver, Query aNets, int aDevType, ConfigXML aConfig)
        {
            if (aNets == null)
            {
                return;
            }

            while (aNets.ReadData())
            {
                int sdn = aNets.GetFieldByNameAsInt32("SUBDEVICENO", 0);
                XElement net = new XElement("device",
                    new XAttribute("oldSdn", sdn),
                    new XAttribute("address", aNets.GetFieldByNameAsInt32("OUTADDR", 0)),
                    new XAttribute("name", aNets.GetFieldByNameAsString("SUBDEVICENAME", "")),
                    new XAttribute("visible", aNets.GetFieldByNameAsInt32("VISIBLE", 1) == 1),
                    new XAttribute("devType", aDevType),
                    GetParams(aNets, NetIntFields, NetStringFields));
                this.AddPanels(net, this.fSolrilorDB.GetMBNetDevs(sdn), aConfig);
                aDriver.Add(net);
            }
            aNets.Close();
        }

        /// <summary>
        /// One device per panel row, holding its configuration text and its device lists.
        /// GetDevConfig refills the lists for every panel, so they are taken before the next row.
        /// </summary>
        private void AddPanels(XElement aParent, Query aPanels, ConfigXML aConfig)
        {
            if (aPanels == null)
            {
                return;
            }

            while (aPanels.ReadData())
            {
                int sdn = aPanels.GetFieldByNameAsInt32("SUBDEVICENO", 0);
                string name = aPanels.GetFieldByNameAsString("SUBDEVICENAME", "");
                this.fLog.LogMsg("Добавление прибора " + name);
                string text = aConfig.GetDevConfig(aPanels);
                aParent.Add(new XElement("device",
                    new XAttribute("oldSdn", sdn),
                    new XAttribute("address", SolrilorGetDevAddress(sdn)),
                    new XAttribute("name", name),
                    new XAttribute("visible", aPanels.GetFieldByNameAsInt32("VISIBLE", 1) == 1),
                    new XAttribute("devType", SolrilorDB.tpCU),
                    new XElement("SpecificParams", new XElement("SpecificParams",
                        new XElement("config", text, new XAttribute("type", "String")))),
                    this.GetDevList("Входы", aConfig.InputList),
                    this.GetDevList("Выходы", aConfig.OutList),
                    this.GetDevList("Группы выходов", aConfig.OutGroupList),
                    this.GetDevList("Двери", aConfig.DoorList),
                    this.GetDevList("Считыватели", aConfig.ReaderList),
                    this.GetDevList("Разделы", aConfig.PartList)));
                this.fLog.UpdateProgress();
            }
            aPanels.Close();
        }

        private XElement GetDevList(string aName, List<XElement> aDevices)
        {
            return new XElement("device",
                new XAttribute("address", 0),
                new XAttribute("name", aName),
                new XAttribute("visible", false),
                new XAttribute("devType", SolrilorDB.tpGroup),
                new XAttribute("tempId", ++this.fTempId),
                aDevices);
        }

        private static XElement GetParams(Query aQuery, string[] aIntFields, string[] aStringFields)
        {
            XElement result = new XElement("SpecificParams");
            foreach (string field in aIntFields)
            {
                result.Add(new XElement(field, aQuery.GetFieldByNameAsInt32(field, 0), new XAttribute("type", "Int32")));
            }
            foreach (string field in aStringFields)
            {
                result.Add(new XElement(field, aQuery.GetFieldByNameAsString(field, ""), new XAttribute("type", "String")));
            }
            return new XElement("SpecificParams", result);
        }

        /// <summary>
        /// The old driver's own type codes and the common codes that replace them: its serial port
        /// and its device group.
        /// </summary>
        public XElement GetDevTypeList()
        {
            return new XElement("devTypeList",
                new XElement("devType", new XAttribute("id", SolrilorDB.tpElsSerialPort), new XAttribute("newId", SolrilorDB.tpSerialPort)),
                new XElement("devType", new XAttribute("id", SolrilorDB.tpElsGroup), new XAttribute("newId", SolrilorDB.tpGroup)));
        }

        /// <summary>
        /// profileList/profile[id name] with one item per row; an item with no panel has no
        /// panelOldSdn.
        /// </summary>
        public XElement GetPersProf()
        {
            int count = this.fSolrilorDB.GetPersItemCount();
            Query q = count == 0 ? null : this.fSolrilorDB.GetPersProf();
            if (q == null)
            {
                return null;
            }

            this.fLog.LogMsg(string.Format("Элементов профилей: {0}", count));
            XElement profileList = new XElement("profileList");
            XElement profile = null;
            while (q.ReadData())
            {
                int id = q.GetFieldByNameAsInt32("PROFID", 0);
                if (profile == null || (int)profile.Attribute("id") != id)
                {
                    profile = new XElement("profile",
                        new XAttribute("id", id),
                        new XAttribute("name", q.GetFieldByNameAsString("ELSPERSPROFNAME", "")));
                    profileList.Add(profile);
                }

                XElement item = new XElement("item");
                int panel = q.GetFieldByNameAsInt32("PANELNO", -1);
                if (panel != -1)
                {
                    item.Add(new XAttribute("panelOldSdn", panel));
                }
                for (int i = 0; i < ProfItemFields.GetLength(0); i++)
                {
                    item.Add(new XAttribute(ProfItemFields[i, 0], q.GetFieldByNameAsInt32(ProfItemFields[i, 1], 0)));
                }
                profile.Add(item);
            }
            q.Close();

            return profileList;
        }

        /// <summary>
        /// passInfoList/pass[id passType] with a profile[id] per linked profile.
        /// </summary>
        public XElement GetPassList()
        {
            int count = this.fSolrilorDB.GetPassCount();
            Query q = count == 0 ? null : this.fSolrilorDB.GetPassList();
            if (q == null)
            {
                return null;
            }

            this.fLog.LogMsg(string.Format("Карт: {0}", count));
            XElement passList = new XElement("passInfoList");
            XElement pass = null;
            while (q.ReadData())
            {
                int id = q.GetFieldByNameAsInt32("PASSID", 0);
                if (pass == null || (int)pass.Attribute("id") != id)
                {
                    pass = new XElement("pass",
                        new XAttribute("id", id),
                        new XAttribute("passType", q.GetFieldByNameAsInt32("PASSTYPE", 0)));
                    passList.Add(pass);
                }

                int profId = q.GetFieldByNameAsInt32("PROFID", -1);
                if (profId != -1)
                {
                    pass.Add(new XElement("profile", new XAttribute("id", profId)));
                }
            }
            q.Close();

            return passList;
        }
    }
}
