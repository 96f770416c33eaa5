/*
 * Supplies the configuration tree images for the IndigoVision objects, extending the base DVR
 * image list. Three images are added once under the IDvrIndigoVision id, and GetIndexFor picks an
 * image by adding a state offset to the first entry whose id matches the object's ImageIid.
 */
using System;
using BObjLib;
using BDeviceCnfg;
using BDvrCnfg;
using BDvrLib;
using DvrIndigoVision.Properties;

namespace DvrIndigoVision
{
    public class ClassBObjCnfgImageList : BDvrCnfg.ClassBObjCnfgImageList
    {
        #region Data

        /// <summary>
        /// Static, so only the first instance constructed adds the images; later instances skip the
        /// adds.
        /// </summary>
        static bool added;

        #endregion

        public ClassBObjCnfgImageList()
        {
            if (!added)
            {
                added = true;

                // The order sets the offsets: disconnected at 0, connected at 1 and failed at 2.
                Add(typeof(IDvrIndigoVision).GUID, Resources.DvrIndigoVisionDisconnected);
                Add(typeof(IDvrIndigoVision).GUID, Resources.DvrIndigoVisionConnected);
                Add(typeof(IDvrIndigoVision).GUID, Resources.DvrIndigoVisionFailed);
            }
        }

        /// <summary>
        /// Returns -1 when no entry has the object's ImageIid. For example, if the first match is
        /// at 5, a connected DVR gets 6 and a failed one gets 7. The type tests run in order, so an
        /// object that is both IBDvr and IBDvrLive is treated as IBDvr. Live sources use offsets up
        /// to 3, so their id needs four consecutive entries.
        /// </summary>
        public override int GetIndexFor(object Source)
        {
            int index = -1;

            Guid iid = (Source as IBObjCnfgInfo).ImageIid;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Iid == iid)
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                if (Source is IBDvr)
                {
                    switch ((Source as IBDvr).State)
                    {
                    case BDvrState.Disabled:
                    case BDvrState.Disconnected:
                        break;
                    case BDvrState.Connected:
                        return index + 1;
                    case BDvrState.Failed:
                    default:
                        return index + 2;
                    }
                }
                else if (Source is IBDvrLive)
                {
                    switch ((Source as IBDvrLive).State)
                    {
                    case BDvrLiveState.Closed:
                    case BDvrLiveState.DetectionOff:
                        break;
                    case BDvrLiveState.Alarm:
                        return index + 1;
                    case BDvrLiveState.DetectionOn:
                    case BDvrLiveState.Normal:
                        return index + 2;
                    default:
                        return index + 3;
                    }
                }
                else if (Source is IDvrIndigoVisionAlarmServer)
                {
                    switch ((Source as IDvrIndigoVisionAlarmServer).State)
                    {
                    case BDvrState.Disabled:
                    case BDvrState.Disconnected:
                        break;
                    case BDvrState.Connected:
                        return index + 1;
                    case BDvrState.Failed:
                    default:
                        return index + 2;
                    }
                }
            }
            return index;
        }
    }
}
