namespace VersionConverter.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Member responsible for the processes of importing data into a specific database source.
    /// </summary>
    public interface IImportPart
    {
        /// <summary>
        /// Each tuple pairs an operation name with its handler; handlers run with a shared
        /// connection, progress and token.
        /// </summary>
        IEnumerable<(string, Func<DbConnection, IProgressObserver, CancellationToken, Task>)> GetOperationsHandlers();
    }
}
