/*
 * Exports the steps of each scenario. It joins each scenario step with its action definition, so
 * the XML carries the device type and action code instead of the action number. It writes one
 * scriptAction element per row and saves the scriptActionList through the context. Rows come
 * ordered by scenario and then by execution number, so each scenario's actions appear together in
 * run order.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace TorvoLin.Converters.Scripts {
    public static class ScriptActions {
        public const string HumanReadableName = "Действия сценариев";

        public static void Export( IEntityExportContext context ) {
            context.LogStartOperation( "Экспорт действий сценариев" );

            var list = new XElement( "scriptActionList" );

            using ( var fbCommand = context.Connection.CreateCommand() ) {
                fbCommand.CommandType = System.Data.CommandType.Text;
                fbCommand.CommandText = SqlSelectScriptActions.QueryText;

                using ( var reader = fbCommand.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        var scriptActionElement = new XElement( "scriptAction",
                            new XAttribute( "scNo", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.ScNo ) ),
                            new XAttribute( "execNo", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.ExecNo ) ),
                            new XAttribute( "sdn", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.Sdn ) ),
                            new XAttribute( "devType", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.DevType ) ),
                            new XAttribute( "actionCode", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.ActionCode ) ),
                            new XAttribute( "msgText", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.MsgText ) ),
                            new XAttribute( "paramValue", DbHelper.GetNullableValue( reader, SqlSelectScriptActions.ParamValue ) )
                            );
                        list.Add( scriptActionElement );
                    }
                }
            }

            // Saved under the ScriptAction entity type, separate from the scenarios themselves;
            // the two are linked only through the scNo attribute.
            context.SaveEntity( ExportEntityType.ScriptActionList, list );
        }

        private static class SqlSelectScriptActions {
            /// <summary>
            /// The join is an inner join written in the WHERE clause: a step whose ACTIONNO has no
            /// row in SCACTION is left out of the export.
            /// </summary>
            public const string QueryText = @"SELECT s.SCNO, s.EXECNO, s.SUBDEVICENO, sca.DEVTYPE, sca.ACTIONCODE, s.MSGTEXT, s.PARAMVALUE 
FROM SCCONT s, SCACTION sca 
WHERE s.ACTIONNO = sca.ACTIONNO 
ORDER BY SCNO, EXECNO";
            /// <summary>
            /// Indexes follow the select column order; DevType and ActionCode come from SCACTION,
            /// the rest from SCCONT.
            /// </summary>
            public const int ScNo = 0;
            public const int ExecNo = 1;
            public const int Sdn = 2;
            public const int DevType = 3;
            public const int ActionCode = 4;
            public const int MsgText = 5;
            public const int ParamValue = 6;
        }
    }
}
