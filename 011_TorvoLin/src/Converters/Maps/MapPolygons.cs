/*
 * Exports every row of MAP_POLY as a mapPolygon element, turning the vertex blob into Base64 text,
 * and saves the list through the export context. Columns are renamed on output: POLY_ID to
 * polygonId, MDEV_ID to mapDevId, COUNT_ to vertexCount and VERTEXES to vertexBlob. Rows come in
 * database order, because there is no ORDER BY.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Maps
{
    public static class MapPolygons
    {
        /// <summary>
        /// Название сущности
        /// Для вывода в лог при конвертации
        /// </summary>
        public const string HumanReadableName = "Информация о полигонах и периметрах на планах";

        /// <summary>
        /// Вывести
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт полигонов и периметров", OperationProgressType.Determined);

            var xmlMapPolygons = new XElement("mapPolygonList");

            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = SqlSelectMapPolygons.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Every column, the id included, goes through DbHelper.GetNullableValue
                        // except VERTEXES. VERTEXES gives "" when NULL and otherwise the Base64 of
                        // its bytes. vertexCount is copied as stored and is not compared with the
                        // blob length.
                        var xmlMapPolygon = new XElement("mapPolygon",
                            new XAttribute("polygonId", DbHelper.GetNullableValue(reader, SqlSelectMapPolygons.PolygonId)),
                            new XAttribute("mapDevId", DbHelper.GetNullableValue(reader, SqlSelectMapPolygons.MapDevId)),
                            new XAttribute("alpha", DbHelper.GetNullableValue(reader, SqlSelectMapPolygons.Alpha)),
                            new XAttribute("vertexCount", DbHelper.GetNullableValue(reader, SqlSelectMapPolygons.VertexCount)),
                            new XAttribute("vertexBlob", reader.IsDBNull(SqlSelectMapPolygons.VertexBlob) ? "" : System.Convert.ToBase64String((byte[])reader[SqlSelectMapPolygons.VertexBlob]))
                            );

                        xmlMapPolygons.Add(xmlMapPolygon);
                    }
                }
            }

            // An empty MAP_POLY table gives an empty mapPolygonList.
            context.SaveEntity(ExportEntityType.MapPolygonList, xmlMapPolygons);
        }

        /// <summary>
        /// Запрос на выборку
        /// </summary>
        private static class SqlSelectMapPolygons
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"SELECT POLY_ID, MDEV_ID, ALPHA, COUNT_, VERTEXES 
FROM MAP_POLY";

            /// <summary>
            /// Positions follow the select list, from POLY_ID at 0 to VERTEXES at 4.
            /// </summary>
            public const int PolygonId = 0;

            public const int MapDevId = 1;

            public const int Alpha = 2;

            public const int VertexCount = 3;

            public const int VertexBlob = 4;
        }
    }
}
