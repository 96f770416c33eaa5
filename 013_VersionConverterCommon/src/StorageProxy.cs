/*
 * Opens an in-memory OLE compound-storage image and reads typed values from one fixed property set
 * inside it. Create copies the byte array into global memory, wraps it as lock bytes and opens a
 * storage on it. Every proxy, including those that CreateStorage returns for named child storages,
 * opens or creates the property set identified by PropertyId in its constructor. The Read methods
 * look up a property by name and return the supplied default when it cannot be read, and the two
 * enumerator properties list child storage names and property names with their types. Dispose must
 * be called explicitly, since the class does not implement IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VersionConverter.Common
{
    public class StorageProxy
    {
        /// <summary>
        /// Format identifier of the property set every proxy works with; values stored under any
        /// other set are invisible to the Read methods.
        /// </summary>
        private static readonly Guid PropertyId = new Guid("{1BC75C3B-1011-4275-A3FE-A8B9AF2BDA00}");
        /// <summary>
        /// Mode flags passed to both StgOpenStorageOnILockBytes and OpenStorage, so the root and
        /// every child storage are opened the same way.
        /// </summary>
        private const int AccessMode = 18;

        private IPropertyStorage _propertyStorage;
        private IStorage _storage;

        /// <summary>
        /// Private, so instances come only from Create or CreateStorage, which supply an already
        /// opened storage.
        /// </summary>
        private StorageProxy(IStorage storage)
        {
            _storage = storage;

            var propertyId = PropertyId;
            var classId = Guid.Empty;
            // StgOpenPropStg keeps its HRESULT, so any nonzero result leads to creating the set
            // with an empty class id; StgCreatePropStg throws instead of returning a failure code.
            if (UnsafeNativeMethods.StgOpenPropStg(_storage, ref propertyId, 5, 0, out _propertyStorage) != 0)
                _propertyStorage = UnsafeNativeMethods.StgCreatePropStg(_storage, ref propertyId, ref classId, 5, 0);
        }

        /// <summary>
        /// Releases the property storage before the storage that contains it; nulling the fields
        /// makes a second call do nothing, and after it the Read methods and enumerators cannot be
        /// used.
        /// </summary>
        public void Dispose()
        {
            if (_propertyStorage != null)
            {
                Marshal.ReleaseComObject(_propertyStorage);
                _propertyStorage = null;
            }
            if (_storage == null)
                return;

            Marshal.ReleaseComObject(_storage);
            _storage = null;
        }

        /// <summary>
        /// Each access builds a new single-pass enumerator over the current storage, so read the
        /// property again to start a fresh listing.
        /// </summary>
        public IEnumerable<string> SubStorageNames => new StorageEnumerator(_storage);

        public IEnumerable<PropertyInfo> PropertyInfoList => new PropertyEnumerator(_propertyStorage);

        public static StorageProxy Create(byte[] data)
        {
            var length = data.Length;
            // The block is allocated with the exact byte count of the input, and the copy is
            // skipped when locking yields a null pointer.
            IntPtr memory = UnsafeNativeMethods.GlobalAlloc(2, length);
            IntPtr destination = UnsafeNativeMethods.GlobalLock(new HandleRef(null, memory));
            try
            {
                if (destination != IntPtr.Zero)
                    Marshal.Copy(data, 0, destination, length);
            }
            finally
            {
                // Unlocked in finally so the lock count is balanced before the handle is wrapped,
                // even if the copy throws.
                UnsafeNativeMethods.GlobalUnlock(new HandleRef(null, memory));
            }
            ILockBytes lockBytes = null;
            try
            {
                // CreateILockBytesOnHGlobal is told to free the memory when the lock bytes are
                // released, so after success the block's lifetime follows the COM objects rather
                // than this method.
                lockBytes = UnsafeNativeMethods.CreateILockBytesOnHGlobal(new HandleRef(null, memory), true);
                return new StorageProxy(UnsafeNativeMethods.StgOpenStorageOnILockBytes(lockBytes, null, AccessMode, 0, 0));
            }
            catch
            {
                // If wrapping throws, the block is freed here; if opening throws, releasing the
                // lock bytes frees it. The exception is passed on to the caller.
                if (lockBytes != null)
                    Marshal.ReleaseComObject(lockBytes);
                else if (memory != IntPtr.Zero)
                    UnsafeNativeMethods.GlobalFree(new HandleRef(null, memory));
                throw;
            }
        }

        public StorageProxy CreateStorage(string name)
        {
            // Opens an existing child storage by name; the child gets its own property set under
            // the same format identifier and must be disposed separately.
            return new StorageProxy(_storage.OpenStorage(name, IntPtr.Zero, AccessMode, IntPtr.Zero, 0));
        }

        public string ReadString(string name, string defaultValue)
        {
            // Each reader addresses one property by its name string, allocated in COM task memory
            // and freed in finally whether or not the read throws.
            var spec = new PROPSPEC[1]{new PROPSPEC()
            {
                propType = 0U,
                union = new PROPSPECunion() { name = Marshal.StringToCoTaskMemUni(name) }
            }};
            var variant = new PROPVARIANT[1];
            try
            {
                // ReadMultiple returns 0 only on success; any other result, including the one
                // reported when the property does not exist, returns defaultValue.
                if (_propertyStorage.ReadMultiple(1U, spec, variant) == 0)
                    return Marshal.PtrToStringAuto(variant[0].union.pszVal);
                return defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
                UnsafeNativeMethods.PropVariantClear(ref variant[0]);
            }
        }

        public int ReadInteger(string name, int defaultValue)
        {
            var spec = new PROPSPEC[1]{new PROPSPEC()
            {
                propType = 0U,
                union = new PROPSPECunion() { name = Marshal.StringToCoTaskMemUni(name) }
            }};
            var variant = new PROPVARIANT[1];
            try
            {
                // Same lookup pattern as ReadString, taking the 32-bit integer member of the
                // variant.
                return _propertyStorage.ReadMultiple(1U, spec, variant) == 0 ? variant[0].union.intVal : defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
            }
        }

        public ulong ReadUnsignedLong(string name, ulong defaultValue)
        {
            var spec = new PROPSPEC[1]{new PROPSPEC()
            {
                propType = 0U,
                union = new PROPSPECunion() { name = Marshal.StringToCoTaskMemUni(name) }
            }};
            var variant = new PROPVARIANT[1];
            try
            {
                // Returns the union's uintVal member widened to ulong.
                if (_propertyStorage.ReadMultiple(1U, spec, variant) == 0)
                    return variant[0].union.uintVal;
                return defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
            }
        }

        public long ReadLargeInteger(string name, long defaultValue)
        {
            var spec = new PROPSPEC[1]{new PROPSPEC()
            {
                propType = 0U,
                union = new PROPSPECunion() { name = Marshal.StringToCoTaskMemUni(name) }
            }};
            var variant = new PROPVARIANT[1];
            try
            {
                if (_propertyStorage.ReadMultiple(1U, spec, variant) == 0)
                    return variant[0].union.hVal;
                return defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
            }
        }

        public bool ReadBool(string name, bool defaultValue)
        {
            var spec = new PROPSPEC[1]{new PROPSPEC()
            {
                propType = 0U,
                union = new PROPSPECunion() { name = Marshal.StringToCoTaskMemUni(name) }
            }};
            var variant = new PROPVARIANT[1];
            try
            {
                // Any nonzero boolVal counts as true, e.g. a VARIANT_BOOL of -1 gives true and 0
                // gives false.
                if (_propertyStorage.ReadMultiple(1U, spec, variant) == 0)
                    return variant[0].union.boolVal != 0;
                return defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
            }
        }

        public double ReadDouble(string name, double defaultValue)
        {
            var spec = new PROPSPEC[1]{new PROPSPEC()
            {
                propType = 0U,
                union = new PROPSPECunion() { name = Marshal.StringToCoTaskMemUni(name) }
            }};
            var variant = new PROPVARIANT[1];
            try
            {
                if (_propertyStorage.ReadMultiple(1U, spec, variant) == 0)
                    return variant[0].union.dblVal;
                return defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
            }
        }

        public Guid ReadGuid(string name, Guid defaultValue)
        {
            var spec = new PROPSPEC[1]
            {
                new PROPSPEC() { propType = 0U, union = new PROPSPECunion(){name = Marshal.StringToCoTaskMemUni(name)}}
            };
            var variant = new PROPVARIANT[1];
            try
            {
                if (_propertyStorage.ReadMultiple(1U, spec, variant) == 0)
                {
                    // Here the variant type is checked: only a VT_CLSID with a non-null pointer is
                    // copied, as a 16-byte Guid read from puuid; anything else returns
                    // defaultValue.
                    if (variant[0].vt != VARTYPE.VT_CLSID || variant[0].union.puuid == IntPtr.Zero)
                        return defaultValue;
                    return Marshal.PtrToStructure<Guid>(variant[0].union.puuid);
                }
                return defaultValue;
            }
            finally
            {
                Marshal.FreeCoTaskMem(spec[0].union.name);
                UnsafeNativeMethods.PropVariantClear(ref variant[0]);
            }
        }

        /// <summary>
        /// Serves as both the enumerable and its own enumerator, so GetEnumerator returns the same
        /// object and one instance supports a single pass.
        /// </summary>
        private sealed class StorageEnumerator : IEnumerable<string>, System.Collections.IEnumerable, IEnumerator<string>, IDisposable, System.Collections.IEnumerator
        {
            System.Runtime.InteropServices.ComTypes.STATSTG _currentStatstg;
            IEnumSTATSTG _enumSTATSTG;

            public StorageEnumerator(IStorage storage)
            {
                // Asks the storage for an element enumerator and resets it so listing starts at
                // the first element.
                storage.EnumElements(0, IntPtr.Zero, 0, out _enumSTATSTG);
                _enumSTATSTG.Reset();
            }

            public IEnumerator<string> GetEnumerator() => this;

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this;

            public void Dispose()
            {
                Dispose(true);
            }

            public bool MoveNext()
            {
                // Fetches one element at a time and skips those whose STATSTG type is not 1, so
                // only those names are yielded; returns false once the native enumerator runs out.
                do
                {
                    _enumSTATSTG.Next(1U, out _currentStatstg, out var pceltFetched);
                    if (pceltFetched == 0U)
                        return false;
                }
                while (_currentStatstg.type != 1);

                return true;
            }

            public void Reset()
            {
                _enumSTATSTG.Reset();
            }

            public string Current => _currentStatstg.pwcsName;

            object System.Collections.IEnumerator.Current => Current;

            /// <summary>
            /// FinalReleaseComObject drops the runtime wrapper of the native enumerator entirely,
            /// and the finally clause nulls the field so repeated Dispose calls, such as the one at
            /// the end of foreach, do nothing.
            /// </summary>
            private void Dispose(bool disposing)
            {
                try
                {
                    if (!disposing || _enumSTATSTG == null)
                        return;
                    Marshal.FinalReleaseComObject(_enumSTATSTG);
                }
                finally
                {
                    _enumSTATSTG = null;
                }
            }
        }

        /// <summary>
        /// Same single-pass, self-enumerating design as StorageEnumerator, walking the entries of
        /// the property set.
        /// </summary>
        private sealed class PropertyEnumerator : IEnumerable<PropertyInfo>, System.Collections.IEnumerable, IEnumerator<PropertyInfo>, IDisposable, System.Collections.IEnumerator
        {
            IEnumSTATPROPSTG _nativeEnumerator;

            public PropertyEnumerator(IPropertyStorage propertyStorage)
            {
                propertyStorage.Enum(out _nativeEnumerator);
                _nativeEnumerator.Reset();
            }

            public IEnumerator<PropertyInfo> GetEnumerator() => this;

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this;

            public void Dispose()
            {
                Dispose(true);
            }

            public bool MoveNext()
            {
                // Each entry becomes a PropertyInfo with its name string and VARTYPE; Current
                // keeps the last entry after enumeration ends.
                _nativeEnumerator.Next(1U, out STATPROPSTG statpropstg, out uint pceltFetched);
                if (pceltFetched == 0U)
                    return false;
                Current = new PropertyInfo()
                {
                    Name = statpropstg.lpwstrName,
                    Type = (VARTYPE)statpropstg.vt
                };
                return true;
            }

            public void Reset()
            {
                _nativeEnumerator.Reset();
            }

            public PropertyInfo Current { get; private set; }

            object System.Collections.IEnumerator.Current => Current;

            private void Dispose(bool disposing)
            {
                try
                {
                    if (!disposing || _nativeEnumerator == null)
                        return;
                    Marshal.FinalReleaseComObject(_nativeEnumerator);
                }
                finally
                {
                    _nativeEnumerator = null;
                }
            }
        }

        /// <summary>
        /// Declarations with PreserveSig = false turn a failing HRESULT into an exception and
        /// return the out value directly; StgOpenPropStg keeps its raw HRESULT so the constructor
        /// can fall back to creating the set.
        /// </summary>
        private static class UnsafeNativeMethods
        {
            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);

            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GlobalLock(HandleRef handle);

            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern bool GlobalUnlock(HandleRef handle);

            [DllImport("ole32.dll", PreserveSig = false)]
            public static extern ILockBytes CreateILockBytesOnHGlobal(HandleRef hGlobal, bool fDeleteOnRelease);

            [DllImport("ole32.dll", PreserveSig = false)]
            public static extern IStorage StgCreateDocfileOnILockBytes(ILockBytes iLockBytes, int grfMode, int reserved);

            [DllImport("ole32.dll", PreserveSig = false)]
            public static extern IStorage StgOpenStorageOnILockBytes(ILockBytes iLockBytes, IStorage pStgPriority, int grfMode, int sndExcluded, int reserved);

            [DllImport("ole32.dll")]
            public static extern int PropVariantClear(ref PROPVARIANT pvar);

            [DllImport("ole32.dll")]
            public static extern int StgOpenPropStg(IStorage storage, ref Guid fmtid, int grfMode, int reserved, out IPropertyStorage propertyStorage);

            [DllImport("ole32.dll", PreserveSig = false)]
            public static extern IPropertyStorage StgCreatePropStg(IStorage storage, ref Guid fmtid, ref Guid pclsid, int grfFlags, int reserved);

            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GlobalFree(HandleRef handle);
        }
    }
}
