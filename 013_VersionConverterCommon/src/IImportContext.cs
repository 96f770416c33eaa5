namespace VersionConverter.Common
{
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Xml;
    using System.Xml.Linq;
    using Entities;

    /// <summary>
    /// Provides access to common data and resources required for import drivers data.
    /// </summary>
    public interface IImportContext
    {
        /// <summary>
        /// Gets value indicating whether the driver of video should be migrated.
        /// </summary>
        bool MigrateVideoDriver { get; }

        /// <summary>
        /// Gets specific database provider.
        /// </summary>
        IDatabaseProvider DbProvider { get; }

        /// <summary>
        /// Loads information about common entity.
        /// </summary>
        XElement LoadEntity(ExportEntityType entityType);

        /// <summary>
        /// Gets reader <see cref="XmlReader"/> for common entity.
        /// </summary>
        XmlReader GetEntityReader(ExportEntityType entityType);

        /// <summary>
        /// Gets writer <see cref="XmlWriter"/> for common entity.
        /// </summary>
        XmlWriter GetEntityWriter(ExportEntityType entityType);

        /// <summary>
        /// Gets drivers information.
        /// </summary>
        IEnumerable<DriverInfo> GetDriversInfo(IProgressObserver progress);

        /// <summary>
        /// Gets reader <see cref="XmlReader"/> for specific driver information by <see cref="EntityType"/>.
        /// </summary>
        XmlReader GetDriverSavedInfoReader(string driverName, EntityType entityType);

        /// <summary>
        /// Gets writer <see cref="XmlWriter"/> for specific driver information by <see cref="EntityType"/>.
        /// </summary>
        XmlWriter GetDriverSavedInfoWriter(string driverName, EntityType entityType);

        /// <summary>
        /// Save changesPin driver messages
        /// </summary>
        void SavePinCodeChanges(List<string> changedPinMessageList);
    }
}
