// Stand-in for BDvrLib, the DVR type library of the security system's object framework (host program, can't be
// had here). 002, 003 and 004 were written against different spellings of the same enums: every spelling is
// here, and spellings of one state share one value.
using System;
using System.Runtime.InteropServices;
using BObjLib;

namespace BDvrLib
{
    public enum BDvrState
    {
        Disabled = 0, BDvrStateDisable = 0, BDvrState_NULL = 0, dsDisabled = 0,
        /// <summary>Waiting for the link (connect requested).</summary>
        Get = 1, dsGet = 1,
        Connected = 2, BDvrState_PROC = 2, BDvrState_ONLINE = 2, dsConnected = 2, bdsExist = 2,
        /// <summary>Link lost.</summary>
        Disconnected = 3, BDvrState_DISCONNECT = 3, BDvrStateConnect = 3, dsDisconnected = 3,
        Reconnect = 4, BDvrState_RECONNECT = 4, dsReconnect = 4,
        Failed = 5, BDvrState_OFFLINE = 5, dsFailed = 5,
    }

    public enum BDvrLiveState
    {
        Closed = 0, BDvrLiveState_CLOSED = 0,
        /// <summary>Waiting for the camera.</summary>
        BDvrLiveStateConnect = 1, Connecting = 1,
        Normal = 2, BDvrLiveStateOpen = 2, BDvrLiveState_OPENED = 2,
        Failed = 3, BDvrLiveState_LOSS = 3,
        Alarm = 4,
        DetectionOn = 5,
        DetectionOff = 6,
    }

    public enum BDvrCameraSupported
    {
        CAMERA_SUPPORT_LIVE = 0, dcsLive = 0,
        CAMERA_SUPPORT_ARCHIVE = 1, dcsArchive = 1,
        CAMERA_SUPPORT_AUTO = 2, dcsAlways = 2, Enable = 2,
        CAMERA_SUPPORT_MANUAL = 3, Disable = 3,
    }

    public enum BDvrPtzSupported
    {
        PTZ_SUPPORT_PAN_TILT = 0, dpsHorizontalVertical = 0,
        dpsHorizontal = 1,
        dpsVertical = 2,
        PTZ_SUPPORT_ZOOM = 3, dpsZoom = 3,
        PTZ_SUPPORT_PRESET = 4, dpsPreset = 4, Enable = 4,
        PTZ_SUPPORT_PRESET_WRITE_PROTECT = 5,
        PTZ_SUPPORT_PRESET_CCD = 6,
    }

    public enum BDvrPtzCommand
    {
        PTZ_COMMAND_STOP = 0, dpcStop = 0,
        PTZ_COMMAND_LEFT = 1, dpcLeft = 1,
        PTZ_COMMAND_RIGHT = 2, dpcRight = 2,
        PTZ_COMMAND_UP = 3, dpcUp = 3,
        PTZ_COMMAND_DOWN = 4, dpcDown = 4,
        PTZ_COMMAND_UP_LEFT = 5, dpcLeftUp = 5,
        PTZ_COMMAND_UP_RIGHT = 6, dpcRightUp = 6,
        PTZ_COMMAND_DOWN_LEFT = 7, dpcLeftDown = 7,
        PTZ_COMMAND_DOWN_RIGHT = 8, dpcRightDown = 8,
        PTZ_COMMAND_ZOOM_IN = 9, dpcZoomIn = 9,
        PTZ_COMMAND_ZOOM_OUT = 10, dpcZoomOut = 10,
    }

    public enum BDvrRecordingSupported
    {
        RECORDING_SUPPORT_MANUAL = 0, drsEnabled = 0, Enable = 0,
        RECORDING_SUPPORT_ALARM = 1,
    }

    public enum BDvrRecordingMode
    {
        RECORDING_MODE_NONE = 0, drmNone = 0,
        RECORDING_MODE_MANUAL = 1, drmManual = 1,
        RECORDING_MODE_ALARM = 2, drmAuto = 2,
    }

    public enum BDvrLiveAdjustSupported
    {
        ADJUST_SUPPORT_FRAME_RATE = 0,
    }

    public enum BDvrArchiveMode
    {
        BDvrArchiveMode_STOP = 0,
        BDvrArchiveMode_PLAY = 1,
        BDvrArchiveMode_SLOW = 2,
    }

    public enum BDvrArchiveState
    {
        BDvrArchiveState_CLOSED = 0,
        BDvrArchiveState_OPENED = 1,
    }

    public enum BDvrArchiveSupported
    {
        BDvrArchiveSupported_PLAY = 0,
    }

    [Guid("5A1F0002-0000-4000-8000-000000000001")]
    public interface IBDvr
    {
        string HostName { get; set; }
        /// <summary>What the operator wants: true asks the driver to connect.</summary>
        bool Connected { get; set; }
        BDvrState State { get; set; }
        DateTime DateTime { get; set; }
        IBObjUnknownList AvailableCameras { get; }
    }

    [Guid("5A1F0002-0000-4000-8000-000000000002")]
    public interface IBDvrList { }

    [Guid("5A1F0002-0000-4000-8000-000000000003")]
    public interface IBDvrListWindowLess
    {
        int AutoCloseTime { get; set; }
        bool StayOnTop { get; set; }
        void CloseAll();
        void ShowAll(bool Visible);
    }

    /// <summary>Camera of a DVR; the host drives it through these methods.</summary>
    [Guid("5A1F0002-0000-4000-8000-000000000004")]
    public interface IBDvrCamera
    {
        string Name { get; set; }
        int Input { get; set; }
        void OpenLive(bool AutoCloseEnabled);
        void CloseLive();
        void OpenArchive(DateTime DateTime);
        void CloseArchive();
        void ArchiveSetTime(DateTime DateTime);
        void PtzControl(BDvrPtzCommand Command);
        void PtzPreset(int PresetNumber);
        BDvrRecordingMode RecordingMode { get; set; }
        bool IsSupported(BDvrCameraSupported Value);
        bool IsPtzSupported(BDvrPtzSupported Value);
        bool IsRecordingSupported(BDvrRecordingSupported Value);
    }

    [Guid("5A1F0002-0000-4000-8000-000000000005")]
    public interface BDvrCamera : IBDvrCamera { }

    /// <summary>A camera whose live window lives outside the host.</summary>
    [Guid("5A1F0002-0000-4000-8000-00000000000B")]
    public interface IBDvrWindowLess
    {
        void CloseLive();
    }

    [Guid("5A1F0002-0000-4000-8000-000000000006")]
    public interface IBDvrLive
    {
        BDvrLiveState State { get; set; }
        DateTime StateTime { get; }
        void SetState(BDvrLiveState State, DateTime DateTime);
    }

    [Guid("5A1F0002-0000-4000-8000-000000000007")]
    public interface IBDvrArchive
    {
        DateTime DateTime { get; set; }
        BDvrArchiveMode Mode { get; set; }
        IBObjPropEnum Speed { get; }
        BDvrArchiveState State { get; set; }
        bool IsSupported(BDvrArchiveSupported Supported);
        bool NeedNewConnection { get; }
        int Width { get; }
        int Height { get; }
    }

    /// <summary>The framework's archive state object (aggregated by DVR lists, which answer what is supported).</summary>
    [Guid("5A1F0002-0000-4000-8000-000000000008")]
    public class BDvrArchiveClass : IBDvrArchive
    {
        private readonly BDvrCnfg.PropEnum speed = new BDvrCnfg.PropEnum();
        private readonly object outer;

        public BDvrArchiveClass(object Outer)
        {
            outer = Outer ?? this;
            speed.Add("1x", 1);
        }

        public DateTime DateTime { get; set; }
        public BDvrArchiveMode Mode { get; set; }
        public IBObjPropEnum Speed { get { return speed; } }
        public BDvrArchiveState State { get; set; }
        public bool IsSupported(BDvrArchiveSupported Supported)
        {
            return outer != this && outer is IBDvrArchive && (outer as IBDvrArchive).IsSupported(Supported);
        }
        public bool NeedNewConnection { get { return false; } }
        public int Width { get { return 0; } }
        public int Height { get { return 0; } }
    }

    [Guid("5A1F0002-0000-4000-8000-000000000009")]
    public interface IBDvrUtils
    {
        /// <summary>The camera with that input among the children of Dvr, or (Available) among its available cameras.</summary>
        BDvrCamera GetBDvrCameraByInput(object Dvr, int Input, bool Available);
        string GetBDvrStateDescription(BDvrState State);
    }

    [Guid("5A1F0002-0000-4000-8000-00000000000A")]
    public class BDvrUtilsClass : IBDvrUtils
    {
        public BDvrCamera GetBDvrCameraByInput(object Dvr, int Input, bool Available)
        {
            if (Available)
                return Find(Dvr is IBDvr ? (Dvr as IBDvr).AvailableCameras : null, Input);
            return Find((Dvr as IBObjChildren) == null ? null : (Dvr as IBObjChildren).Children, Input);
        }

        public string GetBDvrStateDescription(BDvrState State)
        {
            switch (State)
            {
                case BDvrState.Disabled: return "Отключен";
                case BDvrState.Get: return "Ожидание связи";
                case BDvrState.Connected: return "Подключен";
                case BDvrState.Disconnected: return "Потеря связи";
                case BDvrState.Reconnect: return "Переподключение";
                default: return "Ошибка";
            }
        }

        private static BDvrCamera Find(IBObjUnknownList list, int input)
        {
            if (list != null)
                for (int i = 0; i < list.Count; i++)
                    if (list[i] is BDvrCamera && (list[i] as BDvrCamera).Input == input)
                        return list[i] as BDvrCamera;
            return null;
        }
    }
}
