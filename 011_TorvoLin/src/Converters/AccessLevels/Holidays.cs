/*
 * Exports the Holidays table as a holidayList with one holiday element per row, carrying a date, a
 * name and a type. The list is saved through the export context only after all rows are read, and
 * column positions come from the nested query class.
 */
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.AccessLevels;

/// <summary>
///     Настройка праздничных дней
/// </summary>
public static class Holidays
{
    public const string HumanReadableName = "Праздничные дни";

    /// <summary>
    ///     Экспорт праздничных дней
    /// </summary>
    /// <param name="context">Контекст экспорта</param>
    public static void Export(IEntityExportContext context)
    {
        context.LogStartOperation("Экспорт праздничных дней", OperationProgressType.Linear);

        var entityList = new XElement("holidayList");

        using (var cmd = context.Connection.CreateCommand())
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SqlSelectHolidays.QueryText;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The date is passed as an untyped object, so XAttribute formats it by its runtime
                // type; a DateTime comes out as an XML date-time string. The name uses GetString
                // with no NULL check, while the type goes through DbHelper.GetNullableValue.
                var entity = new XElement("holiday",
                    new XAttribute("date", reader.GetValue(SqlSelectHolidays.Date)),
                    new XAttribute("name", reader.GetString(SqlSelectHolidays.Name)),
                    new XAttribute("type",
                        DbHelper.GetNullableValue(reader, SqlSelectHolidays.Type)));

                entityList.Add(entity);
            }
        }

        context.SaveEntity(ExportEntityType.HolidayList, entityList);
    }

    // ReSharper disable once InconsistentNaming
    private static class SqlSelectHolidays
    {
        /// <summary>
        /// There is no ORDER BY, so holidays appear in database order, not sorted by date.
        /// </summary>
        public const string QueryText = @"select HDATE, NAME, HOLIDAYTYPE from Holidays";

        public const int Date = 0;
        public const int Name = 1;
        public const int Type = 2;
    }
}
