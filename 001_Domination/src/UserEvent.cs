/*
 * COM-visible pair of an integer ID and a title string marshalled as a BSTR.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("D1E5333C-5FA8-4f8e-A62F-5720732143C4")]
    public struct UserEvent
    {
        public int ID;
        [MarshalAs(UnmanagedType.BStr)]
        public string MacrosTitle;
    }
}
