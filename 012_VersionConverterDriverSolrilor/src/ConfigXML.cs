/*
 * Builds the configuration export for one controller and its sub-devices as XML text. GetDevConfig
 * resets the shared state and then calls the Save methods in a fixed order. The controller section
 * comes from the query passed in; every other section comes from rows read through the database
 * object. Each section is a header line of field names followed by one semicolon-separated line
 * per row, added as one element of fConfig. Device names collect in FNamesList and become the
 * closing NAMESLIST element, while inputs, outputs, output groups, doors, readers and parts also
 * get device elements in the public lists.
 */
using System;
using System.Collections.Generic;
using VersionConverter.Common;
using System.Xml.Linq;

namespace VersionConverter.Driver.Solrilor
{
  /// <summary>
  /// Keeps its state in fields between the Save calls, so one instance serves one GetDevConfig call
  /// at a time. Each Save method needs fConfig to have been created by GetDevConfig first, and the
  /// public lists hold the results of the most recent call only.
  /// </summary>
  class ConfigXML
  {
    /// <summary>
    /// Written as the text of the CNFGVERSION element, the first child of CONFIGURATION, so a
    /// reader of the file can check the layout before parsing the sections.
    /// </summary>
    const int xmlconfig_version = 1;

    // имя поля в www-файлах
    const string fn_xmlconfig_version = "CNFGVERSION";

    /// <summary>
    /// Used in the shown code only to log a failure inside GetDevConfig before the exception is
    /// thrown again.
    /// </summary>
    IExportContext      fExportContext;
    /// <summary>
    /// Source of every per-kind row set (inputs, outputs, groups, doors, readers, parts, process
    /// controls, formulas, interlocks, PINs) and of the nested lookups for group members, part
    /// members and the output-group flag.
    /// </summary>
    SolrilorDB             fSolrilorDB;

    // имена устройств
    List<string> FNamesList;

    // поля полей ввода в www-файле
    List<string> FFieldsList;
    List<string> FDevsList;

    /// <summary>
    /// These strings serve as element names and as name prefixes. A prefix joined to a device
    /// address gives references such as OUT followed by the address, and NULL stands in any
    /// reference column whose source value is -1 or not positive.
    /// </summary>
    const string xmlnodename_null   = "NULL";
    const string xmlnodename_mbdev  = "MBDEV";
    const string xmlnodename_input  = "NP";
    const string xmlnodename_out    = "OUT";
    const string xmlnodename_outgroup    = "OUTGR";
    const string xmlnodename_door   = "DOOR";
    const string xmlnodename_reader = "RDR";
    const string xmlnodename_ilock  = "ILOCK";
    const string xmlnodename_outformula = "OUF";
    const string xmlnodename_logformula = "LF";
    const string xmlnodename_tmblock    = "TB";
    const string xmlnodename_part       = "PART";
    const string xmlnodename_pincode    = "PINCODE";

    /// <summary>
    /// Filled as a side result of GetDevConfig: each row of the matching kind adds a "device"
    /// element with oldSdn, devType, visible, name and address attributes. The lists are cleared at
    /// the start of every call, so they describe only the last export.
    /// </summary>
    public List<XElement> InputList;
    public List<XElement> OutList;
    public List<XElement> OutGroupList;
    public List<XElement> DoorList;
    public List<XElement> ReaderList;
    public List<XElement> PartList;

    // имена полей для списка имен устройств
    private const string fnNamesList = "NAMESLIST";

    // имена полей устройств
    private const string fnName       = "NAME";
    private const string fnAddr       = "ADDR";

        // MB device
    private const string fnKeyType = "KEYTYPE";
    private const string fnMBType = "MBTYPE";
    private const string fnMBVersion = "MBVERSION";
    private const string fnEVersion = "EVERSION";
    private const string fnExtMemoryUsing = "EXTMEMORYUSING";
    private const string fnXBType = "XBTYPE";
    private const string fnEvBufCount = "EVBUFCOUNT";
    private const string fnCardCount = "CARDCOUNT";
    private const string fnCardTmCount = "CARDTMCOUNT";
    private const string fnAlItemCount = "ALITEMCOUNT";
    private const string fnTZItemCount = "TZITEMCOUNT";
    private const string fnUseTMAPB = "USETMAPB";
    private const string fnTMAPBTime = "TMAPBTIME";
    private const string fnCodeSize = "CODESIZE";
    private const string fnLocalAPBUsed = "LOCALAPBUSED";
    private const string fnGlobalAPBused = "GLOBALAPBUSED";
    private const string fnTamperUsed = "TAMPERUSED";
    private const string fnPWFailUsed = "PWFAILUSED";
    private const string fnCheckBattery = "CHECKBATTERY";
    private const string fnReaderInterFace = "READERINTERFACE";
    private const string fnNightReset = "NIGHTRESET";
    private const string fnPinUsed = "PINUSED";
    private const string fnMMTmout = "MMTMOUT";
    private const string fnReplyDelay = "REPLYDELAY";
    private const string fnMBLOCKCARDTIME = "LOCKCARDTIME";
    private const string fnUsePinAsN1000 = "USEPINASN1000";
    private const string fnInitDevStatesAfterReset = "INITDEVSTATESAFTERRESET";
    private const string fnIPAddr = "IP";
    private const string fnSubNetMask = "SUBNET";
    private const string fnGatewayAddr = "GATEWAY";
    private const string fnDelayTime = "DELAYTIME";
    private const string fnTmOutTime = "TMOUTTIME";
    private const string fnMaxErrCount = "MAXERRCOUNT";
    private const string fnMaxSendCount = "MAXSENDCOUNT";
    private const string fnPauseBeforeSending = "PAUSEBEFORESENDING";
    private const string fnSendUDPMode = "SENDUDPMODE";
    /// <summary>
    /// The order of this array fixes both the header line and the column order of the data line,
    /// because each value is placed at the index GetFieldIndex finds for its name. Moving an entry
    /// moves its column in the export.
    /// </summary>
    private string[] MBDeviceFields = { 
      fnKeyType        ,
      fnMBType         ,
      fnMBVersion      ,
      fnEVersion       ,
      fnExtMemoryUsing ,
      fnXBType         ,

      fnEvBufCount     ,
      fnCardCount,
      fnCardTmCount,
      fnAlItemCount,
      fnTZItemCount,

      fnUseTMAPB,
      fnTMAPBTime,
      fnCodeSize,
      fnLocalAPBUsed,
      fnGlobalAPBused,

      fnTamperUsed,
      fnPWFailUsed,
      fnCheckBattery,
      fnReaderInterFace,
      fnNightReset,

      fnPinUsed,
      fnMMTmout,
      fnReplyDelay,
      fnMBLOCKCARDTIME,
      fnUsePinAsN1000,

      fnInitDevStatesAfterReset,
      fnIPAddr,
      fnSubNetMask,
      fnGatewayAddr,
      fnDelayTime,

      fnTmOutTime,
      fnMaxErrCount,
      fnMaxSendCount,
      fnPauseBeforeSending,
      fnSendUDPMode
    };
    /// <summary>
    /// Size of the value array, which must equal the number of names in MBDeviceFields (36). A
    /// smaller number makes a late field's index fall outside the array and throw. A larger one
    /// leaves trailing null slots, which string.Join writes as empty columns.
    /// </summary>
    const int MBDeviceFieldsCount = 36;

    //Input device
    private const string fnINTEGRTIME = "INTEGRTIME";
    private const string fnPHYSTYPE = "PHYSTYPE";
    private const string fnTRACEUNGUARDSTATE = "TRACEUNGUARDSTATE";
    private const string fnFIXTROUBLE = "FIXTROUBLE";
    private const string fnNOUSEMONITOR = "NOUSEMONITOR";
    private const string fnALLARMED = "ALLARMED";
    private const string fnRESTORETIME = "RESTORETIME";
    private const string fnAUTOARMFROMARMFAULT = "AUTOARMFROMARMFAULT";
    private const string fnAUTOARMFROMALARM = "AUTOARMFROMALARM";
    private const string fnALARMDELAY = "ALARMDELAY";
    private const string fnARMDELAY = "ARMDELAY";
    private const string fnAUTOARMFROMALARMDELAY = "AUTOARMFROMALARMDELAY";
    private const string fnCHECKRESISTANCE = "CHECKRESISTANCE";
    private const string fnZONETYPE = "ZONETYPE";
    /// <summary>
    /// Header and column order of the INPUTS section. ARMDELAY is last here even though its
    /// constant is declared earlier, so the column order follows this array and not the
    /// declarations.
    /// </summary>
    private string[] InpFields = { fnName, fnAddr,  fnINTEGRTIME, fnPHYSTYPE, fnTRACEUNGUARDSTATE, fnFIXTROUBLE,
                                 fnNOUSEMONITOR, fnALLARMED,
      fnRESTORETIME, fnAUTOARMFROMARMFAULT, fnAUTOARMFROMALARM, 
      fnALARMDELAY, fnAUTOARMFROMALARMDELAY, fnCHECKRESISTANCE, fnZONETYPE, fnARMDELAY};
    /// <summary>
    /// Must match the 16 entries of InpFields, since every index GetFieldIndex returns is used on
    /// an array of this size.
    /// </summary>
    const int InpFieldsCount = 16;

    //out
    private const string fnINVERT = "INVERT";
    private const string fnSTATEMON = "STATEMON";
    private const string fnOFFMON = "OFFMON";
    private const string fnDEFLATENCY = "DEFLATENCY";
    private const string fnDEFACTHALFCYCLE = "DEFACTHALFCYCLE";
    private const string fnDEFINACTHALFCYCLE = "DEFINACTHALFCYCLE";
    private const string fnDEFREPEATCOUNT = "DEFREPEATCOUNT";
    private const string fnDEFMEASUREUNIT = "DEFMEASUREUNIT";
    private const string fnOUT_LIST = "OUT_LIST";
    /// <summary>
    /// Shared by plain outputs and output groups, so the OUTS and OUTGROUPS sections have the same
    /// columns. OUT_LIST is empty for a plain output and holds the member list for a group.
    /// </summary>
    private string[] OutFields  = { fnName, fnAddr, fnINVERT, fnSTATEMON, fnOFFMON,
      fnDEFLATENCY, fnDEFACTHALFCYCLE, fnDEFINACTHALFCYCLE, fnDEFREPEATCOUNT, fnDEFMEASUREUNIT,
      fnOUT_LIST};
    /// <summary>
    /// Must equal the 11 entries of OutFields. Both SaveOuts and SaveOutGroups size their arrays
    /// with it.
    /// </summary>
    const int OutFieldsCount = 11;

    //door
    private const string fnDOORTYPE = "DOORTYPE";
    private const string fnELMECHANIC = "ELMECHANIC";
    private const string fnTRACEPASSAGE = "TRACEPASSAGE";
    private const string fnTRACEOUT = "TRACEOUT";
    private const string fnAUTOCLOSE = "AUTOCLOSE";
    private const string fnAUTOCLOSEOUT = "AUTOCLOSEOUT";
    private const string fnDOORPINSHUNTTM = "DOORPINSHUNTTM";
    private const string fnDOORPINOUTSHUNTTM = "DOORPINOUTSHUNTTM";
    private const string fnINOUTLAT = "INOUTLAT";
    private const string fnOUTOUTLAT = "OUTOUTLAT";
    private const string fnINOUTTM = "INOUTTM";
    private const string fnOUTOUTTM = "OUTOUTTM";
    private const string fnNOMONCLOSEINP = "NOMONCLOSEINP";
    private const string fnNOMONCLOSEOUT = "NOMONCLOSEOUT";
    private const string fnNOALARM = "NOALARM";

    private const string fnLOCKMONITORY = "LOCKMONITORY";
    private const string fnCONTROLUNIT = "CONTROLUNIT";
    private const string fnCHECKEVCOUNTER = "CHECKEVCOUNTER";
    private const string fnMONITORYEVCOUNTER = "MONITORYEVCOUNTER";
    private const string fnMONITORYEVCOUNTERACCLEV = "MONITORYEVCOUNTERACCLEV";
    private const string fnLOCKCTRLOUT = "LOCKCTRLOUT";
    private const string fnOUTLOCKCTRLOUT = "OUTLOCKCTRLOUT";
    private const string fnLEAVEREQUESTINP = "LEAVEREQUESTINP";
    private const string fnDOORPIN = "DOORPIN";
    private const string fnDOORPINCLOSE = "DOORPINCLOSE";
    /// <summary>
    /// Column order of the DOORS section. The last five columns hold references (OUT, OUTGR, INP or
    /// NULL) rather than plain numbers.
    /// </summary>
    private string[] DoorFields = {fnName, fnAddr, fnDOORTYPE, fnELMECHANIC, fnTRACEPASSAGE, fnTRACEOUT, fnAUTOCLOSE, fnAUTOCLOSEOUT,
      fnDOORPINSHUNTTM, fnDOORPINOUTSHUNTTM, fnINOUTLAT, fnOUTOUTLAT, 
      fnINOUTTM, fnOUTOUTTM, fnNOMONCLOSEINP, fnNOMONCLOSEOUT, fnNOALARM, fnLOCKMONITORY, fnCONTROLUNIT, fnCHECKEVCOUNTER,
      fnMONITORYEVCOUNTER, fnMONITORYEVCOUNTERACCLEV, fnLOCKCTRLOUT, fnOUTLOCKCTRLOUT, fnLEAVEREQUESTINP, fnDOORPIN, fnDOORPINCLOSE};
    /// <summary>
    /// Must equal the 27 entries of DoorFields.
    /// </summary>
    const int DoorFieldsCount = 27;

    //reader
    private const string fnDOOR = "DOOR";
    private const string fnKBUSED = "KBUSED";
    private const string fnRDRUSED = "RDRUSED";
    private const string fnREADERROLE = "READERROLE";
    private const string fnUNDERCOMPULTION = "UNDERCOMPULTION";
    private const string fnMONITORORDCARDS = "MONITORORDCARDS";
    private const string fnMONITOREXCCARDS = "MONITOREXCCARDS";
    private const string fnMONUSERUNCONDACT = "MONUSERUNCONDACT";
    private const string fnMONUSERCONDACT = "MONUSERCONDACT";
    private const string fnKBSOUND = "KBSOUND";
    private const string fnRDRSOUND = "RDRSOUND";
    private const string fnGUARDIANRIGHTS = "GUARDIANRIGHTS";
    private const string fnPINPROXTIME = "PINPROXTIME";
    private const string fnBETWEENCARDSTIME = "BETWEENCARDSTIME";
    private const string fnGUARDLATENCY = "GUARDLATENCY";
    private const string fnTMERR = "TMERR";
    private const string fnSOFTAPB_TM = "SOFTAPB_TM";
    private const string fnSOFTAPB_CA = "SOFTAPB_CA";
    private const string fnNOUSERROPTIONS = "NOUSERROPTIONS";
    private const string fnCARDLIMIT = "CARDLIMIT";
    private const string fnUSEROPT1 = "USEROPT1";
    private const string fnUSEROPT2 = "USEROPT2";
    private const string fnUSEROPT3 = "USEROPT3";
    private const string fnLOCKCARDTIME = "LOCKCARDTIME";
    private const string fnUSESEQUENCY = "USESEQUENCY";
    private const string fnGUARDCTRLINPNO = "GUARDCTRLINPNO";
    private const string fnGCONFIRMINP = "GCONFIRMINP";
    private const string fnGCANCELINP = "GCANCELINP";
    private const string fnSOUNDOUT = "SOUNDOUT";
    private const string fnBREAKSOUND = "BREAKSOUND";
    private const string fnDISARMINDICATE = "DISARMINDICATE";
    private const string fnCHECKCARDRETENTION = "CHECKCARDRETENTION";
    private const string fnINDMODE = "INDMODE";
    private const string fnPART = "PART";
    private const string fnGREENLEDOUT = "GREENLEDOUT";
    private const string fnREDLEDOUT = "REDLEDOUT";
    /// <summary>
    /// Column order of the READERS section. DOOR, the guard inputs, SOUNDOUT, PART and the two LED
    /// columns hold references to other devices rather than numbers.
    /// </summary>
    private string[] ElsReaderFields = {fnName, fnAddr, fnDOOR, fnKBUSED, fnRDRUSED, fnREADERROLE, fnUNDERCOMPULTION,
      fnMONITORORDCARDS, fnMONITOREXCCARDS, fnMONUSERUNCONDACT, fnMONUSERCONDACT, fnKBSOUND, fnRDRSOUND, fnGUARDIANRIGHTS, fnPINPROXTIME,
      fnBETWEENCARDSTIME, fnGUARDLATENCY, fnTMERR, fnSOFTAPB_TM, fnSOFTAPB_CA, fnNOUSERROPTIONS, fnCARDLIMIT,
      fnUSEROPT1, fnUSEROPT2, fnUSEROPT3, fnLOCKCARDTIME, fnUSESEQUENCY,
      fnGUARDCTRLINPNO, fnGCONFIRMINP, fnGCANCELINP, fnSOUNDOUT, fnBREAKSOUND, fnDISARMINDICATE, fnCHECKCARDRETENTION, fnINDMODE,
      fnPART,
      fnGREENLEDOUT, fnREDLEDOUT
    };
    /// <summary>
    /// Must equal the 38 entries of ElsReaderFields.
    /// </summary>
    const int ElsReaderFieldsCount = 38;

    //part
    private const string fnGUARDPROX = "GUARDPROX";
    private const string fnGUARDFROMPC = "GUARDFROMPC";
    private const string fnGUARDPINONLY = "GUARDPINONLY";
    private const string fnGUARDPINPROX = "GUARDPINPROX";
    private const string fnAUTOARMAFTEROUT = "AUTOARMAFTEROUT";
    private const string fnAUTODISARMAFTERENTRANCE = "AUTODISARMAFTERENTRANCE";
    private const string fnNEEDALLZONESREADY = "NEEDALLZONESREADY";
    private const string fnMONITORINGEVENTS = "MONITORINGEVENTS";
    private const string fnLASTUSERAUTOARM = "LASTUSERAUTOARM";
    private const string fnPINCODEARM = "PINCODEARM";
    private const string fnPINCODEDISARM = "PINCODEDISARM";
    private const string fnDOORS_LIST = "DOORS_LIST";
    private const string fnRDRS_LIST = "RDRS_LIST";
    private const string fnZONES_LIST = "ZONES_LIST";
    /// <summary>
    /// Column order of the PARTS section. The last three columns are space-separated lists built
    /// from the part's member devices.
    /// </summary>
    private string[] ElsPartFields = {fnName, fnAddr,
      fnGUARDPROX, fnGUARDFROMPC, fnGUARDPINONLY, fnGUARDPINPROX, fnAUTOARMAFTEROUT, fnAUTODISARMAFTERENTRANCE, fnNEEDALLZONESREADY, fnMONITORINGEVENTS,
      fnLASTUSERAUTOARM, fnPINCODEARM, fnPINCODEDISARM, fnDOORS_LIST,  fnRDRS_LIST, fnZONES_LIST
    };
    /// <summary>
    /// Must equal the 16 entries of ElsPartFields.
    /// </summary>
    const int ElsPartFieldsCount = 16;

    //Interlock
    private const string fnSOURCE = "SOURCE";
    private const string fnDEST = "DEST";
    private const string fnMSGID = "MSGID";
    private const string fnELSACTION = "ELSACTION";
    private const string fnACTTIME = "ACTTIME";
    private const string fnEVPARAM1 = "EVPARAM1";
    private const string fnEVPARAM2 = "EVPARAM2";
    private const string fnCMDPARAM1 = "CMDPARAM1";
    private const string fnCMDPARAM2 = "CMDPARAM2";
    private const string fnHASCOND = "HASCOND";
    private const string fnINVERTCOND = "INVERTCOND";
    private const string fnEVLOGFL = "EVLOGFL";
    private const string fnCONDFORMULA = "CONDFORMULA";
    private const string fnELSOUTFL = "ELSOUTFL";
    /// <summary>
    /// Interlock lines have no NAME column and add nothing to the names list. ADDR here is a
    /// running number, not a device address.
    /// </summary>
    private string[] ILockFields = {fnAddr, fnSOURCE, fnDEST, fnMSGID, fnELSACTION,
      fnACTTIME, fnEVPARAM1, fnEVPARAM2, fnCMDPARAM1, fnCMDPARAM2, fnHASCOND,
      fnINVERTCOND, fnEVLOGFL, fnCONDFORMULA, fnELSOUTFL
    };
    /// <summary>
    /// Must equal the length of ILockFields (15).
    /// </summary>
    const int ILockFieldsCount = 15;

    //Global process control
    private const string fnCONTROLPROGNO = "CONTROLPROGNO";
    private const string fnPCNLATENCY = "LATENCY";
    private const string fnPCNACTHALFCYCLE = "ACTHALFCYCLE";
    private const string fnPCNINACTHALFCYCLE = "INACTHALFCYCLE";
    private const string fnPCNREPEATCOUNT = "REPEATCOUNT";
    private const string fnPCNMEASUREUNIT = "MEASUREUNIT";
    private const string fnPCNCONTROLOUT = "CONTROLOUT";
    private const string fnPCNDOORS_LIST = "DOORS_LIST";
    private const string fnPCNZONES_LIST = "ZONES_LIST";
    /// <summary>
    /// These names share their text with the part list columns and the out formula timing columns.
    /// Each lookup searches only this array, so the shared text does not mix up indexes.
    /// </summary>
    private string[] ElsPCNFields = {fnAddr, fnCONTROLPROGNO, fnPCNLATENCY, fnPCNACTHALFCYCLE, fnPCNINACTHALFCYCLE,
      fnPCNREPEATCOUNT, fnPCNMEASUREUNIT, fnPCNCONTROLOUT, fnPCNDOORS_LIST, fnPCNZONES_LIST
    };
    /// <summary>
    /// Must equal the 10 entries of ElsPCNFields.
    /// </summary>
    const int ElsPCNFieldsCount = 10;

    //Out formula
    private const string fnLATENCY = "LATENCY";
    private const string fnACTHALFCYCLE = "ACTHALFCYCLE";
    private const string fnINACTHALFCYCLE = "INACTHALFCYCLE";
    private const string fnREPEATCOUNT = "REPEATCOUNT";
    private const string fnMEASUREUNIT = "MEASUREUNIT";
    /// <summary>
    /// Column order of the OUTFORMULAS section: the name, the raw formula number and five timing
    /// values.
    /// </summary>
    private string[] OutFormulaFields = { fnName, fnAddr, fnLATENCY,
      fnACTHALFCYCLE, fnINACTHALFCYCLE, fnREPEATCOUNT, fnMEASUREUNIT};
    /// <summary>
    /// Must equal the 7 entries of OutFormulaFields.
    /// </summary>
    const int OutFormulaFieldsCount = 7;

    //Log formula
    private const string fnLFINVERT = "INVERT";
    private const string fnINVERT1 = "INVERT1";
    private const string fnINVERT2 = "INVERT2";
    private const string fnINVERT3 = "INVERT3";
    private const string fnOP1 = "OP1";
    private const string fnOP2 = "OP2";
    private const string fnSOURCE1 = "SOURCE1";
    private const string fnSOURCE2 = "SOURCE2";
    private const string fnSOURCE3 = "SOURCE3";
    /// <summary>
    /// Column order of the LOGFORMULAS section. INVERT reuses the same text as the output INVERT
    /// column, but it is looked up only in this array.
    /// </summary>
    private string[] LogFormulaFields = { fnName, fnAddr, fnLFINVERT,
      fnINVERT1, fnINVERT2, fnINVERT3, fnOP1, fnOP2, fnSOURCE1, fnSOURCE2, fnSOURCE3 };
    /// <summary>
    /// Must equal the 11 entries of LogFormulaFields.
    /// </summary>
    const int LogFormulaFieldsCount = 11;

    //Pin codes
    private const string fnPINVALUE = "PINVALUE";
    /// <summary>
    /// PIN lines carry only an address and a value, with no name and no names-list entry.
    /// </summary>
    private string[] ElsPinCodeFields = { fnAddr, fnPINVALUE };
    /// <summary>
    /// Must equal the 2 entries of ElsPinCodeFields.
    /// </summary>
    const int ElsPinCodeFieldsCount = 2;

    /// <summary>
    /// Creates empty lists so that GetDevConfig can Clear them without null checks. fConfig stays
    /// null until GetDevConfig builds it, so no Save method may be called before that.
    /// </summary>
    public  ConfigXML( IExportContext aExportContext, SolrilorDB aSolrilorDB )
    {
      fExportContext = aExportContext;
      fSolrilorDB = aSolrilorDB;
      FNamesList = new List<string>();
      FFieldsList = new List<string>();
      FDevsList = new List<string>();

      InputList = new List<XElement>();
      OutList = new List<XElement>();
      OutGroupList = new List<XElement>();
      DoorList = new List<XElement>();
      ReaderList = new List<XElement>();
      PartList = new List<XElement>();
    }

    ~ConfigXML()
    {
      fExportContext     = null;
      fSolrilorDB           = null;
      FNamesList         = null;
      FFieldsList        = null;
      FDevsList          = null;
      fConfig            = null;

      InputList  = null;
      OutList    = null;
      OutGroupList    = null;
      DoorList   = null;
      ReaderList = null;
      PartList   = null;
    }

    /// <summary>
    /// Root element of the export being built. It is replaced at the start of each GetDevConfig
    /// call, and every Save method appends one section to it.
    /// </summary>
    private XElement fConfig;
    // www-файл
    public string GetDevConfig( Query aQuery )
    {
      // A new root on each call discards the previous export. The version element comes first, so
      // it precedes every section in the output.
      fConfig = new XElement( "CONFIGURATION", new XElement( fn_xmlconfig_version, xmlconfig_version ) );

      try
      {
        // Sub-device number of the controller, read with default 0. Every per-kind query is
        // filtered by it.
        int lSDN = aQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0);

        // Clearing before the Save calls keeps names and device elements from an earlier call out
        // of this export, because every Save method only appends.
        FNamesList.Clear();
        InputList.Clear();
        OutList.Clear();
        OutGroupList.Clear();
        DoorList.Clear();
        ReaderList.Clear();
        PartList.Clear();

        // The controller goes first, so its name is the first line of NAMESLIST and its element
        // the first section after the version.
        SaveMBDeviceParams( aQuery );

        // The call order fixes the order of the sections in the output and the order of the lines
        // in the names list. Doors run after outputs and inputs, but they resolve references by
        // their own database lookups, not from the earlier sections.
        SaveInputs( lSDN );
        SaveOuts( lSDN );
        SaveOutGroups( lSDN );
        SaveDoors( lSDN );
        SaveReaders( lSDN );
        SaveParts( lSDN );
        // Process controls, interlocks and PINs add sections only, with no names-list lines. Out
        // formulas and log formulas do add names, after the parts.
        SavePCNs( lSDN );
        SaveOutFormulas(lSDN);
        SaveLogFormulas(lSDN);
        SaveInterlocks( lSDN );
        SavePINs( lSDN );

        // сохраняем список имен устройств
        fConfig.Add( new XElement( fnNamesList, string.Join( "\n", FNamesList ) + "\n" ) );
      }
      catch ( Exception e )
      {
        // A failure is logged and passed on, so no partial configuration is exported as if it
        // were whole.
        fExportContext.LogEvent( string.Format( "Exception ConfigXML.GetDevConfig() Message: {0} Source: {1}", e.Message, e.Source ) );
        throw;
      }

      // The declaration is plain text put in front of the element's string form. The caller must
      // store the text in the encoding it names for the file to read back correctly.
      return "<?xml version=\"1.0\" encoding=\"windows-1251\"?>\n" + fConfig.ToString();
    }

    /// <summary>
    /// Returns the position of the first matching name, or -1 if the name is not in the array. An
    /// index of -1 used on lValues throws IndexOutOfRangeException, which GetDevConfig logs and
    /// passes on.
    /// </summary>
    private int GetFieldIndex( string[] aFieldNames, string aFieldName )
    {
      int result = -1;

      for ( int i = 0; i < aFieldNames.Length; i++ )
      {
        // Comparison is exact and case-sensitive. If two entries of one array had the same text,
        // only the first index would ever be filled and the later slot would stay null.
        if ( aFieldNames[i] == aFieldName )
        {
          result = i;
          break;
        }
      }

      return result;
    }

    private void SaveMBDeviceParams( Query aQuery )
    {
      // The controller's element name is MBDEV followed by its address. Because this string
      // becomes an XML element name, the address text must be valid in a name, otherwise the
      // XElement constructor throws and GetDevConfig logs and rethrows.
      string devaddr = String.Format( "{0}{1}", xmlnodename_mbdev, SolrilorXML.SolrilorGetDevAddress(aQuery.GetFieldByNameAsInt32("SubDeviceNo", 0)));
      // Names-list lines have the form "<element name> <device name>". A missing SubDeviceName
      // gives a line ending in a space.
      FNamesList.Add( String.Format( "{0} {1}", devaddr, aQuery.GetFieldByNameAsString( "SubDeviceName", "" )));

      // Header line: every field name followed by a semicolon, so a trailing semicolon ends the
      // line, matching the data line built below.
      string lFields = string.Join( ";", MBDeviceFields) + ";";
      string[] lValues = new string[MBDeviceFieldsCount];
      // Many fields read a column whose name differs from the field's own name: here KEYTYPE comes
      // from KBTYPE, and CARDCOUNT below comes from SZCONSTCARDS. Other lines read the column
      // named by the field constant itself, so renaming such a constant also changes the column
      // that is read.
      lValues[ GetFieldIndex( MBDeviceFields, fnKeyType ) ] = aQuery.GetFieldByNameAsInt32( "KBTYPE", 1).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnMBType ) ] = aQuery.GetFieldByNameAsInt32( "PanelType", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnMBVersion ) ] = aQuery.GetFieldByNameAsInt32( "MBVersion", 0).ToString();
      // EVERSION defaults to -1 when the column is missing, unlike most fields here, which default
      // to 0.
      lValues[ GetFieldIndex( MBDeviceFields, fnEVersion ) ] = aQuery.GetFieldByNameAsInt32( fnEVersion, -1).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnExtMemoryUsing ) ] = aQuery.GetFieldByNameAsInt32( fnExtMemoryUsing, 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnXBType ) ] = aQuery.GetFieldByNameAsInt32( "XBType", 0).ToString();

      lValues[ GetFieldIndex( MBDeviceFields, fnEvBufCount ) ] = aQuery.GetFieldByNameAsInt32( fnEvBufCount, 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnCardCount ) ] = aQuery.GetFieldByNameAsInt32( "SZCONSTCARDS", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnCardTmCount ) ] = aQuery.GetFieldByNameAsInt32( "SZTEMPCARDS", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnAlItemCount ) ] = aQuery.GetFieldByNameAsInt32( fnAlItemCount, 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnTZItemCount ) ] = aQuery.GetFieldByNameAsInt32( fnTZItemCount, 0).ToString();

      lValues[ GetFieldIndex( MBDeviceFields, fnUseTMAPB ) ] = aQuery.GetFieldByNameAsInt32( fnUseTMAPB, 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnTMAPBTime ) ] = aQuery.GetFieldByNameAsInt32( fnTMAPBTime, 0).ToString();
      // CODESIZE defaults to 6 when the column is missing.
      lValues[ GetFieldIndex( MBDeviceFields, fnCodeSize ) ] = aQuery.GetFieldByNameAsInt32( fnCodeSize, 6).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnLocalAPBUsed ) ] = aQuery.GetFieldByNameAsInt32( "LOCALAPB", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnGlobalAPBused ) ] = aQuery.GetFieldByNameAsInt32( "GLOBALAPB", 0).ToString();

      lValues[ GetFieldIndex( MBDeviceFields, fnTamperUsed ) ] = aQuery.GetFieldByNameAsInt32( "USETAMPER", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnPWFailUsed ) ] = aQuery.GetFieldByNameAsInt32( "POWERMON", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnCheckBattery ) ] = aQuery.GetFieldByNameAsInt32( "CheckBattery", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnReaderInterFace ) ] = aQuery.GetFieldByNameAsInt32( fnReaderInterFace, 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnNightReset ) ] = aQuery.GetFieldByNameAsInt32( "RESETAPB", 0).ToString();

      lValues[ GetFieldIndex( MBDeviceFields, fnPinUsed ) ] = aQuery.GetFieldByNameAsInt32( "USEPINS", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnMMTmout ) ] = aQuery.GetFieldByNameAsInt32( "MMTmOut", 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnReplyDelay ) ] = aQuery.GetFieldByNameAsInt32( "ReplyDelay", 0).ToString();
      // Reads the column named by the reader constant fnLOCKCARDTIME. It has the same text as
      // fnMBLOCKCARDTIME, so the controller field and its column share the name.
      lValues[ GetFieldIndex( MBDeviceFields,  fnMBLOCKCARDTIME ) ] = aQuery.GetFieldByNameAsInt32( fnLOCKCARDTIME, 0).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnUsePinAsN1000 ) ] = aQuery.GetFieldByNameAsInt32( "UsePinAsN1000", 0).ToString();

      lValues[ GetFieldIndex( MBDeviceFields, fnInitDevStatesAfterReset ) ] = aQuery.GetFieldByNameAsInt32( "InitDevStatesAfterReset", 0).ToString();
      // The three network fields are read as strings and written as they stand, without any
      // parsing. Any semicolon inside one of them would shift the columns of the data line.
      lValues[ GetFieldIndex( MBDeviceFields, fnIPAddr ) ] = aQuery.GetFieldByNameAsString( fnIPAddr, "192.168.127.254");
      lValues[ GetFieldIndex( MBDeviceFields, fnSubNetMask ) ] = aQuery.GetFieldByNameAsString( "SubNetMask", "255.255.255.0");
      lValues[ GetFieldIndex( MBDeviceFields, fnGatewayAddr ) ] = aQuery.GetFieldByNameAsString( "Gateway", "0.0.0.0");
      lValues[ GetFieldIndex( MBDeviceFields, fnDelayTime ) ] = aQuery.GetFieldByNameAsInt32( "DelayTime", 100).ToString();

      // TMOUTTIME is always written as 300, whatever the query holds.
      lValues[ GetFieldIndex( MBDeviceFields, fnTmOutTime ) ] = "300";
      lValues[ GetFieldIndex( MBDeviceFields, fnDelayTime ) ] = aQuery.GetFieldByNameAsInt32( "DelayTime", 100).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnMaxErrCount ) ] = aQuery.GetFieldByNameAsInt32( "MaxErrCount", 20).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnMaxSendCount ) ] = aQuery.GetFieldByNameAsInt32( "MaxSendCount", 20).ToString();
      // When DelayBeforeSending is missing, the default is 15.
      lValues[ GetFieldIndex( MBDeviceFields, fnPauseBeforeSending ) ] = aQuery.GetFieldByNameAsInt32( "DelayBeforeSending", 15 ).ToString();
      lValues[ GetFieldIndex( MBDeviceFields, fnSendUDPMode ) ] = aQuery.GetFieldByNameAsInt32( "SendUDPMode", 0).ToString();

      // The controller section has exactly one data line after the header, because it describes a
      // single device.
      lFields = lFields + "\n" + string.Join(";", lValues) + ";";

      // Unlike the other sections, this element is named after the device itself, not the kind of
      // device.
      fConfig.Add( new XElement( devaddr, lFields ) );
    }

    /// <summary>
    /// INP - зоны
    /// </summary>
    private void SaveInputs( int aSDN )
    {
      // Example of the finished section text: "NAME;ADDR;INTEGRTIME;...;ARMDELAY;" followed by
      // "\nINP<addr>;<addr>;0;...;0;" for each input row.
      string lFields = string.Join( ";", InpFields ) + ";";
      string devaddr;
      // One array is reused for every row. Each row rewrites all 16 slots, so no value from the
      // previous row reaches the next line.
      string[] lValues = new string[InpFieldsCount];

      // Rows of all inputs under the controller's sub-device number. Zero rows leave the section
      // with only its header line and add nothing to InputList.
      Query lQuery = fSolrilorDB.GetDevInputs( aSDN );
      while ( lQuery.ReadData() )
      {
        // INP is written inline here, and in every input reference elsewhere, rather than through
        // a node-name constant.
        devaddr = string.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) );
        FNamesList.Add( string.Format( "{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ) );

        lValues[ GetFieldIndex( InpFields, fnName ) ] = devaddr;
        // ADDR holds the address alone, while NAME holds the prefixed form. Lines elsewhere that
        // reference this input use the INP-prefixed form.
        lValues[ GetFieldIndex( InpFields, fnAddr ) ] = SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ).ToString();
        lValues[ GetFieldIndex( InpFields, fnINTEGRTIME ) ] = lQuery.GetFieldByNameAsInt32( fnINTEGRTIME, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnPHYSTYPE ) ] = lQuery.GetFieldByNameAsInt32( fnPHYSTYPE, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnTRACEUNGUARDSTATE ) ] = lQuery.GetFieldByNameAsInt32( fnTRACEUNGUARDSTATE, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnFIXTROUBLE ) ] = lQuery.GetFieldByNameAsInt32( fnFIXTROUBLE, 0 ).ToString();
        // The database stores a use flag, and the export stores its inverse. USEMONITOR 1 gives 0
        // and 0 gives 1, a missing column (default 0) gives 1, and any other value such as 2 gives
        // -1.
        lValues[ GetFieldIndex( InpFields, fnNOUSEMONITOR ) ] = ( 1 - lQuery.GetFieldByNameAsInt32( "USEMONITOR", 0 ) ).ToString();
        lValues[ GetFieldIndex( InpFields, fnALLARMED ) ] = lQuery.GetFieldByNameAsInt32( fnALLARMED, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnRESTORETIME ) ] = lQuery.GetFieldByNameAsInt32( fnRESTORETIME, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnAUTOARMFROMARMFAULT ) ] = lQuery.GetFieldByNameAsInt32( fnAUTOARMFROMARMFAULT, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnAUTOARMFROMALARM ) ] = lQuery.GetFieldByNameAsInt32( fnAUTOARMFROMALARM, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnALARMDELAY ) ] = lQuery.GetFieldByNameAsInt32( fnALARMDELAY, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnAUTOARMFROMALARMDELAY ) ] = lQuery.GetFieldByNameAsInt32( fnAUTOARMFROMALARMDELAY, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnCHECKRESISTANCE ) ] = lQuery.GetFieldByNameAsInt32( fnCHECKRESISTANCE, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnZONETYPE ) ] = lQuery.GetFieldByNameAsInt32( fnZONETYPE, 0 ).ToString();
        lValues[ GetFieldIndex( InpFields, fnARMDELAY ) ] = lQuery.GetFieldByNameAsInt32( ( "ARMDELAY" ), 0 ).ToString();

        // After appending the line, the row also gets a device element in InputList with devType
        // tpZone. Its visible attribute is "true" only when VISIBLE equals 1; a missing column
        // (default 1) counts as visible.
        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";

        // сохраняем данные устройства в www-файле
        InputList.Add( new XElement( "device",
          new XAttribute( "oldSdn", lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ),
          new XAttribute( "devType", SolrilorDB.tpZone ),
          new XAttribute( "visible", ( lQuery.GetFieldByNameAsInt32( "VISIBLE", 1 ) == 1 ).ToString().ToLower() ),
          new XAttribute( "name", lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ),
          new XAttribute( "address", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) ) ) );
      }

      // сохраняем данные проекции в www-файле
      lQuery.Close();
      // Closing the query before adding the element releases the row set even though the text is
      // complete. An exception inside the loop skips both the close and the add.
      fConfig.Add( new XElement( "INPUTS", lFields ) );
    }

    // фиксированные константы из Config.pas
    const string spType   = "type";
    /// <summary>
    /// Values of the "type" attribute on the SpecificParams children. For example, a plain output
    /// gets &lt;IsOutGroup type="Boolean"&gt;false&lt;/IsOutGroup&gt;, the lowercased text of
    /// bool.ToString().
    /// </summary>
    const string spBool   = "Boolean";
    const string spInt    = "Int32";
    const string spDouble = "Double";
    const string spString = "String";

    /// <summary>
    /// Element name and value type for the group flag written into the output and output group
    /// device elements. Plain outputs get false and groups get true.
    /// </summary>
    public const string spIsOutGroup = "IsOutGroup";
    public const bool   spIsOutGroup_DefValue = false;

    /// <summary>
    /// DOORNO serves both as the reader query column read for the linked door and as the name of
    /// the reader's SpecificParams element.
    /// </summary>
    public const string spDOORNO      = "DOORNO";
    /// <summary>
    /// Same text as the READERROLE column. The reader's SpecificParams element of this name gets
    /// true when READERROLE is greater than 0.
    /// </summary>
    public const string spIsOutReader = "READERROLE";

    public const string spIsBioReader = "IsBioReader";
    public const string spBioRdrType  = "BioRdrType";

    public const string spVerifyMode  = "VerifyMode";

    public const string spIPAddress   = "IPAddress";
    public const string spPort        = "Port";
    public const string spAdminPwd    = "AdminPwd";

    public const int    spDOORNO_DefValue  = 0;
    public const bool   spIsOutReader_DefValue = false;
    public const string spIPAddress_DefValue  = "192.168.1.201";
    public const int    spPort_DefValue  = 4370;

    /// <summary>
    ///                выходы
    /// </summary>
    private void SaveOuts( int aSDN )
    {
      // Plain outputs. Lines have the OutFields layout, and each row also becomes a device element
      // in OutList with devType tpOut and IsOutGroup false.
      string lFields = string.Join( ";", OutFields ) + ";";
      string devaddr;
      string[] lValues = new string[OutFieldsCount];

      Query lQuery = fSolrilorDB.GetDevOuts( aSDN );
      while ( lQuery.ReadData() )
      {
        devaddr = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) );
        FNamesList.Add( String.Format( "{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ) );
        lValues[ GetFieldIndex( OutFields, fnName ) ] = devaddr;
        lValues[ GetFieldIndex( OutFields, fnAddr ) ] = SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ).ToString();
        lValues[ GetFieldIndex( OutFields, fnINVERT ) ] = lQuery.GetFieldByNameAsInt32( fnINVERT, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnSTATEMON ) ] = lQuery.GetFieldByNameAsInt32( fnSTATEMON, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnOFFMON ) ] = lQuery.GetFieldByNameAsInt32( fnOFFMON, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFLATENCY ) ] = lQuery.GetFieldByNameAsInt32( fnDEFLATENCY, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32( fnDEFACTHALFCYCLE, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFINACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32( fnDEFINACTHALFCYCLE, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFREPEATCOUNT ) ] = lQuery.GetFieldByNameAsInt32( fnDEFREPEATCOUNT, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFMEASUREUNIT ) ] = lQuery.GetFieldByNameAsInt32( fnDEFMEASUREUNIT, 0 ).ToString();
        // A plain output has no members, so OUT_LIST is empty and the line ends with two
        // semicolons in a row.
        lValues[ GetFieldIndex( OutFields, fnOUT_LIST ) ] = "";

        // Each line follows the header, for example "\nOUT<addr>;<addr>;0;1;0;0;0;0;0;0;;" when
        // only STATEMON is set.
        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";

        // сохраняем данные устройства в www-файле
        OutList.Add( new XElement( "device",
          new XAttribute( "oldSdn", lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ),
          new XAttribute( "devType", SolrilorDB.tpOut ),
          new XAttribute( "visible", ( lQuery.GetFieldByNameAsInt32( "VISIBLE", 1 ) == 1 ).ToString().ToLower() ),
          new XAttribute( "name", lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ),
          new XAttribute( "address", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) ),
          new XElement( "SpecificParams", new XElement( "SpecificParams",
            new XElement( spIsOutGroup, new object[] { false.ToString().ToLower(), new XAttribute( spType, spBool ) } ) ) ) ) );
      }

      // сохраняем данные проекции в www-файле
      lQuery.Close();
      // The section element is OUT with an S appended, giving OUTS.
      fConfig.Add( new XElement( xmlnodename_out + "S", lFields ) );
    }

    /// <summary>
    ///                выходных групп
    /// </summary>
    private  void SaveOutGroups( int aSDN )
    {
      // Output groups use the output layout. OUT_LIST is filled from the group's member outputs,
      // and each group becomes a device element in OutGroupList with IsOutGroup true.
      string lFields = string.Join(";",  OutFields) + ";";
      string devaddr;
      string[] lValues = new string[OutFieldsCount];

      Query lQuery = fSolrilorDB.GetDevOutGroups( aSDN );
      while ( lQuery.ReadData() )
      {
        devaddr = string.Format( "{0}{1}", xmlnodename_outgroup, SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) );
        FNamesList.Add( String.Format( "{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ) );
        lValues[ GetFieldIndex( OutFields, fnName ) ] = devaddr;
        lValues[ GetFieldIndex( OutFields, fnAddr ) ] = SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ).ToString();
        lValues[ GetFieldIndex( OutFields, fnINVERT ) ] = lQuery.GetFieldByNameAsInt32( fnINVERT, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnSTATEMON ) ] = lQuery.GetFieldByNameAsInt32( fnSTATEMON, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnOFFMON ) ] = lQuery.GetFieldByNameAsInt32( fnOFFMON, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFLATENCY ) ] = lQuery.GetFieldByNameAsInt32( fnDEFLATENCY, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32( fnDEFACTHALFCYCLE, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFINACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32( fnDEFINACTHALFCYCLE, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFREPEATCOUNT ) ] = lQuery.GetFieldByNameAsInt32( fnDEFREPEATCOUNT, 0 ).ToString();
        lValues[ GetFieldIndex( OutFields, fnDEFMEASUREUNIT ) ] = lQuery.GetFieldByNameAsInt32( fnDEFMEASUREUNIT, 0 ).ToString();

        // A second query opens while lQuery is still being read, so the data layer must allow
        // nested open queries. It returns the member outputs of this group by its sub-device
        // number.
        Query lQueryG = this.fSolrilorDB.GetGroupOuts( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) );
        String sL = "";
        while ( lQueryG.ReadData() )
        {
          // Members are joined with single spaces, with no leading or trailing space. Members 1
          // and 2 give "OUT<addr 1> OUT<addr 2>", and a group without members gives an empty
          // OUT_LIST.
          if ( sL == "" )
          {
            sL = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress( lQueryG.GetFieldByNameAsInt32( "OUTPUTNO", 0 ) ) );
          }
          else
          {
            sL = sL + " " + String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress( lQueryG.GetFieldByNameAsInt32( "OUTPUTNO", 0 ) ) );
          }
        }
        // The member query is closed before the next group row is read, so at most one nested
        // query is open at a time.
        lQueryG.Close();
        lValues[ GetFieldIndex( OutFields, fnOUT_LIST ) ] = sL;

        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";

        // сохраняем данные устройства в www-файле
        OutGroupList.Add( new XElement( "device",
          new XAttribute( "oldSdn", lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ),
          new XAttribute( "devType", SolrilorDB.tpOut ),
          new XAttribute( "visible", ( lQuery.GetFieldByNameAsInt32( "VISIBLE", 1 ) == 1 ).ToString().ToLower() ),
          new XAttribute( "name", lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ),
          new XAttribute( "address", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) ),
          new XElement( "SpecificParams", new XElement( "SpecificParams",
            new XElement( spIsOutGroup, new object[] { true.ToString().ToLower(), new XAttribute( spType, spBool ) } ) ) ) ) );
      }

      // сохраняем данные проекции в www-файле
      lQuery.Close();
      // The section element is OUT with GROUPS appended, giving OUTGROUPS.
      fConfig.Add( new XElement( xmlnodename_out + "GROUPS", lFields ) );
    }

    /// <summary>
    ///        проверяет, является ли устройство группой
    /// </summary>
    private Boolean IsOutGroup( int aSDN )
    {
      // Decides whether a referenced output number is a group, so door lock references can use the
      // OUTGR prefix instead of OUT.
      Boolean result = false;

      var lQuery = this.fSolrilorDB.GetOutGroupFlag( aSDN );
      // No row gives false, and so does any ISOUTGROUP value of 0 or less. Because &&
      // short-circuits, the field is read only after a row has been loaded.
      if ( lQuery.ReadData() && lQuery.GetFieldByNameAsInt32( "ISOUTGROUP", 0 ) > 0 )
      {
        result = true;
      }
      // The lookup runs and closes for each reference, nested inside the open door query.
      lQuery.Close();

      return result;
    }

    /// <summary>
    ///                     дверей
    /// </summary>
    private void SaveDoors( int aSDN )
    {
      // Doors. Every row gets a DOORS line, a names-list entry and a device element in DoorList
      // whose devType is the row's own SubDeviceType, not a fixed constant.
      string lFields = String.Join( ";", DoorFields ) + ";";
      string devaddr;
      string[] lValues = new string[DoorFieldsCount];

      Query lQuery = fSolrilorDB.GetDoors( aSDN );
      while ( lQuery.ReadData() )
      {
        devaddr = String.Format( "{0}{1}", xmlnodename_door, SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) );
        FNamesList.Add( String.Format("{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ) );
        lValues[ GetFieldIndex( DoorFields, fnName ) ] = devaddr;
        lValues[ GetFieldIndex( DoorFields, fnAddr ) ] = SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ).ToString();
        // DOORTYPE and the devType attribute of the door's device element are both read from
        // SubDeviceType.
        lValues[ GetFieldIndex( DoorFields, fnDOORTYPE ) ] = lQuery.GetFieldByNameAsInt32( "SubDeviceType", 0 ).ToString();
        // ELMECHANIC is read from the LOCKTYPE column.
        lValues[ GetFieldIndex( DoorFields, fnELMECHANIC ) ] = lQuery.GetFieldByNameAsInt32( "LOCKTYPE", 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnTRACEPASSAGE ) ] = lQuery.GetFieldByNameAsInt32( fnTRACEPASSAGE, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnTRACEOUT ) ] = lQuery.GetFieldByNameAsInt32( fnTRACEOUT, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnAUTOCLOSE ) ] = lQuery.GetFieldByNameAsInt32( fnAUTOCLOSE, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnAUTOCLOSEOUT ) ] = lQuery.GetFieldByNameAsInt32( fnAUTOCLOSEOUT, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnDOORPINSHUNTTM ) ] = lQuery.GetFieldByNameAsInt32( fnDOORPINSHUNTTM, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnDOORPINOUTSHUNTTM ) ] = lQuery.GetFieldByNameAsInt32( fnDOORPINOUTSHUNTTM, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnINOUTLAT ) ] = lQuery.GetFieldByNameAsInt32( fnINOUTLAT, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnOUTOUTLAT ) ] = lQuery.GetFieldByNameAsInt32( fnOUTOUTLAT, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnINOUTTM ) ] = lQuery.GetFieldByNameAsInt32( fnINOUTTM, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnOUTOUTTM ) ] = lQuery.GetFieldByNameAsInt32( fnOUTOUTTM, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnNOMONCLOSEINP ) ] = lQuery.GetFieldByNameAsInt32( fnNOMONCLOSEINP, 0 ).ToString();
        lValues[ GetFieldIndex( DoorFields, fnNOMONCLOSEOUT ) ] = lQuery.GetFieldByNameAsInt32( fnNOMONCLOSEOUT, 0 ).ToString();
        // These five columns are read under mixed-case names different from the field constants.
        // The upper-case constants only label the columns in the header.
        lValues[ GetFieldIndex( DoorFields, fnNOALARM ) ] = lQuery.GetFieldByNameAsInt32( ("NotAlarm"), 0).ToString();
        lValues[ GetFieldIndex( DoorFields, fnLOCKMONITORY ) ] = lQuery.GetFieldByNameAsInt32( ("LockMonitory"), 0).ToString();
        lValues[ GetFieldIndex( DoorFields, fnCONTROLUNIT ) ] = lQuery.GetFieldByNameAsInt32( ("ControlUnit"), 0).ToString();
        lValues[ GetFieldIndex( DoorFields, fnCHECKEVCOUNTER ) ] = lQuery.GetFieldByNameAsInt32( ("CheckEvCounter"), 0).ToString();
        lValues[ GetFieldIndex( DoorFields, fnMONITORYEVCOUNTER ) ] = lQuery.GetFieldByNameAsInt32( ("MonitoryEvCounter"), 0).ToString();
        lValues[ GetFieldIndex( DoorFields, fnMONITORYEVCOUNTERACCLEV ) ] = lQuery.GetFieldByNameAsInt32( ("MonitoryEvCounterAccLev"), 0).ToString();
        
        // An output reference, -1 when the column is missing. -1 gives NULL. Any other number is
        // checked with IsOutGroup: output 5 marked as a group gives OUTGR followed by the address
        // of 5, otherwise OUT followed by the same address.
        Int32 nOut = lQuery.GetFieldByNameAsInt32( fnLOCKCTRLOUT, -1 );
        String sL;
        if ( nOut == -1 )
        {
          sL = xmlnodename_null;
        } else {
          if ( this.IsOutGroup(nOut) ) {
            sL = String.Format( "{0}{1}", xmlnodename_outgroup, SolrilorXML.SolrilorGetDevAddress(nOut)  );
          } else {
            sL = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress(nOut)  );
          }
        }
        lValues[ GetFieldIndex( DoorFields, fnLOCKCTRLOUT ) ] = sL;
        
        // The second lock output follows the same rule, and sL is reused. This is safe because
        // every branch assigns it before use.
        nOut = lQuery.GetFieldByNameAsInt32( fnOUTLOCKCTRLOUT, -1 );
        if ( nOut == -1 )
        {
          sL = xmlnodename_null;
        } else {
          if ( this.IsOutGroup(nOut) ) {
            sL = String.Format( "{0}{1}", xmlnodename_outgroup, SolrilorXML.SolrilorGetDevAddress(nOut)  );
          } else {
            sL = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress(nOut)  );
          }
        }
        lValues[ GetFieldIndex( DoorFields, fnOUTLOCKCTRLOUT ) ] = sL;
  
        // Input references are never checked for groups. -1 gives NULL, and any other number gives
        // INP followed by its address.
        nOut = lQuery.GetFieldByNameAsInt32( fnLEAVEREQUESTINP, -1 );
        if ( nOut == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(nOut)  );
        }
        lValues[ GetFieldIndex( DoorFields, fnLEAVEREQUESTINP ) ] = sL;
        
        nOut = lQuery.GetFieldByNameAsInt32( fnDOORPIN, -1 );
        if ( nOut == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(nOut)  );
        }
        lValues[ GetFieldIndex( DoorFields, fnDOORPIN ) ] = sL;
        
        nOut = lQuery.GetFieldByNameAsInt32( fnDOORPINCLOSE, -1 );
        if ( nOut == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(nOut)  );
        }
        lValues[ GetFieldIndex( DoorFields, fnDOORPINCLOSE ) ] = sL;

        // The line is complete only after all five reference columns are set, because each is
        // placed by index and not by call order.
        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";

        // сохраняем данные устройства в www-файле
        DoorList.Add( new XElement( "device",
          new XAttribute( "oldSdn", lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ),
          new XAttribute( "devType", lQuery.GetFieldByNameAsInt32( "SubDeviceType", 0 ) ),
          new XAttribute( "visible", ( lQuery.GetFieldByNameAsInt32( "VISIBLE", 1 ) == 1 ).ToString().ToLower() ),
          new XAttribute( "name", lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ),
          new XAttribute( "address", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) ) ) );
      }

      // сохраняем данные проекции в www-файле
      lQuery.Close();
      // The section element is DOOR with an S appended, giving DOORS.
      fConfig.Add( new XElement( xmlnodename_door + "S", lFields ) );
    }

    /// <summary>
    ///                    считывателей
    /// </summary>
    private void SaveReaders( int aSDN )
    {
      // Readers. Every row gets a READERS line, a names-list entry and a device element in
      // ReaderList with devType tpReader. That element's SpecificParams carry the linked door's
      // address and whether READERROLE is above 0.
      string lFields = String.Join( ";", ElsReaderFields) + ";";
      string devaddr;
      string[] lValues = new string[ElsReaderFieldsCount];

      Query lQuery = fSolrilorDB.GetReaders( aSDN );
      while ( lQuery.ReadData() )
      {
        devaddr = String.Format( "{0}{1}", xmlnodename_reader, SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) );
        FNamesList.Add( String.Format( "{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ) );

        lValues[ GetFieldIndex( ElsReaderFields, fnName ) ] = devaddr;
        lValues[ GetFieldIndex( ElsReaderFields, fnAddr ) ] = SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ).ToString();
        // The door reference has no NULL case. A missing DOORNO is read as 0 and formatted as DOOR
        // followed by the address of 0.
        lValues[ GetFieldIndex( ElsReaderFields, fnDOOR ) ] = String.Format( "{0}{1}", "DOOR", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( spDOORNO, 0 ) ) );
        lValues[ GetFieldIndex( ElsReaderFields, fnKBUSED ) ] = lQuery.GetFieldByNameAsInt32( fnKBUSED, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnRDRUSED ) ] = lQuery.GetFieldByNameAsInt32( fnRDRUSED, 0 ).ToString();
        // The same column also decides the reader's boolean SpecificParams value: 0 writes false,
        // and any value above 0 writes true.
        lValues[ GetFieldIndex( ElsReaderFields, fnREADERROLE ) ] = lQuery.GetFieldByNameAsInt32( ("READERROLE"), 0).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnUNDERCOMPULTION ) ] = lQuery.GetFieldByNameAsInt32( fnUNDERCOMPULTION, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnMONITORORDCARDS ) ] = lQuery.GetFieldByNameAsInt32( fnMONITORORDCARDS, 0 ).ToString();
        // MONITOREXCCARDS is always 1, whatever the row holds.
        lValues[ GetFieldIndex( ElsReaderFields, fnMONITOREXCCARDS ) ] = "1";
        lValues[ GetFieldIndex( ElsReaderFields, fnMONUSERUNCONDACT ) ] = lQuery.GetFieldByNameAsInt32( fnMONUSERUNCONDACT, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnMONUSERCONDACT ) ] = lQuery.GetFieldByNameAsInt32( fnMONUSERCONDACT, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnKBSOUND ) ] = lQuery.GetFieldByNameAsInt32( fnKBSOUND, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnRDRSOUND ) ] = lQuery.GetFieldByNameAsInt32( fnRDRSOUND, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnGUARDIANRIGHTS ) ] = lQuery.GetFieldByNameAsInt32( fnGUARDIANRIGHTS, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnPINPROXTIME ) ] = lQuery.GetFieldByNameAsInt32( fnPINPROXTIME, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnBETWEENCARDSTIME ) ] = lQuery.GetFieldByNameAsInt32( fnBETWEENCARDSTIME, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnGUARDLATENCY ) ] = lQuery.GetFieldByNameAsInt32( fnGUARDLATENCY, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnTMERR ) ] =   lQuery.GetFieldByNameAsInt32( fnSOFTAPB_TM, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnSOFTAPB_TM ) ] =   lQuery.GetFieldByNameAsInt32( fnSOFTAPB_TM, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnSOFTAPB_CA ) ] = lQuery.GetFieldByNameAsInt32( fnSOFTAPB_CA, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnNOUSERROPTIONS ) ] = lQuery.GetFieldByNameAsInt32( fnNOUSERROPTIONS, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnCARDLIMIT ) ] = lQuery.GetFieldByNameAsInt32( fnCARDLIMIT, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnUSEROPT1 ) ] = lQuery.GetFieldByNameAsInt32( fnUSEROPT1, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnUSEROPT2 ) ] = lQuery.GetFieldByNameAsInt32( fnUSEROPT2, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnUSEROPT3 ) ] = lQuery.GetFieldByNameAsInt32( fnUSEROPT3, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnLOCKCARDTIME ) ] = lQuery.GetFieldByNameAsInt32( fnLOCKCARDTIME, 0 ).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnUSESEQUENCY ) ] = lQuery.GetFieldByNameAsInt32( fnUSESEQUENCY, 0 ).ToString();
        
        // The three guard inputs use the input reference rule: -1 (also the default when the
        // column is missing) gives NULL, and any other number gives INP followed by its address.
        int nInp = lQuery.GetFieldByNameAsInt32( fnGUARDCTRLINPNO, -1 );
        String sL;
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnGUARDCTRLINPNO ) ] = sL;
        
        nInp = lQuery.GetFieldByNameAsInt32( fnGCONFIRMINP, -1 );
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnGCONFIRMINP ) ] = sL;
        
        nInp = lQuery.GetFieldByNameAsInt32( fnGCANCELINP, -1 );
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnGCANCELINP ) ] = sL;
        
        // The sound output always gets the OUT prefix; unlike the door lock outputs, it is not
        // checked with IsOutGroup.
        nInp = lQuery.GetFieldByNameAsInt32( fnSOUNDOUT, -1 );
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnSOUNDOUT ) ] = sL;
        
        // These four columns are read under mixed-case names and written as numbers.
        lValues[ GetFieldIndex( ElsReaderFields, fnBREAKSOUND ) ] = lQuery.GetFieldByNameAsInt32( ("BreakAndRetentionSound"), 0).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnDISARMINDICATE ) ] = lQuery.GetFieldByNameAsInt32( ("DisarmIndicate"), 0).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnCHECKCARDRETENTION ) ] = lQuery.GetFieldByNameAsInt32( ("CheckCardRetention"), 0).ToString();
        lValues[ GetFieldIndex( ElsReaderFields, fnINDMODE ) ] = lQuery.GetFieldByNameAsInt32( ("IndicationMode"), 0).ToString();
        
        // The part reference is read from PartNo. -1 gives NULL, and any other number gives PART
        // followed by its address.
        nInp = lQuery.GetFieldByNameAsInt32( ("PartNo"), -1);
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", xmlnodename_part, SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnPART ) ] = sL;
        
        // Both LED outputs use the OUT prefix without a group check, and NULL when the column is
        // -1 or missing.
        nInp = lQuery.GetFieldByNameAsInt32( ("GreenLedOut"), -1 );
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnGREENLEDOUT ) ] = sL;
        
        nInp = lQuery.GetFieldByNameAsInt32( ("RedLedOut"), -1 );
        if ( nInp == -1 )
        {
          sL = xmlnodename_null;
        } else {
          sL = String.Format( "{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress(nInp)  );
        }
        lValues[ GetFieldIndex( ElsReaderFields, fnREDLEDOUT ) ] = sL;

        // All 38 slots are set by this point, each by index, so the line matches the header's
        // order.
        lFields = lFields + "\n" + string.Join(";", lValues ) + ";";

        // сохраняем данные устройства в www-файле
        ReaderList.Add( new XElement( "device",
          new XAttribute( "oldSdn", lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ),
          new XAttribute( "devType", SolrilorDB.tpReader ),
          new XAttribute( "visible", ( lQuery.GetFieldByNameAsInt32( "VISIBLE", 1 ) == 1 ).ToString().ToLower() ),
          new XAttribute( "name", lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ),
          new XAttribute( "address", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) ),
          new XElement( "SpecificParams", new XElement( "SpecificParams",
            new XElement( spDOORNO, new object[] { SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( spDOORNO, 0 ) ), 
                                                 new XAttribute(spType, spInt) } ),
            new XElement(spIsOutReader, new object[] {( lQuery.GetFieldByNameAsInt32( ("READERROLE"), 0 ) > 0 ).ToString().ToLower(),
                                                    new XAttribute( spType, spBool) }) ) )
                ) );
      }

      // сохраняем данные проекции в www-файле
      lQuery.Close();
      // Example of a finished READERS section: the header of 38 names, then one line per reader in
      // which every reference column holds a prefixed name or NULL.
      fConfig.Add( new XElement( "READERS", lFields ) );
    }

    /// <summary>
    ///                             разделов
    /// </summary>
    private void SaveParts( int aSDN )
    {
      // Parts. For each part, the member devices are gathered by type into three space-separated
      // lists before the line is built. Each part also becomes a device element in PartList with
      // devType tpPart.
      string lFields = string.Join( ";", ElsPartFields ) + ";";
      string devaddr;
      string[] lValues = new string[ElsPartFieldsCount];

      Query lQuery = fSolrilorDB.GetParts( aSDN );
      while ( lQuery.ReadData() )
      {
        // имя
        devaddr = String.Format( "{0}{1}", xmlnodename_part, SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) );
        // The member query uses the part's own sub-device number and is nested inside the open
        // part query.
        FNamesList.Add( String.Format( "{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ) );

        // определяем списки устройств, связанных с разделом
        Query lQueryDevs = fSolrilorDB.GetPartDevs( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) );
        // The three lists start empty. A part without members of a kind writes an empty column for
        // that list.
        string lDoors = "";
        string lInps  = "";
        string lRdrs  = "";
        while ( lQueryDevs.ReadData() )
        {
          // Member rows are sorted by DEVTYPE. Types not named in the cases below are skipped and
          // appear in none of the lists.
          Int32 DT = lQueryDevs.GetFieldByNameAsInt32( "DEVTYPE", 0 );
          switch ( DT )
          {
            // Type 19 adds RDR followed by the member's address to the reader list, separated by
            // one space from earlier entries.
            case 19: // ELSDEVTYPE_READER
              if ( lRdrs == "" )
              {
                lRdrs = String.Format( "{0}{1}", xmlnodename_reader, SolrilorXML.SolrilorGetDevAddress(lQueryDevs.GetFieldByNameAsInt32( "DEVNO", 0 )) );
              }
              else
              {
                lRdrs = lRdrs + " " + String.Format( "{0}{1}", xmlnodename_reader, SolrilorXML.SolrilorGetDevAddress(lQueryDevs.GetFieldByNameAsInt32( "DEVNO", 0 )) );
              }
              break;
            // Types 3, 4 and 22 all add DOOR followed by the member's address to the door list.
            case 3:
            case 4:
            case 22: // KNDEVTYPE_DOOR
              if ( lDoors == "" )
              {
                lDoors = String.Format( "{0}{1}", xmlnodename_door, SolrilorXML.SolrilorGetDevAddress(lQueryDevs.GetFieldByNameAsInt32( "DEVNO", 0 )) );
              }
              else
              {
                lDoors = lDoors + " " + String.Format( "{0}{1}", xmlnodename_door, SolrilorXML.SolrilorGetDevAddress(lQueryDevs.GetFieldByNameAsInt32( "DEVNO", 0 )) );
              }
              break;
            // Types 6, 12 and 21 add INP followed by the address to the zone list. Outputs (type
            // 8) are not collected here, unlike in SavePCNs.
            case 6: // MBDEVTYPE_INPUT
            case 12: // ELSDEVTYPE_INPUT
            case 21: // KNDEVTYPE_INPUT
              if ( lInps == "" )
              {
                lInps = String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(lQueryDevs.GetFieldByNameAsInt32( "DEVNO", 0 )) );
              }
              else
              {
                lInps = lInps + " " + String.Format( "{0}{1}", "INP", SolrilorXML.SolrilorGetDevAddress(lQueryDevs.GetFieldByNameAsInt32( "DEVNO", 0 )) );
              }
              break;
          }
        }
        // The member query is closed before the part's line is built, so only the outer query
        // stays open.
        lQueryDevs.Close();

        // сохраняем
        lValues[ GetFieldIndex( ElsPartFields, fnName ) ] = devaddr;
        // ADDR is the address alone, while NAME is the PART-prefixed form that readers reference.
        lValues[ GetFieldIndex( ElsPartFields, fnAddr ) ] = SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnGUARDPROX ) ] = lQuery.GetFieldByNameAsInt32( fnGUARDPROX, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnGUARDFROMPC ) ] = lQuery.GetFieldByNameAsInt32( fnGUARDFROMPC, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnGUARDPINONLY ) ] = lQuery.GetFieldByNameAsInt32( fnGUARDPINONLY, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnGUARDPINPROX ) ] = lQuery.GetFieldByNameAsInt32( fnGUARDPINPROX, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnAUTOARMAFTEROUT ) ] = lQuery.GetFieldByNameAsInt32( fnAUTOARMAFTEROUT, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnAUTODISARMAFTERENTRANCE ) ] = lQuery.GetFieldByNameAsInt32( fnAUTODISARMAFTERENTRANCE, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnNEEDALLZONESREADY ) ] = lQuery.GetFieldByNameAsInt32( fnNEEDALLZONESREADY, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnMONITORINGEVENTS ) ] = lQuery.GetFieldByNameAsInt32( fnMONITORINGEVENTS, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnLASTUSERAUTOARM ) ] = lQuery.GetFieldByNameAsInt32( fnLASTUSERAUTOARM, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnPINCODEARM ) ] = lQuery.GetFieldByNameAsInt32( fnPINCODEARM, 0 ).ToString();
        lValues[ GetFieldIndex( ElsPartFields, fnPINCODEDISARM ) ] = lQuery.GetFieldByNameAsInt32( fnPINCODEDISARM, 0 ).ToString();
        // Each list keeps the member query's row order. For example, doors 7 and 9 give "DOOR<addr
        // 7> DOOR<addr 9>" in DOORS_LIST.
        lValues[ GetFieldIndex( ElsPartFields, fnDOORS_LIST ) ] = lDoors;
        lValues[ GetFieldIndex( ElsPartFields, fnRDRS_LIST ) ] = lRdrs;
        lValues[ GetFieldIndex( ElsPartFields, fnZONES_LIST ) ] = lInps;

        // One line per part row, appended after its member lists are complete.
        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";

        // сохраняем данные устройства в www-файле
        PartList.Add( new XElement( "device",
          new XAttribute( "oldSdn", lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ),
          new XAttribute( "devType", SolrilorDB.tpPart ),
          new XAttribute( "visible", ( lQuery.GetFieldByNameAsInt32( "VISIBLE", 1 ) == 1 ).ToString().ToLower() ),
          new XAttribute( "name", lQuery.GetFieldByNameAsString( "SubDeviceName", "" ) ),
          new XAttribute( "address", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32( "SubDeviceNo", 0 ) ) ) ) );
      }

      // сохраняем данные проекции в www-файле
      lQuery.Close();
      // The section element is PART with an S appended, giving PARTS.
      fConfig.Add( new XElement(xmlnodename_part + "S", lFields ) );
    }

    /// <summary>
    ///                              прцессов
    /// </summary>
    private void SavePCNs( int aSDN )
    {
      // Process controls arrive as one row per member device, with the control's settings repeated
      // on each row. Consecutive rows with the same Addr are merged into one line, so rows of one
      // Addr must come together; a second run of the same Addr would produce a second line.
      string lFields = string.Join( ";", ElsPCNFields ) + ";";
      string[] lValues = new string[ElsPCNFieldsCount];
      string sDoors = "";
      string sZones = "";
      // -1 means no group is open yet. The first row's Addr always differs from it, which opens
      // the first group.
      int    nAddr = -1;
      int    lDevType = -1;

      // Nothing here adds names or device elements; the only output is the PCNS section.
      Query lQuery = fSolrilorDB.GetPCNs( aSDN );
      while ( lQuery.ReadData() )
      {
        // A new Addr closes the open group, if there is one, and starts the next. Rows with the
        // same Addr fall through to the member switch only.
        if ( lQuery.GetFieldByNameAsInt32("Addr", 0) != nAddr)
        {
          // Flushing writes the finished member lists into the reused array and appends the line
          // before the next group overwrites the settings.
          if ( nAddr != -1)
          {
            // сохраняем данные процесса в www-файле
            lValues[ GetFieldIndex( ElsPCNFields, fnPCNDOORS_LIST ) ] = sDoors;
            lValues[ GetFieldIndex( ElsPCNFields, fnPCNZONES_LIST ) ] = sZones;

            lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";
            
            // The lists are emptied so the new group's members do not mix with the previous
            // group's.
            nAddr = -1;
            sDoors = "";
            sZones = "";
          }
          
          // The group's settings come from its first row only. The same columns on later rows of
          // the group are not read.
          nAddr = lQuery.GetFieldByNameAsInt32( "Addr", 0 );
          lValues[ GetFieldIndex( ElsPCNFields, fnAddr ) ] = nAddr.ToString();
          lValues[ GetFieldIndex( ElsPCNFields, fnCONTROLPROGNO ) ] = lQuery.GetFieldByNameAsInt32("CONTROLPROGRAMNO", 0).ToString();
          lValues[ GetFieldIndex( ElsPCNFields, fnPCNLATENCY ) ] = lQuery.GetFieldByNameAsInt32("LATENCY", 0).ToString();
          lValues[ GetFieldIndex( ElsPCNFields, fnPCNACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32("ACTHALFCYCLE", 0).ToString();
          lValues[ GetFieldIndex( ElsPCNFields, fnPCNINACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32("INACTHALFCYCLE", 0).ToString();
          lValues[ GetFieldIndex( ElsPCNFields, fnPCNREPEATCOUNT ) ] = lQuery.GetFieldByNameAsInt32("REPEATCOUNT", 0).ToString();
          lValues[ GetFieldIndex( ElsPCNFields, fnPCNMEASUREUNIT ) ] = lQuery.GetFieldByNameAsInt32("MEASUREUNIT", 0).ToString();
          // -1, which is also the default when the column is missing, gives NULL. Any other number
          // gives OUT followed by its address, with no group check.
          if ( lQuery.GetFieldByNameAsInt32("CONTROLOUTNO", -1) == -1)
          {
            lValues[ GetFieldIndex( ElsPCNFields, fnPCNCONTROLOUT ) ] = xmlnodename_null;
          }
          else
          {
            lValues[ GetFieldIndex( ElsPCNFields, fnPCNCONTROLOUT ) ] = String.Format("{0}{1}", xmlnodename_out, SolrilorXML.SolrilorGetDevAddress(lQuery.GetFieldByNameAsInt32("CONTROLOUTNO", 0)));
          }
        }
        
        // Runs for every row, including the row that opened the group, so the first member is not
        // lost.
        lDevType = lQuery.GetFieldByNameAsInt32("DEVTYPE", 0);
        switch (lDevType)
        {
          // Rows 3, 4 and 22 follow the same door rule as in SaveParts, with entries separated by
          // single spaces.
          case 3:
          case 4:
          case 22: // KNDEVTYPE_DOOR
            // Door-type rows are appended to sDoors, which is later written into DOORS_LIST.
            if ( sDoors == "")
            {
              sDoors = String.Format("{0}{1}", xmlnodename_door, SolrilorXML.SolrilorGetDevAddress(lQuery.GetFieldByNameAsInt32("DEVNO", 0)));
            }
            else
            {
              sDoors = sDoors + " " + String.Format("{0}{1}", xmlnodename_door, SolrilorXML.SolrilorGetDevAddress(lQuery.GetFieldByNameAsInt32("DEVNO", 0)));
            }
            break;
          // Inputs and outputs share the zone list in row order, so OUT and INP entries can
          // interleave, for example "INP<addr 2> OUT<addr 5>".
          case 6: // MBDEVTYPE_INPUT
          case 8: // ELSDEVTYPE_OUT
          case 12: // ELSDEVTYPE_INPUT
          case 21: // KNDEVTYPE_INPUT
            // The input types (prefix "INP") and outputs (type 8, prefix "OUT") are appended to
            // sZones, which is later written into ZONES_LIST.
            string prefix = lDevType == 8 ? xmlnodename_out : "INP";
            if ( sZones == "")
            {
              sZones = String.Format("{0}{1}", prefix, SolrilorXML.SolrilorGetDevAddress(lQuery.GetFieldByNameAsInt32("DEVNO", 0)));
            }
            else
            {
              sZones = sZones + " " + String.Format("{0}{1}", prefix, SolrilorXML.SolrilorGetDevAddress(lQuery.GetFieldByNameAsInt32("DEVNO", 0)));
            }
            break;
        }
      }
      // The last group is still open when the loop ends, so it must be flushed below.
      lQuery.Close();
      
      // The flush runs only if at least one row was read. For rows with Addr 1, 1 and 2, the loop
      // writes the line for 1 when 2 arrives, and this block writes the line for 2.
      if ( nAddr != -1)
      {
        // сохраняем данные процесса в www-файле
        lValues[ GetFieldIndex( ElsPCNFields, fnPCNDOORS_LIST ) ] = sDoors;
        lValues[ GetFieldIndex( ElsPCNFields, fnPCNZONES_LIST ) ] = sZones;

        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";
      }

      // No rows leave only the header line in PCNS.
      fConfig.Add( new XElement("PCNS", lFields));
    }

    /// <summary>
    ///                 формул выходов
    /// </summary>
    private void SaveOutFormulas( int aSDN )
    {
      // Out formulas. Each row adds a names-list line and an OUTFORMULAS line, but no device
      // element.
      string lFields = string.Join(";", OutFormulaFields ) + ";";
      string devaddr;
      string[] lValues = new string[OutFormulaFieldsCount];

      Query lQuery = fSolrilorDB.GetOutFormulas( aSDN );
      while ( lQuery.ReadData() )
      {
        // NAME formats the formula number through the address function, while ADDR below writes
        // the raw FORMULANO. Interlocks reference these formulas as OUF followed by the raw
        // number.
        devaddr = String.Format( "{0}{1}", "OUF", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32("FORMULANO", 0) ) );
        // The names-list text comes from OutFlName, not from SubDeviceName.
        FNamesList.Add( String.Format("{0} {1}", devaddr, lQuery.GetFieldByNameAsString("OutFlName", "" ) ) );
        
        lValues[ GetFieldIndex( OutFormulaFields, fnName ) ] = devaddr;
        lValues[ GetFieldIndex( OutFormulaFields, fnAddr ) ] = lQuery.GetFieldByNameAsInt32("FORMULANO", 0).ToString();
        lValues[ GetFieldIndex( OutFormulaFields, fnLATENCY ) ] = lQuery.GetFieldByNameAsInt32("LATENCY", 0).ToString();
        lValues[ GetFieldIndex( OutFormulaFields, fnACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32("ACTHALFCYCLE", 0).ToString();
        lValues[ GetFieldIndex( OutFormulaFields, fnINACTHALFCYCLE ) ] = lQuery.GetFieldByNameAsInt32("INACTHALFCYCLE", 0).ToString();
        lValues[ GetFieldIndex( OutFormulaFields, fnREPEATCOUNT ) ] = lQuery.GetFieldByNameAsInt32("REPEATCOUNT", 0).ToString();
        lValues[ GetFieldIndex( OutFormulaFields, fnMEASUREUNIT ) ] = lQuery.GetFieldByNameAsInt32("MEASUREUNIT", 0).ToString();

        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";
      }
      lQuery.Close();
      // Zero rows leave only the header in OUTFORMULAS.
      fConfig.Add( new XElement("OUTFORMULAS", lFields) );
    }

    /// <summary>
    ///              формул регистрации
    /// </summary>
    private void SaveLogFormulas( int aSDN )
    {
      // Log formulas. Each row adds a names-list line and a LOGFORMULAS line whose three SOURCE
      // columns reference devices, other log formulas or timer blocks.
      string lFields = string.Join( ";", LogFormulaFields ) + ";";
      string devaddr;
      string[] lValues = new string[LogFormulaFieldsCount];

      Query lQuery = fSolrilorDB.GetLogFormulas( aSDN );
      while ( lQuery.ReadData() )
      {
        // The name passes the formula number through the address function. SOURCE columns and
        // interlocks that reference another formula use LF with the raw number.
        devaddr = String.Format( "{0}{1}", "LF", SolrilorXML.SolrilorGetDevAddress( lQuery.GetFieldByNameAsInt32("FORMULANO", 0) ) );
        // The names-list text comes from FlDesc.
        FNamesList.Add( String.Format("{0} {1}", devaddr, lQuery.GetFieldByNameAsString( "FlDesc", "" ) ) );
        
        lValues[ GetFieldIndex( LogFormulaFields, fnName ) ] = devaddr;
        lValues[ GetFieldIndex( LogFormulaFields, fnAddr ) ] = lQuery.GetFieldByNameAsInt32("FORMULANO", 0).ToString();
        // The database columns are mixed case (Invert, Op1 and so on), unlike the upper-case field
        // names written in the header.
        lValues[ GetFieldIndex( LogFormulaFields, fnLFINVERT ) ] = lQuery.GetFieldByNameAsInt32("Invert", 0).ToString();
        lValues[ GetFieldIndex( LogFormulaFields, fnINVERT1 ) ] = lQuery.GetFieldByNameAsInt32("Invert1", 0).ToString();
        lValues[ GetFieldIndex( LogFormulaFields, fnINVERT2 ) ] = lQuery.GetFieldByNameAsInt32("Invert2", 0).ToString();
        lValues[ GetFieldIndex( LogFormulaFields, fnINVERT3 ) ] = lQuery.GetFieldByNameAsInt32("Invert3", 0).ToString();
        lValues[ GetFieldIndex( LogFormulaFields, fnOP1 ) ] = lQuery.GetFieldByNameAsInt32("Op1", 0).ToString();
        lValues[ GetFieldIndex( LogFormulaFields, fnOP2 ) ] = lQuery.GetFieldByNameAsInt32("Op2", 0).ToString();
        // When DEVTYPE1 equals tpCU, a positive formulano1 such as 3 gives LF3. Otherwise PARAM1,
        // for example 7, gives TB7. The raw numbers are used, not addresses.
        if ( lQuery.GetFieldByNameAsInt32("DEVTYPE1", 0) == SolrilorDB.tpCU)
        {
          if ( lQuery.GetFieldByNameAsInt32("formulano1", 0) > 0)
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE1 ) ] = String.Format("{0}{1}", xmlnodename_logformula, lQuery.GetFieldByNameAsInt32("formulano1", 0));
          }
          else
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE1 ) ] = String.Format("{0}{1}", xmlnodename_tmblock, lQuery.GetFieldByNameAsInt32("PARAM1", 0));
          }
        }
        else
        {
          // For other device types, a positive Source1 becomes the name returned by
          // SolrilorGetDevInnerName. Zero or a negative value gives NULL.
          if ( lQuery.GetFieldByNameAsInt32("Source1", 0) > 0)
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE1 ) ] = SolrilorXML.SolrilorGetDevInnerName(lQuery.GetFieldByNameAsInt32("Source1", 0));
          }
          else
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE1 ) ] = xmlnodename_null;
          }
        }
        
        // The second source follows the same rule, using DEVTYPE2, formulano2, PARAM2 and Source2.
        if ( lQuery.GetFieldByNameAsInt32("DEVTYPE2", 0) == SolrilorDB.tpCU)
        {
          if ( lQuery.GetFieldByNameAsInt32("formulano2", 0) > 0)
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE2 ) ] = String.Format("{0}{1}", xmlnodename_logformula, lQuery.GetFieldByNameAsInt32("formulano2", 0));
          }
          else
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE2 ) ] = String.Format("{0}{1}", xmlnodename_tmblock, lQuery.GetFieldByNameAsInt32("PARAM2", 0));
          }
        }
        else
        {
          if ( lQuery.GetFieldByNameAsInt32("Source2", 0) > 0)
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE2 ) ] = SolrilorXML.SolrilorGetDevInnerName(lQuery.GetFieldByNameAsInt32("Source2", 0));
          }
          else
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE2 ) ] = xmlnodename_null;
          }
        }
        
        // The third source follows the same rule, using DEVTYPE3, formulano3, PARAM3 and Source3.
        if ( lQuery.GetFieldByNameAsInt32("DEVTYPE3", 0) == SolrilorDB.tpCU)
        {
          if ( lQuery.GetFieldByNameAsInt32("formulano3", 0) > 0)
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE3 ) ] = String.Format("{0}{1}", xmlnodename_logformula, lQuery.GetFieldByNameAsInt32("formulano3", 0));
          }
          else
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE3 ) ] = String.Format("{0}{1}", xmlnodename_tmblock, lQuery.GetFieldByNameAsInt32("PARAM3", 0));
          }
        }
        else
        {
          if ( lQuery.GetFieldByNameAsInt32("Source3", 0) > 0)
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE3 ) ] = SolrilorXML.SolrilorGetDevInnerName(lQuery.GetFieldByNameAsInt32("Source3", 0));
          }
          else
          {
            lValues[ GetFieldIndex( LogFormulaFields, fnSOURCE3 ) ] = xmlnodename_null;
          }
        }

        // Every slot is reassigned for each row, since each source branch sets its column on every
        // path.
        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";
      }
      lQuery.Close();
      // Zero rows leave only the header in LOGFORMULAS.
      fConfig.Add( new XElement("LOGFORMULAS", lFields) );
    }

    /// <summary>
    ///                межзамковых связей
    /// </summary>
    private void SaveInterlocks( int aSDN )
    {
      // Interlocks. Each row becomes one line. Source and destination are given as inner device
      // names, and the linked formulas as LF or OUF references.
      string lFields = string.Join( ";", ILockFields ) + ";";
      string[] lValues = new string[ILockFieldsCount];

      Query lQuery = fSolrilorDB.GetInterlocks( aSDN );
      // The counter starts at 0 and increases before use, so the first interlock gets ADDR 1 and
      // the numbers follow the query's row order.
      int aNum = 0;
      while ( lQuery.ReadData() )
      {
        aNum++;

        lValues[ GetFieldIndex( ILockFields, fnAddr ) ] = aNum.ToString();
        // Source and destination are converted with SolrilorGetDevInnerName. A missing column
        // passes 0 to that function.
        lValues[ GetFieldIndex( ILockFields, fnSOURCE ) ] = SolrilorXML.SolrilorGetDevInnerName( lQuery.GetFieldByNameAsInt32( fnSOURCE, 0 ) );
        lValues[ GetFieldIndex( ILockFields, fnDEST ) ] = SolrilorXML.SolrilorGetDevInnerName( lQuery.GetFieldByNameAsInt32("DESTINATION", 0) );
        // These numeric columns default to -1 rather than 0, so a missing column is written as -1.
        lValues[ GetFieldIndex( ILockFields, fnMSGID ) ] = lQuery.GetFieldByNameAsInt32( fnMSGID, -1 ).ToString();
        lValues[ GetFieldIndex( ILockFields, fnELSACTION ) ] = lQuery.GetFieldByNameAsInt32( fnELSACTION, -1 ).ToString();
        lValues[ GetFieldIndex( ILockFields, fnACTTIME ) ] = lQuery.GetFieldByNameAsInt32( fnACTTIME, -1 ).ToString();
        lValues[ GetFieldIndex( ILockFields, fnEVPARAM1 ) ] = lQuery.GetFieldByNameAsInt32( fnEVPARAM1, -1 ).ToString();
        lValues[ GetFieldIndex( ILockFields, fnEVPARAM2 ) ] = lQuery.GetFieldByNameAsInt32( fnEVPARAM2, -1 ).ToString();
        lValues[ GetFieldIndex( ILockFields, fnCMDPARAM1 ) ] = lQuery.GetFieldByNameAsInt32( fnCMDPARAM1, -1 ).ToString();
        lValues[ GetFieldIndex( ILockFields, fnCMDPARAM2 ) ] = lQuery.GetFieldByNameAsInt32( fnCMDPARAM2, -1 ).ToString();
        // HASCOND is written as stored, defaulting to -1. The next check reads the same column
        // with default 0, so a missing column gives HASCOND -1 and INVERTCOND 0.
        lValues[ GetFieldIndex( ILockFields, fnHASCOND ) ]   = lQuery.GetFieldByNameAsInt32( ( "HASCONDITION" ), -1 ).ToString();
        // INVERTCOND is 1 only when HASCONDITION is exactly 2. Values 0, 1 and any other value
        // give 0.
        if ( lQuery.GetFieldByNameAsInt32( "HASCONDITION", 0 ) == 2 )
        {
          lValues[ GetFieldIndex( ILockFields, fnINVERTCOND ) ] = "1";
        }
        else
        {
          lValues[ GetFieldIndex( ILockFields, fnINVERTCOND ) ] = "0";
        }

        // A positive LOGFORMULANO such as 4 gives LF4. Zero or a missing column gives NULL.
        if ( lQuery.GetFieldByNameAsInt32("LOGFORMULANO", 0) > 0)
        {
          lValues[ GetFieldIndex( ILockFields, fnEVLOGFL ) ] = String.Format("{0}{1}", xmlnodename_logformula, lQuery.GetFieldByNameAsInt32("LOGFORMULANO", 0));
        }
        else
        {
          lValues[ GetFieldIndex( ILockFields, fnEVLOGFL )] = xmlnodename_null;
        }

        // The condition formula uses the same rule, read from the CONDFORMULA column itself.
        if ( lQuery.GetFieldByNameAsInt32( fnCONDFORMULA, 0 ) > 0)
        {
          lValues[ GetFieldIndex( ILockFields, fnCONDFORMULA ) ] = String.Format("{0}{1}", xmlnodename_logformula, lQuery.GetFieldByNameAsInt32( fnCONDFORMULA, 0 ) );
        }
        else
        {
          lValues[ GetFieldIndex( ILockFields, fnCONDFORMULA ) ] = xmlnodename_null;
        }

        // A positive ELSOUTFLNO gives OUF followed by the raw number, matching the ADDR column of
        // the out formula lines.
        if ( lQuery.GetFieldByNameAsInt32("ELSOUTFLNO", 0) > 0)
        {
          lValues[ GetFieldIndex( ILockFields, fnELSOUTFL ) ] = String.Format("{0}{1}", xmlnodename_outformula, lQuery.GetFieldByNameAsInt32("ELSOUTFLNO", 0));
        }
        else
        {
          lValues[ GetFieldIndex( ILockFields, fnELSOUTFL ) ] = xmlnodename_null;
        }

        // One line per interlock row, in query order, after the header.
        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";
      }
      lQuery.Close();
      // Zero rows leave only the header in INTERLOCKS.
      fConfig.Add( new XElement("INTERLOCKS", lFields) );
    }

    /// <summary>
    ///                  ПИН-кодов
    /// </summary>
    private void SavePINs( int aSDN )
    {
      // PIN codes: one two-column line per row, with no name and no device element.
      string lFields = string.Join( ";", ElsPinCodeFields ) + ";";
      string[] lValues = new string[ElsPinCodeFieldsCount];

      Query lQuery = fSolrilorDB.GetPINs( aSDN );
      while ( lQuery.ReadData() )
      {
        // Both values are read as integers and written as decimal text. ADDR is the raw column,
        // not passed through the address function.
        lValues[ GetFieldIndex( ElsPinCodeFields, fnAddr ) ] = lQuery.GetFieldByNameAsInt32( fnAddr, 0).ToString();
        lValues[ GetFieldIndex( ElsPinCodeFields, fnPINVALUE ) ] = lQuery.GetFieldByNameAsInt32( fnPINVALUE, 0).ToString();

        lFields = lFields + "\n" + string.Join( ";", lValues ) + ";";
      }
      lQuery.Close();
      // PINCODES is the last section, added just before GetDevConfig appends NAMESLIST.
      fConfig.Add( new XElement("PINCODES", lFields) );
    }
  }
}
