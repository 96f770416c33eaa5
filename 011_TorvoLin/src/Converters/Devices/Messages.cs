/*
 * Exports the messages table, joined to device information, as a messageList and saves it in one
 * call after the reader is drained. Unlike the sibling exporters, it logs a plain "Export started"
 * event through LogEvent instead of starting a tracked progress operation.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace TorvoLin.Converters.Devices;

/// <summary>
///     События
/// </summary>
public static class Messages
{
    public const string HumanReadableName = "События";

    public static void Export(IEntityExportContext context)
    {
        // This is the only logging step; no progress operation is opened here.
        context.LogEvent("Export started");

        var entityList = new XElement("messageList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectMessages.QueryText;
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                // Only sdn is read with GetInt32, so it must be non-null. The other five columns
                // go through DbHelper.GetNullableValue, including devType, which is NULL whenever
                // the join finds no device.
                var entity = new XElement("message",
                    new XAttribute("sdn",
                        reader.GetInt32(SqlSelectMessages.Sdn)),
                    new XAttribute("devType",
                        DbHelper.GetNullableValue(reader, SqlSelectMessages.SubDevType)),
                    new XAttribute("msgCode",
                        DbHelper.GetNullableValue(reader, SqlSelectMessages.MsgCode)),
                    new XAttribute("priority",
                        DbHelper.GetNullableValue(reader, SqlSelectMessages.Priority)),
                    new XAttribute("text",
                        DbHelper.GetNullableValue(reader, SqlSelectMessages.Text)),
                    new XAttribute("sound",
                        DbHelper.GetNullableValue(reader, SqlSelectMessages.Sound)));

                entityList.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.MessageList, entityList);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectMessages
    {
        /// <summary>
        /// The left outer join keeps every messages row even when subdevid has no matching
        /// SUBDEVICENO, in which case SUBDEVICETYPE is NULL. DRVCODE is exported as msgCode.
        /// </summary>
        public const string QueryText = @"select m.SUBDEVICENO, s.SUBDEVICETYPE, m.DRVCODE, m.PRIORITY, m.TEXT, m.SOUND 
from messages m left outer join subdevid s on m.subdeviceno = s.subdeviceno";

        public const int Sdn = 0;
        public const int SubDevType = 1;
        public const int MsgCode = 2;
        public const int Priority = 3;
        public const int Text = 4;
        public const int Sound = 5;
    }
}
