/*
 * Runs one export of this driver's configuration in four steps: driver properties, new device
 * types, staff profiles, and cards linked to those profiles. A SolrilorXML built on the same
 * context and log builds each XML list. Any list that comes back non-null is saved under its own
 * entity type. A null list is skipped without stopping the export. The log object is created at
 * the start and cleared at the end, so it exists only for the length of one call.
 */
namespace VersionConverter.Driver.Solrilor
{
    using System.Xml.Linq;

    using VersionConverter.Common;

    public class ElsConverter : IDriverConverter
    {
        public const int DriverId = 0x100;

        /// <summary>
        /// Progress and message logger for the export that is running; set at the start of
        /// ExportDriver and reset to null before it returns.
        /// </summary>
        private SolrilorLog solrilorLog;

        public bool ExportDriver(IExportContext context)
        {
            this.solrilorLog = new SolrilorLog(context);
            this.solrilorLog.LogMsg("Начало экспорта");
            // Reporting 0 first moves the logger off its initial -1 state, so later progress
            // values are compared against 0.
            this.solrilorLog.LogProgress(0);

            SolrilorXML ELSXML = new SolrilorXML(context, this.solrilorLog);

            this.solrilorLog.LogMsg("Формирование свойств контроллеров");
            XElement DriverList = ELSXML.GetDriverList();
            this.solrilorLog.LogMsg("Экспорт свойств контроллеров");
            if (DriverList != null)
            {
                context.SaveEntity(EntityType.DriverList, DriverList);
            }

            this.solrilorLog.LogMsg("Формирование новых типов устройств");
            XElement DevTypeList = ELSXML.GetDevTypeList();
            this.solrilorLog.LogMsg("Экспорт новых типов устройств");
            if (DevTypeList != null)
            {
                context.SaveEntity(EntityType.DevTypeList, DevTypeList);
            }

            this.solrilorLog.LogMsg("Формирование свойств профилей персонала");
            XElement PersPrifs = ELSXML.GetPersProf();
            this.solrilorLog.LogMsg("Экспорт свойств профилей персонала");
            if (PersPrifs != null)
            {
                context.SaveEntity(EntityType.ProfileList, PersPrifs);
            }

            this.solrilorLog.LogMsg("Формирование списка карт с привязкой к профилям персонала");
            XElement PassList = ELSXML.GetPassList();
            this.solrilorLog.LogMsg("Экспорт списка карт с привязкой к профилям персонала");
            if (PassList != null)
            {
                context.SaveEntity(EntityType.PassInfoList, PassList);
            }

            this.solrilorLog.LogMsg("Экспорт завершен");
            // The final 100% goes straight to the context rather than through the logger, so it is
            // reported even when the logger already sent 100.
            context.ReportProgress(100);
            this.solrilorLog = null;
            return true;
        }
    }
}
