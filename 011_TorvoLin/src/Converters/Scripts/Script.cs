/*
 * Exports the scenario table to XML. It reads every scenario ordered by number, writes one script
 * element per row with its number, name and shortcut, and hands the whole scriptList to the
 * context for saving. ScriptActions and ScriptTriggers refer to these scenarios by scNo.
 */
using System;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace TorvoLin.Converters.Scripts {
    public static class Script {
        public const string HumanReadableName = "Сценарии";

        public static void Export( IEntityExportContext context ) {
            context.LogStartOperation( "Экспорт сценариев" );

            var list = new XElement( "scriptList" );

            using ( var fbCommand = context.Connection.CreateCommand() ) {
                fbCommand.CommandType = System.Data.CommandType.Text;
                fbCommand.CommandText = SqlSelectScripts.QueryText;

                using ( var reader = fbCommand.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        var scriptElement = new XElement( "script",
                            new XAttribute( "scNo", DbHelper.GetNullableValue( reader, SqlSelectScripts.ScNo ) ),
                            new XAttribute( "name", DbHelper.GetNullableValue( reader, SqlSelectScripts.Name ).ToString().TrimEnd() ),
                            new XAttribute( "shortcut", DbHelper.GetNullableValue( reader, SqlSelectScripts.Shortcut ) )
                        );
                        list.Add( scriptElement );
                    }
                }
            }

            // The list is saved even when the query returned no rows, which gives an empty
            // scriptList.
            context.SaveEntity( ExportEntityType.ScriptList, list );
        }

        /// <summary>
        /// The index constants must follow the column order of the select; reordering the columns
        /// without them would put values into the wrong attributes.
        /// </summary>
        private static class SqlSelectScripts {
            public const string QueryText = @"select SCNO, SCNAME, SC_SHORTCUT FROM SCENARIO 
ORDER BY SCNO";
            public const int ScNo = 0;
            public const int Name = 1;
            public const int Shortcut = 2;
        }
    }
}
