/*
 * Stands for one recorder in the host object tree and drives its link through the parent list's
 * wrapper, addressed by its IIDK id. The list's once-a-second timer calls CheckConnection, which
 * calls Connect or Disconnect; these set the recorder state to connected, failed or disabled.
 * Server messages come in through ReceiveMsg. A camera message naming a new input adds that input
 * to reportedInputs and rebuilds the available cameras before its event is mapped onto that
 * camera's live state. The Close methods walk the child cameras under the recorder's critical
 * section.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using BDvrLib;
using BDvrCnfg;
using BObjCnfg;
using BObjLib;

namespace DvrDrarerex
{
    /// <summary>
    /// One recorder of the video server, reached through the list's wrapper under its own IIDK id.
    /// Reactions and messages go out under that id; the list hands back the server's messages for it.
    /// </summary>
    [Guid("1A33852D-E0A9-4158-B624-316FE884395A")]
    public class ClassDvr : ClassBDvr, IDvrDrarerex
    {
        /// <summary>
        /// Port the server takes integration connections on.
        /// </summary>
        public const int Port = 900;

        /// <summary>
        /// Saved and loaded under the IidkId key. The wrapper keys connections and sends by it, and
        /// the list routes incoming messages by comparing it. The constructor sets it to 1.
        /// </summary>
        private long iidkId;
        /// <summary>
        /// Inputs seen in camera messages. Because it is a set, each input is kept once, and
        /// DvrInitCameras offers them in ascending order. Every read and write locks on the set
        /// itself.
        /// </summary>
        private readonly SortedSet<int> reportedInputs = new SortedSet<int>();

        public ClassDvr()
        {
            Initialize(this);
            // Connect passes this host name together with Port to the wrapper.
            Dvr.HostName = "localhost";
            iidkId = 1;
        }

        /// <summary>
        /// Null when the recorder has no object, the object has no parent, or the parent does not
        /// implement the list interface.
        /// </summary>
        private IDvrDrarerexList DvrList
        {
            get
            {
                if (Obj == null || Obj.Parent == null)
                    return null;
                return Obj.Parent as IDvrDrarerexList;
            }
        }

        /// <summary>
        /// Read through the parent on every access rather than cached. It therefore follows the
        /// list's current wrapper, which is null if creation failed or after teardown.
        /// </summary>
        private DvrDrarerexWrpLib.IDvrDrarerexWrp Wrp
        {
            get
            {
                if (DvrList == null)
                    return null;
                return DvrList.Wrp;
            }
        }

        /// <summary>
        /// Connects while Connected is set and the link is not up, disconnects while it is cleared;
        /// the list calls it once a second.
        /// </summary>
        public void CheckConnection()
        {
            if (Dvr.Connected)
            {
                // Reconnects when the state is not connected, when there is no wrapper, or when
                // the wrapper reports this id as down. With no wrapper, Connect fails and the next
                // tick tries again.
                if (Dvr.State != BDvrState.dsConnected || Wrp == null || !Wrp.IsConnected(iidkId))
                    Connect();
            }
            else if (Dvr.State != BDvrState.dsDisabled)
            {
                // Runs only while the state is not yet disabled, so clearing the flag disconnects
                // once rather than on every tick.
                Disconnect();
            }
        }

        /// <summary>
        /// A failed attempt leaves the recorder failed; the next check tries again.
        /// </summary>
        public bool Connect()
        {
            try
            {
                // Both a false return and an exception fall through to the failed state below.
                if (Wrp != null && Wrp.Connect(Dvr.HostName, Port, iidkId))
                {
                    Dvr.State = BDvrState.dsConnected;
                    return true;
                }
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
            Dvr.State = BDvrState.dsFailed;
            return false;
        }

        public void Disconnect()
        {
            try
            {
                if (Wrp != null)
                    Wrp.Disconnect(iidkId);
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
            // Set even when the wrapper call threw, so CheckConnection sees disabled and does not
            // call Disconnect again.
            Dvr.State = BDvrState.dsDisabled;
        }

        /// <summary>
        /// Offers a camera for every input the server has named in its camera messages.
        /// </summary>
        protected override void DvrInitCameras()
        {
            // The clear and the refill happen under the camera list's own critical section, so no
            // reader sees the list half built.
            IBObjCriticalSection cs = Dvr.AvailableCameras as IBObjCriticalSection;
            cs.Enter();
            try
            {
                Dvr.AvailableCameras.Clear();
                // Each camera name is a fixed prefix followed by the input number; for example,
                // input 5 gives a name ending in " 5".
                lock (reportedInputs)
                    foreach (int input in reportedInputs)
                        Dvr.AvailableCameras.Add(new ClassCamera { Name = "Видеокамера " + input, Input = input });
            }
            finally
            {
                cs.Leave();
            }
            // Called after the camera list's critical section has been left.
            base.DvrInitCameras();
        }

        protected override Guid ObjGetClass()
        {
            return typeof(ClassDvr).GUID;
        }

        protected override bool ObjGetCnfgInfoMultiSelectEnabled()
        {
            return true;
        }

        protected override void ObjBeforeDone()
        {
            Disconnect();
        }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            // Stored as text. ObjLoad parses it back and keeps the current id when the text is not
            // a valid long.
            pStorage.WriteStr("IidkId", iidkId.ToString());
        }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            long value;
            if (long.TryParse(pStorage.ReadStr("IidkId", iidkId.ToString()), out value))
                iidkId = value;
        }

        private void ForEachCamera(Action<ClassCamera> Action)
        {
            // The action runs while the recorder's critical section is held, and only children of
            // type ClassCamera are passed to it.
            CriticalSection.Enter();
            try
            {
                for (int i = 0; i < List.Count; i++)
                    if (List[i] is ClassCamera)
                        Action(List[i] as ClassCamera);
            }
            finally
            {
                CriticalSection.Leave();
            }
        }

        #region IDvrDrarerex Members

        public long IidkId
        {
            get { return iidkId; }
            set { iidkId = value; }
        }

        /// <summary>
        /// Camera events of the server ("CAM|&lt;input&gt;|&lt;event&gt;|..."): motion starts and stops the
        /// alarm state, a detached camera is failed and an attached one normal; an input named for the first time
        /// joins the available cameras. Other messages are ignored.
        /// </summary>
        public void ReceiveMsg(string Msg)
        {
            try
            {
                // For example, "CAM|5|MD_START" splits into CAM, 5 and MD_START. A null Msg
                // becomes "", which gives one part and returns.
                string[] parts = (Msg ?? "").Split('|');
                int input;
                if (parts.Length < 3 || parts[0] != "CAM" || !int.TryParse(parts[1], out input))
                    return;
                bool reported;
                // Add returns true only the first time an input appears, so the camera list is
                // rebuilt once per new input, outside the set's lock.
                lock (reportedInputs)
                    reported = reportedInputs.Add(input);
                if (reported)
                    DvrInitCameras();
                // The event is dropped when no camera comes back for the input as IBDvrLive.
                IBDvrLive live = GetCamera(input, false) as IBDvrLive;
                if (live == null)
                    return;
                // Unknown event words leave the camera state unchanged, although the input was
                // still recorded above.
                switch (parts[2])
                {
                    case "MD_START":
                        live.SetState(BDvrLiveState.Alarm, DateTime.Now);
                        break;
                    case "MD_STOP":
                    case "ATTACH":
                        live.SetState(BDvrLiveState.Normal, DateTime.Now);
                        break;
                    case "DETACH":
                        live.SetState(BDvrLiveState.Failed, DateTime.Now);
                        break;
                }
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Closes the live windows, not the alarm ones (those still counting down).
        /// </summary>
        public void CloseLive()
        {
            ForEachCamera(camera =>
            {
                // A nonzero TimeOpenLive marks an open live window. A nonzero AutoCloseTimeCount
                // marks it as alarm video, which CloseAlarm handles instead.
                if (camera.TimeOpenLive != 0 && camera.AutoCloseTimeCount == 0)
                    (camera as IBDvrCamera).CloseLive();
            });
        }

        public void CloseAlarm()
        {
            ForEachCamera(camera =>
            {
                // A camera counts as showing alarm video while its countdown is above zero.
                if (camera.AutoCloseTimeCount > 0)
                    camera.CloseAlarmVideo();
            });
        }

        public void CloseArchive()
        {
            ForEachCamera(camera =>
            {
                // A nonzero TimeOpenArchive marks an open archive window.
                if (camera.TimeOpenArchive != 0)
                    (camera as IBDvrCamera).CloseArchive();
            });
        }

        public bool SendReactToCore(string Reaction)
        {
            try
            {
                // Returns false when there is no wrapper; an exception is logged and also gives
                // false.
                return Wrp != null && Wrp.SendReactToCore(iidkId, Reaction);
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
            return false;
        }

        public bool SendMsg(string Msg)
        {
            try
            {
                // Sends under this recorder's id and follows the same false-on-failure rule as
                // SendReactToCore.
                return Wrp != null && Wrp.SendMsg(iidkId, Msg);
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
            return false;
        }

        #endregion
    }
}
