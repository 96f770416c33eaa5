/*
 * Drives one camera of a video server by turning host calls into pipe-separated text commands,
 * such as MONITOR|n|ACTIVATE or TELEMETRY|id|LEFT, sent through the parent DVR's SendReactToCore.
 * Live, alarm and archive views each go to a monitor whose number, position and size are read from
 * the list object two levels above this camera in the object tree. Static window counters on
 * ClassDvrList are shared by all cameras: opening a view increments one and closing it decrements
 * it. A monitor is deactivated when its counter reaches zero. Alarm views also start an auto-close
 * timer that ends in CloseAlarmVideo, and the persisted PTZ control id gates every telemetry
 * command.
 */
using System;
using System.Runtime.InteropServices;
using BDvrLib;
using BDvrCnfg;
using BObjCnfg;
using BObjLib;

namespace DvrDrarerex
{
    /// <summary>
    /// This GUID is what ObjGetClass returns, so it identifies this camera class to the host.
    /// </summary>
    [
        Guid("8B8B0B21-DF76-487e-BEC5-610BA9359A21")
    ]
    public class ClassCamera : ClassBDvrCameraWindowLess, IDvrDrarerexCamera
    {
        /// <summary>
        /// Telemetry address used in every TELEMETRY command; while empty, PTZ moves and presets
        /// send nothing. It is saved and loaded under the key PtzControlId and can be set through
        /// IDvrDrarerexCamera.
        /// </summary>
        private string ptzControlId = String.Empty;

        /// <summary>
        /// Initialize(this) runs before the duration list is filled; each entry pairs a label with
        /// milliseconds, so 3 minutes is 180000.
        /// </summary>
        public ClassCamera()
        {
            Initialize(this);
            RecordingDuration.Add("1 cек", 1000);
            RecordingDuration.Add("3 cек", 3000);
            RecordingDuration.Add("10 cек", 10000);
            RecordingDuration.Add("30 cек", 30000);
            RecordingDuration.Add("1 мин", 60000);
            RecordingDuration.Add("3 мин", 180000);
            RecordingDuration.Add("10 мин", 600000);
            // Selects the entry at position 2 in the order the entries were added above.
            RecordingDuration.ItemIndex = 2;
        }

        private enum StartClientMode
        {
            Live,
            Alarm,
            Archive
        }

        /// <summary>
        /// Null when no DVR is attached or when the attached one does not implement IDvrDrarerex,
        /// which makes SendReactToCore do nothing.
        /// </summary>
        private IDvrDrarerex DvrDrarerex
        {
            get
            {
                if (Dvr == null)
                    return null;
                return Dvr as IDvrDrarerex;
            }
        }

        /// <summary>
        /// The list is the camera object's grandparent; this returns null if Obj, its parent or its
        /// grandparent is missing, or if the cast fails.
        /// </summary>
        private IDvrDrarerexList DvrList
        {
            get
            {
                if ((Obj == null) || (Obj.Parent == null) || (Obj.Parent.Parent == null))
                    return null;
                return Obj.Parent.Parent as IDvrDrarerexList;
            }
        }

        private DvrDrarerexWrpLib.IDvrDrarerexWrp Wrp
        {
            get
            {
                return DvrList.Wrp;
            }
        }

        /// <summary>
        /// Every command in this class passes through here, and commands are dropped silently while
        /// DvrDrarerex is null.
        /// </summary>
        private void SendReactToCore(string Reaction)
        {
            if (DvrDrarerex != null)
                DvrDrarerex.SendReactToCore(Reaction);
        }

        /// <summary>
        /// Runs only for the first window of its kind, meaning alarm when AutoCloseEnabled and live
        /// otherwise. It leaves the monitor deactivated, and the caller activates it next.
        /// </summary>
        private void ShowMonitorOnTop(int Monitor, bool AutoCloseEnabled)
        {
            if ((AutoCloseEnabled && ClassDvrList.AlarmWindowCount == 0) ||
                (!AutoCloseEnabled && ClassDvrList.LiveWindowCount == 0))
            {
                SendReactToCore("MONITOR|" + Monitor + "|DEACTIVATE");
                SendReactToCore("MONITOR|" + Monitor + "|ACTIVATE");
                SendReactToCore("MONITOR|" + Monitor + "|DEACTIVATE");
            }
        }

        /// <summary>
        /// AutoCloseEnabled picks the alarm set of monitor settings, otherwise the live set. The
        /// counter is increased only after ShowMonitorOnTop has read it, so that check sees the
        /// count from before this window opened.
        /// </summary>
        private void OpenLiveInternal(bool AutoCloseEnabled)
        {
            int monitor;
            monitor = (AutoCloseEnabled) ? DvrList.AlarmVideoMonitor : DvrList.LiveVideoMonitor;
            ShowMonitorOnTop(monitor, AutoCloseEnabled);
            int width = (AutoCloseEnabled) ? DvrList.AlarmVideoMonitorWidth : DvrList.LiveVideoMonitorWidth;
            int height = (AutoCloseEnabled) ? DvrList.AlarmVideoMonitorHeight : DvrList.LiveVideoMonitorHeight;
            int x = (AutoCloseEnabled) ? DvrList.AlarmVideoX : DvrList.LiveVideoX;
            int y = (AutoCloseEnabled) ? DvrList.AlarmVideoY : DvrList.LiveVideoY;
            SendReactToCore("MONITOR|" + monitor + "|ACTIVATE");
            // Example: with x 0, y 0, w 640 and h 480 this sends
            // SETUP|x<0>,y<0>,w<640>,h<480>,overlay<2>,enabled<1>,topmost<1>.
            SendReactToCore("MONITOR|" + monitor + "|SETUP|x<" + x + ">,y<" + y + ">,w<" + width + ">,h<" + height + ">,overlay<2>,enabled<1>,topmost<1>");
            SendReactToCore("MONITOR|" + monitor + "|ADD_SHOW|cam<" + Camera.Input + ">");
            if (AutoCloseEnabled)
                ClassDvrList.AlarmWindowCount++;
            else
                ClassDvrList.LiveWindowCount++;
            FormClosePanel.Init(this.DvrList);
        }

        /// <summary>
        /// Requests a connection, then polls State every 100 ms for at most 100 tries. It blocks
        /// the calling thread for up to about 10 seconds before returning false.
        /// </summary>
        private bool WaitForConnect()
        {
            Dvr.Connected = true;
            for (int i = 0; i < 100; i++)
            {
                if (Dvr.State == BDvrState.dsConnected)
                    return true;
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Returns the result of DvrList.StartClient; the out flag that call also sets is
        /// discarded.
        /// </summary>
        private bool StartClient(StartClientMode Mode)
        {
            bool start;
            return DvrList.StartClient(out start);
        }

        protected override System.Guid ObjGetClass()
        {
            return (typeof(ClassCamera)).GUID;
        }

        protected override bool ObjGetCnfgInfoMultiSelectEnabled()
        {
            return true;
        }

        /// <summary>
        /// Base data is written first, then the PTZ id; ObjLoad reads them back in the same order.
        /// </summary>
        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            pStorage.WriteStr("PtzControlId", ptzControlId);
        }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            // The current value serves as the default, so storage without this key keeps it, which
            // is empty for a new camera.
            ptzControlId = pStorage.ReadStr("PtzControlId", ptzControlId);
        }

        protected override int CameraGetLicenseId()
        {
            return 25;
        }

        /// <summary>
        /// Both live and archive viewing are reported as supported.
        /// </summary>
        protected override bool CameraGetSupported(BDvrCameraSupported value)
        {
            return
                (value == BDvrCameraSupported.dcsAlways) ||
                (value == BDvrCameraSupported.dcsLive) ||
                (value == BDvrCameraSupported.dcsArchive);
        }

        protected override bool CameraGetPtzSupported(BDvrPtzSupported value)
        {
            return
                (value == BDvrPtzSupported.dpsHorizontalVertical) ||
                (value == BDvrPtzSupported.dpsHorizontal) ||
                (value == BDvrPtzSupported.dpsVertical) ||
                (value == BDvrPtzSupported.dpsPreset) ||
                (value == BDvrPtzSupported.dpsZoom);
        }

        protected override void CameraSetPtzControl(BDvrPtzCommand Command)
        {
            // PTZ commands are dropped silently while the camera has no control id (stored with
            // the camera as PtzControlId).
            if (!String.IsNullOrEmpty(ptzControlId))
            {
                // The cast is applied before the division, so integer division truncates: a speed
                // of 57 gives 5, and any speed from 0 to 9 gives 0.
                int speed = (int)Ptz.Speed / 10;
                switch (Command)
                {
                    case BDvrPtzCommand.dpcLeft:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|LEFT|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcRight:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|RIGHT|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcUp:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|UP|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcDown:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|DOWN|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcLeftUp:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|LEFT_UP|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcLeftDown:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|LEFT_DOWN|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcRightUp:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|RIGHT_UP|speed<" + speed + ">,tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcRightDown:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|RIGHT_DOWN|speed<" + speed + ">,tel_prior<2>");
                        break;
                    // Zoom commands carry no speed parameter.
                    case BDvrPtzCommand.dpcZoomIn:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|ZOOM_IN|tel_prior<2>");
                        break;
                    case BDvrPtzCommand.dpcZoomOut:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|ZOOM_OUT|tel_prior<2>");
                        break;
                    // Stop sends four separate stop commands, so pan/tilt, focus, iris and zoom
                    // are all halted whichever of them was moving.
                    case BDvrPtzCommand.dpcStop:
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|STOP|tel_prior<2>");
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|FOCUS_STOP|tel_prior<2>");
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|IRIS_STOP|tel_prior<2>");
                        SendReactToCore("TELEMETRY|" + ptzControlId + "|ZOOM_STOP|tel_prior<2>");
                        break;
                    // Any other command sends nothing.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same empty-id gate as CameraSetPtzControl; preset 3 becomes
        /// GO_PRESET|preset&lt;3&gt;,tel_prior&lt;2&gt;.
        /// </summary>
        protected override void CameraSetPtzPreset(int PresetNumber)
        {
            if (!String.IsNullOrEmpty(ptzControlId))
            {
                SendReactToCore("TELEMETRY|" + ptzControlId + "|GO_PRESET|preset<" + PresetNumber + ">,tel_prior<2>");
            }
        }

        protected override bool CameraGetRecordingSupported(BDvrRecordingSupported value)
        {
            return value == BDvrRecordingSupported.drsEnabled;
        }

        /// <summary>
        /// Auto and manual both start recording on the camera's input; any mode other than these
        /// three sends nothing.
        /// </summary>
        protected override void CameraSetRecordingMode(BDvrRecordingMode value)
        {
            switch (value)
            {
                case BDvrRecordingMode.drmAuto:
                case BDvrRecordingMode.drmManual:
                    SendReactToCore("CAM|" + Camera.Input + "|REC");
                    break;
                case BDvrRecordingMode.drmNone:
                    SendReactToCore("CAM|" + Camera.Input + "|REC_STOP");
                    break;
            }
        }

        /// <summary>
        /// Date and time fields are not zero-padded, so hour 9, minute 7 and second 3 give
        /// time&lt;9:7:3.000&gt;, and milliseconds are always .000. STOP and then PLAY follow, each
        /// after a 500 ms pause, so the caller is blocked for about one second.
        /// </summary>
        protected override void CameraArchiveSetTime(DateTime value)
        {
            SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|ARCH_FRAME_TIME|cam<" + Camera.Input + ">," +
                "date<" + value.Day + "-" + value.Month + "-" + value.Year + ">," +
                "time<" + value.Hour + ":" + value.Minute + ":" + value.Second + ".000" + ">");
            System.Threading.Thread.Sleep(500);
            SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|KEY_PRESSED|key<STOP>");
            System.Threading.Thread.Sleep(500);
            SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|KEY_PRESSED|key<PLAY>");
        }

        protected override void CameraOpenLive(bool AutoCloseEnabled)
        {
            base.CameraOpenLive(AutoCloseEnabled);
            // Nothing happens unless the utility finds a camera with this input under Obj.Parent.
            if ((new BDvrUtilsClass() as IBDvrUtils).GetBDvrCameraByInput(Obj.Parent, Camera.Input, true) != null)
            {
                if (StartClient((AutoCloseEnabled) ? StartClientMode.Alarm : StartClientMode.Live))
                {
                    if (AutoCloseEnabled)
                    {
                        int interval = (DvrList as IBDvrListWindowLess).AutoCloseTime;
                        // A positive count is taken to mean an alarm view is still counting down.
                        // In that case only its countdown is reset to the full interval, and no
                        // second window is opened.
                        if (AutoCloseTimeCount > 0)
                        {
                            AutoCloseTimeCount = interval;
                        }
                        else
                        {
                            OpenLiveInternal(true);
                            StartAutoCloseTimer(interval);
                        }
                    }
                    else
                        OpenLiveInternal(false);
                }
            }
        }

        protected override void CameraCloseLive()
        {
            base.CameraCloseLive();
            // The counter is decremented only while positive, so it never goes below zero. The
            // monitor is deactivated by the close that brings it to zero, and the camera is
            // removed from the monitor in every case.
            if (ClassDvrList.LiveWindowCount > 0)
            {
                ClassDvrList.LiveWindowCount--;
                if (ClassDvrList.LiveWindowCount == 0)
                {
                    SendReactToCore("MONITOR|" + DvrList.LiveVideoMonitor + "|DEACTIVATE");
                }
            }
            SendReactToCore("MONITOR|" + DvrList.LiveVideoMonitor + "|REMOVE|cam<" + Camera.Input + ">");
        }

        protected override void CameraOpenArchive(DateTime value)
        {
            base.CameraOpenArchive(value);
            // Unlike live, archive first waits for the DVR connection. If that wait times out or
            // StartClient fails, nothing is shown and the counter is unchanged.
            if (WaitForConnect())
            {
                if (this.StartClient(StartClientMode.Archive))
                {
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|ACTIVATE");
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|SETUP|x<" + DvrList.ArchiveVideoX + ">," +
                        "y<" + DvrList.ArchiveVideoY + ">," +
                        "w<" + DvrList.ArchiveVideoMonitorWidth + ">," +
                        "h<" + DvrList.ArchiveVideoMonitorHeight + ">," +
                        "overlay<2>,panel<1>,enabled<1>,topmost<1>");
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|ADD_SHOW|cam<" + Camera.Input + ">");
                    // The 500 ms pauses space out frame time, STOP and PLAY, in the same sequence
                    // as CameraArchiveSetTime.
                    System.Threading.Thread.Sleep(500);
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|ARCH_FRAME_TIME|cam<" + Camera.Input + ">," +
                        "date<" + value.Day + "-" + value.Month + "-" + value.Year + ">," +
                        "time<" + value.Hour + ":" + value.Minute + ":" + value.Second + ".000" + ">");
                    System.Threading.Thread.Sleep(500);
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|KEY_PRESSED|key<STOP>");
                    System.Threading.Thread.Sleep(500);
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|KEY_PRESSED|key<PLAY>");
                    ClassDvrList.ArchiveWindowCount++;
                    FormClosePanel.Init(this.DvrList);
                }
            }
        }

        protected override void CameraCloseArchive()
        {
            base.CameraCloseArchive();
            // Follows the same counter rule as CameraCloseLive, applied to the archive counter and
            // monitor.
            if (ClassDvrList.ArchiveWindowCount > 0)
            {
                ClassDvrList.ArchiveWindowCount--;
                if (ClassDvrList.ArchiveWindowCount == 0)
                {
                    SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|DEACTIVATE");
                }
            }
            SendReactToCore("MONITOR|" + DvrList.ArchiveVideoMonitor + "|REMOVE|cam<" + Camera.Input + ">");
        }

        /// <summary>
        /// Called when the auto-close interval elapses; the Interval argument is not used, and the
        /// alarm view is closed.
        /// </summary>
        protected override void CameraAutoCloseTimer(int Interval)
        {
            this.StopAutoCloseTimer();
            CloseAlarmVideo();
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through IDvrDrarerexCamera. The value
        /// is stored unchecked and takes effect on the next PTZ command.
        /// </summary>
        string IDvrDrarerexCamera.PtzControlId
        {
            get
            {
                return ptzControlId;
            }
            set
            {
                ptzControlId = value;
            }
        }

        /// <summary>
        /// Clearing AutoCloseTimeCount makes the next alarm open a new window instead of only
        /// resetting the countdown. DEACTIVATE is sent whenever the counter is zero afterwards,
        /// even if it was already zero, and the camera is always removed from the alarm monitor.
        /// </summary>
        public void CloseAlarmVideo()
        {
            this.StopAutoCloseTimer();
            AutoCloseTimeCount = 0;
            if (ClassDvrList.AlarmWindowCount > 0)
                ClassDvrList.AlarmWindowCount--;
            if (ClassDvrList.AlarmWindowCount == 0)
            {
                SendReactToCore("MONITOR|" + DvrList.AlarmVideoMonitor + "|DEACTIVATE");
            }
            SendReactToCore("MONITOR|" + DvrList.AlarmVideoMonitor + "|REMOVE|cam<" + Camera.Input + ">");
        }
    }
}
