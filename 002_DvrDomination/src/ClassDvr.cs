/*
 * Adapts Domination video servers to the BDvr object model. It provides a DVR object per server, a
 * camera object per input, and catalog info naming the driver. ClassDvr holds one IServer3 from
 * the parent list's DominationControl between Connect and Disconnect. On camera init it copies the
 * server's enabled, connectable cameras into the available list, then binds each configured camera
 * to its match by input. ClassCamera reaches the shared control and GUI through its grandparent
 * list and turns PTZ, recording, frame-rate, alarm and live/archive requests into Domination calls
 * keyed by the DVR's host and a zero-based camera index. Most failures are logged to the event log
 * or dropped rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BObjLib;
using BDvrLib;
using BObjCnfg;
using BDvrCnfg;
using BDeviceLib;
using System.Threading;
using Domination;

namespace DvrDomination
    {
    /// <summary>
    /// ObjGetClass returns this GUID as the object's class id.
    /// </summary>
    [Guid("FCF4F8DE-3D82-41ee-87FD-F9106E5B807D")]
    public class ClassDvr: ClassBDvr, IDvrDomination
        {
        /// <summary>
        /// Set by Connect only when it is null and cleared by Disconnect; camera init and the time
        /// accessors skip the server while it is null.
        /// </summary>
        IServer3 server = null;
        int port = 0;
        /// <summary>
        /// Reset whenever FireOnState changes the state; otherwise changed only through the
        /// IDvrDomination property.
        /// </summary>
        bool playerConnected = false;

        public ClassDvr()
            {
            Initialize(this);
            Dvr.HostName = "videoserver.example";
            // Port 7000 is the default that ObjLoad keeps when storage holds no "Port" value.
            port = 7000;
            }

        private DominationControl DominationControl
            {
            get 
                {
                // Null without a parent; otherwise the control comes from the parent list, which
                // may itself have none.
                if (Dvr == null || Obj.Parent == null)
                    return null;
                return (Obj.Parent as IDvrDominationList).DominationControl; 
                }
            }

        /// <summary>
        /// Clearing each configured camera's server camera also stops its auto-close timer through
        /// the ClassCamera setter.
        /// </summary>
        private void DoneCameras()
            {
            for (int index = 0; index < List.Count; index++)
                (List[index] as IDvrDominationCamera).DominationCamera = null;
            }

        protected override Guid ObjGetClass()
            {
            return typeof(ClassDvr).GUID;
            }

        protected override void ObjBeforeDone()
            {
            Disconnect(true);
            }

        protected override bool ObjGetCnfgInfoMultiSelectEnabled()
            {
            return true;
            }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
            {
            base.ObjSave(pStorage, Recursive); pStorage.WriteInt("Port", this.Port);
            }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
            {
            // The current port is the read default, so a missing "Port" key leaves 7000 in place.
            base.ObjLoad(pStorage, Init, Recursive); this.Port = pStorage.ReadInt("Port", this.Port);
            }

        /// <summary>
        /// Two phases under separate locks: first fill AvailableCameras from the server, then bind
        /// every configured camera under this DVR's own critical section.
        /// </summary>
        protected override void DvrInitCameras()
            {
            if (server != null)
                {
                // Reset makes the walk start from the first server camera.
                System.Collections.IEnumerator iEnum = server.Cameras; iEnum.Reset();
                (Dvr.AvailableCameras as IBObjCriticalSection).Enter();
                try
                    {
                    while (iEnum.MoveNext())
                        {
                        ICamera item = iEnum.Current as ICamera;
                        // Disabled or unconnectable cameras never reach the available list, so
                        // configured cameras on those inputs end up in the connect state.
                        if (item.Enabled && item.CanConnect)
                            {
                            ClassCamera newCamera = new ClassCamera();
                            newCamera.Name = item.Name;
                            // Domination indexes are zero-based and BDvr inputs one-based: server
                            // camera 0 becomes input 1, and every call back to the server
                            // subtracts 1 again.
                            newCamera.Input = item.Index + 1;
                            newCamera.DominationCamera = item;
                            Dvr.AvailableCameras.Add(newCamera);
                            }
                        }
                    }
                finally
                    {
                    (Dvr.AvailableCameras as IBObjCriticalSection).Leave();
                    }
                CriticalSection.Enter();
                try
                    {
                    for (int index = 0; index < List.Count; index++)
                        DvrInitCamera(List[index] as IBDvrCamera);
                    }
                finally
                    {
                    CriticalSection.Leave();
                    }
                }
            }
        /// <summary>
        /// Looks up the available camera by the configured camera's Input. On a match the server
        /// camera is shared with the configured one and live state becomes open; otherwise live
        /// state is set to connect.
        /// </summary>
        protected override void DvrInitCamera(IBDvrCamera Camera)
            {
            BDvrCamera camera = GetCamera(Camera.Input, true);
            IBDvrLive liveCamera = Camera as IBDvrLive;
            if (camera != null)
                {
                (Camera as IDvrDominationCamera).DominationCamera = (camera as IDvrDominationCamera).DominationCamera;
                liveCamera.State = BDvrLiveState.BDvrLiveStateOpen;
                }
            else
                liveCamera.State = BDvrLiveState.BDvrLiveStateConnect;
            }
        protected override void DvrExecuteUserAction(int Index)
            {
            try
                {
                // Index arrives one-based, so user action 1 raises server event 0. A missing
                // control throws here and is logged.
                DominationControl.MiscUtils.raiseEvent(Host, Index - 1);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override DateTime DvrGetDateTime()
            {
            if (server != null)
                {
                try
                    {
                    // Server time is a UTC FILETIME; any failure falls through to the DVR's stored
                    // time below.
                    return DateTime.FromFileTimeUtc(server.time);
                    }
                catch (Exception) { }
                }
            return Dvr.DateTime;
            }

        protected override void DvrSetDateTime(DateTime value)
            {
            if (server != null)
                {
                try
                    {
                    // Sends Dvr.DateTime as a UTC FILETIME; failures are ignored.
                    server.time = Dvr.DateTime.ToFileTimeUtc();
                    }
                catch (Exception) { }
                }
            }

        public HOST Host
            {
            // Built fresh on each read from HostName and Port; the cast keeps only the low 16
            // bits, so port 70000 becomes 4464.
            get { HOST result; result.ip = Dvr.HostName; result.port = (ushort)Port; return result; }
            }

        /// <summary>
        /// Returns true only when this call added a new server. An existing server, or a missing
        /// control or manager, gives false. An exception disconnects without firing and disables
        /// the DVR.
        /// </summary>
        public bool Connect()
            {
            try
                {
                if (DominationControl != null && DominationControl.ServersManager != null)
                    {
                    if (server == null)
                        {
                        server = ((DominationControl.ServersManager as IServersManager2).addServer2(Host) as IServer3);
                        return true;
                        }
                    }
                }
            catch (Exception) 
                {
                Disconnect(false); Dvr.State = BDvrState.BDvrStateDisable;
                }
            return false;
            }

        /// <summary>
        /// Cameras are unbound first, and the reference is dropped before removeServer, so a
        /// failing removal still leaves the DVR disconnected locally. With FireEvent the state
        /// moves to connect unless it is already there.
        /// </summary>
        public void Disconnect(bool FireEvent)
            {
            try
                {
                DoneCameras();
                if (server != null)
                    {
                    server = null;
                    if (DominationControl != null && DominationControl.ServersManager != null)
                        DominationControl.ServersManager.removeServer(Host);
                    }
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            if (FireEvent && Dvr.State != BDvrState.BDvrStateConnect)
                Dvr.State = BDvrState.BDvrStateConnect;
            }

        public void Reconnect()
            {
            // Waits one second between dropping and re-adding the server.
            Disconnect(false); Thread.Sleep(1000); Connect();
            }

        void IDvrDomination.FireOnState(BDvrState State)
            {
            // A repeated state is ignored and keeps the player flag; a new state resets it.
            if (Dvr.State != State)
                {
                this.playerConnected = false;
                Dvr.State = State;
                }
            }

        public int Port
            {
            get { return port; }
            set { port = value; }
            }
        // IDvrDomination
        bool IDvrDomination.PlayerConnected
            {
            get { return playerConnected; }
            set { playerConnected = value; }
            }
        }

    [Guid("9B2AD861-4A8D-47ba-9E4F-B5A852AAC80E")]
    public class ClassCamera : ClassBDvrCameraWindowLess, IBObjMessageSpec, IDvrDominationCamera
        {
        /// <summary>
        /// The bound server camera; null while unbound, and cleared by ObjBeforeDone.
        /// </summary>
        Domination.ICamera dominationCamera = null;

        public ClassCamera()
            {
            Initialize(this);
            // Index 2 selects "4 к/c".
            RecordingRate.Add("1 к/c", 1u); RecordingRate.Add("2 к/c", 2u); RecordingRate.Add("4 к/c", 4u); RecordingRate.Add("25 к/c", 25u); RecordingRate.ItemIndex = 2;
            // Durations are in milliseconds; index 2 selects 10000 ms.
            RecordingDuration.Add("1 cек", 1000); RecordingDuration.Add("3 cек", 3000); RecordingDuration.Add("10 cек", 10000); RecordingDuration.Add("30 cек", 30000);
            RecordingDuration.Add("1 мин", 60000); RecordingDuration.Add("3 мин", 180000); RecordingDuration.Add("10 мин", 600000); RecordingDuration.ItemIndex = 2;
            // Index 1 selects 4 as the default frame rate.
            AdjustFrameRate.Add("1 к/c", 1); AdjustFrameRate.Add("4 к/c", 4); AdjustFrameRate.Add("25 к/c", 25); AdjustFrameRate.ItemIndex = 1;
            }

        public IBDvrArchive Archive
            {
            get { return DvrList as IBDvrArchive; }
            }

        private IDvrDominationList DvrList
            {
            get
                {
                // The camera's parent is the DVR and the DVR's parent is the list; any missing
                // link gives null, and Gui and DominationControl pass that null on.
                if (Obj == null || Obj.Parent == null || Obj.Parent.Parent == null)
                    return null;
                return (Obj.Parent.Parent as IDvrDominationList); 
                }
            }

        private IDvrDominationGui Gui
            {
            get 
                {
                if (DvrList == null)
                    return null;
                return DvrList.Gui; 
                }
            }
        private DominationControl DominationControl
            {
            get 
                {
                if (DvrList == null)
                    return null;
                return DvrList.DominationControl;
                }
            }

        protected override Guid ObjGetClass()
            {
            return typeof(ClassCamera).GUID;
            }

        protected override void ObjBeforeDone()
            {
            dominationCamera = null;
            }

        protected override bool ObjGetCnfgInfoMultiSelectEnabled()
            {
            return true;
            }

        protected override int CameraGetLicenseId()
            {
            return ClassCatInfo.LicId;
            }

        protected override bool CameraGetSupported(BDvrCameraSupported value)
            {
            // Equality binds tighter than |, and | tighter than ||, so this is true for live,
            // archive, auto or manual.
            return value == BDvrCameraSupported.CAMERA_SUPPORT_LIVE || value == BDvrCameraSupported.CAMERA_SUPPORT_ARCHIVE | value == BDvrCameraSupported.CAMERA_SUPPORT_AUTO | value == BDvrCameraSupported.CAMERA_SUPPORT_MANUAL;
            }

        protected override bool CameraGetAdjustSupported(BDvrLiveAdjustSupported value)
            {
            return value == BDvrLiveAdjustSupported.ADJUST_SUPPORT_FRAME_RATE;
            }

        protected override bool CameraGetPtzSupported(BDvrPtzSupported value)
            {
            // True for pan/tilt, zoom and the three preset kinds; | on bools acts as a logical or.
            return value == BDvrPtzSupported.PTZ_SUPPORT_PAN_TILT |
                   value == BDvrPtzSupported.PTZ_SUPPORT_ZOOM |
                   value == BDvrPtzSupported.PTZ_SUPPORT_PRESET |
                   value == BDvrPtzSupported.PTZ_SUPPORT_PRESET_WRITE_PROTECT |
                   value == BDvrPtzSupported.PTZ_SUPPORT_PRESET_CCD;
            }

        protected override void CameraSetPtzControl(BDvrPtzCommand Command)
            {
            try
                {
                // Pan/tilt commands map to one of eight directions and zoom commands to in or out,
                // both at Ptz.Speed for the zero-based index; any other command sends nothing.
                if (DominationControl != null)
                    {
                    if (CameraIsPtzCommandPanTilt(Command))
                        {
                        PtzDirection direction;
                        switch (Command)
                            {
                            case BDvrPtzCommand.PTZ_COMMAND_LEFT: direction = PtzDirection.Left; break;
                            case BDvrPtzCommand.PTZ_COMMAND_RIGHT: direction = PtzDirection.Right; break;
                            case BDvrPtzCommand.PTZ_COMMAND_UP: direction = PtzDirection.Up; break;
                            case BDvrPtzCommand.PTZ_COMMAND_DOWN: direction = PtzDirection.Down; break;
                            case BDvrPtzCommand.PTZ_COMMAND_UP_LEFT: direction = PtzDirection.UpLeft; break;
                            case BDvrPtzCommand.PTZ_COMMAND_UP_RIGHT: direction = PtzDirection.UpRight; break;
                            case BDvrPtzCommand.PTZ_COMMAND_DOWN_LEFT: direction = PtzDirection.DownLeft; break;
                            case BDvrPtzCommand.PTZ_COMMAND_DOWN_RIGHT: direction = PtzDirection.DownRight; break;
                            default: return;
                            }
                        DominationControl.PTZCommandDispatcher.Pantilt(Host, Camera.Input - 1, direction, (int)Ptz.Speed);
                        }
                    else if (CameraIsPtzCommandZoom(Command))
                        {
                        // Any zoom command other than ZOOM_IN zooms out.
                        DominationControl.PTZCommandDispatcher.Zoom(Host, Camera.Input - 1, Command == BDvrPtzCommand.PTZ_COMMAND_ZOOM_IN, (int)Ptz.Speed);
                        }
                    }
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraSetPtzPreset(int PresetNumber)
            {
            try
                {
                if (DominationControl != null && DominationControl.PTZCommandDispatcher != null && Camera != null)
                    DominationControl.PTZCommandDispatcher.Preset(Host, Camera.Input - 1, PresetNumber);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override bool CameraGetRecordingSupported(BDvrRecordingSupported value)
            {
            return value == BDvrRecordingSupported.RECORDING_SUPPORT_MANUAL || value == BDvrRecordingSupported.RECORDING_SUPPORT_ALARM;
            }

        protected override void CameraSetRecordingMode(BDvrRecordingMode value)
            {
            try
                {
                if (DominationControl != null)
                    {
                    uint recordingSpeed;
                    // Manual and alarm modes record at the selected rate, 4 by default; every
                    // other mode sends speed 0.
                    if (value == BDvrRecordingMode.RECORDING_MODE_MANUAL || value == BDvrRecordingMode.RECORDING_MODE_ALARM)
                        recordingSpeed = (uint)RecordingRate.Value;
                    else
                        recordingSpeed = 0;
                    DominationControl.MiscUtils.setRecordSpeed((Dvr as IDvrDomination).Host, Camera.Input - 1, recordingSpeed);
                    }
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraSetMotionAlarmEnabled(bool value)
            {
            try
                {
                if (DominationControl != null)
                    DominationControl.MiscUtils.alarmsSubscribe(Host, Camera.Input - 1, value);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraSetRecordingRate(object value)
            {
            // Re-applying the current recording mode sends the newly selected RecordingRate.Value
            // to the server.
            CameraSetRecordingMode(Recording.Mode);
            }

        protected override void CameraSetAdjustFrameRate(object value)
            {
            try
                {
                // Sent only when a control, a camera and a DVR are all present; the selected
                // AdjustFrameRate value is cast to int.
                if (DominationControl != null && Camera != null && Dvr != null)
                    DominationControl.ImageDispatcher.setSpeed(Host, Camera.Input - 1, (int)AdjustFrameRate.Value);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraOpenLive(bool AutoCloseEnabled)
            {
            base.CameraOpenLive(AutoCloseEnabled);
            try
                {
                // With auto-close the window's countdown uses the list's AutoCloseTime; without it
                // the GUI opens the camera with no timer.
                if (AutoCloseEnabled)
                    {
                    int autoCloseTime = (DvrList as IBDvrListWindowLess).AutoCloseTime;
                    // A positive count means a countdown is already running, so only its length is
                    // refilled and the window is not reopened.
                    if (AutoCloseTimeCount > 0)
                        {
                        AutoCloseTimeCount = autoCloseTime;
                        }
                    else
                        {
                        Gui.OpenLive(this, true);
                        base.StartAutoCloseTimer(autoCloseTime);
                        }
                    }
                else
                    {
                    Gui.OpenLive(this, false);
                    }
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraCloseLive()
            {
            base.CameraCloseLive();
            try
                {
                Gui.CloseLive(this);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraOpenArchive(DateTime DateTime)
            {
            base.CameraOpenArchive(DateTime);
            try
                {
                Gui.OpenArchive(this, DateTime);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        protected override void CameraAutoCloseTimer(int Interval)
            {
            // Runs when the countdown ends. It closes the live view if the camera sits in the
            // alarm window, otherwise it only clears the alarmed mark on its cell; with no list or
            // form it just stops the timer.
            this.StopAutoCloseTimer();
            if (DvrList != null && DvrList.FormDominationControl != null)
                {
                if (DvrList.FormDominationControl.IsAlarmWindow(this))
                    {
                    CameraCloseLive();
                    }
                else
                    {
                    var cell = DvrList.FormDominationControl.GetCell(this);
                    if (cell != null)
                        cell.Alarmed = false;
                    }
                }
            }

        public HOST Host
            {
            // Same host as the owning DVR, so every server call from this camera targets that
            // DVR's address and port.
            get { return (Dvr as IDvrDomination).Host; }
            }

        public ICamera DominationCamera
            {
            get { return dominationCamera; }
            set
                {
                // Clearing stops the auto-close timer before the reference is dropped.
                if (value == null)
                    StopAutoCloseTimer();
                dominationCamera = value;
                // Binding a camera pushes the current frame rate and motion alarm setting, so they
                // are re-applied on each bind.
                if (value != null)
                    {
                    CameraSetAdjustFrameRate(AdjustFrameRate.Value);
                    CameraSetMotionAlarmEnabled(Motion.AlarmEnabled);
                    }
                }
            }

        // IDvrDominationCamera
        int IDvrDominationCamera.TimeOpenLive
            {
            get { return TimeOpenLive; }
            }

        int IDvrDominationCamera.TimeOpenArchive
            {
            get { return TimeOpenArchive; }
            }

        //Реализуем IBObjMessageSpec
        string IBObjMessageSpec.Process(BObjMessage Source)
            {
            IBDeviceMessageInfo messageInfo = Source.MessageInfo as IBDeviceMessageInfo;
            // Codes below 7 return the text unchanged; higher codes replace each "%nb" with the
            // message data read as a string.
            if (messageInfo.MessageCode < 7)
                return messageInfo.Text;
            else
                return messageInfo.Text.Replace("%nb", (Source.Data as String));
            }
        }

    [Guid("AF27FA44-EF76-46cd-8011-8D3910625063")]
    public class ClassCatInfo : BDvrCnfg.ClassBDvrCatInfo
        {
        public static string DvrName = "Domination";
        /// <summary>
        /// LicId is what each camera's CameraGetLicenseId reports; LicId_17 is the catalog data
        /// value.
        /// </summary>
        public static int LicId = 7;
        public static int LicId_17 = 12345;

        protected override string GetCatInfoDvrName()
            {
            return DvrName;
            }

        protected override Guid GetCatInfoDvrClassId()
            {
            // The catalog names the list class, not ClassDvr, as the driver's class id.
            return typeof(ClassDvrList).GUID;
            }

        protected override int GetCatInfoData()
            {
            return LicId_17;
            }
        }
    }
