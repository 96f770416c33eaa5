/*
 * Represents one IndigoVision camera under the DVR, building on the window-less base camera. Live
 * and archive requests are passed to the DVR's GUI object. PTZ preset requests go through a lazily
 * created PresetQueue, which either calls PresetCall at once or replays presets from its own
 * thread. The IP address, logical number, preset delay and queue size identify the camera and tune
 * that queue, and they are persisted through the base storage calls.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using BObjLib;
using DvrIndigoVision;
using BDvrLib;
using BDvrCnfg;
using ControlCenterLib;

namespace DvrIndigoVision
{
    [Guid("BE60A5F4-7F7F-4d33-8E54-8C4680D6D2ED")]
    public class ClassCamera : ClassBDvrCameraWindowLess, IDvrIndigoVisionCamera
    {
        #region Data

        private ICamera camera;
        private string ipAddress;
        private PresetQueue presetQueue;

        #endregion

        #region Methods

        public ClassCamera()
        {
            Initialize(this);
        }

        /// <summary>
        /// Created on first use, so loading or setting PresetDelay or PresetQueueSize creates the
        /// queue.
        /// </summary>
        private PresetQueue PresetQueue
        {
            get
            {
                if (presetQueue == null)
                {
                    presetQueue = new PresetQueue(this);
                }
                return presetQueue;
            }
        }

        private IDvrIndigoVision DvrIndigoVision
        {
            get
            {
                if (Dvr == null)
                {
                    return null;
                }
                return Dvr as IDvrIndigoVision;
            }
        }

        private IDvrIndigoVisionGui Gui
        {
            get
            {
                if (Dvr == null)
                {
                    return null;
                }
                // Dvr is checked for null, but a Dvr that is not an IDvrIndigoVision makes
                // DvrIndigoVision null here and this line throws.
                return DvrIndigoVision.Gui;
            }
        }

        /// <summary>
        /// The camera is resolved by IP through the DVR on first use and cached until Done or
        /// ObjDone. Only PTZ cameras are moved. The preset command is sent four times, 10 ms apart,
        /// addressed by Value.Input, the logical number set in Init. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        public void PresetCall(int PresetNumber)
        {
            try
            {
                // get
                if (camera == null && Dvr != null)
                {
                    camera = DvrIndigoVision.GetCamera(IpAddress);
                }
                // preset
                if (camera != null)
                {
                    if (camera.IsPtz && Dvr != null)
                    {
                        IPtz ptz = DvrIndigoVision.Automation.Live.Ptz;
                        for (int i = 0; i < 4; i++)
                        {
                            ptz.MoveToPreset((uint)Value.Input, (uint)PresetNumber);
                            Thread.Sleep(10);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Asks the parent DVR to connect, then polls its State up to 100 times at 100 ms
        /// intervals. It gives up after about 10 seconds and returns false.
        /// </summary>
        private bool WaitForConnect()
        {
            (Obj.Parent as IBDvr).Connected = true;
            for (int i = 0; i < 100; i++)
            {
                if ((Obj.Parent as IBDvr).State == BDvrState.Connected)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        #endregion

        #region Методы ClassBObjCamera

        protected override Guid ObjGetClass()
        {
            return typeof(ClassCamera).GUID;
        }

        protected override bool ObjGetCnfgInfoMultiSelectEnabled()
        {
            return false;
        }

        protected override int CameraGetLicenseId()
        {
            return 24;
        }

        /// <summary>
        /// The base cleanup runs first, then the preset thread is stopped. Then the cached COM
        /// camera is released.
        /// </summary>
        protected override void ObjDone()
        {
            base.ObjDone();

            if (presetQueue != null)
            {
                presetQueue.Done();
                presetQueue = null;
            }
            
            if (camera != null)
            {
                if (Marshal.IsComObject(camera)) Marshal.ReleaseComObject(camera);
                camera = null;
            }
        }

        /// <summary>
        /// The current values serve as defaults, so missing keys leave the settings unchanged.
        /// </summary>
        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);

            ipAddress = pStorage.ReadStr("IpAddress", IpAddress);
            PresetDelay = pStorage.ReadInt("presetDelay", PresetDelay);
            PresetQueueSize = pStorage.ReadInt("presetQueueSize", PresetQueueSize);
        }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);

            pStorage.WriteStr("IpAddress", ipAddress);
            pStorage.WriteInt("presetDelay", PresetDelay);
            pStorage.WriteInt("presetQueueSize", PresetQueueSize);
        }

        protected override bool CameraGetSupported(BDvrCameraSupported value)
        {
            return value == BDvrCameraSupported.Enable ||
                value == BDvrCameraSupported.Disable;
        }

        protected override bool CameraGetPtzSupported(BDvrPtzSupported value)
        {
            return value == BDvrPtzSupported.Enable;
        }

        /// <summary>
        /// The queue decides whether the preset is called at once or replayed later, depending on
        /// Delay.
        /// </summary>
        protected override void CameraSetPtzPreset(int PresetNumber)
        {
            try
            {
                PresetQueue.Enqueue(PresetNumber);
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void CameraSetPtzControl(BDvrPtzCommand Command)
        {
        }

        protected override bool CameraGetRecordingSupported(BDvrRecordingSupported value)
        {
            return value == BDvrRecordingSupported.Enable;
        }

        protected override void CameraSetRecordingMode(BDvrRecordingMode value)
        {
        }

        protected override void CameraArchiveSetTime(DateTime value)
        {
            try
            {
                Gui.OpenArchive(this, value.ToUniversalTime(), false);
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// With auto close, a timer that is already counting is only reset to the DVR's full
        /// auto-close time. Otherwise the live view is opened in its auto-close form and the timer
        /// is started. Without auto close, the other form of the live view is opened.
        /// </summary>
        protected override void CameraOpenLive(bool AutoCloseEnabled)
        {
            base.CameraOpenLive(AutoCloseEnabled);

            if (AutoCloseEnabled)
            {
                int AutoCloseTime = (Dvr as IBDvrListWindowLess).AutoCloseTime;
                if (AutoCloseTimeCount > 0)
                {
                    AutoCloseTimeCount = AutoCloseTime;
                }
                else
                {
                    Gui.OpenLive(this, true);
                    StartAutoCloseTimer(AutoCloseTime);
                }
            }
            else
            {
                Gui.OpenLive(this, false);
            }
        }

        /// <summary>
        /// Both forms of the live view opened by CameraOpenLive are closed.
        /// </summary>
        protected override void CameraCloseLive()
        {
            base.CameraCloseLive();

            try
            {
                Gui.CloseLive(this, true);
                Gui.CloseLive(this, false);
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void CameraOpenArchive(DateTime value)
        {
            base.CameraOpenArchive(value);

            // A zero OLE date, which the default DateTime also converts to, is replaced by the
            // current time.
            if(value.ToOADate() == 0)
            {
                value = DateTime.Now;
            }

            // The archive is opened only if the DVR reaches Connected within the wait in
            // WaitForConnect.
            if (WaitForConnect())
            {
                Gui.OpenArchive(this, value.ToUniversalTime(), true);
            }
        }

        /// <summary>
        /// Closes only the auto-close form of the live view, the one CameraOpenLive opened with the
        /// timer.
        /// </summary>
        protected override void CameraAutoCloseTimer(int Interval)
        {
            StopAutoCloseTimer();

            Gui.CloseLive(this, true);
        }

        #endregion

        #region Аксессоры

        public string IpAddress
        {
            get
            {
                return ipAddress;
            }
        }

        public int PresetDelay
        {
            get
            {
                return PresetQueue.Delay;
            }
            set
            {
                PresetQueue.Delay = value;
            }
        }

        public int PresetQueueSize
        {
            get
            {
                return PresetQueue.Size;
            }
            set
            {
                PresetQueue.Size = value;
            }
        }

        #endregion

        /// <summary>
        /// The logical number goes into Value.Input, which PresetCall uses as the PTZ camera
        /// number.
        /// </summary>
        public void Init(int LogicalNumber, string IpAddress)
        {
            Value.Input = LogicalNumber;
            ipAddress = IpAddress;
        }

        /// <summary>
        /// Drops the cached camera so the next PresetCall looks it up again.
        /// </summary>
        public void Done()
        {
            camera = null;
        }
    }
}
