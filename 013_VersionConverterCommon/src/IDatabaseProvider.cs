/*
 * Abstracts one database backend used during import. Callers get a DbConnection from
 * GetConnectionAsync and pass it to most other members. Those members check the version, allocate
 * next identifiers, look up profiles and driver instances, and insert or update devices, driver
 * instances, scripts and permissions. The asynchronous members accept a CancellationToken, while
 * the members from CheckDriverTypeInstalled onward are synchronous.
 */
namespace VersionConverter.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Threading;
    using System.Threading.Tasks;
    using Entities;


    public interface IDatabaseProvider
    {
        /// <summary>
        /// Количество операций импорта базы. Величина, зависящая от типа провайдера.
        /// </summary>
        int OperationsCount { get; }
      
        /// <summary>
        /// Версия базы, необходимая для импорта.
        /// </summary>
        Version RequiredDbVersion { get; }

        /// <summary>
        /// Runs the whole import on the given connection, reporting to the progress observer
        /// together with the supplied operationWeight.
        /// </summary>
        Task ImportAsync(DbConnection connection, IProgressObserver progress, double operationWeight, CancellationToken token);

        Task<DbConnection> GetConnectionAsync(CancellationToken token);

        Task<Version> GetDatabaseVersionAsync(DbConnection connection, CancellationToken token);

        Task<int> GetNextDeviceIdAsync(DbConnection connection, CancellationToken token);

        Task<int> GetNextDriverInstanceIdAsync(DbConnection connection, CancellationToken token);

        Task<int> GetNextOpsGroupIdAsync(DbConnection connection, CancellationToken token);

        Task<IEnumerable<MessageProfile>> GetMessageProfilesAsync(DbConnection connection, CancellationToken token);

        /// <summary>
        /// The nullable result lets an absent value come back as null rather than as a number.
        /// </summary>
        Task<int?> GetDriverProfileTypeAsync(DbConnection connection, int driverId, CancellationToken token);

        /// <summary>
        /// Looks up an existing profile by type and name; a null result signals that no id was
        /// returned.
        /// </summary>
        Task<int?> GetExistedProfileIdAsync(DbConnection connection, int profileTypeId, string profileName, CancellationToken token);

        Task<int> GetNextProfileIdAsync(DbConnection connection, CancellationToken token);

        /// <summary>
        /// Unlike the members above, these calls block and take no CancellationToken.
        /// </summary>
        bool CheckDriverTypeInstalled(DbConnection connection, int driverId);
        ICollection<DriverInstance> GetDriverInstances(DbConnection connection, int driverId);
        Device GetDriverLogicDevice(DbConnection connection, int din);
        void UpdateDevice(DbConnection connection, Device device);
        void TransferScripts(DbConnection connection, int newDriverDin, int newDriverId);
        void InsertDevice(DbConnection connection, Device device);
        void SetPermissions(DbConnection connection, int sdn, int profile, int actionCode);
        void InsertDriverInstance(DbConnection connection, DriverInstance driverInstance);
        string GetArgumentsForDriverTypeUpdater();
    }
}
