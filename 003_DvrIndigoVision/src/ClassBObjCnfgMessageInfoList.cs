/*
 * Extends the base DVR message list with three device messages of its own, kept in a static list
 * built by the first instance. Items are indexed with the base entries first and the extra ones
 * after them. GetItemFor hands DVR and camera states to the base list and maps each alarm server
 * state to a fixed base entry.
 */
using System;
using System.Collections.Generic;
using BObjLib;
using BDeviceLib;
using BDvrLib;
using BDeviceCnfg;
using BDvrCnfg;

namespace DvrIndigoVision
{
    public class ClassBObjCnfgMessageInfoList : IBObjCnfgMessageInfoList
    {
        #region Data

        /// <summary>
        /// Static and filled only when still null, so all instances share the same three entries.
        /// </summary>
        private static List<object> list;
        private BDvrCnfg.ClassBObjCnfgMessageInfoList classBObjCnfgMessageInfoList;
        
        #endregion

        #region Methods

        public ClassBObjCnfgMessageInfoList()
        {
            classBObjCnfgMessageInfoList = new BDvrCnfg.ClassBObjCnfgMessageInfoList();

            if (list == null)
            {
                list = new List<object>();
                list.Add(new BDeviceCnfg.ClassBObjCnfgMessageInfo(
                    BDeviceType.BDevice, 19,
                    BDeviceMessageType.DeviceFallout, "Объектив закрыт!",
                    BDeviceState.MajorXxx, BDevicePriority.DevicePriority06));
                list.Add(new BDeviceCnfg.ClassBObjCnfgMessageInfo(
                    BDeviceType.BDevice, 20,
                    BDeviceMessageType.Information, "Двоичный вход замкнут.",
                    BDeviceState.Normal, BDevicePriority.DevicePriority01));
                list.Add(new BDeviceCnfg.ClassBObjCnfgMessageInfo(
                    BDeviceType.BDevice, 21,
                    BDeviceMessageType.Information, "Двоичный вход разомкнут.",
                    BDeviceState.Normal, BDevicePriority.DevicePriority01));
            }
        }

        #endregion

        #region Реализация интерфейса IBObjCnfgMessageInfoList

        int IBObjCnfgMessageInfoList.Count
        {
            get
            {
                // Base entries come first and these three follow, so a base of 6 entries gives a
                // Count of 9.
                return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).Count + list.Count;
            }
        }

        IBObjCnfgMessageInfo IBObjCnfgMessageInfoList.get_Items(int Index)
        {
            if (Index < (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).Count)
            {
                return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(Index);
            }
            // For example, with 6 base entries, index 7 returns list[1]. An index of Count or more
            // falls outside list.
            return list[Index - (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).Count] as IBObjCnfgMessageInfo;
        }

        /// <summary>
        /// Returns null for any source other than the three classes tested.
        /// </summary>
        IBObjCnfgMessageInfo IBObjCnfgMessageInfoList.GetItemFor(object Source, object Data)
        {
            if (Source is ClassDvr)
            {
                return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).GetItemFor(Source, Data);
            }
            else if (Source is ClassCamera)
            {
                return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).GetItemFor(Source, Data);
            }
            else if (Source is ClassAlarmServer)
            {
                // Data is unboxed as BDvrState, which is the value the alarm server's State setter
                // passes. Each state maps to a fixed index in the base list, and an unknown value
                // yields null.
                switch ((BDvrState)Data)
                {
                    case BDvrState.Connected:
                        return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(2);
                    case BDvrState.Disabled:
                        return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(0);
                    case BDvrState.Disconnected:
                        return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(5);
                    case BDvrState.Failed:
                        return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(3);
                    case BDvrState.Get:
                        return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(1);
                    case BDvrState.Reconnect:
                        return (classBObjCnfgMessageInfoList as IBObjCnfgMessageInfoList).get_Items(4);
                    default:
                        return null;
                }
            }
            return null;
        }

        #endregion
    }
}
