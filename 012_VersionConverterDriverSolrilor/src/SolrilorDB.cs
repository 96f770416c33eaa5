/*
 * Holds the SQL that reads the driver's configuration tables and wraps each statement in a method
 * that formats its integer arguments into the text with string.Format and opens it through the
 * export context. The statements are keyed by socket port, network subdevice number or panel
 * subdevice number, so the results of one query supply the arguments of the next. List methods
 * return an open Query, or null when it fails to open, and leave reading and closing to the
 * caller. The single-value methods read at most one row and close the query themselves.
 */
namespace VersionConverter.Driver.Solrilor
{
    using VersionConverter.Common;

    internal class SolrilorDB
    {
        /// <summary>
        /// Context that every Query is created against; assigned once in the constructor.
        /// </summary>
        private IExportContext fExportContext;

        /// <summary>
        /// Driver number that GetSocList matches against DEVICES.DRIVERNO, so only sockets that
        /// carry devices of this driver are listed.
        /// </summary>
        private const int OldDriverId = 0x24000000;

        /// <summary>
        /// Subdevice type codes as stored in SUBDEVID.SUBDEVICETYPE. Several statements hard-code
        /// the same numbers instead of using these constants: 5 in qGetPanelCount is tpCU, 13 in
        /// qGetInterlocks is tpPart, and 28 and 40 in the network queries are tpSolrilorMBNet and
        /// tpSolrilorMBESubNet. Changing a value here therefore does not change that SQL.
        /// </summary>
        public const int tpDriverDevice = 0;
        public const int tpDoor = 3;
        public const int tpGate = 4;
        public const int tpCU = 5;
        public const int tpAlarmInput = 6;
        public const int tpAlarmZone = 6;
        public const int tpFlame = 8;
        public const int tpKey = 9;
        public const int tpOut = 10;
        public const int tpZone = 12;
        public const int tpPart = 13;
        public const int tpReader = 19;
        public const int tpKeyboard = 20;
        public const int tp24hAlarmZone = 21;
        public const int tpTurnstation = 22;
        public const int tpGateway = 25;
        public const int tpPartsGroup = 27;
        public const int tpSolrilorMBNet = 28;
        public const int tpOper = 29;
        public const int tpPanelUser = 30;
        public const int tpSolrilorMBESubNet = 40;
        public const int tpSolrilorMBEDevice = 41;
        public const int tpSerialPort = 42;
        public const int tpGroup = 43;
        public const int tpOPSGroup = 47;

        public const int tpElsGroup = 0;
        public const int tpElsSerialPort = 55;

        /// <summary>
        /// DISTINCT returns each socket port once, even when several devices of the driver share
        /// it. {0} is always OldDriverId.
        /// </summary>
        private const string qSocList = "SELECT DISTINCT SOCKETPORT FROM DEVICES WHERE DRIVERNO = {0}";

        /// <summary>
        /// Returns one row per port of the socket, together with the name of the device on that
        /// port. The inner join needs both socket and port to match a DEVICES row, so port options
        /// without a device row are dropped. Rows come in port-number order.
        /// </summary>
        private const string qDriverOptBySoc =
   "SELECT " +
   "  D.DEVICENAME, " +
   "  E.PASSKEY, " +
   "  E.HASINIT, " +
   "  E.INITTIME, " +
   "  E.GLOBALAPB, " +
   "  E.APBON, " +
   "  E.CHECKAPBFAULT, " +
   "  E.APBFORCE, " +
   "  E.PORTNO, " +
   "  E.DELAYBEFORESENDING, " + 
   "  E.READINTERVAL, " + 
   "  E.READTOTALCONSTANT, " +
   "  E.REPEATCOUNT, " +
   "  E.BAUDRATE, " +
   "  E.SENDUDPMODE " +
   " FROM " +
   "  ELSDRVOP E " +
   "  INNER JOIN " +
   "  DEVICES D " +
   "  ON (E.SOCKETNO  = D.SOCKETPORT) AND " +
   "     (E.PORTNO    = D.DEVICEPORTNO) " +
   " WHERE E.SOCKETNO = {0} " + // 0
   " ORDER BY E.PORTNO ";

        /// <summary>
        /// Type 28 matches tpSolrilorMBNet, so this returns only the network rows of the socket,
        /// ordered by their output address. The trailing numbers give each field's position; keep
        /// them in step when adding or removing a column.
        /// </summary>
        private const string qMBNetsBySoc =
  "SELECT " +
  "       E.SUBDEVICENO, " + // 0
  "       S.SUBDEVICENAME, " + // 1
  "       E.IP, " + // 2
  "       E.SUBNETMASK, " + // 3
  "       E.GATEWAY, " + // 4
  "       E.MAC, " + // 5
  "       E.BAUDRATE, " + // 6
  "       E.MULTIMASTER, " + // 7
  "       E.OUTADDR, " + // 8
  "       E.SENDUDPMODE, " + // 9
  "       E.CHECKAPBFAULT, " + // 10
  "       E.DELAYTIME, " + // 11
  "       E.TIMEOUT, " + // 12
  "       E.MAXERRCOUNT, " + // 13
  "       E.MAXSENDCOUNT, " + // 14
  "       E.DELAYBEFORESENDING, " + // 15
  "       E.READINTERVAL, " + // 16
  "       E.READTOTALCONSTANT, " + // 17
  "       E.REPEATCOUNT, " + // 18
  "       E.VERSION, " + // 19
  "       E.PAIRCODE, " + // 20
  "       E.APBON, " + // 21
  "       E.USEMULTICUEVENTS, " + // 22
  "       E.SUBNETNO, " + // 23
  "       E.LINKSDN, " + // 24
  "       E.ISMBESUBNET, " + // 25
  "       E.SENDUDP, " + // 26
  "       E.APBFORCE, " + // 27
  "       E.HWVERSION, " + // 28
  "       E.EQUCHANGED, " + // 29
  "       E.MBNETHWTYPE, " + // 30
  "       E.EXCLUDED, " + // 31
  "       E.NGPROTOCOL, " + // 32
  "       E.TCPOFFLINETIMEOUT, " + // 33
  "       E.UDPANSWERTIMEOUT, " + // 34
  "       S.VISIBLE " + // 35
  "FROM " +
  "       SUBDEVID S, " +
  "       ELSMBNETS E " +
  "WHERE S.SOCKETPORT = {0} AND " + // 0
  "      S.SUBDEVICETYPE = 28 AND " +
  "      S.SUBDEVICENO = E.SUBDEVICENO " +
  "ORDER BY E.OUTADDR ";

        /// <summary>
        /// Type 40 matches tpSolrilorMBESubNet, and this query reads the same ELSMBNETS table as
        /// qMBNetsBySoc but orders by subnet number and leaves out SENDUDP, HWVERSION, EQUCHANGED,
        /// MBNETHWTYPE and EXCLUDED. So APBFORCE is at position 26 here, not 27 as in qMBNetsBySoc.
        /// </summary>
        private const string qMBESubnetsBySoc =
  "SELECT E.SUBDEVICENO, " + // 0
  "       S.SUBDEVICENAME, " + // 1
  "       E.IP, " + // 2
  "       E.SUBNETMASK, " + // 3
  "       E.GATEWAY, " + // 4
  "       E.MAC, " + // 5
  "       E.BAUDRATE, " + // 6
  "       E.MULTIMASTER, " + // 7
  "       E.OUTADDR, " + // 8
  "       E.SENDUDPMODE, " + // 9
  "       E.CHECKAPBFAULT, " + // 10
  "       E.DELAYTIME, " + // 11
  "       E.TIMEOUT, " + // 12
  "       E.MAXERRCOUNT, " + // 13
  "       E.MAXSENDCOUNT, " + // 14
  "       E.DELAYBEFORESENDING, " + // 15
  "       E.READINTERVAL, " + // 16
  "       E.READTOTALCONSTANT, " + // 17
  "       E.REPEATCOUNT, " + // 18
  "       E.VERSION, " + // 19
  "       E.PAIRCODE, " + // 20
  "       E.APBON, " + // 21
  "       E.USEMULTICUEVENTS, " + // 22
  "       E.SUBNETNO, " + // 23
  "       E.LINKSDN, " + // 24
  "       E.ISMBESUBNET, " + // 25
  "       E.APBFORCE, " + // 26
  "       E.NGPROTOCOL, " + // 27
  "       E.TCPOFFLINETIMEOUT, " + // 28
  "       E.UDPANSWERTIMEOUT, " + // 29
  "       S.VISIBLE " + // 30
  "  FROM SUBDEVID S, ELSMBNETS E " +
  "WHERE S.SOCKETPORT = {0} AND " + // 0
  "      S.SUBDEVICETYPE = 40 AND " +
  "      S.SUBDEVICENO = E.SUBDEVICENO " +
  "  ORDER BY E.SUBNETNO";

        /// <summary>
        /// Lists the panels attached to one network subdevice. The right outer join keeps panels
        /// that have no ELSERRSTATUS row; for those, STATUS at position 53 is null. The inner join
        /// to SUBDEVID drops panels that have no subdevice entry. Because {0} filters on
        /// ELSMBNETSDN, the left join to ELSMBNETS always finds that network, so SUBNETNO and
        /// OUTADDR in the ORDER BY are the same for every row. The order then falls back to the
        /// panel number.
        /// </summary>
        private const string qGetMBNetDevs =
  "SELECT S.SUBDEVICENO, " + // 0
  "       S.SUBDEVICENAME, " + // 1
  "       EP.PANELTYPE, " + // 2
  "       EP.DOUBLESIDE, " + // 3
  "       EP.KBTYPE, " + // 4
  "       EP.READERINTERFACE, " + // 5
  "       EP.LOCALAPB, " + // 6
  "       EP.GLOBALAPB, " + // 7
  "       EP.USETAMPER, " + // 8
  "       EP.POWERMON, " + // 9
  "       EP.CHECKBATTERY, " + // 10
  "       EP.RESETAPB, " + // 11
  "       EP.XBTYPE, " + // 12
  "       EP.USEPINS, " + // 13
  "       EP.SZCONSTCARDS, " + // 14
  "       EP.SZTEMPCARDS, " + // 15
  "       EP.MBVERSION, " + // 16
  "       EP.EVERSION, " + // 17
  "       EP.MMTMOUT, " + // 18
  "       EP.REPLYDELAY, " + // 19
  "       EP.LOCKCARDTIME, " + // 20
  "       EP.INITMODE, " + // 21
  "       EP.INITTIME, " + // 22
  "       EP.USEPINASN1000, " + // 23
  "       EP.ELSMBNETSDN, " + // 24
  "       EP.EXTMEMORYUSING, " + // 25
  "       EP.EVBUFCOUNT, " + // 26
  "       EP.ALITEMCOUNT, " + // 27
  "       EP.TZITEMCOUNT, " + // 28
  "       EP.CODESIZE, " + // 29
  "       EP.TMAPBTIME, " + // 30
  "       EP.USETMAPB, " + // 31
  "       EP.SENDUDP, " + // 32
  "       EP.IP, " + // 33
  "       EP.SUBNETMASK, " + // 34
  "       EP.GATEWAY, " + // 35
  "       EP.MAC, " + // 36
  "       EP.SENDUDPMODE, " + // 37
  "       EP.DELAYTIME, " + // 38
  "       EP.TMOUTTIME, " + // 39
  "       EP.MAXERRCOUNT, " + // 40
  "       EP.MAXSENDCOUNT, " + // 41
  "       EP.DELAYBEFORESENDING, " + // 42
  "       EP.INITDEVSTATESAFTERRESET, " + // 43
  "       EP.DESCRIPTION, " + // 44
  "       EP.HWADDR, " + // 45
  "       EP.HWBAUD, " + // 46
  "       EP.HWMBVERSION, " + // 47
  "       EP.HWEVERSION, " + // 48
  "       EP.HWPANELTYPE, " + // 49
  "       EP.HWXBTYPE, " + // 50
  "       EP.EQUCHANGED, " + // 51
  "       EP.EXCLUDED, " + // 52
  "       ERR.STATUS, " + // 53
  "       EP.MUSTINITCARDS, " + // 54
  "       EP.MUSTINITAPB, " + // 55
  "       EP.MUSTINITDT, " + // 56
  "       S.VISIBLE " + // 57
  "FROM ELSERRSTATUS ERR RIGHT OUTER JOIN " +
  "     ELSPANOP EP ON (ERR.PANELNO = EP.PANELNO) " +
  "           LEFT OUTER JOIN " +
  "     ELSMBNETS EN ON (EP.ELSMBNETSDN = EN.SUBDEVICENO) " +
  "           INNER JOIN " +
  "     SUBDEVID S ON (EP.PANELNO = S.SUBDEVICENO) " +
  "WHERE " +
  "      EP.ELSMBNETSDN = {0} " + // SUBDEVICENO - ElsMBNets
  "ORDER BY EN.SUBNETNO, EN.OUTADDR, S.SUBDEVICENO";

        /// <summary>
        /// Has the same 58 columns at the same positions as qGetMBNetDevs, so a column change in
        /// one must be made in the other to keep field indexes valid for both. This statement picks
        /// panels by socket {0} and port {1}. ELSMBNETSDN = 0 limits it to panels that are not
        /// under any network subdevice, which are exactly the rows qGetMBNetDevs can never return
        /// for a real network number.
        /// </summary>
        private const string qGetComportDevs =

"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       EP.PANELTYPE, " + // 2
"       EP.DOUBLESIDE, " + // 3
"       EP.KBTYPE, " + // 4
"       EP.READERINTERFACE, " + // 5
"       EP.LOCALAPB, " + // 6
"       EP.GLOBALAPB, " + // 7
"       EP.USETAMPER, " + // 8
"       EP.POWERMON, " + // 9
"       EP.CHECKBATTERY, " + // 10
"       EP.RESETAPB, " + // 11
"       EP.XBTYPE, " + // 12
"       EP.USEPINS, " + // 13
"       EP.SZCONSTCARDS, " + // 14
"       EP.SZTEMPCARDS, " + // 15
"       EP.MBVERSION, " + // 16
"       EP.EVERSION, " + // 17
"       EP.MMTMOUT, " + // 18
"       EP.REPLYDELAY, " + // 19
"       EP.LOCKCARDTIME, " + // 20
"       EP.INITMODE, " + // 21
"       EP.INITTIME, " + // 22
"       EP.USEPINASN1000, " + // 23
"       EP.ELSMBNETSDN, " + // 24
"       EP.EXTMEMORYUSING, " + // 25
"       EP.EVBUFCOUNT, " + // 26
"       EP.ALITEMCOUNT, " + // 27
"       EP.TZITEMCOUNT, " + // 28
"       EP.CODESIZE, " + // 29
"       EP.TMAPBTIME, " + // 30
"       EP.USETMAPB, " + // 31
"       EP.SENDUDP, " + // 32
"       EP.IP, " + // 33
"       EP.SUBNETMASK, " + // 34
"       EP.GATEWAY, " + // 35
"       EP.MAC, " + // 36
"       EP.SENDUDPMODE, " + // 37
"       EP.DELAYTIME, " + // 38
"       EP.TMOUTTIME, " + // 39
"       EP.MAXERRCOUNT, " + // 40
"       EP.MAXSENDCOUNT, " + // 41
"       EP.DELAYBEFORESENDING, " + // 42
"       EP.INITDEVSTATESAFTERRESET, " + // 43
"       EP.DESCRIPTION, " + // 44
"       EP.HWADDR, " + // 45
"       EP.HWBAUD, " + // 46
"       EP.HWMBVERSION, " + // 47
"       EP.HWEVERSION, " + // 48
"       EP.HWPANELTYPE, " + // 49
"       EP.HWXBTYPE, " + // 50
"       EP.EQUCHANGED, " + // 51
"       EP.EXCLUDED, " + // 52
"       ERR.STATUS, " + // 53
"       EP.MUSTINITCARDS, " + // 54
"       EP.MUSTINITAPB, " + // 55
"       EP.MUSTINITDT, " + // 56
"       S.VISIBLE " + // 57
"from ELSERRSTATUS ERR right outer join " +
"     ELSPANOP EP on (ERR.PANELNO = EP.PANELNO) " +
"           left outer join " +
"     ELSMBNETS EN on (EP.ELSMBNETSDN = EN.SUBDEVICENO) " +
"           inner join " +
"     SUBDEVID S on (EP.PANELNO = S.SUBDEVICENO) " +
"where EP.SOCKETNO = {0} and " + // SOCKETNO - SOCKETPORT для DRIVERNO = {0}
"      EP.PORTNO = {1} and " +
"      EP.ELSMBNETSDN = 0 " +
"order by S.SUBDEVICENO";

        /// <summary>
        /// Returns the inputs of one panel with the type of each input at position 2, because
        /// inputs of different subdevice types come from this one table. Inputs without a SUBDEVID
        /// row are dropped by the inner join.
        /// </summary>
        private const string qGetDevInputs =


"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       S.SUBDEVICETYPE, " + // 2
"       I.INTEGRTIME, " + // 3
"       I.PHYSTYPE, " + // 4
"       I.TRACEUNGUARDSTATE, " + // 5
"       I.FIXTROUBLE, " + // 6
"       I.USEMONITOR, " + // 7
"       I.ALLARMED, " + // 8
"       I.RESTORETIME, " + // 9
"       I.ZONETYPE, " + // 10
"       I.AUTOARMFROMARMFAULT, " + // 11
"       I.AUTOARMFROMALARM, " + // 12
"       I.ARMDELAY, " + // 13
"       I.ALARMDELAY, " + // 14
"       I.AUTOARMFROMALARMDELAY, " + // 15
"       I.CHECKRESISTANCE, " + // 16
"       S.VISIBLE " + // 17
"from ELSINPOP I inner join " +
"     SUBDEVID S on (I.ELSINPNO = S.SUBDEVICENO) " +
"where I.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by S.SUBDEVICENO";

        /// <summary>
        /// Returns the outputs of one panel whose ISOUTGROUP is 0. qGetDevOutGroups has the same
        /// columns but takes ISOUTGROUP &gt; 0. Between them they cover every row with a
        /// non-negative flag, and a row with a negative flag would appear in neither.
        /// </summary>
        private const string qGetDevOuts =
"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       EO.ISOUTGROUP, " + // 2
"       EO.INVERT, " + // 3
"       EO.STATEMON, " + // 4
"       EO.OFFMON, " + // 5
"       EO.DEFLATENCY, " + // 6
"       EO.DEFACTHALFCYCLE, " + // 7
"       EO.DEFINACTHALFCYCLE, " + // 8
"       EO.DEFREPEATCOUNT, " + // 9
"       EO.DEFMEASUREUNIT, " + // 10
"       S.VISIBLE " + // 11
"from ELSOUTOP EO inner join " +
"     SUBDEVID S on (EO.ELSOUTNO = S.SUBDEVICENO) " +
"where EO.PANELNO = {0} and EO.ISOUTGROUP = 0 " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by S.SUBDEVICENO";

        /// <summary>
        /// Returns output groups, meaning ELSOUTOP rows with ISOUTGROUP above 0. The columns match
        /// qGetDevOuts position for position.
        /// </summary>
        private const string qGetDevOutGroups =
"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       EO.ISOUTGROUP, " + // 2
"       EO.INVERT, " + // 3
"       EO.STATEMON, " + // 4
"       EO.OFFMON, " + // 5
"       EO.DEFLATENCY, " + // 6
"       EO.DEFACTHALFCYCLE, " + // 7
"       EO.DEFINACTHALFCYCLE, " + // 8
"       EO.DEFREPEATCOUNT, " + // 9
"       EO.DEFMEASUREUNIT, " + // 10
"       S.VISIBLE " + // 11
"from ELSOUTOP EO inner join " +
"     SUBDEVID S on (EO.ELSOUTNO = S.SUBDEVICENO) " +
"where EO.PANELNO = {0} and EO.ISOUTGROUP > 0 " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by S.SUBDEVICENO";

        /// <summary>
        /// Gives one output's ISOUTGROUP flag on its own. The caller gets zero rows when the output
        /// number has no ELSOUTOP row.
        /// </summary>
        private const string qGetOutGroupFlag =
"select EO.ISOUTGROUP from ELSOUTOP EO " +
"where EO.ELSOUTNO = {0} "; // ELSOUTNO - SUBDEVICENO из запроса qGetDevOuts (ELSOUTOP.ELSOUGHNO) или qGetDevOutGroups

        /// <summary>
        /// Returns the output numbers that belong to one group. There is no ORDER BY, so the
        /// database decides the row order.
        /// </summary>
        private const string qGetGroupOuts =
"select EG.OUTPUTNO from ELSOUTGR EG " +
"where EG.ELSOUTGRNO = {0} "; // ELSOUTGRNO - ELSOUTOP.ELSOUGHNO из запроса qGetDevOuts или qGetDevOutGroups

        /// <summary>
        /// Returns the doors of one panel in subdevice-number order, with the door's own subdevice
        /// type at position 2.
        /// </summary>
        private const string qGetDoors =
"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       S.SUBDEVICETYPE, " + // 2
"       ED.LOCKTYPE, " + // 3
"       ED.TRACEPASSAGE, " + // 4
"       ED.TRACEOUT, " + // 5
"       ED.LOCKCTRLOUT, " + // 6
"       ED.OUTLOCKCTRLOUT, " + // 7
"       ED.LEAVEREQUESTINP, " + // 8
"       ED.DOORPIN, " + // 9
"       ED.DOORPINCLOSE, " + // 10
"       ED.AUTOCLOSE, " + // 11
"       ED.AUTOCLOSEOUT, " + // 12
"       ED.DOORPINSHUNTTM, " + // 13
"       ED.DOORPINOUTSHUNTTM, " + // 14
"       ED.INOUTLAT, " + // 15
"       ED.OUTOUTLAT, " + // 16
"       ED.INOUTTM, " + // 17
"       ED.OUTOUTTM, " + // 18
"       ED.NOMONCLOSEINP, " + // 19
"       ED.NOMONCLOSEOUT, " + // 20
"       ED.NOTALARM, " + // 21
"       ED.LOCKMONITORY, " + // 22
"       ED.CONTROLUNIT, " + // 23
"       ED.CHECKEVCOUNTER, " + // 24
"       ED.MONITORYEVCOUNTER, " + // 25
"       ED.MONITORYEVCOUNTERACCLEV, " + // 26
"       S.VISIBLE " + // 27
"from ELSDOOR ED inner join " +
"     SUBDEVID S on (ED.DOORNO = S.SUBDEVICENO) " +
"where ED.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by S.SUBDEVICENO";

        /// <summary>
        /// Returns the readers of one panel. DOORNO at position 6 and PARTNO at position 17 are
        /// subdevice numbers that point to other records rather than indexes into this result.
        /// </summary>
        private const string qGetReaders =
"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       S.SUBDEVICETYPE, " + // 2
"       ER.READERROLE, " + // 3
"       ER.KBUSED, " + // 4
"       ER.RDRUSED, " + // 5
"       ER.DOORNO, " + // 6
"       ER.UNDERCOMPULTION, " + // 7
"       ER.MONITORORDCARDS, " + // 8
"       ER.MONUSERUNCONDACT, " + // 9
"       ER.MONUSERCONDACT, " + // 10
"       ER.GUARDCTRLINPNO, " + // 11
"       ER.GCONFIRMINP, " + // 12
"       ER.GCANCELINP, " + // 13
"       ER.SOUNDOUT, " + // 14
"       ER.GREENLEDOUT, " + // 15
"       ER.REDLEDOUT, " + // 16
"       ER.PARTNO, " + // 17
"       ER.INDICATIONMODE, " + // 18
"       ER.BREAKANDRETENTIONSOUND, " + // 19
"       ER.DISARMINDICATE, " + // 20
"       ER.CHECKCARDRETENTION, " + // 21
"       ER.KBSOUND, " + // 22
"       ER.RDRSOUND, " + // 23
"       ER.GUARDIANRIGHTS, " + // 24
"       ER.PINPROXTIME, " + // 25
"       ER.BETWEENCARDSTIME, " + // 26
"       ER.GUARDLATENCY, " + // 27
"       ER.SOFTAPB_TM, " + // 28
"       ER.SOFTAPB_CA, " + // 29
"       ER.NOUSERROPTIONS, " + // 30
"       ER.CARDLIMIT, " + // 31
"       ER.USEROPT1, " + // 32
"       ER.USEROPT2, " + // 33
"       ER.USEROPT3, " + // 34
"       ER.USESEQUENCY, " + // 35
"       ER.LOCKCARDTIME, " + // 36
"       S.VISIBLE " + // 37
"from ELSRDR ER inner join " +
"     SUBDEVID S on (ER.READERNO = S.SUBDEVICENO) " +
"where ER.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by S.SUBDEVICENO";

        /// <summary>
        /// Returns the parts of one panel with their options. Both joins are inner, so a part that
        /// has no ELSPARTSOPT row or no SUBDEVID row is left out.
        /// </summary>
        private const string qGetParts =
"select S.SUBDEVICENO, " + // 0
"       S.SUBDEVICENAME, " + // 1
"       EPTO.GUARDPROX, " + // 2
"       EPTO.GUARDPINONLY, " + // 3
"       EPTO.GUARDPINPROX, " + // 4
"       EPTO.GUARDFROMPC, " + // 5
"       EPTO.AUTOARMAFTEROUT, " + // 6
"       EPTO.AUTODISARMAFTERENTRANCE, " + // 7
"       EPTO.NEEDALLZONESREADY, " + // 8
"       EPTO.MONITORINGEVENTS, " + // 9
"       EPTO.LASTUSERAUTOARM, " + // 10
"       EPTO.PINCODEARM, " + // 11
"       EPTO.PINCODEDISARM, " + // 12
"       EPTO.ADDR, " + // 13
"       S.VISIBLE " + // 14
"from ELSPARTS EPTS inner join " +
"     SUBDEVID S on (EPTS.PARTNO = S.SUBDEVICENO) inner join " +
"     ELSPARTSOPT EPTO on (EPTS.PARTNO = EPTO.PARTNO) " +
"where EPTS.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by S.SUBDEVICENO";

        /// <summary>
        /// Returns the type and number of each device assigned to one part, sorted by type and then
        /// by number. For example, all type 6 entries come before type 19 entries.
        /// </summary>
        private const string qGetPartDevs =
"select EPT.DEVTYPE, " + // 0
"       EPT.DEVNO " + // 1
"from ELSPART EPT " +
"where EPT.PARTNO = {0} " + // PARTNO - SUBDEVICENO из запроса qGetParts
"order by EPT.DEVTYPE, EPT.DEVNO";

        /// <summary>
        /// Returns one row per ELSPCNOPT address of the panel. The left join fills DEVTYPE and
        /// DEVNO when ELSPCN has a device at the same panel and address, and leaves them null
        /// otherwise. An address with several devices yields several rows.
        /// </summary>
        private const string qGetPCNs =
"select EPD.DEVTYPE, " + // 0
"       EPD.DEVNO, " + // 1
"       EPO.ADDR, " + // 2
"       EPO.CONTROLOUTNO, " + // 3
"       EPO.CONTROLPROGRAMNO, " + // 4
"       EPO.LATENCY, " + // 5
"       EPO.ACTHALFCYCLE, " + // 6
"       EPO.INACTHALFCYCLE, " + // 7
"       EPO.REPEATCOUNT, " + // 8
"       EPO.MEASUREUNIT " + // 9
"from ELSPCNOPT EPO left outer join " +
"     ELSPCN EPD on (EPO.PANELNO = EPD.PANELNO) and (EPO.ADDR = EPD.ADDR) " +
"where EPO.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by EPO.ADDR";

        /// <summary>
        /// Returns the output formulas of one panel, ordered by FORMULANO rather than by their own
        /// ID at position 0.
        /// </summary>
        private const string qGetOutFormuls =
"select EF.ELSOUTFLNO, " + // 0
"       EF.OUTFLNAME, " + // 1
"       EF.FORMULANO, " + // 2
"       EF.LATENCY, " + // 3
"       EF.ACTHALFCYCLE, " + // 4
"       EF.INACTHALFCYCLE, " + // 5
"       EF.REPEATCOUNT, " + // 6
"       EF.MEASUREUNIT " + // 7
"from ELSOUTFL EF " +
"where EF.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by EF.FORMULANO";

        /// <summary>
        /// Returns the logic formulas of one panel. The three self-joins turn PARAM1 to PARAM3
        /// (logic formula IDs) into those formulas' FORMULANO values at positions 10, 12 and 14.
        /// The SUBDEVID joins give the subdevice type of SOURCE1 to SOURCE3. Any parameter or
        /// source with no match comes back null because every join is outer.
        /// </summary>
        private const string qGetLogFormuls =
"select EF.LOGFORMULANO, " + // 0
"       EF.FLDESC, " + // 1
"       EF.FORMULANO, " + // 2
"       EF.INVERT, " + // 3
"       EF.INVERT1, " + // 4
"       EF.INVERT2, " + // 5
"       EF.INVERT3, " + // 6
"       EF.OP1, " + // 7
"       EF.OP2, " + // 8
"       EF.PARAM1, " + // 9
"       EF1.formulano as formulano1, " + // 10
"       EF.PARAM2, " + // 11
"       EF2.formulano as formulano2, " + // 12
"       EF.PARAM3, " + // 13
"       EF3.formulano as formulano3, " + // 14
"       EF.SOURCE1, " + // 15
"       S1.SUBDEVICETYPE as DEVTYPE1, " + // 16
"       EF.SOURCE2, " + // 17
"       S2.SUBDEVICETYPE as DEVTYPE2, " + // 18
"       EF.SOURCE3, " + // 19
"       S3.SUBDEVICETYPE as DEVTYPE3 " + // 20
"from ELSLOGFORMULAS EF left outer join " +
"     SUBDEVID S1 on (EF.SOURCE1 = S1.SUBDEVICENO) left outer join " +
"     SUBDEVID S2 on (EF.SOURCE2 = S2.SUBDEVICENO) left outer join " +
"     SUBDEVID S3 on (EF.SOURCE3 = S3.SUBDEVICENO) left outer join  " +
"     ELSLOGFORMULAS EF1 on (EF.PARAM1 = EF1.LOGFORMULANO) left outer join  " +
"     ELSLOGFORMULAS EF2 on (EF.PARAM2 = EF2.LOGFORMULANO) left outer join " +
"     ELSLOGFORMULAS EF3 on (EF.PARAM3 = EF3.LOGFORMULANO) " +
"where EF.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by EF.FORMULANO ";

        /// <summary>
        /// Unions three sets of interaction rows for panel {0}, and string.Format fills every {0}.
        /// The first branch takes actions whose destination is not a part (type 13) and lies in the
        /// panel's block of 64 subdevice numbers. It also filters them through the nested select on
        /// source subdevices. F_TRUNCATE(n / 64) * 64 gives the block base, so destination 130
        /// gives 128. That branch can only match when the panel number is itself a multiple of 64.
        /// The second and third branches take actions whose destination or source is a part of the
        /// panel. UNION drops rows repeated across branches. EVPARAM2 has no number but sits at
        /// position 8.
        /// </summary>
        private const string qGetInterlocks =
"select* from" +
"(select E.ELSACTID, " + // 0
"       E.DESTINATION, " + // 1
"       E.SOURCE, " + // 2
"       E.MSGID, " + // 3
"       E.ELSACTION, " + // 4
"       E.ACTTIME, " + // 5
"       EF3.FORMULANO as ELSOUTFLNO, " + // 6
"       E.EVPARAM1, " + // 7
"       E.EVPARAM2, " +
"       EF1.FORMULANO as LOGFORMULANO, " + // 9
"       E.CMDPARAM1, " + // 10
"       E.CMDPARAM2, " + // 11
"       E.HASCONDITION, " + // 12
"       EF2.FORMULANO as CONDFORMULA, " + // 13
"       F_TRUNCATE(E.DESTINATION / 64) * 64 as PANELNO " + // 14
"from ELSIACT E " +
"inner join SUBDEVID S on (E.DESTINATION = S.SUBDEVICENO) " +
"left outer join ELSLOGFORMULAS EF1 on (E.LOGFORMULANO = EF1.LOGFORMULANO) " +
"left outer join ELSLOGFORMULAS EF2 on (E.CONDFORMULA = EF2.LOGFORMULANO) " +
"left outer join ELSOUTFL EF3 on (E.ELSOUTFLNO = EF3.ELSOUTFLNO) " +
"where (S.SUBDEVICETYPE <> 13) and " +
"       (F_TRUNCATE(E.DESTINATION / 64) * 64 = {0}) and " +
"       E.ELSACTID in (select EE.ELSACTID " +
"                      from ELSIACT EE, SUBDEVID SS " +
"                      where (EE.SOURCE = SS.SUBDEVICENO) and " +
"                            (SS.SUBDEVICETYPE <> 13) and " +
"                            (F_TRUNCATE(E.SOURCE / 64) * 64 = {0})) " +
"union " +
"select E.ELSACTID, " + // 0
"       E.DESTINATION, " + // 1
"       E.SOURCE, " + // 2
"       E.MSGID, " + // 3
"       E.ELSACTION, " + // 4
"       E.ACTTIME, " + // 5
"       EF3.FORMULANO as ELSOUTFLNO, " + // 6
"       E.EVPARAM1, " + // 7
"       E.EVPARAM2, " +
"       EF1.FORMULANO as LOGFORMULANO, " + // 9
"       E.CMDPARAM1, " + // 10
"       E.CMDPARAM2, " + // 11
"       E.HASCONDITION, " + // 12
"       EF2.FORMULANO as CONDFORMULA, " + // 13
"       EPTS.PANELNO " + // 14
"from SUBDEVID S " +
"inner join ELSPARTS EPTS on (S.SUBDEVICENO = EPTS.PARTNO) " +
"inner join ELSIACT E on (EPTS.PARTNO = E.DESTINATION) " +
"left outer join ELSLOGFORMULAS EF1 on (E.LOGFORMULANO = EF1.LOGFORMULANO) " +
"left outer join ELSLOGFORMULAS EF2 on (E.CONDFORMULA = EF2.LOGFORMULANO) " +
"left outer join ELSOUTFL EF3 on (E.ELSOUTFLNO = EF3.ELSOUTFLNO) " +
"where EPTS.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"union " +
"select E.ELSACTID, " + // 0
"       E.DESTINATION, " + // 1
"       E.SOURCE, " + // 2
"       E.MSGID, " + // 3
"       E.ELSACTION, " + // 4
"       E.ACTTIME, " + // 5
"       EF3.FORMULANO as ELSOUTFLNO, " + // 6
"       E.EVPARAM1, " + // 7
"       E.EVPARAM2, " +
"       EF1.FORMULANO as LOGFORMULANO, " + // 9
"       E.CMDPARAM1, " + // 10
"       E.CMDPARAM2, " + // 11
"       E.HASCONDITION, " + // 12
"       EF2.FORMULANO as CONDFORMULA, " + // 13
"       EPTS.PANELNO " + // 14
"from SUBDEVID S " +
"inner join ELSPARTS EPTS on (S.SUBDEVICENO = EPTS.PARTNO) " +
"inner join ELSIACT E on (EPTS.PARTNO = E.SOURCE) " +
"left outer join ELSLOGFORMULAS EF1 on (E.LOGFORMULANO = EF1.LOGFORMULANO) " +
"left outer join ELSLOGFORMULAS EF2 on (E.CONDFORMULA = EF2.LOGFORMULANO) " +
"left outer join ELSOUTFL EF3 on (E.ELSOUTFLNO = EF3.ELSOUTFLNO) " +
"where EPTS.PANELNO = {0}) " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by ELSACTID ";


        /// <summary>
        /// Returns the PIN codes stored for one panel, ordered by their address in the panel.
        /// </summary>
        private const string qGetPINs =
"select EC.ELSPINID, " + // 0
"       EC.ADDR, " + // 1
"       EC.PINVALUE " + // 2
"from ELSPINCODE EC " +
"where EC.PANELNO = {0} " + // PANELNO - SUBDEVICENO панели SolrilorU из запроса qGetComportDevs или qGetMBNetDevs
"order by EC.ADDR ";


        /// <summary>
        /// Returns one row per profile item, ordered by profile. Within a profile, the item with a
        /// null PANELNO comes first. The inner join leaves out profiles that have no items. The row
        /// count equals what qGetPersCount returns.
        /// </summary>
        private const string qGetPersProf =
"select PROF.PROFID, " + // 0
"       PROF.ELSPERSPROFNAME, " + // 1
"       PITEMS.PANELNO, " + // 2
"       PITEMS.PINCODEONLY, " + // 3
"       PITEMS.CARDONLY, " + // 4
"       PITEMS.PASSINRESTRICT, " + // 5
"       PITEMS.RONGUARD, " + // 6
"       PITEMS.ROFFGUARD, " + // 7
"       PITEMS.NOACCESS, " + // 8
"       PITEMS.ROPTIONS, " + // 9
"       PITEMS.ELSACTION " + // 10
"from ELSPERSPROF PROF inner join ELSPPITEMS PITEMS on PROF.PROFID = PITEMS.PERSPROFID " +
"order by PROF.PROFID, PITEMS.PANELNO nulls first";

        /// <summary>
        /// Returns every pass, including passes without a profile link; for those, PROFID is null.
        /// A pass linked to several profiles appears once per link, in PASSID order.
        /// </summary>
        private const string qGetPassList =
"select P.PASSID, P.PASSTYPE, PP.PROFID from PASS P left outer join ELSPASSPROF PP on P.PASSID = PP.PASSID " +
"order by P.PASSID ";

        /// <summary>
        /// ComportIsUsed only checks whether any row exists. This reuses the filter of
        /// qGetComportDevs, so the port counts as used exactly when that query would return a
        /// panel.
        /// </summary>
        private const string qCheckUseComport =
"SELECT E.PANELNO FROM ELSPANOP E WHERE E.SOCKETNO = {0} AND " + // SOCKETNO = SOCKETPORT -сокета hwc-драйвера
"      E.PORTNO = {1} AND " + // PORTNO номер com-порта для DRIVERNO = {0}
"      E.ELSMBNETSDN = 0";

        /// <summary>
        /// GetCompName reads only the first row, so if the socket port appears more than once, the
        /// first row the database returns is used.
        /// </summary>
        private const string qGetCompName =
"SELECT N.COMPNAME FROM NET N WHERE N.SOCKETPORT = {0} "; // 0

        /// <summary>
        /// Reads one network subdevice's output address. GetOutAdr returns 0 when the subdevice has
        /// no ELSMBNETS row.
        /// </summary>
        private const string qGetOutAdr =
"SELECT E.OUTADDR FROM ELSMBNETS E WHERE E.SUBDEVICENO = {0}"; // 0 - SUBDEVICENO

        /// <summary>
        /// Counts the panels of all sockets; type 5 is tpCU. There is no filter by driver or
        /// socket.
        /// </summary>
        private const string qGetPanelCount =
"select count(S.SUBDEVICENO) as DEVCOUNT from SUBDEVID S where S.SUBDEVICETYPE = 5";

        /// <summary>
        /// Counts the same joined rows that qGetPersProf returns, so the count matches that query's
        /// row count.
        /// </summary>
        private const string qGetPersCount =
"select count(PROF.PROFID) as PERSCOUNT from " +
"ELSPERSPROF PROF inner join " +
"ELSPPITEMS PITEMS on PROF.PROFID = PITEMS.PERSPROFID";

        /// <summary>
        /// Counts passes, not pass-profile links. It equals the row count of qGetPassList only when
        /// no pass has more than one ELSPASSPROF row.
        /// </summary>
        private const string qGetPassCount =
"select count(P.PASSID) as PassCount from PASS P";

        public SolrilorDB(IExportContext aExportContext)
        {
            this.fExportContext = aExportContext;
        }

        /// <summary>
        /// Like the other list getters, this returns an opened Query or null. The caller must test
        /// for null, read the rows, and close the query.
        /// </summary>
        public Query GetSocList()
        {
            return this.OpenQuery(string.Format(qSocList, OldDriverId));
        }

        public Query GetDriverOptBySoc(int aSocket)
        {
            return this.OpenQuery(string.Format(qDriverOptBySoc, aSocket));
        }

        /// <summary>
        /// aSocket is formatted into the SQL as an integer. Rows are ordered by output address,
        /// while GetMBESubnetsBySoc orders by subnet number.
        /// </summary>
        public Query GetMBNetsBySoc(int aSocket)
        {
            return this.OpenQuery(string.Format(qMBNetsBySoc, aSocket));
        }

        public Query GetMBESubnetsBySoc(int aSocket)
        {
            return this.OpenQuery(string.Format(qMBESubnetsBySoc, aSocket));
        }

        /// <summary>
        /// aSDN is the network's SUBDEVICENO, so this returns no rows for 0. Panels connected
        /// directly to a port are read through GetComportDevs instead.
        /// </summary>
        public Query GetMBNetDevs(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetMBNetDevs, aSDN));
        }

        /// <summary>
        /// aSocket fills {0} and aPort fills {1}. Swapping them gives a valid query that selects
        /// the wrong panels.
        /// </summary>
        public Query GetComportDevs(int aSocket, int aPort)
        {
            return this.OpenQuery(string.Format(qGetComportDevs, aSocket, aPort));
        }

        public Query GetDevInputs(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetDevInputs, aSDN));
        }

        public Query GetDevOuts(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetDevOuts, aSDN));
        }

        public Query GetDevOutGroups(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetDevOutGroups, aSDN));
        }

        public Query GetGroupOuts(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetGroupOuts, aSDN));
        }

        /// <summary>
        /// Returns a Query rather than a value, unlike the other single-row lookups, so the caller
        /// reads and closes it.
        /// </summary>
        public Query GetOutGroupFlag(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetOutGroupFlag, aSDN));
        }

        public Query GetDoors(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetDoors, aSDN));
        }

        public Query GetReaders(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetReaders, aSDN));
        }

        public Query GetParts(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetParts, aSDN));
        }

        public Query GetPartDevs(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetPartDevs, aSDN));
        }

        public Query GetPCNs(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetPCNs, aSDN));
        }

        public Query GetOutFormulas(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetOutFormuls, aSDN));
        }

        public Query GetLogFormulas(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetLogFormuls, aSDN));
        }

        /// <summary>
        /// Expects the panel's own subdevice number, because the interaction query uses it both as
        /// the block base and as PANELNO.
        /// </summary>
        public Query GetInterlocks(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetInterlocks, aSDN));
        }

        public Query GetPINs(int aSDN)
        {
            return this.OpenQuery(string.Format(qGetPINs, aSDN));
        }

        public Query GetPersProf()
        {
            return this.OpenQuery(qGetPersProf);
        }

        public Query GetPassList()
        {
            return this.OpenQuery(qGetPassList);
        }

        public bool ComportIsUsed(int aSocket, int aPortNo)
        {
            // This and the methods below read at most one row and close the query themselves,
            // returning the default value when there is no row or the query failed to open.
            bool Res = false;
            Query q = this.OpenQuery(string.Format(qCheckUseComport, aSocket, aPortNo));
            // Any row at all means the port is in use. The row's content is not read.
            Res = q != null && q.ReadData();
            q?.Close();
            return Res;
        }

        public string GetCompName(int aSocket)
        {
            // The empty string is what the caller gets when the query fails or the socket has no
            // NET row.
            string Res = "";
            Query q = this.OpenQuery(string.Format(qGetCompName, aSocket));
            if (q != null && q.ReadData())
            {
                Res = q.GetFieldByNameAsString("COMPNAME", $"(сокет {aSocket})");
            }
            q?.Close();
            return Res;
        }

        public int GetOutAdr(int aSDN)
        {
            int Res = 0;
            Query q = this.OpenQuery(string.Format(qGetOutAdr, aSDN));
            if (q != null && q.ReadData())
            {
                Res = q.GetFieldByNameAsInt32("OutAddr", 0);
            }
            q?.Close();
            return Res;
        }

        /// <summary>
        /// Counts across the whole database, so it suits sizing a progress range, not per-socket
        /// work.
        /// </summary>
        public int GetPanelCount()
        {
            int Res = 0;
            Query q = this.OpenQuery(qGetPanelCount);
            if (q != null && q.ReadData())
            {
                Res = q.GetFieldByNameAsInt32("DevCount", 0);
            }
            q?.Close();
            return Res;
        }

        public int GetPersItemCount()
        {
            int Res = 0;
            Query q = this.OpenQuery(qGetPersCount);
            if (q != null && q.ReadData())
            {
                Res = q.GetFieldByNameAsInt32("PersCount", 0);
            }
            q?.Close();
            return Res;
        }

        public int GetPassCount()
        {
            int Res = 0;
            Query q = this.OpenQuery(qGetPassCount);
            if (q != null && q.ReadData())
            {
                Res = q.GetFieldByNameAsInt32("PassCount", 0);
            }
            q?.Close();
            return Res;
        }

        /// <summary>
        /// Creates the Query on the shared context and opens it. A false result from Open becomes
        /// null, which is how every caller detects failure.
        /// </summary>
        private Query OpenQuery(string aSQL)
        {
            Query q = new Query(this.fExportContext, aSQL);
            if (!q.Open())
            {
                q = null;
            }
            return q;
        }
    }
}
