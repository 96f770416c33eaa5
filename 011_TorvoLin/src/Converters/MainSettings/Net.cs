/*
 * Exports the NET table as a workstationList with one workstation element per row and saves it
 * after the reader is drained. The query resolves the pass-return door and pass-return message
 * through two left joins, so each workstation carries a device type and a message code rather than
 * only the raw message id. Column ordinals in the nested class must follow the SELECT order.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.MainSettings;

/// <summary>
///     Рабочие станции
/// </summary>
public static class Net
{
    public const string HumanReadableName = "Рабочие станции";

    public static void Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт рабочих станций", OperationProgressType.Linear);

        var workstationList = new XElement("workstationList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectNet.QueryText;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // socketId is the only value read with GetInt32 and must be non-null. The rest go
                // through DbHelper.GetNullableValue, which matters because the joined columns are
                // NULL for workstations whose pass-return links find no match.
                var workstation = new XElement("workstation",
                    new XAttribute("socketId", reader.GetInt32(SqlSelectNet.SocketId)),
                    new XAttribute("ip", DbHelper.GetNullableValue(reader, SqlSelectNet.Ip)),
                    new XAttribute("name", DbHelper.GetNullableValue(reader, SqlSelectNet.Name)),
                    new XAttribute("isUseForPassReturn",
                        DbHelper.GetNullableValue(reader, SqlSelectNet.IsUseForPassReturn)),
                    new XAttribute("lockScenario",
                        DbHelper.GetNullableValue(reader, SqlSelectNet.LockScenario)),
                    new XAttribute("unLockScenario",
                        DbHelper.GetNullableValue(reader, SqlSelectNet.UnLockScenario)),
                    new XAttribute("passReturnDoorSdn",
                        DbHelper.GetNullableValue(reader, SqlSelectNet.PassReturnDoorSdn)),
                    new XAttribute("passReturnDevType",
                        DbHelper.GetNullableValue(reader, SqlSelectNet.PassReturnDevType)),
                    new XAttribute("passReturnMessageCode",
                        DbHelper.GetNullableValue(reader, SqlSelectNet.PassReturnMessageCode)));
                // Workstations are appended in reader order, ascending by SOCKETPORT.
                workstationList.Add(workstation);
            }
        }

        context.SaveEntity(ExportEntityType.WorkstationList, workstationList);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectNet
    {
        /// <summary>
        /// The left outer joins keep every NET row. If PASSRETURNDOOR is NULL or matches no
        /// SUBDEVICENO, SUBDEVICETYPE is NULL; likewise, MESSAGECODE is NULL when PASSRETURNMESSAGE
        /// matches no MSGTYPES id. SOCKETPORT is exported as socketId and COMPNAME as name.
        /// </summary>
        public const string QueryText = @"select n.SOCKETPORT, n.IP, n.COMPNAME, n.USEFORPASSRETURN, n.LOCKSCENARIO, n.UNLOCKSCENARIO, n.PASSRETURNDOOR, s.SUBDEVICETYPE, m.MESSAGECODE
from net n left outer join subdevid s on n.PASSRETURNDOOR = s.SUBDEVICENO left outer join msgtypes m ON m.ID = n.PASSRETURNMESSAGE 
order by SOCKETPORT";

        public const int SocketId = 0;
        public const int Ip = 1;
        public const int Name = 2;
        public const int IsUseForPassReturn = 3;
        public const int LockScenario = 4;
        public const int UnLockScenario = 5;
        /// <summary>
        /// PassReturnDoorSdn is the raw PASSRETURNDOOR value, and it is written even when the join
        /// finds no device for it.
        /// </summary>
        public const int PassReturnDoorSdn = 6;
        public const int PassReturnDevType = 7;
        public const int PassReturnMessageCode = 8;
    }
}
