/*
 * Exports DZDEF rows as a doorZoneDefinitionList and reports whether anything was exported. Export
 * returns false and saves nothing when the query yields no rows; otherwise it returns true after
 * SaveEntity. Each row pairs a door zone number with a door number and an input flag.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.DoorZones;

/// <summary>
///     Точки прохода областей контроля
/// </summary>
public static class DoorZoneDefinition
{
    public const string HumanReadableName = "Точки прохода областей контроля";

    public static bool Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт точек прохода областей контроля", OperationProgressType.Linear);

        var entities = new XElement("doorZoneDefinitionList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectDoorZoneDefinition.QueryText;

            using var reader = cmd.ExecuteReader();
            // Checking HasRows before reading lets an empty table skip SaveEntity entirely. The
            // using declarations still dispose the reader and the command on this early return.
            if (!reader.HasRows)
                return false;

            while (reader.Read())
            {
                // All four columns go through DbHelper.GetNullableValue. DOORNO is exported as
                // doorSdn and INPUT as isInput.
                var entity = new XElement("doorZoneDefinition",
                    new XAttribute("id",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneDefinition.Id)),
                    new XAttribute("doorZoneNo",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneDefinition.DoorZoneNo)),
                    new XAttribute("doorSdn",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneDefinition.DoorSdn)),
                    new XAttribute("isInput",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneDefinition.IsInput)));

                entities.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.DoorZoneDefinition, entities);

        return true;
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectDoorZoneDefinition
    {
        /// <summary>
        /// ORDER BY ID makes the id attributes appear in increasing order.
        /// </summary>
        public const string QueryText = @"select ID, DOORZONENO, DOORNO, INPUT from DZDEF 
order by ID";

        public const int Id = 0;
        public const int DoorZoneNo = 1;
        public const int DoorSdn = 2;
        public const int IsInput = 3;
    }
}
