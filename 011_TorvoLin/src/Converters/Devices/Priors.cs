/*
 * Exports PRIORS as a priorityList with one priority element per row and saves it after the whole
 * result set is read. Each attribute is read at a fixed ordinal from the nested class, so the
 * SELECT list and the constants must change together.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Devices;

/// <summary>
///     Приоритеты событий
/// </summary>
public static class Priors
{
    public const string HumanReadableName = "Приоритеты событий";

    public static void Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт приоритетов", OperationProgressType.Linear);

        var priorityList = new XElement("priorityList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectPriors.QueryText;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The priority number is read with GetInt32 and must not be NULL. The six display
                // and behaviour columns go through DbHelper.GetNullableValue, and the element and
                // its first attribute share the name priority.
                var priority = new XElement("priority",
                    new XAttribute("priority",
                        reader.GetInt32(SqlSelectPriors.Priority)),
                    new XAttribute("name",
                        DbHelper.GetNullableValue(reader, SqlSelectPriors.Name)),
                    new XAttribute("fontColor",
                        DbHelper.GetNullableValue(reader, SqlSelectPriors.FontColor)),
                    new XAttribute("backColor",
                        DbHelper.GetNullableValue(reader, SqlSelectPriors.BackColor)),
                    new XAttribute("soundRepeat",
                        DbHelper.GetNullableValue(reader, SqlSelectPriors.SoundRepeat)),
                    new XAttribute("extendedMessage",
                        DbHelper.GetNullableValue(reader, SqlSelectPriors.ExtendedMessage)),
                    new XAttribute("useVars",
                        DbHelper.GetNullableValue(reader, SqlSelectPriors.UseVars)));
                priorityList.Add(priority);
            }
        }

        context.SaveEntity(ExportEntityType.PriorityList, priorityList);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectPriors
    {
        /// <summary>
        /// ORDER BY PRIORITY makes the exported list ascend by priority number; stored values 5, 1
        /// and 2, for example, are written as 1, 2, 5.
        /// </summary>
        public const string QueryText = @"select PRIORITY, NAME, FONTCOLOR, BACKCOLOR, SOUNDREPEAT, EXTENDEDMESSAGE, USEVARS from PRIORS 
order by PRIORITY";

        /// <summary>
        /// Ordinals 0 to 6 mirror the seven columns of QueryText from left to right.
        /// </summary>
        public const int Priority = 0;
        public const int Name = 1;
        public const int FontColor = 2;
        public const int BackColor = 3;
        public const int SoundRepeat = 4;
        public const int ExtendedMessage = 5;
        public const int UseVars = 6;
    }
}
