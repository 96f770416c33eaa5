/*
 * Describes the driver category to the host: its display name, the list class whose GUID
 * identifies the driver, and a fixed data value.
 */
using System;
using System.Runtime.InteropServices;
using BObjLib;
using BDvrLib;
using BDvrCnfg;
using BObjCnfg;

namespace DvrDrarerex
{
    [
        Guid("2D27EE6E-B47C-4297-8CD2-E1EDEE7E6841")
    ]
    public class ClassCatInfo : ClassBDvrCatInfo
    {
        public static string DvrName = "Интеллект";
        public static int MaxCameras = 1024;

        protected override string GetCatInfoDvrName()
        {
            return DvrName;
        }

        protected override System.Guid GetCatInfoDvrClassId()
        {
            // The host receives ClassDvrList's GUID, not this class's own.
            return (typeof(ClassDvrList)).GUID;
        }

        protected override int GetCatInfoData()
        {
            return 6;
        }
    }
}
