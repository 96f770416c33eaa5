/*
 * Exports device placements on maps from MAP_DEVICES as mapDevice elements and saves them as one
 * list through the export context. A WHERE clause filters the rows in SQL before any XML is built.
 * Every selected column is copied through DbHelper.GetNullableValue into an attribute named
 * exactly like the column. The SqlSelectMapDevices constants give the zero-based position of each
 * column in the query.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Maps
{
    public static class MapDevice
    {
        /// <summary>
        /// Название сущности
        /// Для вывода в лог при конвертации
        /// </summary>
        public const string HumanReadableName = "Информация об устройствах на планах";

        /// <summary>
        /// Вывести
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт устройств плана", OperationProgressType.Determined);

            var xmlMapDevices = new XElement("mapDeviceList");

            using (var cmd = context.Connection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                // The query keeps rows whose SUBDEVID is not 0, plus rows whose P1 equals an
                // existing MAPS.MAP_ID. For example, with maps 3 and 5: a row with SUBDEVID 0 and
                // P1 5 is kept, a row with SUBDEVID 0 and P1 7 is dropped, and a row with SUBDEVID
                // 2 is kept whatever P1 holds. A NULL SUBDEVID makes the first test unknown, so
                // such a row is kept only through the P1 test.
                cmd.CommandText = SqlSelectMapDevices.QueryText;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Unlike the map, content and mapset exports, the id column MDEV_ID is
                        // read through DbHelper rather than GetInt32. Attribute names keep the
                        // column spelling, including the trailing underscore in LEFT_ and TOP_.
                        var xmlMapDevice = new XElement("mapDevice",
                            new XAttribute("MDEV_ID", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.MDEV_ID)),
                            new XAttribute("MAP_ID", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.MAP_ID)),
                            new XAttribute("SUBDEVID", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.SUBDEVID)),
                            new XAttribute("ELEMENTTYPE", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.ELEMENTTYPE)),
                            new XAttribute("PRIORITY", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.PRIORITY)),
                            new XAttribute("STATE", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.STATE)),
                            new XAttribute("VIEWTYPE", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.VIEWTYPE)),
                            new XAttribute("ORIENTATION", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.ORIENTATION)),
                            new XAttribute("SHOWNORM", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.SHOWNORM)),
                            new XAttribute("LEFT_", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.LEFT_)),
                            new XAttribute("TOP_", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.TOP_)),
                            new XAttribute("ZOOM", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.ZOOM)),
                            new XAttribute("P1", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P1)),
                            new XAttribute("P2", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P2)),
                            new XAttribute("P3", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P3)),
                            new XAttribute("P4", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P4)),
                            new XAttribute("P5", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P5)),
                            new XAttribute("P6", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P6)),
                            new XAttribute("P7", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P7)),
                            new XAttribute("P8", DbHelper.GetNullableValue(reader, SqlSelectMapDevices.P8))
                        );

                        xmlMapDevices.Add(xmlMapDevice);
                    }
                }
            }

            // Saved once all rows are read. If no row passes the filter, the list is empty.
            context.SaveEntity(ExportEntityType.MapDeviceList, xmlMapDevices);
        }

        /// <summary>
        /// Positions must match the select list order, from MDEV_ID at 0 through P8 at 19. The
        /// WHERE clause does not affect them.
        /// </summary>
        private static class SqlSelectMapDevices
        {
            /// <summary>
            /// SQL-запрос
            /// </summary>
            public const string QueryText =
@"SELECT MDEV_ID,
       MAP_ID,
       SUBDEVID,
       ELEMENTTYPE,
       PRIORITY,
       STATE,
       VIEWTYPE,
       ORIENTATION,
       SHOWNORM,
       LEFT_,
       TOP_,
       ZOOM,
       P1,
       P2,
       P3,
       P4,
       P5,
       P6,
       P7,
       P8
  FROM MAP_DEVICES
 WHERE SUBDEVID <> 0
    OR (P1 IN (SELECT MAP_ID FROM MAPS))";

            public const int MDEV_ID = 0;

            public const int MAP_ID = 1;

            public const int SUBDEVID = 2;

            public const int ELEMENTTYPE = 3;

            public const int PRIORITY = 4;

            public const int STATE = 5;

            public const int VIEWTYPE = 6;

            public const int ORIENTATION = 7;

            public const int SHOWNORM = 8;

            public const int LEFT_ = 9;

            public const int TOP_ = 10;

            public const int ZOOM = 11;

            /// <summary>
            /// P1 at position 12 is the column the WHERE clause compares with MAPS.MAP_ID.
            /// </summary>
            public const int P1 = 12;

            public const int P2 = 13;

            public const int P3 = 14;

            public const int P4 = 15;

            public const int P5 = 16;

            public const int P6 = 17;

            public const int P7 = 18;

            public const int P8 = 19;
        }
    }
}
