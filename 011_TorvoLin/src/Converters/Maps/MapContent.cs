/*
 * Exports the MAP_CONTENT table as one mapContent element per row, writing the stored image bytes
 * as Base64 text. The resulting list is saved through the export context. Rows arrive in database
 * order, because the query has no ORDER BY.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Maps
{
    public static class MapContent
    {
        /// <summary>
        /// Название сущности
        /// Для вывода в лог при конвертации
        /// </summary>
        public const string HumanReadableName = "Изображения планов";

        /// <summary>
        /// Вывести
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт изображений планов", OperationProgressType.Determined);

            var xmlMapContents = new XElement("mapConentList");

            // context.Connection must already be open; this method does not open it.
            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = SqlSelectMapContent.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // MAP_CONTENT_ID is read with GetInt32 and no null check. BLOB_CONTENT
                        // becomes "" for NULL and otherwise the Base64 of its bytes, so every 3
                        // bytes grow to 4 characters. The whole image is held in memory as one
                        // attribute string.
                        var xmlMapContent = new XElement("mapContent",
                            new XAttribute("id", reader.GetInt32(SqlSelectMapContent.Id)),
                            new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectMapContent.Name)),
                            new XAttribute("format", DbHelper.GetNullableValue(reader, SqlSelectMapContent.Format)),
                            new XAttribute("fileName", DbHelper.GetNullableValue(reader, SqlSelectMapContent.FileName)),
                            new XAttribute("blobContent", reader.IsDBNull(SqlSelectMapContent.BlobContent) ? "" : System.Convert.ToBase64String((byte[])reader[SqlSelectMapContent.BlobContent]))
                            );

                        xmlMapContents.Add(xmlMapContent);
                    }
                }
            }

            // Saved after the reader and command are disposed. An empty table gives an empty list.
            context.SaveEntity(ExportEntityType.MapContentList, xmlMapContents);
        }

        /// <summary>
        /// Запрос на выборку
        /// </summary>
        private static class SqlSelectMapContent
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"select MAP_CONTENT_ID, NAME, FORMAT, FILENAME, BLOB_CONTENT 
from MAP_CONTENT";

            /// <summary>
            /// Positions must follow the select list. BlobContent at 4 is the column Export casts
            /// to byte[].
            /// </summary>
            public const int Id = 0;

            public const int Name = 1;

            public const int Format = 2;

            public const int FileName = 3;

            public const int BlobContent = 4;
        }
    }
}
