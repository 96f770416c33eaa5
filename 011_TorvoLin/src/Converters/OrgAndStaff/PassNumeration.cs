/*
 * Exports pass auto-numbering data: the per-pass-type settings from PASS_NUMBER_SETUP and the
 * current numerator state from PASS_NUMBER_NUMERATOR. The settings are exported only when the
 * PASS_NUMBER_ON flag in GLOBPARAMS is set. The numerator state is exported in every case, as its
 * own entity.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Xml.Linq;
using VersionConverter.Common;

namespace TorvoLin.Converters.OrgAndStaff
{
    public static class PassNumeration
    {
        private static class SqlSelectAutonumOn
        {
            public const string QueryText = @"select PASS_NUMBER_ON from GLOBPARAMS";

            public const int PassNumberOn = 0x0;
        }

        private static class SqlSelectSettings
        {
            public const string QueryText = @"select PASSTYPE, PASS_NUMBER_ON, ADD_YEAR_IN_NUMBER, RESET_IN_YEAR_BEGIN from PASS_NUMBER_SETUP";

            public const int PassType = 0x0;
            public const int NumerationOn = 0x1;
            public const int YearInNumber = 0x2;
            public const int AutoResetOnYearBeginning = 0x3;
        }

        public const string HumanReadableName = "Настройки автонумерации пропусков";

        private static class SqlSelectNextNumber
        {
            public const string QueryText = @"select PASSTYPE, IYEAR, PASS_NUMBER from PASS_NUMBER_NUMERATOR";

            public const int PassType = 0x0;
            public const int Year = 0x1;
            public const int PassNumber = 0x2;
        }

        public static void Export(IEntityExportContext context)
        {            
            context.LogStartOperation("Экспорт настроек автонумерации пропусков", VersionConverter.Common.Logger.OperationProgressType.SimpleOperation);
            
            var xSettingList = new XElement("passNumerationSettinngs");

            // Starts as true, so an empty GLOBPARAMS table still lets the settings be exported.
            // Only the first row's flag is read.
            bool grantAutonum = true;           
            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectAutonumOn.QueryText;

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        grantAutonum = reader.GetBoolean(SqlSelectAutonumOn.PassNumberOn);
                    }
                }
            }

            // When the flag is off, no PassNumerationSettings entity is saved at all, not even an
            // empty list.
            if (grantAutonum)
            {
                using (FbCommand command = context.Connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = SqlSelectSettings.QueryText;

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each setup row becomes one setting element with its four columns
                            // read as integers. ADD_YEAR_IN_NUMBER goes out under the name year,
                            // and RESET_IN_YEAR_BEGIN under autoReset.
                            var xSetting = new XElement("setting",
                                new XAttribute("passType", reader.GetInt32(SqlSelectSettings.PassType)),
                                new XAttribute("numerationOn", reader.GetInt32(SqlSelectSettings.NumerationOn)),
                                new XAttribute("year", reader.GetInt32(SqlSelectSettings.YearInNumber)),
                                new XAttribute("autoReset", reader.GetInt32(SqlSelectSettings.AutoResetOnYearBeginning))
                            );
                            xSettingList.Add(xSetting);
                        }
                        // Saved even when the table has no rows, as an empty list.
                        context.SaveEntity(ExportEntityType.PassNumerationSettings, xSettingList);
                    }
                }
            }

            // PASS_NUMBER_NUMERATOR
            xSettingList = new XElement("passNumerationNextNumber");
            // Runs whatever grantAutonum holds. Each numerator row becomes one currentState
            // element with pass type, year and number as integers.
            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectNextNumber.QueryText;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var xSetting = new XElement("currentState",
                            new XAttribute("passType", reader.GetInt32(SqlSelectNextNumber.PassType)),
                            new XAttribute("year", reader.GetInt32(SqlSelectNextNumber.Year)),
                            new XAttribute("passNumber", reader.GetInt32(SqlSelectNextNumber.PassNumber))
                        );
                        xSettingList.Add(xSetting);

                    }
                    // Saved even when the numerator table is empty.
                    context.SaveEntity(ExportEntityType.PassNumerationNextNumber, xSettingList);
                }
            }
        }
    }
}
