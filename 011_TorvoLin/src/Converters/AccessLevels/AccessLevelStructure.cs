/*
 * Copies each PACCLEV row into an accessLevelStructure element holding three integers and saves
 * all of them as one accessLevelStructureList after the reader is drained. Export reads columns by
 * the ordinals in the nested class, which must match the SELECT order.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.AccessLevels;

/// <summary>
///     Состав уровней доступа
/// </summary>
public static class AccessLevelStructure
{
    public const string HumanReadableName = "Состав уровней доступа";

    public static void Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт состава уровня доступа", OperationProgressType.Linear);

        var entityList = new XElement("accessLevelStructureList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectAccessLevelStructure.QueryText;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // All three values are read with GetInt32 and no IsDBNull check, so each column is
                // expected to be a non-null integer.
                var entity = new XElement("accessLevelStructure",
                    new XAttribute("sdn", reader.GetInt32(SqlSelectAccessLevelStructure.Sdn)),
                    new XAttribute("accessLevelId",
                        reader.GetInt32(SqlSelectAccessLevelStructure.AccessLevelId)),
                    new XAttribute("blockNo",
                        reader.GetInt32(SqlSelectAccessLevelStructure.BlockNo)));

                entityList.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.AccessLevelStructureList, entityList);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectAccessLevelStructure
    {
        /// <summary>
        /// The query has no ORDER BY, so the elements follow whatever order the database returns
        /// the rows in.
        /// </summary>
        public const string QueryText = @"select SUBDEVICENO, ACCESSLEVEL, BLOCKNO from PACCLEV";

        /// <summary>
        /// SUBDEVICENO, at ordinal 0, is exported under the attribute name sdn.
        /// </summary>
        public const int Sdn = 0;
        public const int AccessLevelId = 1;
        public const int BlockNo = 2;
    }
}
