/*
 * Managed declaration of the Windows COM IPropertyStorage interface, which reads, writes, names
 * and commits the properties of one property set. The Guid attribute supplies the interface id
 * used by the QueryInterface cast. Because the interface derives from IUnknown, the declaration
 * order of its methods must match the native vtable exactly, or calls land on the wrong slot.
 */
namespace VersionConverter.Common
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;

  
  [ComImport]
  [Guid("00000138-0000-0000-C000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [System.Security.SuppressUnmanagedCodeSecurity]
  public interface IPropertyStorage
  {
    /// <summary>
    /// PreserveSig makes the HRESULT the Int32 return value rather than a thrown exception, so
    /// callers must test it. SizeParamIndex=0 sizes both arrays from cpspec.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    Int32 ReadMultiple(
      UInt32 cpspec,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      PROPSPEC[] rgpspec,
      [Out,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      PROPVARIANT [] rgpropvar); 
    /// <summary>
    /// Without PreserveSig, a failing HRESULT surfaces as an exception. Both arrays are marshalled
    /// with cpspec elements.
    /// </summary>
    void WriteMultiple(
      UInt32 cpspec,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      PROPSPEC[] rgpspec,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      PROPVARIANT[] rgpropvar,
      UInt32 propidNameFirst);
    void DeleteMultiple(
      UInt32 cpspec,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      PROPSPEC[] rgpspec);
    /// <summary>
    /// The names array is sized from cpropid and marshalled as wide strings.
    /// </summary>
    void ReadPropertyNames(
      UInt32 cpropid,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      UInt32 [] rgpropid,
      [Out,MarshalAs(UnmanagedType.LPArray,
         ArraySubType=UnmanagedType.LPWStr,SizeParamIndex=0)]
      string[] rglpwstrName); 
    void WritePropertyNames(
      UInt32 cpropid,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      UInt32 [] rgpropid,
      [In,MarshalAs(UnmanagedType.LPArray,
         ArraySubType=UnmanagedType.LPWStr,SizeParamIndex=0)]
      string[] rglpwstrName); 
    void DeletePropertyNames(
      UInt32 cpropid,
      [In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=0)]
      UInt32 [] rgpropid);
    void Commit(
      UInt32 grfCommitFlags);
    void Revert();
    /// <summary>
    /// Returns an IEnumSTATPROPSTG for walking the statistics of each property.
    /// </summary>
    void Enum(
      out IEnumSTATPROPSTG ppenum);
    void SetTimes(
      ref System.Runtime.InteropServices.ComTypes.FILETIME pctime, 
      ref System.Runtime.InteropServices.ComTypes.FILETIME patime,
      ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime);
    void SetClass(
      ref Guid clsid);
    void Stat(
      out STATPROPSETSTG pstatpsstg);
  }
}
