/*
 * COM-visible record that pairs a HOST with its ConnectionState and an ID marshalled as a BSTR.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("2FDF3CC9-BF62-45a3-A55C-4EDEB225730E")]
    public struct ServerState
    {
        public HOST Server;
        public ConnectionState State;
        [MarshalAs(UnmanagedType.BStr)]
        public string ID;
    }
}
