/*
 * Reads the general settings of the source Firebird database and hands them to the export context
 * as XML. Export makes two separate reads over context.Connection. Every row of BCONSTS becomes a
 * const element under bConsts. The first row of GLOBPARAMS becomes one param element under
 * globParams. Each tree is passed to context.SaveEntity with its own ExportEntityType.
 * GetSelfServerName is a separate lookup of the REPL_PUBLISH_SRV value in BCONSTS on a connection
 * the caller supplies. The nested query classes pair each SELECT text with the zero-based column
 * positions the readers use, so the column order of a query and its constants must change
 * together.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.MainSettings
{
    /// <summary>
    /// Holds only constants and static methods, so calls share no state and can be made in any
    /// order or repeated. Each call issues its own commands on the connection it receives.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// SQL-запрос: выборка имени сервера, на которм запускается программа
        /// </summary>
        private const string SelectSelfServerNameSql =
@"select CONST_VALUE FROM BCONSTS
WHERE upper(CONST_NAME) = 'REPL_PUBLISH_SRV'";

        /// <summary>
        /// Название сущности
        /// Для вывода в лог при конвертации
        /// </summary>
        public const string HumanReadableName = "Общие настройки";

        /// <summary>
        /// Узнать имя сервера на котором запускается программа
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static string GetSelfServerName(FbConnection connection)
        {
            // Stays empty when no BCONSTS row matches, so a missing setting comes back as ""
            // rather than null.
            var result = "";

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                // The query applies upper() to CONST_NAME, so a row stored as 'repl_publish_srv'
                // or in any other letter case matches as well.
                cmd.CommandText = SelectSelfServerNameSql;

                // The connection must already be open, since ExecuteReader needs an open
                // connection and nothing here opens it. The using blocks dispose the reader and
                // the command, not the connection.
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first returned row is read. If several names match in different
                    // letter case, the database decides which comes first, because the query has
                    // no ORDER BY.
                    if (reader.Read())
                    {
                        // Column 0 is the only selected column, CONST_VALUE. The value returned by
                        // DbHelper.GetNullableValue is turned into text with ToString.
                        result = DbHelper.GetNullableValue(reader, 0).ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Вывести
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public static void Export(IEntityExportContext context)
        {
            // Logged once for both tables; this method makes no further progress calls.
            context.LogStartOperation("Экспорт общих настроек", OperationProgressType.Determined);

            // Экспорт таблицы BCONSTS

            var xmlBConsts = new XElement("bConsts");

            // The BCONSTS read and its save finish before GLOBPARAMS is queried. An exception in
            // the second query therefore leaves bConsts already passed to SaveEntity.
            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = SqlSelectBConsts.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    // Every row of BCONSTS is copied, in whatever order the database returns it,
                    // since the query has neither WHERE nor ORDER BY.
                    while (reader.Read())
                    {
                        // Each attribute takes one column's value from DbHelper.GetNullableValue.
                        // For example, a row with name A, value 1 and group G becomes a const
                        // element with name="A" value="1" group="G".
                        var xmlBConst = new XElement("const",
                            new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectBConsts.Name)),
                            new XAttribute("value", DbHelper.GetNullableValue(reader, SqlSelectBConsts.Value)),
                            new XAttribute("group", DbHelper.GetNullableValue(reader, SqlSelectBConsts.Group))
                            );

                        xmlBConsts.Add(xmlBConst);
                    }

                    // SaveEntity is called inside the reader's using block, after the loop. It
                    // therefore runs even when BCONSTS is empty, and an empty bConsts element is
                    // saved.
                    context.SaveEntity(ExportEntityType.BConsts, xmlBConsts);
                }
            }         

            // Экспорт таблицы GLOBPARAMS, в которой всего одна запись

            var xmlGlobParams = new XElement("globParams");

            // Second command, created after the first reader and command have been disposed.
            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = SqlSelectGlobParams.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first row is read, so any further GLOBPARAMS rows are ignored. With
                    // no rows, no param element is built.
                    if (reader.Read())
                    {
                        // Attribute names repeat the upper-case column names, unlike the
                        // lower-case names used for BCONSTS. Each value is fetched by the matching
                        // SqlSelectGlobParams index, so an attribute and its index must refer to
                        // the same column. ORGEMBLEM is the only column not read through DbHelper.
                        // A database NULL gives an empty string. Otherwise the value is cast to
                        // byte[] and written as Base64, so bytes 01 02 03 become "AQID".
                        var xmlParam = new XElement("param",
                            new XAttribute("SID", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.SID)),
                            new XAttribute("ORGNAME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.OrgName)),
                            new XAttribute("ORGEMBLEM", reader.IsDBNull(SqlSelectGlobParams.OrgEmblem) ? "" : System.Convert.ToBase64String((byte[])reader[SqlSelectGlobParams.OrgEmblem])),
                            new XAttribute("PROTMODE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.ProtMode)),
                            new XAttribute("PROTFLAGS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.ProtFlags)),
                            new XAttribute("WTPREGULARTIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPregularTime)),
                            new XAttribute("WTPBREAKTIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPbreakTime)),
                            new XAttribute("WTPOVERTIME1", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPoverTime1)),
                            new XAttribute("WTPNTSTART", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPntStart)),
                            new XAttribute("WTPNTEND", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPntEnd)),
                            new XAttribute("WTPWORKTIMETYPE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPworkTimeType)),
                            new XAttribute("WTPROUNDTYPE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTProundType)),
                            new XAttribute("TMSYNCONSTART", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.TmSyncOnStart)),
                            new XAttribute("TMSYNCPERIOD", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.TmSyncPeriod)),
                            new XAttribute("TMSYNCTIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.TmSyncTime)),
                            new XAttribute("TMSYNCSERVER", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.TmSyncServer)),
                            new XAttribute("PRADMMODE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PrAdmMode)),
                            new XAttribute("PRADMTIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PrAdmTime)),
                            new XAttribute("PRADMPERIOD", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PrAdmPeriod)),
                            new XAttribute("PRADMDAY", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PrAdmDay)),
                            new XAttribute("PRADMLEAVE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PrAdmLeave)),
                            new XAttribute("PRADMBACKUPPATH", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PrAdmBackUpPath)),
                            new XAttribute("WTPADMMODE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPadmMode)),
                            new XAttribute("WTPADMTIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPadmTime)),
                            new XAttribute("WTPADMPERIOD", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPadmPeriod)),
                            new XAttribute("WTPADMDAY", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPadmDay)),
                            new XAttribute("WTPADMLEAVE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPadmLeave)),
                            new XAttribute("WTPADMBACKUPPATH", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.WTPadmBackUpPath)),
                            new XAttribute("ENABLEMSGROUTING", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.EnableMsgRouting)),
                            new XAttribute("RCONSTPASSFIELDS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.RConstPassFields)),
                            new XAttribute("RTEMPPASSFIELDS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.RTempPassFields)),
                            new XAttribute("RONCEONLYPASSFIELDS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.ROnceOnlyPassFields)),
                            new XAttribute("USEDESKTOPREADER", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.UseDesktopReader)),
                            new XAttribute("USEKOMAK", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.UseKomak)),
                            new XAttribute("RESTRICTCONSTPASS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.RestrictConstPass)),
                            new XAttribute("USESITES", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.Usesites)),
                            new XAttribute("PROTSERVER", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.ProtServer)),
                            new XAttribute("PASSDELMODE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PassDelMode)),
                            new XAttribute("PASSACTIVATETIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PassActivateTime)),
                            new XAttribute("EDITTEMPPASS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.EditTempPass)),
                            new XAttribute("DEFPERSONPRIORITY", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.DefPersonPriority)),
                            new XAttribute("PHOTOWIDTH", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.PhotoWidth)),
                            new XAttribute("SNAPSHOTTYPE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.SnapShotType)),
                            new XAttribute("SAVEDEPTREEPOS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.SaveDepTreePos)),
                            new XAttribute("MSGLIFETIME", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.MsgLifeTime)),
                            new XAttribute("SHOWOBSOLETEMSGS", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.ShowObsoleteMsgs)),
                            new XAttribute("GSMSERVER", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.GsmServer)),
                            new XAttribute("GSMPORT", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.GsmPort)),
                            new XAttribute("REPL_ENABLE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.Repl_Enable)),
                            new XAttribute("SERVERORACLE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.ServerOracle)),
                            new XAttribute("CARD_VIEW_TYPE", DbHelper.GetNullableValue(reader, SqlSelectGlobParams.Card_View_Type))
                            );

                        // globParams therefore holds at most one param child.
                        xmlGlobParams.Add(xmlParam);
                    }
                }
            }

            // Saved after the reader and command are disposed. With an empty GLOBPARAMS, the saved
            // element has no children.
            context.SaveEntity(ExportEntityType.GlobParams, xmlGlobParams);
        }

        /// <summary>
        /// Запрос на выборку из таблицы BCONSTS
        /// </summary>
        private static class SqlSelectBConsts
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"select CONST_NAME, CONST_VALUE, CONST_GROUP from BCONSTS";

            /// <summary>
            /// Positions follow the select list: CONST_NAME is 0, CONST_VALUE is 1 and CONST_GROUP
            /// is 2. Reordering the query requires renumbering these.
            /// </summary>
            public const int Name = 0;

            public const int Value = 1;

            public const int Group = 2;
        }

        /// <summary>
        /// Запрос на выборку из таблицы GLOBPARAMS
        /// </summary>
        private static class SqlSelectGlobParams
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"select SID, ORGNAME, ORGEMBLEM, PROTMODE, PROTFLAGS, WTPREGULARTIME, WTPBREAKTIME, WTPOVERTIME1, WTPNTSTART, WTPNTEND, WTPWORKTIMETYPE, 
WTPROUNDTYPE, TMSYNCONSTART, TMSYNCPERIOD, TMSYNCTIME, TMSYNCSERVER, PRADMMODE, PRADMTIME, PRADMPERIOD, PRADMDAY, PRADMLEAVE, PRADMBACKUPPATH, WTPADMMODE, WTPADMTIME, WTPADMPERIOD, 
WTPADMDAY, WTPADMLEAVE, WTPADMBACKUPPATH, ENABLEMSGROUTING, RCONSTPASSFIELDS, RTEMPPASSFIELDS, RONCEONLYPASSFIELDS, USEDESKTOPREADER, USEKOMAK, RESTRICTCONSTPASS, USESITES, PROTSERVER,
PASSDELMODE, PASSACTIVATETIME, EDITTEMPPASS, DEFPERSONPRIORITY, PHOTOWIDTH, SNAPSHOTTYPE, SAVEDEPTREEPOS, MSGLIFETIME, SHOWOBSOLETEMSGS, GSMSERVER, GSMPORT, REPL_ENABLE, SERVERORACLE, 
CARD_VIEW_TYPE from GLOBPARAMS";

            /// <summary>
            /// Each index is the zero-based position of its column in QueryText. The 51 selected
            /// columns run from SID at 0 to CARD_VIEW_TYPE at 50. Inserting a column in the middle
            /// of the select list shifts every later index by one.
            /// </summary>
            public const int SID = 0;

            public const int OrgName = 1;

            /// <summary>
            /// ORGEMBLEM at position 2 is read as raw bytes and Base64-encoded in Export, not
            /// passed through DbHelper.
            /// </summary>
            public const int OrgEmblem = 2;

            public const int ProtMode = 3;

            public const int ProtFlags = 4;

            public const int WTPregularTime = 5;

            public const int WTPbreakTime = 6;

            public const int WTPoverTime1 = 7;

            public const int WTPntStart = 8;

            public const int WTPntEnd = 9;

            public const int WTPworkTimeType = 10;

            public const int WTProundType = 11;

            public const int TmSyncOnStart = 12;

            public const int TmSyncPeriod = 13;

            public const int TmSyncTime = 14;

            public const int TmSyncServer = 15;

            public const int PrAdmMode = 16;

            public const int PrAdmTime = 17;

            public const int PrAdmPeriod = 18;

            public const int PrAdmDay = 19;

            public const int PrAdmLeave = 20;

            public const int PrAdmBackUpPath = 21;

            public const int WTPadmMode = 22;

            public const int WTPadmTime = 23;

            public const int WTPadmPeriod = 24;

            public const int WTPadmDay = 25;

            public const int WTPadmLeave = 26;

            public const int WTPadmBackUpPath = 27;

            public const int EnableMsgRouting = 28;

            public const int RConstPassFields = 29;

            public const int RTempPassFields = 30;

            public const int ROnceOnlyPassFields = 31;

            public const int UseDesktopReader = 32;

            public const int UseKomak = 33;

            public const int RestrictConstPass = 34;

            public const int Usesites = 35;

            public const int ProtServer = 36;

            public const int PassDelMode = 37;

            public const int PassActivateTime = 38;

            public const int EditTempPass = 39;

            public const int DefPersonPriority = 40;

            public const int PhotoWidth = 41;

            public const int SnapShotType = 42;

            public const int SaveDepTreePos = 43;

            public const int MsgLifeTime = 44;

            public const int ShowObsoleteMsgs = 45;

            public const int GsmServer = 46;

            public const int GsmPort = 47;

            public const int Repl_Enable = 48;

            public const int ServerOracle = 49;

            /// <summary>
            /// The last index is the column count minus one, so a column appended at the end of
            /// QueryText would take index 51.
            /// </summary>
            public const int Card_View_Type = 50;
        }
    }
}
