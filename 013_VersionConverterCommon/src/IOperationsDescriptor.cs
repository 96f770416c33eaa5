/*
 * Supplies operation names as a Queue, so consumers receive them in enqueue order.
 */
namespace VersionConverter.Common
{
    using System.Collections.Generic;

    public interface IOperationsDescriptor
    {
         Queue<string> GetOperationsNamesQueue();
    }
}
