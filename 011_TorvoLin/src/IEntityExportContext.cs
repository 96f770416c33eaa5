using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin
{
    /// <summary>
    /// What each entity exporter gets from the wizard: the open database connection, logging and
    /// progress reporting, and a way to store the exported XML by entity type.
    /// </summary>
    public interface IEntityExportContext
    {
        /// <summary>
        /// Соединение с БД
        /// </summary>
        FbConnection Connection { get; }

        void LogEvent(string message);

        void LogException(System.Exception e);

        /// <summary>
        /// Percentage is the default progress type, so ReportProgress values are read as
        /// percentages unless the caller passes another type.
        /// </summary>
        void LogStartOperation(
            string name,
            VersionConverter.Common.Logger.OperationProgressType operationProgressType = OperationProgressType.Percentage);

        /// <summary>
        /// Отчет о прогрессе операции(-ий)
        /// </summary>
        /// <param name="percent"></param>
        void ReportProgress(int percent);

        /// <summary>
        /// Stores a finished XML element for the given entity type; TimeZones passes its whole
        /// timeZoneList here in a single call.
        /// </summary>
        void SaveEntity(ExportEntityType type, XElement info);
        /// <summary>
        /// Возвращает XmlWriter
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        XmlWriter GetXmlWriter(ExportEntityType type);

        /// <summary>
        /// Нужен только при экспорте из "старого" ПО
        /// </summary> 
        List<string> ExportServerNameList { get; }
    }
}
