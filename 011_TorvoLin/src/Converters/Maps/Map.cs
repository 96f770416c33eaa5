/*
 * Exports every row of MAPS to the export context as map elements inside one mapList element,
 * sorted by name. A single command reads the rows by the SqlSelectMap column positions. The
 * finished tree is passed to SaveEntity once the reader and command are disposed.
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
    public static class Map
    {
        /// <summary>
        /// Название сущности
        /// Для вывода в лог при конвертации
        /// </summary>
        public const string HumanReadableName = "Планы";

        /// <summary>
        /// Вывести
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт планов", OperationProgressType.Determined);

            var xmlMaps = new XElement("mapList");

            // context.Connection must already be open, because nothing here opens it before
            // ExecuteReader.
            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                // ORDER BY Name puts the map elements in name order. The identifier is unquoted,
                // so Firebird resolves it to the NAME column.
                cmd.CommandText = SqlSelectMap.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // MAP_ID is read with GetInt32 and no null check, while every other column
                        // goes through DbHelper.GetNullableValue. mapsetId and mapContentId carry
                        // the MAPSET_ID and MAP_CONTENT_ID columns as read.
                        var xmlMap = new XElement("map",
                            new XAttribute("id", reader.GetInt32(SqlSelectMap.Id)),
                            new XAttribute("mapsetId", DbHelper.GetNullableValue(reader, SqlSelectMap.MapsetId)),
                            new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectMap.Name)),
                            new XAttribute("mapContentId", DbHelper.GetNullableValue(reader, SqlSelectMap.MapContentId)),
                            new XAttribute("priority", DbHelper.GetNullableValue(reader, SqlSelectMap.Priority)),
                            new XAttribute("colBackground", DbHelper.GetNullableValue(reader, SqlSelectMap.ColBackground)),
                            new XAttribute("colFont", DbHelper.GetNullableValue(reader, SqlSelectMap.ColFont)),
                            new XAttribute("colLines", DbHelper.GetNullableValue(reader, SqlSelectMap.ColLines)),
                            new XAttribute("orderNo", DbHelper.GetNullableValue(reader, SqlSelectMap.OrderNo))
                            );

                        xmlMaps.Add(xmlMap);
                    }
                }
            }

            // With no rows in MAPS, the saved mapList is empty.
            context.SaveEntity(ExportEntityType.MapList, xmlMaps);
        }

        /// <summary>
        /// Запрос на выборку
        /// </summary>
        private static class SqlSelectMap
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"select MAP_ID, MAPSET_ID, NAME, MAP_CONTENT_ID, PRIORITY, COL_BACKGROUND, COL_FONT, COL_LINES, ORDER_NO 
from MAPS 
order by Name";

            /// <summary>
            /// Positions follow the select list, from MAP_ID at 0 through ORDER_NO at 8. Reordering
            /// the columns in QueryText requires renumbering these.
            /// </summary>
            public const int Id = 0;

            public const int MapsetId = 1;

            public const int Name = 2;

            public const int MapContentId = 3;

            public const int Priority = 4;

            public const int ColBackground = 5;

            public const int ColFont = 6;

            public const int ColLines = 7;

            public const int OrderNo = 8;
        }
    }
}
