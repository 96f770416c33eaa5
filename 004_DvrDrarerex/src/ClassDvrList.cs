/*
 * Holds the recorders of one server in the host object tree and owns the wrapper COM object. The
 * wrapper is created by ProgID in the constructor and released in ObjBeforeDone. OnMsg events from
 * the wrapper are routed by IIDK id to the recorders, and a threading timer calls every recorder's
 * CheckConnection each second. The list also keeps the monitor number, size and position for live,
 * archive and alarm video, plus the client program's path. It supplies the configuration tree and
 * property pages, starts the client on demand, and passes the close calls on to every recorder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using BDvrLib;
using BDvrCnfg;
using BObjCnfg;
using BObjLib;

namespace DvrDrarerex
{
    /// <summary>
    /// List of the recorders of one video server. It owns the server's integration wrapper: messages the
    /// wrapper receives go to the recorder with the same IIDK id, and a timer brings every recorder's
    /// connection in line with its Connected flag once a second. The video windows are the client
    /// program's monitors; their numbers and geometry are kept here.
    /// </summary>
    [Guid("A8D6321B-3532-41F9-B80F-0D71CF63B562")]
    public class ClassDvrList : ClassBDvrListWindowLess, IDvrDrarerexList
    {
        /// <summary>
        /// Open windows of each kind, shared by all cameras: the first window of a kind raises its
        /// monitor, the last one closed deactivates it.
        /// </summary>
        public static int LiveWindowCount;
        public static int AlarmWindowCount;
        public static int ArchiveWindowCount;

        /// <summary>
        /// ProgID the wrapper's COM server DvrDrarerexWrp is registered under.
        /// </summary>
        public const string WrpProgId = "DvrDrarerexWrp.DvrDrarerexWrp";

        /// <summary>
        /// Program of the client part started in the client folder.
        /// </summary>
        public const string ClientName = "Drarerex.exe";

        /// <summary>
        /// Null when COM creation failed. Recorders then find no wrapper, and their connection
        /// attempts end in the failed state.
        /// </summary>
        private DvrDrarerexWrpLib.DvrDrarerexWrp wrp;
        /// <summary>
        /// Due one second after construction and every second after that; it is disposed in
        /// ObjBeforeDone.
        /// </summary>
        private System.Threading.Timer timer;
        /// <summary>
        /// Until ObjLoad reads stored values, live video uses monitor 1, archive 2 and alarm 3,
        /// each 640 by 480 at position 0, 0.
        /// </summary>
        private int liveVideoMonitor = 1;
        private int liveVideoMonitorWidth = 640;
        private int liveVideoMonitorHeight = 480;
        private int liveVideoX;
        private int liveVideoY;
        private int archiveVideoMonitor = 2;
        private int archiveVideoMonitorWidth = 640;
        private int archiveVideoMonitorHeight = 480;
        private int archiveVideoX;
        private int archiveVideoY;
        private int alarmVideoMonitor = 3;
        private int alarmVideoMonitorWidth = 640;
        private int alarmVideoMonitorHeight = 480;
        private int alarmVideoX;
        private int alarmVideoY;
        /// <summary>
        /// Defaults to the host program's folder. FullClientName joins it with ClientName, and
        /// StartClient uses it as the working directory.
        /// </summary>
        private string clientPath = AppDomain.CurrentDomain.BaseDirectory;
        private bool autoStartClientEnabled = true;

        public ClassDvrList()
        {
            Initialize(this);
            try
            {
                // Late-bound creation through the ProgID, so the COM server must be registered. On
                // any failure wrp stays null, the error is logged, and the timer below is still
                // started.
                wrp = (DvrDrarerexWrpLib.DvrDrarerexWrp)Microsoft.VisualBasic.Interaction.CreateObject(WrpProgId);
                wrp.OnMsg += new DvrDrarerexWrpLib._IDvrDrarerexWrp_OnMsgEventHandler(Wrp_OnMsg);
            }
            catch (Exception E)
            {
                wrp = null;
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
            // The callback runs on a thread-pool thread, not the thread that built the list.
            timer = new System.Threading.Timer(TimerTick, null, 1000, 1000);
        }

        /// <summary>
        /// Hands a message of the server to every recorder with that IIDK id.
        /// </summary>
        private void Wrp_OnMsg(string Msg, long IidkId)
        {
            try
            {
                // Every recorder whose id matches receives the message, so two recorders sharing
                // an id both get it.
                BObjUnknownList list = EnumByInterfaceId(typeof(IDvrDrarerex).GUID, false) as BObjUnknownList;
                for (int i = 0; i < list.Count; i++)
                {
                    IDvrDrarerex dvr = list[i] as IDvrDrarerex;
                    if (dvr.IidkId == IidkId)
                        dvr.ReceiveMsg(Msg);
                }
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Skips the tick while another thread holds the list, so a slow connect never piles ticks up.
        /// </summary>
        private void TimerTick(object State)
        {
            // CheckConnection runs while the list's critical section is held, so one recorder's
            // connect keeps the list locked until it returns.
            if (CriticalSection.TryEnter())
            {
                try
                {
                    for (int i = 0; i < List.Count; i++)
                    {
                        // Children that are not ClassDvr are skipped.
                        ClassDvr dvr = List[i] as ClassDvr;
                        if (dvr != null)
                            dvr.CheckConnection();
                    }
                }
                catch (Exception E)
                {
                    DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
                }
                finally
                {
                    CriticalSection.Leave();
                }
            }
        }

        private IEnumerable<IDvrDrarerex> Dvrs
        {
            get
            {
                // The recorders are copied under the lock, and the copy is returned after the lock
                // is left. Callers therefore loop without holding the list's critical section
                // while each recorder takes its own.
                List<IDvrDrarerex> result = new List<IDvrDrarerex>();
                CriticalSection.Enter();
                try
                {
                    for (int i = 0; i < List.Count; i++)
                        if (List[i] is IDvrDrarerex)
                            result.Add(List[i] as IDvrDrarerex);
                }
                finally
                {
                    CriticalSection.Leave();
                }
                return result;
            }
        }

        protected override Guid ObjGetClass()
        {
            return typeof(ClassDvrList).GUID;
        }

        protected override string ObjGetCnfgInfoDefaultName()
        {
            return ClassCatInfo.DvrName;
        }

        protected override void ObjGetCnfgInfoList(List<object> List, object Source)
        {
            // The source decides which child kind the configuration may add: recorders under a
            // list, cameras under a recorder.
            if (Source is IBDvrList)
            {
                List.Add(new ClassBObjCnfgListInfo("Видеорегистратор", typeof(ClassDvr).GUID, 256, true));
            }
            else if (Source is IBDvr)
            {
                List.Add(new ClassBObjCnfgListInfo("Видеокамера", typeof(ClassCamera).GUID, ClassCatInfo.MaxCameras, true));
            }
        }

        protected override void ObjGetCnfgInfoPropertyPageList(List<object> List, object Source)
        {
            // The checks run in order and the first match wins, so a source implementing several
            // of these interfaces gets only the first matching set of pages.
            if (Source is IBObjGroup)
            {
                List.Add(new FormBDvrListPP());
            }
            else if (Source is IBDvr)
            {
                List.Add(new FormDvrPP());
                List.Add(new FormBDvrCameraListPP());
            }
            else if (Source is IBDvrCamera)
            {
                List.Add(new FormBDvrCameraPP());
            }
        }

        /// <summary>
        /// Stops the timer and closes the panel before the recorders go, then lets the wrapper go.
        /// </summary>
        protected override void ObjBeforeDone()
        {
            base.ObjBeforeDone();
            if (timer != null)
            {
                // Disposing stops ticks that have not yet started, so the timer does not reconnect
                // recorders after the loop below disconnects them.
                timer.Dispose();
                timer = null;
            }
            FormClosePanel.Done();
            // Recorders are disconnected while the wrapper is still held, since Disconnect reaches
            // the wrapper through this list.
            foreach (IDvrDrarerex dvr in Dvrs)
                (dvr as ClassDvr).Disconnect();
            if (wrp != null)
            {
                // The handler is removed before the object is released, so the event sink is
                // unadvised while the COM object is still alive.
                wrp.OnMsg -= new DvrDrarerexWrpLib._IDvrDrarerexWrp_OnMsgEventHandler(Wrp_OnMsg);
                // ReleaseComObject throws for an object that is not a COM object, hence the check.
                if (Marshal.IsComObject(wrp))
                    Marshal.ReleaseComObject(wrp);
                wrp = null;
            }
        }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            // A missing key keeps the field's current value. The key names must match those
            // written in ObjSave.
            liveVideoMonitor = pStorage.ReadInt("LiveVideoMonitor", liveVideoMonitor);
            liveVideoMonitorWidth = pStorage.ReadInt("LiveVideoMonitorWidth", liveVideoMonitorWidth);
            liveVideoMonitorHeight = pStorage.ReadInt("LiveVideoMonitorHeight", liveVideoMonitorHeight);
            liveVideoX = pStorage.ReadInt("LiveVideoX", liveVideoX);
            liveVideoY = pStorage.ReadInt("LiveVideoY", liveVideoY);
            archiveVideoMonitor = pStorage.ReadInt("ArchiveVideoMonitor", archiveVideoMonitor);
            archiveVideoMonitorWidth = pStorage.ReadInt("ArchiveVideoMonitorWidth", archiveVideoMonitorWidth);
            archiveVideoMonitorHeight = pStorage.ReadInt("ArchiveVideoMonitorHeight", archiveVideoMonitorHeight);
            archiveVideoX = pStorage.ReadInt("ArchiveVideoX", archiveVideoX);
            archiveVideoY = pStorage.ReadInt("ArchiveVideoY", archiveVideoY);
            alarmVideoMonitor = pStorage.ReadInt("AlarmVideoMonitor", alarmVideoMonitor);
            alarmVideoMonitorWidth = pStorage.ReadInt("AlarmVideoMonitorWidth", alarmVideoMonitorWidth);
            alarmVideoMonitorHeight = pStorage.ReadInt("AlarmVideoMonitorHeight", alarmVideoMonitorHeight);
            alarmVideoX = pStorage.ReadInt("AlarmVideoX", alarmVideoX);
            alarmVideoY = pStorage.ReadInt("AlarmVideoY", alarmVideoY);
            clientPath = pStorage.ReadStr("ClientPath", clientPath);
            autoStartClientEnabled = pStorage.ReadBool("AutoStartClientEnabled", autoStartClientEnabled);
        }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            // Written under the same keys ObjLoad reads; a renamed key means the stored value is
            // not found on the next load.
            pStorage.WriteInt("LiveVideoMonitor", liveVideoMonitor);
            pStorage.WriteInt("LiveVideoMonitorWidth", liveVideoMonitorWidth);
            pStorage.WriteInt("LiveVideoMonitorHeight", liveVideoMonitorHeight);
            pStorage.WriteInt("LiveVideoX", liveVideoX);
            pStorage.WriteInt("LiveVideoY", liveVideoY);
            pStorage.WriteInt("ArchiveVideoMonitor", archiveVideoMonitor);
            pStorage.WriteInt("ArchiveVideoMonitorWidth", archiveVideoMonitorWidth);
            pStorage.WriteInt("ArchiveVideoMonitorHeight", archiveVideoMonitorHeight);
            pStorage.WriteInt("ArchiveVideoX", archiveVideoX);
            pStorage.WriteInt("ArchiveVideoY", archiveVideoY);
            pStorage.WriteInt("AlarmVideoMonitor", alarmVideoMonitor);
            pStorage.WriteInt("AlarmVideoMonitorWidth", alarmVideoMonitorWidth);
            pStorage.WriteInt("AlarmVideoMonitorHeight", alarmVideoMonitorHeight);
            pStorage.WriteInt("AlarmVideoX", alarmVideoX);
            pStorage.WriteInt("AlarmVideoY", alarmVideoY);
            pStorage.WriteStr("ClientPath", clientPath);
            pStorage.WriteBool("AutoStartClientEnabled", autoStartClientEnabled);
        }

        /// <summary>
        /// Closes every window of every kind and the close panel.
        /// </summary>
        protected override void DvrListWindowLessCloseAll()
        {
            // Live, alarm and archive windows are closed in that order before the close panel
            // goes.
            CloseLive();
            CloseAlarm();
            CloseArchive();
            FormClosePanel.Done();
        }

        #region IDvrDrarerexList Members

        public DvrDrarerexWrpLib.IDvrDrarerexWrp Wrp
        {
            get { return wrp; }
        }

        /// <summary>
        /// The setters store any value without a range check.
        /// </summary>
        public int LiveVideoMonitor { get { return liveVideoMonitor; } set { liveVideoMonitor = value; } }
        public int LiveVideoMonitorWidth { get { return liveVideoMonitorWidth; } set { liveVideoMonitorWidth = value; } }
        public int LiveVideoMonitorHeight { get { return liveVideoMonitorHeight; } set { liveVideoMonitorHeight = value; } }
        public int LiveVideoX { get { return liveVideoX; } set { liveVideoX = value; } }
        public int LiveVideoY { get { return liveVideoY; } set { liveVideoY = value; } }
        public int ArchiveVideoMonitor { get { return archiveVideoMonitor; } set { archiveVideoMonitor = value; } }
        public int ArchiveVideoMonitorWidth { get { return archiveVideoMonitorWidth; } set { archiveVideoMonitorWidth = value; } }
        public int ArchiveVideoMonitorHeight { get { return archiveVideoMonitorHeight; } set { archiveVideoMonitorHeight = value; } }
        public int ArchiveVideoX { get { return archiveVideoX; } set { archiveVideoX = value; } }
        public int ArchiveVideoY { get { return archiveVideoY; } set { archiveVideoY = value; } }
        public int AlarmVideoMonitor { get { return alarmVideoMonitor; } set { alarmVideoMonitor = value; } }
        public int AlarmVideoMonitorWidth { get { return alarmVideoMonitorWidth; } set { alarmVideoMonitorWidth = value; } }
        public int AlarmVideoMonitorHeight { get { return alarmVideoMonitorHeight; } set { alarmVideoMonitorHeight = value; } }
        public int AlarmVideoX { get { return alarmVideoX; } set { alarmVideoX = value; } }
        public int AlarmVideoY { get { return alarmVideoY; } set { alarmVideoY = value; } }

        public string ClientPath
        {
            get { return clientPath; }
        }

        public string FullClientName
        {
            // For example, a clientPath of C:\Client gives C:\Client\Drarerex.exe.
            get { return Path.Combine(clientPath, ClientName); }
        }

        public bool AutoStartClientEnabled
        {
            get { return autoStartClientEnabled; }
            set { autoStartClientEnabled = value; }
        }

        /// <summary>
        /// True when the client may be used: it already runs, it was started now (Started), or
        /// automatic start is off and the operator runs it. False when it has to be started and can't be.
        /// </summary>
        public bool StartClient(out bool Started)
        {
            // Assigned first because the out parameter must be set on every return path, including
            // the exception path.
            Started = false;
            if (!autoStartClientEnabled)
                return true;
            try
            {
                // The lookup is by file name without extension, so any running instance counts,
                // wherever it was started from.
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ClientName)).Length > 0)
                    return true;
                // A missing program file falls through to false without a log entry.
                if (File.Exists(FullClientName))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(FullClientName);
                    // The client starts in its own folder rather than the host's current
                    // directory.
                    startInfo.WorkingDirectory = clientPath;
                    Process.Start(startInfo);
                    Started = true;
                    return true;
                }
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, EventLogEntryType.Error);
            }
            return false;
        }

        public void CloseLive()
        {
            // Works on the copied recorder list, so the list's critical section is not held during
            // each close.
            foreach (IDvrDrarerex dvr in Dvrs)
                dvr.CloseLive();
        }

        public void CloseAlarm()
        {
            foreach (IDvrDrarerex dvr in Dvrs)
                dvr.CloseAlarm();
        }

        public void CloseArchive()
        {
            foreach (IDvrDrarerex dvr in Dvrs)
                dvr.CloseArchive();
        }

        #endregion
    }
}
