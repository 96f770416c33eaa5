/*
 * Plain settable pair of a socket id and a name.
 */
namespace VersionConverter.Common.Entities
{
    public class HostInfo
    {
        public HostInfo()
        {
        }

        public int SocketId { get; set; }
        public string Name { get; set; }
    }
}
