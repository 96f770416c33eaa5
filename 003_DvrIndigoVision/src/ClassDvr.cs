/*
 * Runs the recorder's connection from a one-second timer whose tick holds the shared critical
 * section. A tick connects when Connected is requested and the state isn't Connected, and
 * disconnects when it isn't requested and the state isn't Disabled. While connected, the tick also
 * asks the Gui to check the client. Connect may start the client's executable, then creates the
 * automation object and hands it to the Gui; Disconnect releases the cameras, alarm servers, Gui
 * and automation object. The camera and alarm-server lists are rebuilt from the automation
 * object's collections, and the client path, auto-close time and stay-on-top are kept in storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using BObjLib;
using BObjCnfg;
using BDvrLib;
using BDvrCnfg;
using ControlCenterLib;

namespace DvrIndigoVision
{
    /// <summary>
    /// The video management system as one recorder: it attaches to the running client program through its
    /// automation interface, offers the client's cameras and alarm servers, and shows video in the client's
    /// windows through the Gui. A timer brings the connection in line with Connected once a second.
    /// </summary>
    [Guid("D9C17740-2CE8-4864-88A7-149FDAE00869")]
    public class ClassDvr : ClassBDvr, IDvrIndigoVision, IBDvrListWindowLess, IBObjCnfg
    {
        #region Data

        private IAutomation automation;
        private IDvrIndigoVisionGui gui;
        /// <summary>
        /// ObjLoad replaces this default with the stored ClientPath. Its file name without
        /// extension ("ControlCenter" here) is the process name that ClientRunning and
        /// ControlCenterWindowHwnd look for.
        /// </summary>
        private string clientPath = @"C:\Program Files\IndigoVision\Control Center\ControlCenter.exe";
        private BObjUnknownList availableAlarmServers = new BObjUnknownListClass();
        /// <summary>
        /// Cleared when a camera rebuild starts and on disconnect; set again once DvrInitCameras
        /// has filled the list.
        /// </summary>
        private bool updateAvailableCamerasComplite;
        /// <summary>
        /// Default 30; ObjLoad overwrites it with the stored value, and it is only kept and exposed
        /// here.
        /// </summary>
        private int autoCloseTime = 30;
        /// <summary>
        /// A System.Threading.Timer runs TimerTick on thread-pool threads, first after 1000 ms and
        /// then every 1000 ms.
        /// </summary>
        private System.Threading.Timer timer;

        #endregion

        #region Methods

        public ClassDvr()
        {
            Initialize(this);
            gui = new ClassGui(this);
            // The timer is started last, so the Gui already exists when the first tick can use it.
            timer = new System.Threading.Timer(TimerTick, null, 1000, 1000);
        }

        /// <summary>
        /// Skipped while a previous tick still runs, so a slow client start never piles ticks up.
        /// </summary>
        private void TimerTick(object State)
        {
            if (CriticalSection.TryEnter())
            {
                try
                {
                    // Example: with Connected requested and the state Failed, Connect runs. If it
                    // succeeds, the third test passes in the same tick and the Gui is checked at
                    // once.
                    if (Dvr.Connected && Dvr.State != BDvrState.Connected)
                    {
                        Connect();
                    }
                    // After a failed Connect, Connected is still requested, so this branch is
                    // skipped and the state stays Failed until the next tick retries.
                    if (!Dvr.Connected && Dvr.State != BDvrState.Disabled)
                    {
                        Disconnect();
                    }
                    if (Dvr.State == BDvrState.Connected)
                    {
                        gui.CheckConnection();
                    }
                }
                catch (Exception exception)
                {
                    // An exception escaping a thread-pool timer callback would end the process, so
                    // it is logged here instead.
                    IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                        System.Diagnostics.EventLogEntryType.Error);
                }
                finally
                {
                    // Leaving in finally keeps a failing tick from locking out every later tick.
                    CriticalSection.Leave();
                }
            }
        }

        private bool ClientRunning
        {
            get
            {
                // Any process with the executable's file name counts, whatever folder it runs
                // from.
                return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(clientPath)).Length > 0;
            }
        }

        /// <summary>
        /// Starts the client when it is not running and its file exists, then attaches to it. While
        /// the client can't be reached the recorder stays Failed and the next tick tries again.
        /// </summary>
        private void Connect()
        {
            // The alarm servers are marked connected before the client is attached, so they are
            // marked even when the attach below fails.
            for (int i = 0; i < List.Count; i++)
            {
                if (List[i] is IDvrIndigoVisionAlarmServer)
                {
                    (List[i] as IDvrIndigoVisionAlarmServer).Connected = true;
                }
            }
            try
            {
                if (!ClientRunning && File.Exists(clientPath))
                {
                    // Process.Start doesn't wait for the client to be ready. If the automation
                    // object can't be created yet, the catch sets Failed and a later tick tries
                    // again.
                    Process.Start(clientPath);
                }
                automation = new AutomationClass();
                gui.Init(automation);
                Dvr.State = BDvrState.Connected;
            }
            catch (Exception exception)
            {
                // Cleared so that Automation, GetCamera and ControlCenterWindowHwnd report no
                // client.
                automation = null;
                Dvr.State = BDvrState.Failed;
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The cameras forget the client's camera objects before the automation object is let go.
        /// </summary>
        private void Disconnect()
        {
            for (int i = 0; i < List.Count; i++)
            {
                if (List[i] is IDvrIndigoVisionCamera)
                {
                    (List[i] as IDvrIndigoVisionCamera).Done();
                }
                if (List[i] is IDvrIndigoVisionAlarmServer)
                {
                    (List[i] as IDvrIndigoVisionAlarmServer).Connected = false;
                }
            }
            // The Gui is finished before the automation object it was given is released.
            gui.Done();
            // ReleaseComObject is called only for a COM wrapper; the reference is dropped in
            // either case.
            if (automation != null && Marshal.IsComObject(automation))
            {
                Marshal.ReleaseComObject(automation);
            }
            automation = null;
            // UpdateAvailableCamerasComplite stays false until the next DvrInitCameras.
            updateAvailableCamerasComplite = false;
            // Disabled keeps the tick's disconnect branch from running again while Connected stays
            // false.
            Dvr.State = BDvrState.Disabled;
        }

        /// <summary>
        /// Offers every camera of the client as an available camera (logical number and address).
        /// </summary>
        protected override void DvrInitCameras()
        {
            updateAvailableCamerasComplite = false;
            // The shared camera list is cleared and refilled inside its critical section, so
            // readers that take the same section never see it half built.
            IBObjCriticalSection cs = Dvr.AvailableCameras as IBObjCriticalSection;
            cs.Enter();
            try
            {
                Dvr.AvailableCameras.Clear();
                if (automation != null)
                {
                    foreach (ControlCenterLib.ICamera item in automation.Cameras)
                    {
                        ClassCamera camera = new ClassCamera();
                        camera.Name = item.Name;
                        camera.Init((int)item.Number, item.IpAddress);
                        Dvr.AvailableCameras.Add(camera);
                    }
                }
            }
            finally
            {
                cs.Leave();
            }
            // Set only after the lock is released; if the rebuild throws, it stays false.
            updateAvailableCamerasComplite = true;
        }

        protected override Guid ObjGetClass()
        {
            return typeof(ClassDvr).GUID;
        }

        /// <summary>
        /// The child classes come from the module's list: cameras first, then alarm servers.
        /// </summary>
        protected override void ObjGetCnfgInfoList(System.Collections.Generic.List<object> List, object Source)
        {
            ClassBObjCnfgList list = new ClassBObjCnfgList();
            list.Init(Source);
            List.AddRange(list.List);
        }

        protected override void ObjBeforeDone()
        {
            if (timer != null)
            {
                // Disposing the timer first stops new ticks. A tick already running is not waited
                // for.
                timer.Dispose();
                timer = null;
            }
            Disconnect();
        }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            clientPath = pStorage.ReadStr("ClientPath", clientPath);
            autoCloseTime = pStorage.ReadInt("AutoCloseTime", autoCloseTime);
            gui.StayOnTop = pStorage.ReadBool("StayOnTop", gui.StayOnTop);
            gui.Load();
        }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            pStorage.WriteStr("ClientPath", clientPath);
            pStorage.WriteInt("AutoCloseTime", autoCloseTime);
            pStorage.WriteBool("StayOnTop", gui.StayOnTop);
            // The Gui saves its own part after the recorder's values are written.
            gui.Save();
            try
            {
                // Failing to save the user settings is logged and doesn't stop ObjSave.
                Properties.Settings.Default.Save();
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        #endregion

        #region IDvrIndigoVision

        public IAutomation Automation
        {
            get { return automation; }
        }

        public IDvrIndigoVisionGui Gui
        {
            get { return gui; }
        }

        public string ClientPath
        {
            get { return clientPath; }
        }

        public IBObjUnknownList AvailableAlarmServers
        {
            get { return availableAlarmServers; }
        }

        /// <summary>
        /// Rebuilds the available alarm servers from the client's list; nothing while not attached.
        /// </summary>
        public void UpdateAvailableAlarmServers()
        {
            // The list is cleared first, so it ends up empty when no client is attached.
            availableAlarmServers.Clear();
            if (automation != null)
            {
                foreach (ControlCenterLib.IAlarmServer item in automation.AlarmServers)
                {
                    ClassAlarmServer alarmServer = new ClassAlarmServer();
                    (alarmServer as IBObj).Name = item.Name;
                    alarmServer.IpAddress = item.IpAddress;
                    availableAlarmServers.Add(alarmServer);
                }
            }
        }

        /// <summary>
        /// The client's camera with that address; null when not attached or none has it.
        /// </summary>
        public ControlCenterLib.ICamera GetCamera(string IpAddress)
        {
            if (automation != null)
            {
                foreach (ControlCenterLib.ICamera item in automation.Cameras)
                {
                    // String == is an exact, case-sensitive match, and the first camera that
                    // matches is returned.
                    if (item.IpAddress == IpAddress)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        public bool UpdateAvailableCamerasComplite
        {
            get { return updateAvailableCamerasComplite; }
        }

        public IntPtr ControlCenterWindowHwnd
        {
            get
            {
                if (automation != null)
                {
                    // Returns the main window of the first process with the client's name.
                    // Process.MainWindowHandle is itself zero for a process without a main window.
                    foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(clientPath)))
                    {
                        return process.MainWindowHandle;
                    }
                }
                return IntPtr.Zero;
            }
        }

        #endregion

        #region IBDvrListWindowLess

        public int AutoCloseTime
        {
            get { return autoCloseTime; }
            set { autoCloseTime = value; }
        }

        public bool StayOnTop
        {
            // Stay-on-top is held by the Gui. This property forwards it, and so do ObjLoad and
            // ObjSave.
            get { return gui.StayOnTop; }
            set { gui.StayOnTop = value; }
        }

        public void CloseAll()
        {
            gui.CloseAll();
        }

        public void ShowAll(bool Visible)
        {
            gui.ShowAll(Visible);
        }

        #endregion

        #region IBObjCnfg

        BDvrCnfg.ClassBObjCnfgImageList IBObjCnfg.GetImageList()
        {
            return new ClassBObjCnfgImageList();
        }

        IBObjCnfgMessageInfoList IBObjCnfg.GetMessageInfoList()
        {
            return new ClassBObjCnfgMessageInfoList();
        }

        IBObjCnfgPropertyPageList IBObjCnfg.GetPropertyPageList(object Source)
        {
            // A new page list is built from Source on each call.
            ClassBObjCnfgPropertyPageList list = new ClassBObjCnfgPropertyPageList();
            list.Init(Source);
            return list;
        }

        #endregion
    }
}
