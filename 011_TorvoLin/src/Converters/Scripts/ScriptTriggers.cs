/*
 * Exports the events that start each scenario. A single query builds each reaction's device type
 * and message code, together with the list of profiles it is enabled for, and the code writes one
 * scriptTrigger element per reaction into a scriptTriggerList that is saved through the context.
 * Rows are ordered by scenario number and then by profile list.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace TorvoLin.Converters.Scripts {
    public static class ScriptTriggers {
        public const string HumanReadableName = "Триггеры сценариев";

        public static void Export( IEntityExportContext context ) {
            context.LogStartOperation( "Экспорт триггеров сценариев" );

            var list = new XElement( "scriptTriggerList" );

            using ( var fbCommand = context.Connection.CreateCommand() ) {
                fbCommand.CommandType = System.Data.CommandType.Text;
                fbCommand.CommandText = SqlSelectScriptTriggers.QueryText;
                using ( var reader = fbCommand.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        var scriptTriggerElement = new XElement( "scriptTrigger",
                            new XAttribute( "scNo", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.ScNo ) ),
                            new XAttribute( "reactId", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.ReactId ) ),
                            new XAttribute( "enabledProfileList", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.EnabledProfileList ) ),
                            new XAttribute( "sdn", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.Sdn ) ),
                            new XAttribute( "devType", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.DevType ) ),
                            new XAttribute( "msgCode", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.MsgCode ) ),
                            new XAttribute( "paramValue", DbHelper.GetNullableValue( reader, SqlSelectScriptTriggers.ParamValue ) )
                            );
                        list.Add( scriptTriggerElement );
                    }
                }
            }

            context.SaveEntity( ExportEntityType.ScriptTriggerList, list );
        }

        private static class SqlSelectScriptTriggers {
            /// <summary>
            /// The SC subquery inner-joins SCREACT with MSGTYPES on msgid, so a reaction whose
            /// message type is missing is left out. The SCP subquery uses Firebird's LIST to fold
            /// each reaction's profile ids into one string, fed from a subquery ordered by reaction
            /// and profile; for example, profiles 2 and 7 of one reaction become "2;7". The LEFT
            /// OUTER JOIN keeps reactions that have no profile rows.
            /// </summary>
            public const string QueryText = @"select SC.SCNO, SC.SCREACTID, SCP.PROFILE_LIST, SC.SUBDEVICENO, SC.DEVICETYPE, SC.MESSAGECODE, SC.PARAMVALUE 
FROM 
    (select s.SCREACTID, s.SUBDEVICENO, s.SCNO, m.DEVICETYPE, m.MESSAGECODE, s.PARAMVALUE FROM SCREACT s, MSGTYPES m 
      where s.msgid = m.id) SC LEFT OUTER JOIN 
    (select screactid, LIST(profileid, ';') AS PROFILE_LIST from 
        ( 
            select s.screactid, s.profileid from SCREACT_PROFILE s 
            order by s.screactid, s.profileid 
        ) as A 
    GROUP BY screactid) SCP ON SC.SCREACTID = SCP.SCREACTID 
ORDER BY SC.SCNO, SCP.PROFILE_LIST";
            /// <summary>
            /// These indexes match the outer select, not the columns of the inner subqueries.
            /// </summary>
            public const int ScNo = 0;
            public const int ReactId = 1;
            public const int EnabledProfileList = 2;
            public const int Sdn = 3;
            public const int DevType = 4;
            public const int MsgCode = 5;
            public const int ParamValue = 6;
        }
    }
}
