// Stand-in for BDeviceLib, the device type library of the security system's object framework (host program,
// can't be had here).
using System;
using System.Runtime.InteropServices;

namespace BDeviceLib
{
    [Guid("5A1F0004-0000-4000-8000-000000000001")]
    public interface IBDeviceMessageInfo
    {
        int MessageCode { get; }
        string Text { get; }
    }

    [Guid("5A1F0004-0000-4000-8000-000000000002")]
    public interface IBDeviceUserAction
    {
        void Execute(int Index);
    }
}
