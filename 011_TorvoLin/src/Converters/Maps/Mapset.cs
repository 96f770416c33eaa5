/*
 * Exports every row of MAPSETS as a mapset element holding its id and name, ordered by name, and
 * saves the resulting mapsetList through the export context. The id comes from MAPSETID, while the
 * map export writes the MAPSET_ID column of MAPS as its mapsetId attribute.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Maps
{
    /// <summary>
    /// Описание класса для конвертации
    /// </summary>
    public static class Mapset
    {
        /// <summary>
        /// Название сущности
        /// Для вывода в лог при конвертации
        /// </summary>
        public const string HumanReadableName = "Наборы планов";

        /// <summary>
        /// Вывести
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт наборов планов", OperationProgressType.Determined);

            var xmlMapsets = new XElement("mapsetList");

            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = SqlSelectMapset.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // MAPSETID is read with GetInt32 without a null check; only the name
                        // passes through DbHelper.
                        var xmlMapset = new XElement("mapset",
                            new XAttribute("id", reader.GetInt32(SqlSelectMapset.Id)),
                            new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectMapset.Name))
                        );

                        xmlMapsets.Add(xmlMapset);
                    }
                }
            }

            // An empty MAPSETS table is saved as an empty mapsetList.
            context.SaveEntity(ExportEntityType.MapsetList, xmlMapsets);
        }

        /// <summary>
        /// Запрос на выборку
        /// </summary>
        private static class SqlSelectMapset
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"select MAPSETID, NAME from MAPSETS 
order by Name";

            /// <summary>
            /// Id is position 0 and Name is position 1, matching the select list.
            /// </summary>
            public const int Id = 0;

            public const int Name = 1;
        }
    }

}
