/*
 * Declares the COM structured-storage interfaces and the property-set structures of the Windows
 * ole32 API so they can be marshalled into managed code. The interfaces are IUnknown-based, so the
 * runtime calls their methods by slot in declaration order. The structs copy the native memory
 * layouts, and explicit layouts stand in for C unions whose members share one offset. VARTYPE tags
 * which union member of a PROPVARIANT holds the value, and PropertyInfo pairs a property name with
 * such a tag.
 */
namespace VersionConverter.Common
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
    using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;
    using IStream = System.Runtime.InteropServices.ComTypes.IStream;

    // Windows structured-storage (ole32) declarations used by StorageProxy.

    [ComImport]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        /// <summary>
        /// Methods of an IUnknown-based interface are bound by vtable slot, so these declarations
        /// must stay in the native order; moving or removing one makes every later call reach the
        /// wrong native method.
        /// </summary>
        IStream CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2);
        IStream OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, int grfMode, int reserved2);
        IStorage CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2);
        IStorage OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, int grfMode, IntPtr snbExclude, int reserved);
        void CopyTo(int ciidExclude, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
        void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, int grfFlags);
        void Commit(int grfCommitFlags);
        void Revert();
        void EnumElements(int reserved1, IntPtr reserved2, int reserved3, out IEnumSTATSTG ppenum);
        void DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
        void RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
        void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, ref FILETIME pctime, ref FILETIME patime, ref FILETIME pmtime);
        void SetClass(ref Guid clsid);
        void SetStateBits(int grfStateBits, int grfMask);
        void Stat(out STATSTG pstatstg, int grfStatFlag);
    }

    [ComImport]
    [Guid("0000000A-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILockBytes
    {
        void ReadAt(long ulOffset, IntPtr pv, int cb, out int pcbRead);
        void WriteAt(long ulOffset, IntPtr pv, int cb, out int pcbWritten);
        void Flush();
        void SetSize(long cb);
        void LockRegion(long libOffset, long cb, int dwLockType);
        void UnlockRegion(long libOffset, long cb, int dwLockType);
        void Stat(out STATSTG pstatstg, int grfStatFlag);
    }

    [ComImport]
    [Guid("0000000D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSTATSTG
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so a caller can tell S_OK
        /// (0) from S_FALSE (1), which an enumerator reports when it fetched fewer elements than
        /// asked, for example at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next(uint celt, out STATSTG rgelt, out uint pceltFetched);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Skip(uint celt);
        void Reset();
        void Clone(out IEnumSTATSTG ppenum);
    }

    [ComImport]
    [Guid("0000013B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSTATPROPSETSTG
    {
        /// <summary>
        /// Same contract as IEnumSTATSTG.Next, but for property-set descriptions: a nonzero success
        /// code ends the walk rather than raising an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next(uint celt, out STATPROPSETSTG rgelt, out uint pceltFetched);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Skip(uint celt);
        void Reset();
        void Clone(out IEnumSTATPROPSETSTG ppenum);
    }

    /// <summary>
    /// Sequential layout keeps the fields in the native STATPROPSETSTG order; fmtid identifies the
    /// property set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STATPROPSETSTG
    {
        public Guid fmtid;
        public Guid clsid;
        public uint grfFlags;
        public FILETIME mtime;
        public FILETIME ctime;
        public FILETIME atime;
        public uint dwOSVersion;
    }

    /// <summary>
    /// Both fields start at offset 0, so propid and name overlay the same bytes; which one is
    /// meaningful depends on PROPSPEC.propType.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PROPSPECunion
    {
        [FieldOffset(0)] public uint propid;
        [FieldOffset(0)] public IntPtr name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROPSPEC
    {
        /// <summary>0: by name (PRSPEC_LPWSTR), 1: by id (PRSPEC_PROPID).</summary>
        public uint propType;
        public PROPSPECunion union;
    }

    /// <summary>
    /// The values are the Windows VT_ constants for single values; none of the VT_VECTOR or
    /// VT_ARRAY flag bits is declared, so such combined tags have no named member.
    /// </summary>
    public enum VARTYPE : ushort
    {
        VT_EMPTY = 0,
        VT_NULL = 1,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R4 = 4,
        VT_R8 = 5,
        VT_CY = 6,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_ERROR = 10,
        VT_BOOL = 11,
        VT_VARIANT = 12,
        VT_DECIMAL = 14,
        VT_I1 = 16,
        VT_UI1 = 17,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_I8 = 20,
        VT_UI8 = 21,
        VT_INT = 22,
        VT_UINT = 23,
        VT_LPSTR = 30,
        VT_LPWSTR = 31,
        VT_FILETIME = 64,
        VT_BLOB = 65,
        VT_STREAM = 66,
        VT_STORAGE = 67,
        VT_CF = 71,
        VT_CLSID = 72
    }

    /// <summary>
    /// All members but blobData overlay offset 0, so writing one overwrites the others; for a
    /// VT_BLOB the size sits at 0 and the data pointer at 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PROPVARIANTunion
    {
        [FieldOffset(0)] public sbyte cVal;
        [FieldOffset(0)] public byte bVal;
        [FieldOffset(0)] public short iVal;
        [FieldOffset(0)] public ushort uiVal;
        [FieldOffset(0)] public int intVal;
        [FieldOffset(0)] public uint uintVal;
        [FieldOffset(0)] public long hVal;
        [FieldOffset(0)] public ulong uhVal;
        [FieldOffset(0)] public float fltVal;
        [FieldOffset(0)] public double dblVal;
        /// <summary>
        /// boolVal follows VARIANT_BOOL, where -1 means true and 0 false, not 1.
        /// </summary>
        [FieldOffset(0)] public short boolVal;
        [FieldOffset(0)] public IntPtr pszVal;
        [FieldOffset(0)] public IntPtr pwszVal;
        [FieldOffset(0)] public IntPtr puuid;
        [FieldOffset(0)] public uint blobSize;
        [FieldOffset(8)] public IntPtr blobData;
    }

    /// <summary>
    /// vt plus the three reserved ushorts take 8 bytes, so the union starts at offset 8 of the
    /// structure, as in the native PROPVARIANT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PROPVARIANT
    {
        public VARTYPE vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public PROPVARIANTunion union;
    }

    /// <summary>
    /// One property of a property set: its name and type.
    /// </summary>
    public class PropertyInfo
    {
        public string Name { get; set; }

        public VARTYPE Type { get; set; }
    }
}
