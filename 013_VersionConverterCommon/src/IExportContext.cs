namespace VersionConverter.Common
{
    using System.Xml.Linq;
    using FirebirdSql.Data.FirebirdClient;

    /// <summary>
    /// Handed to a driver converter during export; entities go out through SaveEntity.
    /// </summary>
    public interface IExportContext
    {
        /// <summary>
        /// Gets driver name.
        /// </summary>

        // ReSharper disable once UnusedMember.Global
        string DriverName { get; }

        /// <summary>
        /// Gets connection of the specific database.
        /// </summary>
        FbConnection Connection { get; }

        /// <summary>
        /// Logs event.
        /// </summary>
        void LogEvent(string message);

        /// <summary>
        /// Reports progress.
        /// </summary>
        void ReportProgress(int percent);

        /// <summary>
        /// Saves entity.
        /// </summary>
        void SaveEntity(EntityType type, XElement info);
    }
}
