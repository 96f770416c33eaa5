/*
 * Builds the property pages shown for a selected object, with the set chosen by the source type in
 * Init. A DVR gets four pages, a camera one and an alarm server one.
 */
using System;
using System.Collections.Generic;
using BObjLib;
using BDvrLib;
using BDvrCnfg;
using BDeviceCnfg;
using DvrIndigoVision.Properties;

namespace DvrIndigoVision
{
    public class ClassBObjCnfgPropertyPageList : IBObjCnfgPropertyPageList
    {
        #region Data

        private List<object> list;

        #endregion

        #region Methods

        public ClassBObjCnfgPropertyPageList()
        {
            list = new List<object>();
        }

        /// <summary>
        /// Each call clears the previous pages first. A source matching none of the tested types
        /// leaves the list empty, so Count is 0.
        /// </summary>
        public void Init(object Source)
        {
            list.Clear();

            if (Source is IBDvr)
            {
                list.Add(new FormDvrPP());
                list.Add(new FormAlarmServerListPP());
                list.Add(new FormCameraListPP());
                list.Add(new FormGuiPP());
            }
            else if (Source is IBDvrCamera)
            {
                list.Add(new FormCameraPP());
            }
            else if (Source is IDvrIndigoVisionAlarmServer)
            {
                list.Add(new FormAlarmServerPP());
            }
        }

        #endregion

        #region Реализация интерфейса IBObjCnfgPropertyPageList

        int IBObjCnfgPropertyPageList.Count
        {
            get
            {
                return list.Count;
            }
        }

        IBObjCnfgPropertyPage IBObjCnfgPropertyPageList.get_Items(int Index)
        {
            return list[Index] as IBObjCnfgPropertyPage;
        }

        #endregion
    }
}
