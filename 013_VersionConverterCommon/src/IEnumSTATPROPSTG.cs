/*
 * Managed declaration of the COM enumerator that IPropertyStorage.Enum returns. Next returns
 * entries through a single out STATPROPSTG struct and a fetched count. The methods must stay in
 * native vtable order.
 */
namespace VersionConverter.Common
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  
  [ComImport]
  [Guid("00000139-0000-0000-C000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [System.Security.SuppressUnmanagedCodeSecurity]

  public interface IEnumSTATPROPSTG
  {
    [MethodImpl(MethodImplOptions.PreserveSig)]
    void Next(
      UInt32 celt,
      out STATPROPSTG rgelt,
      out UInt32 pceltFetched);
    void Skip(
      UInt32 celt);
    void Reset();
    void Clone(
      out IEnumSTATPROPSTG ppenum);
  }
}
