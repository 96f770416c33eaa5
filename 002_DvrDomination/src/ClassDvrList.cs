/*
 * Keeps a list of Domination DVRs in step with a control thread and its form. Events from the
 * thread (server state, camera alarms, day lists, play mode and timer ticks) are mapped onto the
 * list's DVR and camera objects. These are found by host and port under CriticalSection, which
 * TimerTick also takes to connect or disconnect each DVR by its Connected flag. The IBDvrArchive
 * members keep values in an aggregated archive object and drive the thread's play controller.
 * Credentials, window settings and the ClassGui state are loaded and saved together. Teardown
 * detaches the thread in ObjBeforeDone before ObjDone releases the archive and Gui.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using BDvrLib;
using BDvrCnfg;
using BObjCnfg;
using BObjLib;

namespace DvrDomination
{
    /// <summary>
    /// ObjGetClass returns the GUID from this attribute, so it is the identity under which the list
    /// class is reported to the object framework.
    /// </summary>
    [Guid("F6727591-A24B-4b7e-AE47-F0F878962523")]
    public class ClassDvrList : ClassBDvrListWindowLess, IBDvrArchive, IDvrDominationList, IBObjCnfg
    {
        /// <summary>
        /// Aggregated archive object with this list as its outer object; the IBDvrArchive members
        /// below read and write its Value, and ObjDone disposes it.
        /// </summary>
        ClassBObjAggregate<IBDvrArchive> Archive;
        /// <summary>
        /// Built in the constructor with this list; it takes the window commands and is shut down
        /// with Done in ObjDone.
        /// </summary>
        IDvrDominationGui Gui;
        /// <summary>
        /// Owns the control form and play controller and raises the events handled here; it is set
        /// to null in ObjBeforeDone, after which DominationControl and FormDominationControl return
        /// null.
        /// </summary>
        ClassDominationControlThread formDominationControlThread;
        public ClassDvrList()
        {
            Initialize(this, Properties.Resources.DvrList);
            // The aggregate starts at the current local time until a caller sets
            // IBDvrArchive.DateTime.
            Archive = new ClassBObjAggregate<IBDvrArchive>(typeof(BDvrArchiveClass).GUID, this);
            Archive.Value.DateTime = DateTime.Now;
            Gui = new ClassGui(this);
            // Credentials default to guest until ObjLoad reads them from storage.
            userName = "guest";
            password = "guest";
            // The thread is built after Gui because it takes Gui as an argument. ObjBeforeDone
            // removes the same five handlers with freshly built delegates, which C# delegate
            // equality matches to these.
            formDominationControlThread = new ClassDominationControlThread(this, Gui);
            formDominationControlThread.ServerStateChanged += new Domination.ServerStateChangedHandler(
                ServerStateChanged);
            formDominationControlThread.CamAlarm += new Domination.CamAlarmHandler(
                CamAlarm);
            formDominationControlThread.DaysListRecieved += new Domination.DaysListRecievedHandler(
                DaysListRecieved);
            formDominationControlThread.PlayModeChaged += new Domination.PlayModeChagedHandler(
                PlayModeChaged);
            formDominationControlThread.TimerTick += new ClassDominationControlThread.TimerTickHandler(
                TimerTick);
        }
        /// <summary>
        /// Returns the first entry whose HostName equals Host.ip and whose IDvrDomination.Port
        /// equals Host.port, or null when none matches. The search holds CriticalSection, and
        /// returning inside try still leaves it through finally.
        /// </summary>
        private IBDvr GetDvr(Domination.HOST Host)
        {
            CriticalSection.Enter();
            try
            {
                for (int i = 0; i < List.Count; i++)
                {
                    IBDvr Dvr = List[i] as IBDvr;
                    if (Dvr.HostName == Host.ip && (Dvr as IDvrDomination).Port == Host.port)
                    {
                        return Dvr;
                    }
                }
            }
            finally
            {
                CriticalSection.Leave();
            }
            return null;
        }
        /// <summary>
        /// Runs on each timer tick of the control thread and reconciles every IBDvr with its
        /// Connected flag. TryEnter makes a tick skip its work when another caller holds
        /// CriticalSection, instead of waiting.
        /// </summary>
        void TimerTick()
        {
            if (List != null)
            {
                if (CriticalSection.TryEnter())
                {
                    try
                    {
                        bool connexted = false;
                        // The count is read once, inside the critical section.
                        int count = List.Count;
                        IBDvr Dvr = null;
                        for (int i = 0; i < count; i++)
                        {
                            if (List[i] is IBDvr)
                            {
                                Dvr = (IBDvr)List[i];
                                connexted = Dvr.Connected;
                                // A DVR marked Connected in any state but PROC has the control
                                // thread started again and Connect called, and Connect's result
                                // replaces the flag. For example, Connected with state OFFLINE
                                // gives Start and Connect; if Connect returns false, the next test
                                // disconnects it.
                                if (connexted && BDvrState.BDvrState_PROC != Dvr.State)
                                {
                                    formDominationControlThread.Start();//GUI may be closed
                                    connexted = (Dvr as IDvrDomination).Connect();
                                }
                                // A DVR that is not marked Connected, or whose Connect just
                                // failed, is disconnected unless its state is already DISCONNECT,
                                // so an idle DVR is not disconnected again on every tick.
                                if (!connexted && BDvrState.BDvrState_DISCONNECT != Dvr.State)
                                {
                                    (Dvr as IDvrDomination).Disconnect(true);
                                }
                            }
                        }
                    }
                    finally
                    {
                        CriticalSection.Leave();
                    }
                }
            }
        }
        /// <summary>
        /// Maps a server action from the control thread onto the matching DVR's state. Servers not
        /// in the list are ignored, and any exception goes to the event log instead of back to the
        /// raiser of the event.
        /// </summary>
        private void ServerStateChanged(Domination.ServerState server, Domination.ServerAction action)
        {
            try
            {
                IBDvr Dvr = GetDvr(server.Server);
                if (Dvr != null)
                {
                    IDvrDomination DvrDomination = Dvr as IDvrDomination;

                    switch (action)
                    {
                        case Domination.ServerAction.ConnectionStart:
                            // PROC marks a connection in progress; ConnectionComplete tests for it
                            // below.
                            DvrDomination.FireOnState(BDvrState.BDvrState_PROC);
                            break;
                        case Domination.ServerAction.ConnectionComplete:
                            // A completed connection only counts as online after its start (state PROC);
                            // one that arrives in any other state is shown as offline.
                            if (Dvr.State == BDvrState.BDvrState_PROC)
                            {
                                DvrDomination.FireOnState(BDvrState.BDvrState_ONLINE);
                            }
                            else
                            {
                                DvrDomination.FireOnState(BDvrState.BDvrState_OFFLINE);
                            }
                            break;
                        case Domination.ServerAction.ConnectionLost:
                            // A lost connection is retried only for a DVR still marked Connected;
                            // otherwise the loss is left as it is.
                            if (Dvr.Connected)
                            {
                                DvrDomination.FireOnState(BDvrState.BDvrState_RECONNECT);
                                DvrDomination.Reconnect();
                            }
                            break;
                        case Domination.ServerAction.PlayerConnected:
                            // Asks the play controller for the server's day list; its arrival in
                            // DaysListRecieved is what marks the player as connected. This is
                            // skipped once the control thread has been released.
                            if (DominationControl != null)
                            {
                                (DominationControl.PlayController as Domination.IPlayController4).GetDaysList(server.Server);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Turns a camera event into a live state. Events other than signal loss and restore are
        /// ignored.
        /// </summary>
        private void CamAlarm(Domination.HOST camHost, int camIndex, Domination.CameraEvent camEvent)
        {
            try
            {
                // GetCamera adds one to the index, so event index 0 selects camera 1 of the DVR.
                IBDvrCamera Camera = GetCamera(camHost, camIndex);
                if (Camera != null)
                {
                    BDvrLiveState state;
                    switch (camEvent)
                    {
                        case Domination.CameraEvent.SignalLost:
                            state = BDvrLiveState.BDvrLiveState_LOSS;
                            break;
                        case Domination.CameraEvent.SignalRestore:
                            state = BDvrLiveState.BDvrLiveState_OPENED;
                            break;
                        default:
                            return;
                    }
                    IBDvrLive Live = Camera as IBDvrLive;
                    // The state is written only when it differs, so a repeated event does not set
                    // the same value again.
                    if (Live.State != state)
                    {
                        Live.State = state;
                    }
                }
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Receipt of a day list for a known host sets PlayerConnected on its DVR;
        /// ClassQueueDataStop polls that flag before it starts archive playback.
        /// </summary>
        private void DaysListRecieved(Domination.HOST host, Int64[] daysList)
        {
            try
            {
                IBDvr Dvr = GetDvr(host);
                if (Dvr != null)
                {
                    (Dvr as IDvrDomination).PlayerConnected = true;
                }
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Records the play mode reported by the controller: Back becomes SLOW, Forward becomes
        /// PLAY, and any other mode becomes STOP. It writes Archive.Value.Mode directly, so the
        /// controller is not sent play, playBack or stop again as the IBDvrArchive.Mode setter
        /// would do.
        /// </summary>
        private void PlayModeChaged(Domination.PlayMode playMode)
        {
            try
            {
                switch (playMode)
                {
                    case Domination.PlayMode.Back:
                        Archive.Value.Mode = BDvrArchiveMode.BDvrArchiveMode_SLOW;
                        break;
                    case Domination.PlayMode.Forward:
                        Archive.Value.Mode = BDvrArchiveMode.BDvrArchiveMode_PLAY;
                        break;
                    default:
                        Archive.Value.Mode = BDvrArchiveMode.BDvrArchiveMode_STOP;
                        break;
                }
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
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
        /// <summary>
        /// Tells the configuration framework which children can be created: a DVR list gets
        /// ClassDvr entries and a DVR gets ClassCamera entries; any other source gets none.
        /// </summary>
        protected override void ObjGetCnfgInfoList(
            List<object> List, object Source)
        {
            if (Source is BDvrLib.IBDvrList)
            {
                List.Add(new BObjCnfg.ClassBObjCnfgListInfo("Видеорегистратор",
                    typeof(ClassDvr).GUID, 256, true));
            }
            else if (Source is BDvrLib.IBDvr)
            {
                List.Add(new BObjCnfg.ClassBObjCnfgListInfo("Видеокамера",
                    typeof(ClassCamera).GUID, 64, true));
            }
        }
        /// <summary>
        /// Chooses property pages by the first matching interface, tested in the order group, DVR,
        /// camera, so an object that is both a group and a DVR gets only the group pages.
        /// </summary>
        protected override void ObjGetCnfgInfoPropertyPageList(
            List<object> List, object Source)
        {
            if (Source is BObjLib.IBObjGroup)
            {
                List.Add(new FormDvrListPP());
                List.Add(new FormGuiPP());

                List.Add(new BDvrCnfg.FormBDvrListPP());
            }
            else if (Source is BDvrLib.IBDvr)
            {
                List.Add(new FormDvrPP());
                List.Add(new BDvrCnfg.FormBDvrCameraListPP());
            }
            else if (Source is BDvrLib.IBDvrCamera)
            {
                List.Add(new BDvrCnfg.FormBDvrCameraPP());
            }
        }
        /// <summary>
        /// The base cleanup runs first. All five handlers are then detached before the thread is
        /// disposed, so events raised while it shuts down are no longer handled here. The field is
        /// cleared so later calls see no control form.
        /// </summary>
        protected override void ObjBeforeDone()
        {
            base.ObjBeforeDone();
            if (formDominationControlThread != null)
            {
                formDominationControlThread.ServerStateChanged -= new Domination.ServerStateChangedHandler(
                    ServerStateChanged);
                formDominationControlThread.CamAlarm -= new Domination.CamAlarmHandler(
                    CamAlarm);
                formDominationControlThread.DaysListRecieved -= new Domination.DaysListRecievedHandler(
                    DaysListRecieved);
                formDominationControlThread.PlayModeChaged -= new Domination.PlayModeChagedHandler(
                    PlayModeChaged);
                formDominationControlThread.TimerTick -= new ClassDominationControlThread.TimerTickHandler(
                    TimerTick);
                formDominationControlThread.Dispose();
                formDominationControlThread = null;
            }
        }
        /// <summary>
        /// Releases the archive aggregate and shuts the Gui down; each is set to null so a second
        /// call skips it. Exceptions, including those from the base, are logged rather than thrown.
        /// </summary>
        protected override void ObjDone()
        {
            try
            {
                base.ObjDone();
                if (Archive != null)
                {
                    Archive.Dispose();
                    Archive = null;
                }
                if (Gui != null)
                {
                    Gui.Done();
                    Gui = null;
                }
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Loads credentials with guest as default, imports a one-time settings file, and applies
        /// the stay-on-top and auto-close settings; last, it lets the Gui read its own settings.
        /// </summary>
        protected override void ObjLoad(BObjLib.BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            userName = pStorage.ReadStr("userName", "guest");
            password = pStorage.ReadStr("password", "guest");

            // The file DominationPol sits beside the executable.
            string FilePath = Application.ExecutablePath;
            FilePath = Path.Combine(Path.GetDirectoryName(FilePath), "DominationPol");
            // If the file exists.
            if (System.IO.File.Exists(FilePath))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(FilePath);
                    // Only the first run of digits on each line counts. A first line whose number
                    // is 1 gives true, while 0 or 10 gives false. The digits of the second line,
                    // such as 15 in a line ending =15, become AutoCloseTime.
                    Properties.Settings.Default.StayOnTop =
                        Regex.Match(lines[0], @"[\d]+").Value.Equals("1");
                    Properties.Settings.Default.AutoCloseTime =
                        Int32.Parse(Regex.Match(lines[1], @"[\d]+").Value);
                    // The remaining values come from storage, not from the file, under the keys
                    // shown and with the defaults given.
                    Properties.Settings.Default.ToolBarVisible = pStorage.ReadBool(
                        "ToolBarVisible", false);
                    Properties.Settings.Default.ObjectInspectorVisible = pStorage.ReadBool(
                        "ObjectInspectorVisible", false);
                    Properties.Settings.Default.EventLogVisible = pStorage.ReadBool(
                        "EventLogVisible", false);
                    Properties.Settings.Default.AutoHideEnabled = pStorage.ReadBool(
                        "AutiHideEnabled", false);
                    Properties.Settings.Default.LayoutMain = pStorage.ReadInt(
                        "layoutMain", 3);
                    Properties.Settings.Default.AlarmWindows = pStorage.ReadStr(
                        "alarmWindows", "");

                    // Settings are saved before the file is deleted. A failure anywhere above,
                    // such as a file with fewer than two lines or no digits on the second, leaves
                    // the file in place to be read again on the next load.
                    Properties.Settings.Default.Save();
                    System.IO.File.Delete(FilePath);
                }
                catch (Exception ex)
                {
                    DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                        ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }
            try
            {
                // Whether or not a file was imported, the current settings become the list's
                // StayOnTop and AutoCloseTime.
                StayOnTop = Properties.Settings.Default.StayOnTop;
                AutoCloseTime = Properties.Settings.Default.AutoCloseTime;
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
            // Gui.Load runs last and reads the settings written above, so imported layout and
            // window values reach the Gui.
            Gui.Load();
        }
        /// <summary>
        /// Writes the credentials to storage and the stay-on-top and auto-close values to
        /// application settings; Gui.Save then writes its layout, panel and alarm-window settings
        /// and saves them again.
        /// </summary>
        protected override void ObjSave(BObjLib.BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            pStorage.WriteStr("userName", userName);
            pStorage.WriteStr("password", password);
            try
            {
                Properties.Settings.Default.StayOnTop = StayOnTop;
                Properties.Settings.Default.AutoCloseTime = AutoCloseTime;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
            Gui.Save();
        }
        /// <summary>
        /// These overrides hand the base class's window commands to the Gui.
        /// </summary>
        protected override void DvrListWindowLessCloseAll()
        {
            Gui.CloseAll();
        }
        protected override void DvrListWindowLessShowAll(bool Visible)
        {
            Gui.ShowAll(Visible);
        }
        protected override void DvrListWindowLessSetStayOnTop(bool value)
        {
            Gui.StayOnTop = value;
        }
        protected override void DvrListWindowLessSetAutoCloseTime(int value)
        {
            Gui.AutoCloseTime = value;
        }
        #region IBDvrArchive Members
        /// <summary>
        /// Reading returns the aggregate's time. Writing stores the value there and, when a
        /// controller exists, moves the player to it as a UTC FILETIME. DateTime.MinValue and other
        /// values whose ToOADate is not positive are stored but not sent. Exceptions from the
        /// controller are discarded without logging.
        /// </summary>
        DateTime IBDvrArchive.DateTime
        {
            get
            {
                return Archive.Value.DateTime;
            }
            set
            {
                Archive.Value.DateTime = value;
                try
                {
                    if (DominationControl != null && value.ToOADate() > 0)
                    {
                        DominationControl.PlayController.PlayTime = value.ToFileTimeUtc();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Stores the mode in the aggregate and then drives the player: PLAY calls play, SLOW calls
        /// playBack, and every other mode calls stop. PlayModeChaged maps the other way, Back to
        /// SLOW, without calling this setter.
        /// </summary>
        BDvrArchiveMode IBDvrArchive.Mode
        {
            get
            {
                return Archive.Value.Mode;
            }
            set
            {
                Archive.Value.Mode = value;
                try
                {
                    if (DominationControl != null)
                    {
                        switch (value)
                        {
                            case BDvrArchiveMode.BDvrArchiveMode_PLAY:
                                DominationControl.PlayController.play();
                                break;
                            case BDvrArchiveMode.BDvrArchiveMode_SLOW:
                                DominationControl.PlayController.playBack();
                                break;
                            default:
                                DominationControl.PlayController.stop();
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                        ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }
        IBObjPropEnum IBDvrArchive.Speed
        {
            get
            {
                return Archive.Value.Speed;
            }
        }
        BDvrArchiveState IBDvrArchive.State
        {
            get
            {
                return Archive.Value.State;
            }
            set
            {
                Archive.Value.State = value;
            }
        }
        /// <summary>
        /// Reports every archive feature as supported, whatever is asked.
        /// </summary>
        bool IBDvrArchive.IsSupported(BDvrArchiveSupported Supported)
        {
            return true;
        }
        bool IBDvrArchive.NeedNewConnection
        {
            get
            {
                return Archive.Value.NeedNewConnection;
            }
        }
        /// <summary>
        /// Width and Height are both reported as 0.
        /// </summary>
        int IBDvrArchive.Width
        {
            get
            {
                return 0;
            }
        }
        int IBDvrArchive.Height
        {
            get
            {
                return 0;
            }
        }
        #endregion
        #region IDvrDominationList Members
        /// <summary>
        /// Both properties return null once ObjBeforeDone has released the thread;
        /// ServerStateChanged and the archive setters test for that.
        /// </summary>
        public FormDominationControl FormDominationControl
        {
            get
            {
                return (formDominationControlThread != null ? formDominationControlThread.FormDominationControl : null);
            }
        }
        public Domination.DominationControl DominationControl
        {
            get
            {
                return (formDominationControlThread != null ?
                    formDominationControlThread.DominationControl : null);
            }
        }
        IDvrDominationGui IDvrDominationList.Gui
        {
            get { return Gui; }
        }
        string IDvrDominationList.UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }
        string IDvrDominationList.Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
        /// <summary>
        /// Drops connections that are still in progress and logs in again with the current
        /// credentials. Each child found by IDvrDomination that is an IBDvr in state PROC is
        /// disconnected and set to state NULL. TimerTick later treats any of them still marked
        /// Connected as needing Connect.
        /// </summary>
        void IDvrDominationList.Reconnect()
        {
            if ((new BObjLib.BObjUtilsClass()).FindInterface(this, typeof(IBObjCnfg).GUID) is IBObjCnfg)
            {
                BObjUnknownList DvrList = (BObjUnknownList)
                    EnumByInterfaceId(typeof(IDvrDomination).GUID, false);
                try
                {
                    for (int i = 0; i < DvrList.Count; i++)
                    {
                        if (DvrList[i] is BDvrLib.IBDvr)
                        {
                            BDvrLib.IBDvr Dvr = (DvrList[i] as IBDvr);
                            if (Dvr.State == BDvrState.BDvrState_PROC)
                            {
                                (DvrList[i] as IDvrDomination).Disconnect(true);
                                Dvr.State = BDvrState.BDvrState_NULL;
                            }
                        }
                    }
                }
                finally
                {
                    // The enumerated list is cleared, and released when it is a COM object, in
                    // finally even if the loop throws.
                    DvrList.Clear();
                    if (Marshal.IsComObject(DvrList))
                        Marshal.ReleaseComObject(DvrList);
                    DvrList = null;
                }

                // Relogin runs after the disconnect loop, and only when a control form exists.
                if (FormDominationControl != null)
                {
                    FormDominationControl.Relogin(userName, password);
                }
            }
        }
        /// <summary>
        /// Finds the DVR by host and port and returns its camera at VideoSource + 1, or null when
        /// the host is unknown; for example, VideoSource 2 asks for camera 3.
        /// </summary>
        public BDvrLib.IBDvrCamera GetCamera(Domination.HOST Host, int VideoSource)
        {
            IBDvr Dvr = GetDvr(Host);
            if (Dvr == null)
            {
                return null;
            }
            return GetCamera(Dvr, VideoSource + 1, false);
        }
        /// <summary>
        /// ObjSave writes these to storage under userName and password, and ObjLoad reads them
        /// back.
        /// </summary>
        private string userName;
        private string password;
        #endregion
    }
}
