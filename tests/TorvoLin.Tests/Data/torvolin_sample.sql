/* Sample database of the old system for the TorvoLin export wizard: the tables and columns the
   exporters read, the version the wizard checks (BCONSTS DB_VERSION) and a few rows in each.
   The server the program runs on is SRV1 (BCONSTS REPL_PUBLISH_SRV); SRV2 and SRV3 are
   replication servers. Run it on a database created with default character set WIN1251. */

create table BCONSTS (CONST_NAME varchar(60), CONST_VALUE varchar(250), CONST_GROUP varchar(60));
create table GLOBPARAMS (SID integer, ORGNAME varchar(100), ORGEMBLEM blob sub_type 0, PROTMODE integer, PROTFLAGS integer,
  WTPREGULARTIME integer, WTPBREAKTIME integer, WTPOVERTIME1 integer, WTPNTSTART integer, WTPNTEND integer, WTPWORKTIMETYPE integer,
  WTPROUNDTYPE integer, TMSYNCONSTART smallint, TMSYNCPERIOD integer, TMSYNCTIME integer, TMSYNCSERVER varchar(60), PRADMMODE integer,
  PRADMTIME integer, PRADMPERIOD integer, PRADMDAY integer, PRADMLEAVE integer, PRADMBACKUPPATH varchar(250), WTPADMMODE integer,
  WTPADMTIME integer, WTPADMPERIOD integer, WTPADMDAY integer, WTPADMLEAVE integer, WTPADMBACKUPPATH varchar(250), ENABLEMSGROUTING smallint,
  RCONSTPASSFIELDS varchar(250), RTEMPPASSFIELDS varchar(250), RONCEONLYPASSFIELDS varchar(250), USEDESKTOPREADER smallint, USEKOMAK smallint,
  RESTRICTCONSTPASS smallint, USESITES smallint, PROTSERVER varchar(60), PASSDELMODE integer, PASSACTIVATETIME integer, EDITTEMPPASS smallint,
  DEFPERSONPRIORITY integer, PHOTOWIDTH integer, SNAPSHOTTYPE integer, SAVEDEPTREEPOS smallint, MSGLIFETIME integer, SHOWOBSOLETEMSGS smallint,
  GSMSERVER varchar(60), GSMPORT integer, REPL_ENABLE smallint, SERVERORACLE varchar(60), CARD_VIEW_TYPE integer, PASS_NUMBER_ON smallint);
create table NET (SOCKETPORT integer not null, IP varchar(20), COMPNAME varchar(60), USEFORPASSRETURN smallint, LOCKSCENARIO integer,
  UNLOCKSCENARIO integer, PASSRETURNDOOR integer, PASSRETURNMESSAGE integer);
create table ACCLNAME (ACCESSLEVEL integer not null, ALNO integer, ACCESSLEVELNAME varchar(60), ISDEFAULT smallint, ISSIMPLIFIED smallint);
create table PACCLEV (SUBDEVICENO integer not null, ACCESSLEVEL integer not null, BLOCKNO integer not null);
create table HOLIDAYS (HDATE date, NAME varchar(60), HOLIDAYTYPE smallint);
create table TMZONES (BLOCKNO integer, BLOCKNAME varchar(60), PERIOD integer, STARTDATE date, ELSNOTUSEHOL smallint, ZONENO integer,
  ZONENAME varchar(60), STARTTIME integer, ENDTIME integer, SUNDAY smallint, MONDAY smallint, TEUSDAY smallint, WEDNESDAY smallint,
  THIRSDAY smallint, FRIDAY smallint, SATURDAY smallint, HOLIDAY smallint, HOLIDAY2 smallint, DAY8 smallint, DAY9 smallint, DAY10 smallint,
  DAY11 smallint, DAY12 smallint, DAY13 smallint, DAY14 smallint, DAY15 smallint, DAY16 smallint, DAY17 smallint, DAY18 smallint,
  DAY19 smallint, DAY20 smallint, DAY21 smallint, DAY22 smallint, DAY23 smallint, DAY24 smallint, DAY25 smallint, DAY26 smallint,
  DAY27 smallint, DAY28 smallint, DAY29 smallint, DAY30 smallint, DAY31 smallint);
create table SUBDEVID (SUBDEVICENO integer not null, SUBDEVICETYPE integer);
create table MSGTYPES (ID integer not null, DEVICETYPE integer, MESSAGECODE integer);
create table MESSAGES (SUBDEVICENO integer not null, DRVCODE integer, PRIORITY integer, TEXT varchar(200), SOUND varchar(100));
create table PRIORS (PRIORITY integer not null, NAME varchar(60), FONTCOLOR integer, BACKCOLOR integer, SOUNDREPEAT smallint,
  EXTENDEDMESSAGE smallint, USEVARS smallint);
create table DOORZONE (DOORZONENO integer not null, VISIBLE smallint, RESET smallint, CALCRAMS smallint, REQ2CARDS smallint, PARENT integer,
  DOORZONENAME varchar(60), USEINWTP smallint, USEINPASSCONTROL smallint, MINPCOUNT integer, MAXPCOUNT integer, DZLEVEL integer);
create table DZDEF (ID integer not null, DOORZONENO integer, DOORNO integer, INPUT smallint);
create table DZMSG (DZMSGID integer not null, DZDEFID integer, MSGID integer, INPUT smallint);
create table MAPSETS (MAPSETID integer not null, NAME varchar(60));
create table MAPS (MAP_ID integer not null, MAPSET_ID integer, NAME varchar(60), MAP_CONTENT_ID integer, PRIORITY integer,
  COL_BACKGROUND integer, COL_FONT integer, COL_LINES integer, ORDER_NO integer);
create table MAP_CONTENT (MAP_CONTENT_ID integer not null, NAME varchar(60), FORMAT varchar(10), FILENAME varchar(250), BLOB_CONTENT blob sub_type 0);
create table MAP_DEVICES (MDEV_ID integer not null, MAP_ID integer, SUBDEVID integer, ELEMENTTYPE integer, PRIORITY integer, STATE integer,
  VIEWTYPE integer, ORIENTATION integer, SHOWNORM smallint, LEFT_ integer, TOP_ integer, ZOOM integer, P1 integer, P2 integer, P3 integer,
  P4 integer, P5 integer, P6 integer, P7 integer, P8 integer);
create table MAP_POLY (POLY_ID integer not null, MDEV_ID integer, ALPHA integer, COUNT_ integer, VERTEXES blob sub_type 0);
create table OPPRIVS (OPCODE integer not null, OPNAME char(60), OPPRIORITY integer, OPGROUPID integer);
create table OPERPROFILE (PROFILEID integer not null, PROFILENAME varchar(60), AUTOSWITCH smallint, MAPSWITCHPRIOR integer, MINTROUBLEPRIOR integer,
  MSGVIEWFLAGS integer, EXTMSGVIEWFLAGS integer, EXTMSGUSEVARS smallint, EXTMSGCLOSETIME integer, PHOTOIDENABLE smallint, PHOTOIDMINMSGPRIOR integer,
  PHOTOIDMAXCARDPRIOR integer, PHOTOIDCLOSETIME integer, PHOTOIDCHECKPOINT integer, PHOTOIDMAXWIN integer, AUTOCLOSEGATES smallint,
  AUTOCLOSEGATESMSGCLOSETM integer, AUTOCLOSEGATESSOUND varchar(100), TOOLPANELS integer, LBOXMODE integer, SECURITYFLAGS integer,
  MAPSETID integer, PHOTOID_SHOWWITHMODAL smallint, REPL_SHOW_REMOTE smallint, PHOTOIDMONITOR integer, PHOTOID_WHENMINIMIZED smallint);
create table OPERS (OPERNO integer not null, PROFILENAME integer, OPERNAME char(40), PWD varchar(40), PRIVLEVEL integer);
create table PHOTOIDWS (PROFILEID integer not null, SUBDEVICENO integer, X_POS integer, Y_POS integer, SUBTEXT varchar(100));
create table PERSONFNAME (ID integer not null, FLDSTRID varchar(20) not null, FLDNAME varchar(60), FLDTYPE integer, USEFIELD smallint,
  FLDREQUIRED smallint, POS integer);
create table CARD (CARDID integer not null, CARDNO integer, SITECODE integer, CARDDOMAIN integer, CARDABBR varchar(20), CARDSTATUS integer,
  SERVERID varchar(30));
create table DICTVALS (DICTVALID integer not null, ATTRIBUTEID integer, ATTRIBUTEVAL varchar(100), SERVERID varchar(30), ISDEFAULT smallint,
  ISDEFAULTTEMP smallint, ISDEFAULTONCEONLY smallint);
create table DICTVALREL (DVPARENT integer, DVCHILD integer);
create table PERSON (PERSONID integer not null, PERSONCATID integer, NAME varchar(60), FIRSTNAME varchar(60), SECONDNAME varchar(60),
  TABLENO varchar(20), AUTOTABLENO integer, CORP_CODE varchar(20), PHOTO blob sub_type 0, COMMENTS blob sub_type 0, PHONE varchar(30),
  POSTID integer, UP_NAME varchar(60), UP_FIRSTNAME varchar(60), UP_SECONDNAME varchar(60), UP_TABLENO varchar(20), DOCTYPEID integer,
  DOCSER varchar(20), DOCNO varchar(20), DOCISSUEDATE date, DOCISSUEORGANID integer, BIRTHDATE date, BIRTHPLACE varchar(100),
  ADDRESS varchar(200), SITIZENSHIPID integer, SEX smallint, PRIORITY integer, ORGID integer, DEPID integer, CREATEDATE timestamp,
  CANCONFIRMREQUESTS smallint, ADDFLD1 varchar(100), ADDFLD2 varchar(100), ADDFLD3 varchar(100), ADDFLD4 varchar(100), ADDFLD5 varchar(100),
  ADDFLD6 varchar(100), ADDFLD7 varchar(100), ADDFLD8 varchar(100), ADDFLD9 varchar(100), ADDFLD10 varchar(100), ADDFLD11 varchar(100),
  ADDFLD12 varchar(100), ADDFLD13 varchar(100), ADDFLD14 varchar(100), ADDFLD15 varchar(100), ADDFLD16 varchar(100), ADDFLD17 varchar(100),
  ADDFLD18 varchar(100), ADDFLD19 varchar(100), ADDFLD20 varchar(100), SERVERID varchar(30));
create table PASS (PASSID integer not null, ACCESSLEVEL integer, PASSKINDID integer, CARDID integer, PERSONID integer, PINCODE integer,
  CARDSTATUS integer, OPERNO integer, ISGUEST smallint, ACCEPTPERSON integer, STARTDATE date, ENDDATE date, VISITGOALID integer,
  CONFIRMPERSON integer, RETURNREASONID integer, NOAPB smallint, ACCEPTDEPID integer, ACCEPTORGID integer, STARTTIME integer, ENDTIME integer,
  RETURNDATE timestamp, PASSTYPE integer, CORP_CODE varchar(20), INIT smallint, COMMENT varchar(250), BLOCKEDID integer, PASS_NUMBER varchar(20),
  ALTERDATE timestamp, CREATEDATE timestamp, SERVERID varchar(30));
create table PASS_NUMBER_SETUP (PASSTYPE integer not null, PASS_NUMBER_ON integer not null, ADD_YEAR_IN_NUMBER integer not null,
  RESET_IN_YEAR_BEGIN integer not null);
create table PASS_NUMBER_NUMERATOR (PASSTYPE integer not null, IYEAR integer not null, PASS_NUMBER integer not null);
create table SCENARIO (SCNO integer not null, SCNAME char(60), SC_SHORTCUT integer);
create table SCACTION (ACTIONNO integer not null, DEVTYPE integer, ACTIONCODE integer);
create table SCCONT (SCNO integer not null, EXECNO integer, SUBDEVICENO integer, ACTIONNO integer, MSGTEXT varchar(200), PARAMVALUE integer);
create table SCREACT (SCREACTID integer not null, SUBDEVICENO integer, SCNO integer, MSGID integer, PARAMVALUE integer);
create table SCREACT_PROFILE (SCREACTID integer not null, PROFILEID integer not null);

insert into BCONSTS values ('DB_VERSION', '1.7.5.07', 'SYSTEM');
insert into BCONSTS values ('REPL_PUBLISH_SRV', 'SRV1', 'REPLICATION');
insert into GLOBPARAMS (SID, ORGNAME, ORGEMBLEM, PROTMODE, WTPREGULARTIME, GSMSERVER, GSMPORT, REPL_ENABLE, CARD_VIEW_TYPE, PASS_NUMBER_ON)
  values (1, 'ООО Ромашка', x'89504E47', 2, 480, 'gsm-host', 5000, 1, 0, 1);
insert into NET values (1, '192.168.0.10', 'POST-1', 1, 1, 2, 101, 1);
insert into NET values (2, '192.168.0.11', 'POST-2', 0, null, null, null, null);
insert into ACCLNAME values (1, 1, 'Полный доступ', 1, 0);
insert into ACCLNAME values (2, null, 'Проходная', 0, 1);
insert into PACCLEV values (101, 1, 1);
insert into PACCLEV values (102, 2, 1);
insert into HOLIDAYS values ('2024-01-01', 'Новый год', 1);
insert into HOLIDAYS values ('2024-05-09', 'День Победы', null);
insert into TMZONES (BLOCKNO, BLOCKNAME, PERIOD, STARTDATE, ELSNOTUSEHOL, ZONENO, ZONENAME, STARTTIME, ENDTIME, SUNDAY, MONDAY, TEUSDAY,
  WEDNESDAY, THIRSDAY, FRIDAY, SATURDAY, HOLIDAY, HOLIDAY2, DAY8, DAY31)
  values (1, 'Рабочее время', 7, '2024-01-01', 0, 1, 'День', 480, 1080, 0, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0);
insert into SUBDEVID values (101, 11);
insert into SUBDEVID values (102, 12);
insert into MSGTYPES values (1, 11, 501);
insert into MSGTYPES values (2, 12, 502);
insert into MESSAGES values (101, 501, 3, 'Проход разрешён', 'pass.wav');
insert into MESSAGES values (999, 7, null, 'Нет устройства', null);
insert into PRIORS values (3, 'Обычное', 0, 16777215, 0, 0, 1);
insert into PRIORS values (1, 'Тревога', 255, 0, 3, 1, 0);
insert into DOORZONE values (1, 1, 0, 1, 0, 0, 'Здание', 1, 1, 0, 100, 0);
insert into DOORZONE values (2, 1, 0, 0, 0, 1, 'Склад', 0, 0, 0, 10, 1);
insert into DZDEF values (1, 2, 101, 1);
insert into DZMSG values (1, 1, 1, 1);
insert into MAPSETS values (1, 'Основной набор');
insert into MAPS values (1, 1, 'Первый этаж', 1, 0, 16777215, 0, 0, 1);
insert into MAP_CONTENT values (1, 'План', 'BMP', 'floor1.bmp', x'010203');
insert into MAP_DEVICES (MDEV_ID, MAP_ID, SUBDEVID, ELEMENTTYPE, LEFT_, TOP_, ZOOM, P1) values (1, 1, 101, 1, 10, 20, 100, 0);
insert into MAP_DEVICES (MDEV_ID, MAP_ID, SUBDEVID, ELEMENTTYPE, P1) values (2, 1, 0, 2, 1);
insert into MAP_DEVICES (MDEV_ID, MAP_ID, SUBDEVID, ELEMENTTYPE, P1) values (3, 1, 0, 2, 77);
insert into MAP_POLY values (1, 2, 128, 3, x'0A000A001400');
insert into OPPRIVS values (1, 'Просмотр журнала', 1, 1);
insert into OPPRIVS values (50, 'Служебное', 1, 9);
insert into OPERPROFILE (PROFILEID, PROFILENAME, AUTOSWITCH, MAPSETID) values (1, 'Дежурный', 1, 1);
insert into OPERPROFILE (PROFILEID, PROFILENAME) values (0, 'Системный');
insert into OPERS values (0, 0, 'Система', null, 0);
insert into OPERS values (1, 1, 'Администратор', 'secret', 10);
insert into PHOTOIDWS values (1, 101, 100, 200, 'Вход');
insert into PERSONFNAME values (1, 'SField1', 'Табельный код', 0, 1, 0, 1);
insert into PERSONFNAME values (2, 'SField2', null, 0, 0, 0, 2);

/* Dictionary values: 10 pass kind (default permanent), 11 visit goal of SRV3 referenced by pass 1,
   12 return reason of SRV3 referenced by nothing, 13 and 14 temporary and once-only defaults,
   20 organisation, 21 its department, 22 a department with no link, used by person 4. */
insert into DICTVALS values (10, 1, 'Постоянный', 'SRV1', 1, 0, 0);
insert into DICTVALS values (11, 2, 'Визит', 'SRV3', 0, 0, 0);
insert into DICTVALS values (12, 3, 'Утеря', 'SRV3', 0, 0, 0);
insert into DICTVALS values (13, 1, 'Временный', null, 0, 1, 0);
insert into DICTVALS values (14, 1, 'Разовый', null, 0, 0, 1);
insert into DICTVALS values (20, 7, 'ООО Ромашка', 'SRV1', 0, 0, 0);
insert into DICTVALS values (21, 6, 'Отдел кадров', 'SRV1', 0, 0, 0);
insert into DICTVALS values (22, 6, 'Склад', 'SRV2', 0, 0, 0);
insert into DICTVALREL values (20, 21);

/* Cards: 1 of SRV3 used by pass 1, 2 of SRV2, 3 of SRV3 used only by pass 3 of SRV3, 4 of SRV1. */
insert into CARD values (1, 1001, 1, 0, 'A1', 1, 'SRV3');
insert into CARD values (2, 1002, 1, 0, null, 1, 'SRV2');
insert into CARD values (3, 1003, 1, 0, null, 1, 'SRV3');
insert into CARD values (4, 1004, 1, 0, null, 1, 'SRV1');

/* Persons: 1 used by passes 1 and 4, 2 used by no pass, 3 used only by pass 3 of SRV3, 4 used by pass 2 of SRV2. */
insert into PERSON (PERSONID, PERSONCATID, NAME, FIRSTNAME, SECONDNAME, TABLENO, PHOTO, COMMENTS, BIRTHDATE, ORGID, DEPID, CREATEDATE, ADDFLD1, SERVERID)
  values (1, 10, 'Иванов', 'Иван', 'Иванович', '001', x'FFD8FFE0', x'CFF0EEEFF3F1EA20E2FBE4E0ED', '1980-02-03', 20, 21, '2024-01-10 09:00:00', 'К-1', 'SRV1');
insert into PERSON (PERSONID, NAME, FIRSTNAME, ORGID, DEPID, SERVERID) values (2, 'Петров', 'Пётр', 20, 21, 'SRV1');
insert into PERSON (PERSONID, NAME, FIRSTNAME, SERVERID) values (3, 'Сидоров', 'Сидор', 'SRV3');
insert into PERSON (PERSONID, NAME, FIRSTNAME, ORGID, DEPID, SERVERID) values (4, 'Кузнецова', 'Анна', 20, 22, 'SRV2');

insert into PASS (PASSID, ACCESSLEVEL, PASSKINDID, CARDID, PERSONID, VISITGOALID, ACCEPTORGID, ACCEPTDEPID, STARTDATE, ENDDATE, PASSTYPE, COMMENT, PASS_NUMBER, SERVERID)
  values (1, 1, 10, 1, 1, 11, 20, 21, '2024-01-10', '2025-01-10', 1, 'Постоянный пропуск', 'П-1', 'SRV1');
insert into PASS (PASSID, ACCESSLEVEL, PASSKINDID, CARDID, PERSONID, PASSTYPE, SERVERID) values (2, 2, 10, 2, 4, 1, 'SRV2');
insert into PASS (PASSID, ACCESSLEVEL, PASSKINDID, CARDID, PERSONID, PASSTYPE, SERVERID) values (3, 2, 10, 3, 3, 1, 'SRV3');
insert into PASS (PASSID, ACCESSLEVEL, ACCEPTPERSON, PASSTYPE, SERVERID) values (4, 1, 1, 2, null);

insert into PASS_NUMBER_SETUP values (1, 1, 1, 0);
insert into PASS_NUMBER_NUMERATOR values (1, 2024, 15);
insert into SCENARIO values (1, 'Открыть все двери', 0);
insert into SCACTION values (1, 11, 7);
insert into SCCONT values (1, 1, 101, 1, 'Открытие', 0);
insert into SCREACT values (1, 101, 1, 1, 0);
insert into SCREACT_PROFILE values (1, 2);
insert into SCREACT_PROFILE values (1, 7);
