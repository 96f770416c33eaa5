/*
 * Managed declaration of the COM IPropertySetStorage interface, which creates, opens, deletes and
 * enumerates property sets by format id. As with any IUnknown-based import, the declared method
 * order must match the native vtable.
 */
namespace VersionConverter.Common
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

 
  [ComImport]
  [Guid("0000013A-0000-0000-C000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [System.Security.SuppressUnmanagedCodeSecurity]

  internal interface IPropertySetStorage
  {
    void Create(
      ref Guid rfmtid,
      ref Guid pclsid,
      UInt32 grfFlags,
      UInt32 grfMode,
      out IPropertyStorage ppprstg);
    /// <summary>
    /// PreserveSig returns the HRESULT as Int32, so a failed open comes back as a code to check
    /// rather than as an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    Int32 Open(
      ref Guid rfmtid,
      UInt32 grfMode,
      out IPropertyStorage ppprstg);
    void Delete(
      ref Guid rfmtid);
    void Enum(
      out IEnumSTATPROPSETSTG ppenum);
  }
}
