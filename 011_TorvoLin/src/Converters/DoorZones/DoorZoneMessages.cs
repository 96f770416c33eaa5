/*
 * Exports door zone messages as a doorZoneMessageList, joining each DZMSG row with MSGTYPES so
 * that a device type and a message code are written instead of the MSGID link. Like the door zone
 * definition exporter, Export returns false without saving when the query yields no rows, and true
 * after SaveEntity.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.DoorZones;

public static class DoorZoneMessages
{
    public const string HumanReadableName = "Входные и выходные сообщения областей контроля";

    public static bool Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт сообщений областей контроля", OperationProgressType.Linear);

        var entities = new XElement("doorZoneMessageList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectDoorZoneMessages.QueryText;

            using var reader = cmd.ExecuteReader();

            // An empty result ends the export here with nothing saved. This happens when DZMSG is
            // empty and also when none of its rows match a message type.
            if (!reader.HasRows)
                return false;

            while (reader.Read())
            {
                // doorZoneDefId carries DZDEFID unchanged, and every column goes through
                // DbHelper.GetNullableValue.
                var entity = new XElement("doorZoneMessage",
                    new XAttribute("id",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneMessages.Id)),
                    new XAttribute("doorZoneDefId",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneMessages.DoorZoneDefId)),
                    new XAttribute("devType",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneMessages.DevType)),
                    new XAttribute("messageCode",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneMessages.MessageCode)),
                    new XAttribute("isInput",
                        DbHelper.GetNullableValue(reader, SqlSelectDoorZoneMessages.IsInput)));

                entities.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.DoorZoneMessageList, entities);

        return true;
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectDoorZoneMessages
    {
        /// <summary>
        /// The comma join with WHERE dzm.MSGID = m.ID acts as an inner join, so a DZMSG row whose
        /// MSGID matches no MSGTYPES id is left out of the export. Rows come out ascending by
        /// DZMSGID.
        /// </summary>
        public const string QueryText = @"select dzm.DZMSGID, dzm.DZDEFID, m.DEVICETYPE, m.MESSAGECODE, dzm.INPUT from DZMSG dzm, MSGTYPES m
where dzm.MSGID = m.ID
order by dzm.DZMSGID";

        public const int Id = 0;
        public const int DoorZoneDefId = 1;
        public const int DevType = 2;
        public const int MessageCode = 3;
        public const int IsInput = 4;
    }
}
