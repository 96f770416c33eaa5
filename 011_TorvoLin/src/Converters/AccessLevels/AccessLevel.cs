/*
 * Reads every row of the access level table through the export context's connection, turns each
 * row into an accessLevel element and passes the whole accessLevelList to SaveEntity in a single
 * call once the reader is drained. The nested query class holds both the SQL text and the column
 * ordinals that Export reads by position, so the SELECT list and the constants must change
 * together.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.AccessLevels;

/// <summary>
///     Уровни доступа
/// </summary>
public static class AccessLevel
{
    public const string HumanReadableName = "Уровни доступа";

    /// <summary>
    /// The operation start is logged first, and SaveEntity runs only after the last row is read, so
    /// an exception while reading leaves nothing saved.
    /// </summary>
    public static void Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт уровней доступа", OperationProgressType.Linear);

        var entityList = new XElement("accessLevelList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectAccessLevel.QueryText;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // A NULL ALNO becomes alNo="-1"; for example, a row (3, NULL, ...) gives
                // alNo="-1". The id, the name and both flags are read with typed getters and no
                // NULL check, so those columns are expected to hold values.
                var entity = new XElement("accessLevel",
                    new XAttribute("id", reader.GetInt32(SqlSelectAccessLevel.Id)),
                    new XAttribute("alNo",
                        reader.IsDBNull(SqlSelectAccessLevel.AlNo) ? -1 : reader.GetInt32(SqlSelectAccessLevel.AlNo)),
                    new XAttribute("name", reader.GetString(SqlSelectAccessLevel.Name)),
                    new XAttribute("isDefault", reader.GetBoolean(SqlSelectAccessLevel.IsDefault)),
                    new XAttribute("isSimplified", reader.GetBoolean(SqlSelectAccessLevel.IsSimplified)));

                entityList.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.AccessLevelList, entityList);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectAccessLevel
    {
        /// <summary>
        /// The column order here fixes the ordinals below, and ORDER BY ACCESSLEVEL makes the
        /// exported list ascend by id.
        /// </summary>
        public const string QueryText = @"select ACCESSLEVEL,
ALNO,
ACCESSLEVELNAME,
ISDEFAULT,
ISSIMPLIFIED
from acclname
order by ACCESSLEVEL";

        public const int Id = 0;
        public const int AlNo = 1;
        public const int Name = 2;
        public const int IsDefault = 3;
        public const int IsSimplified = 4;
    }
}
