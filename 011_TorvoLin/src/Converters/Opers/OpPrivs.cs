/*
 * Reads operator privilege rows from the Firebird source database and saves them as a single XML
 * list entity through the export context. Export runs one fixed query and turns each row into an
 * opPriv element with four attributes. It calls SaveEntity only after the reader is fully drained,
 * so if the query or a row read throws, no list is saved.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Opers
{
    public static class OpPrivs
    {
        public const string HumanReadableName = "Полномочия операторов";

        #region Queries

        private static class SqlSelectOpPrivs
        {
            /// <summary>
            /// Only privilege groups 0 to 4 are read. Sorting by group and then by code keeps the
            /// element order in the saved list the same from run to run.
            /// </summary>
            public const string QueryText = @"select OPCODE, OPNAME, OPPRIORITY, OPGROUPID from opprivs 
where OPGROUPID <= 4 
order by OPGROUPID, OPCODE";

            /// <summary>
            /// These ordinals must match the column positions in QueryText: Code is column 0
            /// (OPCODE) and GroupId is column 3 (OPGROUPID).
            /// </summary>
            public const int Code = 0;
            public const int Name = 1;
            public const int Priority = 2;
            public const int GroupId = 3;
        }

        #endregion

        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт полномочий операторов", OperationProgressType.Indeterminate);
            var opPrivList = new XElement("opPrivList");

            using (var command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectOpPrivs.QueryText;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Trailing spaces are trimmed from the name. Code, priority and group id
                        // are written as they are read.
                        var opPrivElement = new XElement("opPriv",
                            new XAttribute("code", DbHelper.GetNullableValue(reader, SqlSelectOpPrivs.Code)),
                            new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectOpPrivs.Name).ToString().TrimEnd()),
                            new XAttribute("priority", DbHelper.GetNullableValue(reader, SqlSelectOpPrivs.Priority)),
                            new XAttribute("groupId", DbHelper.GetNullableValue(reader, SqlSelectOpPrivs.GroupId))
                            );
                        opPrivList.Add(opPrivElement);
                    }
                }
            }

            context.SaveEntity(ExportEntityType.OpPrivList, opPrivList);
        }

    }
}
