/*
 * Carries a server endpoint as a BSTR-marshalled IP string and a 16-bit port for COM callers,
 * built either from both parts or by ДиспетчерСерверов.parseHost splitting a single host string.
 */
using System.Runtime.InteropServices;
using ВидеоКлиент.Imp;
using Clients;

namespace Domination
{
    /// <summary>
    /// Представляет хост сервера видеонаблюдения
    /// </summary>
    [StructLayout(LayoutKind.Sequential), ComVisible(true),
    GuidAttribute("D6398B76-7F86-47b1-8378-D7048EDFFF5D")]
    public struct HOST
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ip;

        public ushort port;

        internal HOST(string ip, ushort port)
        {
            this.ip = ip;
            this.port = port;
        }

        internal HOST(string host)
        {
            ДиспетчерСерверов.parseHost(host, out ip, out port);
        }

        public override string ToString()
        {
            // When isStorage accepts the ip, the text is the bare ip with no port.
            if (Clients.StorageReader.isStorage(ip)) return ip;
            return ip + ":" + port;
        }
    }
}
