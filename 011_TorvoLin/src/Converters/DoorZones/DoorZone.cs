/*
 * Exports the DOORZONE table as a doorZoneList, with one doorZone element of twelve attributes per
 * row, and saves it through the context once every row is read. The nested class maps each
 * attribute to a column ordinal in the SELECT, so reordering the columns without updating the
 * constants would write values under the wrong attribute names.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.DoorZones;

/// <summary>
///     Области контроля
/// </summary>
public static class DoorZone
{
    public const string HumanReadableName = "Области контроля";

    /// <summary>
    ///     Экспорт областей контроля
    /// </summary>
    /// <param name="context">Контекст экспорта</param>
    public static void Export(IEntityExportContext context)
    {
        // A linear progress operation is logged before the query runs.
        context.LogStartOperation("Экспорт областей контроля", OperationProgressType.Linear);

        var entities = new XElement("doorZoneList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectDoorZone.QueryText;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Every column, including doorZoneNo, is read through DbHelper.GetNullableValue,
                // so no column here is assumed to be non-null.
                var entity = new XElement("doorZone",
                    new XAttribute("doorZoneNo",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.DoorZoneNo)),
                    new XAttribute("visible",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.Visible)),
                    new XAttribute("reset",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.Reset)),
                    new XAttribute("keepStaffCount",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.KeepStaffCount)),
                    new XAttribute("req2Cards",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.Req2Cards)),
                    new XAttribute("parent",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.Parent)),
                    new XAttribute("name",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.Name)),
                    new XAttribute("useInWtp",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.UseInWtp)),
                    new XAttribute("useInPassControl",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.UseInPassControl)),
                    new XAttribute("minPersonCount",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.MinPersonCount)),
                    new XAttribute("maxPersonCount",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.MaxPersonCount)),
                    new XAttribute("level",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZone.Level)));
                // Elements are appended in reader order, which the query sets to ascending
                // DZLEVEL.
                entities.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.DoorZoneList, entities);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectDoorZone
    {
        /// <summary>
        /// ORDER BY DZLEVEL sorts by level only, so two zones that share level 1 come out in no
        /// fixed order relative to each other. Some column names differ from their attribute names:
        /// CALCRAMS becomes keepStaffCount, and MINPCOUNT and MAXPCOUNT become minPersonCount and
        /// maxPersonCount.
        /// </summary>
        public const string QueryText = @"select DOORZONENO, VISIBLE, RESET, CALCRAMS, REQ2CARDS, PARENT, DOORZONENAME, USEINWTP, USEINPASSCONTROL, MINPCOUNT, MAXPCOUNT, DZLEVEL 
from DOORZONE  
order by DZLEVEL";


        public const int DoorZoneNo = 0;
        public const int Visible = 1;
        public const int Reset = 2;
        /// <summary>
        /// KeepStaffCount reads ordinal 3, which is the CALCRAMS column.
        /// </summary>
        public const int KeepStaffCount = 3;
        public const int Req2Cards = 4;
        public const int Parent = 5;
        public const int Name = 6;
        public const int UseInWtp = 7;
        public const int UseInPassControl = 8;
        public const int MinPersonCount = 9;
        public const int MaxPersonCount = 10;
        /// <summary>
        /// Level is the last column, DZLEVEL, the same column the query orders by.
        /// </summary>
        public const int Level = 11;
    }
}
