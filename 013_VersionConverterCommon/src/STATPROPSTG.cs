namespace VersionConverter.Common
{
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
    
  /// <summary>
  /// Sequential layout must match the native struct field for field; _pad keeps the alignment of
  /// the 16-bit vt.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
    //Статистика свойства
  public struct STATPROPSTG
  {
    [MarshalAs(UnmanagedType.LPWStr)]
    public string lpwstrName;     /* null for propid != PROPID_DICTIONARY */
    public UInt32 propid;
    public UInt16 vt;             /* actual type of the property */
    public UInt16 _pad;
  }
}
