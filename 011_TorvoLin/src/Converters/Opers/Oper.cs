/*
 * Exports operator accounts from the OPERS table as one XML list entity. Export runs one query and
 * maps each row to an oper element with id, profileId, name, password and level attributes. The
 * list is kept in memory and passed to SaveEntity only after every row has been read.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Opers
{   
    public static class Oper
    {
        public const string HumanReadableName = "Операторы";

        #region Queries

        private static class SqlSelectOpers
        {
            /// <summary>
            /// The OPERNO &gt; 0 filter leaves out operator numbers of zero or less. Rows come out
            /// in ascending operator number.
            /// </summary>
            public const string QueryText = @"select OPERNO, PROFILENAME, OPERNAME, PWD, PRIVLEVEL from OPERS 
where OPERNO > 0 
order by OPERNO";

            /// <summary>
            /// Each ordinal is the position of a column in the select list. For example, Password =
            /// 3 points at PWD, the fourth column.
            /// </summary>
            public const int Id = 0;
            public const int ProfileId = 1;
            public const int Name = 2;
            public const int Password = 3;
            public const int Level = 4;
        }

        #endregion

        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт операторов", OperationProgressType.Indeterminate);
            var operList = new XElement("operList");

            using (var command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectOpers.QueryText;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the name has its trailing spaces trimmed. The password and the
                        // other values go into attributes exactly as DbHelper returns them.
                        var operElement = new XElement("oper",
                            new XAttribute("id", DbHelper.GetNullableValue(reader, SqlSelectOpers.Id)),
                            new XAttribute("profileId", DbHelper.GetNullableValue(reader, SqlSelectOpers.ProfileId)),
                            new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectOpers.Name).ToString().TrimEnd()),
                            new XAttribute("password", DbHelper.GetNullableValue(reader, SqlSelectOpers.Password)),
                            new XAttribute("level", DbHelper.GetNullableValue(reader, SqlSelectOpers.Level))
                            );
                        operList.Add(operElement);
                    }
                }
            }

            // The saved entity holds every selected operator row in query order. If no rows match,
            // the saved operList element is empty.
            context.SaveEntity(ExportEntityType.Opers, operList);
        }
    }
}
