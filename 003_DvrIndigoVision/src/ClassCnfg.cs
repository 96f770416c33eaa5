/*
 * Registers the IndigoVision DVR in the IBDvr catalog when the assembly is registered with COM,
 * and removes it on unregistration. It reports the display name, the class to create (ClassDvr), a
 * data value and at most one item.
 */
using System;
using System.Runtime.InteropServices;
using BObjLib;

namespace DvrIndigoVision
{
    [Guid("CC4A7704-B5B6-489d-AE58-E7FE42F7521A")]
    public class ClassCnfg : IBObjCnfgCatInfo
    {
        public string Name
        {
            get
            {
                return "IndigoVision";
            }
        }

        public Guid ClassId
        {
            get
            {
                return typeof(ClassDvr).GUID;
            }
        }

        public object Data
        {
            get
            {
                return 9;
            }
        }

        public int MaxItems
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Called by COM registration. It adds this class to the catalog under the IBDvr id;
        /// OnUnRegister calls the same method with false to remove it.
        /// </summary>
        [ComRegisterFunction]
        public static void OnRegister(Type t)
        {
            BObjUtilsClass objUtils = new BObjUtilsClass();
            Guid iid = typeof(BDvrLib.IBDvr).GUID;
            Guid clsid = typeof(ClassCnfg).GUID;
            objUtils.CatalogRegister(iid, clsid, true);
        }

        [ComUnregisterFunction]
        public static void OnUnRegister(Type t)
        {
            BObjUtilsClass objUtils = new BObjUtilsClass();
            Guid iid = typeof(BDvrLib.IBDvr).GUID;
            Guid clsid = typeof(ClassCnfg).GUID;
            objUtils.CatalogRegister(iid, clsid, false);
        }
    }
}
