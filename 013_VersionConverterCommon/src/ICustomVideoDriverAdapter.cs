using System.Data.Common;

namespace VersionConverter.Common
{
    /// <summary>
    /// Describes an adapter for each driver with a custom video migrator.
    /// </summary>
    public interface ICustomVideoDriverAdapter
    {
        /// <summary>
        /// Gets whether the custom video migrator has changes to import.
        /// </summary>
        bool HasChanges { get; }

        /// <summary>
        /// Attempts to prepare changes to migrate using the custom video migrator.
        /// If video was not customized in the source database, then the method returns false.
        /// </summary>
        bool TryPrepareChanges(IVideoMigrationDataContext dataContext, IDatabaseProvider dbProvider, DbConnection connection,
                               StorageProxy dvrListStorage, IProgressObserver progress);

        /// <summary>
        /// Imports prepared changes in database.
        /// </summary>
        void ImportChanges(IDatabaseProvider dbProvider, DbConnection connection, IProgressObserver progress);

    }
}
