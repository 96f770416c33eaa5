/*
 * Adds the camera and alarm server child types to the creatable list, after the base entries, but
 * only when the source is a DVR.
 */
using System.Collections.Generic;
using BObjLib;
using BObjCnfg;

namespace DvrIndigoVision
{
    public class ClassBObjCnfgList : BObjCnfg.ClassBObjCnfgList
    {
        public override void Init(object Source)
        {
            base.Init(Source);

            if (Source is BDvrLib.IBDvr)
            {
                List.Add(new ClassBObjCnfgListInfo("Видеокамера", typeof(ClassCamera).GUID, 0, false));
                List.Add(new ClassBObjCnfgListInfo("Сервер тревог", typeof(ClassAlarmServer).GUID, 16, false));
            }
        }
    }
}
