// Stand-in for ControlCenterLib, the COM automation interface of the video management client program (which
// can't be had here). The client is a plain file, ControlCenter.txt in the current folder: the client runs while
// the file exists, and each line is one of its cameras or alarm servers (read when attaching and whenever they
// are asked for):
//   camera;<number>;<name>;<ip address>[;ptz]
//   alarmserver;<name>;<alarm server address>
// Its live and playback video windows (id 1 and 2, panes from 1) are kept in memory; what the panes start and
// stop, layout changes and the PTZ presets called are written to the console, a line each ("ControlCenter: ...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ControlCenterLib
{
    public enum Layout
    {
        Layout1x1, Layout2x2, Layout3x3, Layout4x4, Layout5x5, Layout3x3HotSpot, Layout4x4HotSpot, Layout4x4HotSpotCentre,
        Layout5x5HotSpot, Layout5x5HotSpotCentre, Layout4x3, Layout4x3HotSpot, Layout4x3HotSpotCentre, Layout3x2, Layout6x4
    }

    public enum ApplicationMode { ApplicationModeLive, ApplicationModePlayback }

    public interface ICamera
    {
        string Name { get; }
        uint Number { get; }
        string IpAddress { get; }
        bool IsPtz { get; }
    }

    public interface IAlarmServer
    {
        string Name { get; }
        string IpAddress { get; }
    }

    public interface IVideoWindow
    {
        Layout Layout { get; set; }
        uint VisiblePanesCount { get; }
    }

    public interface IPtz
    {
        void MoveToPreset(uint CameraNumber, uint PresetNumber);
    }

    /// <summary>Camera number shown in each pane (1-based), 0 for an empty pane.</summary>
    public class PaneCameras
    {
        private readonly VideoWindow window;
        internal PaneCameras(VideoWindow Window) { window = Window; }
        public uint this[uint DestId] { get { return window.Get(DestId); } }
    }

    public interface ILive
    {
        PaneCameras CurrentCamera { get; }
        IPtz Ptz { get; }
        void StartCamera(uint DestId, uint CameraNumber);
        void Stop(uint DestId);
    }

    public interface IPlayback
    {
        PaneCameras CurrentCamera { get; }
        void StartCamera(uint DestId, uint CameraNumber, DateTime Time);
        void GoToTime(uint DestId, DateTime Time);
    }

    /// <summary>Video windows by id (1 live, 2 playback).</summary>
    public class VideoWindows
    {
        private readonly Dictionary<int, VideoWindow> windows;
        internal VideoWindows(Dictionary<int, VideoWindow> Windows) { windows = Windows; }
        public object this[int Id] { get { VideoWindow window; return windows.TryGetValue(Id, out window) ? window : null; } }
    }

    public interface IGui
    {
        VideoWindows VideoWindows { get; }
        ApplicationMode ApplicationMode { get; set; }
    }

    public interface IAutomation
    {
        IGui Gui { get; }
        ILive Live { get; }
        IPlayback Playback { get; }
        IList<ICamera> Cameras { get; }
        IList<IAlarmServer> AlarmServers { get; }
    }

    public class Camera : ICamera
    {
        public string Name { get; set; }
        public uint Number { get; set; }
        public string IpAddress { get; set; }
        public bool IsPtz { get; set; }
    }

    public class AlarmServer : IAlarmServer
    {
        public string Name { get; set; }
        public string IpAddress { get; set; }
    }

    public class VideoWindow : IVideoWindow
    {
        private static readonly uint[] panes = { 1, 4, 9, 16, 25, 6, 8, 13, 10, 17, 12, 7, 9, 6, 24 };
        private readonly Dictionary<uint, uint> cameras = new Dictionary<uint, uint>();
        private readonly string name;
        private Layout layout;

        internal VideoWindow(string Name, Layout Layout) { name = Name; layout = Layout; }

        public Layout Layout
        {
            get { return layout; }
            set { if (layout != value) ControlCenter.Show(name + " layout " + value); layout = value; }
        }

        public uint VisiblePanesCount { get { return panes[(int)Layout]; } }

        internal uint Get(uint destId) { lock (cameras) { uint camera; return cameras.TryGetValue(destId, out camera) ? camera : 0; } }

        internal void Set(uint destId, uint camera, string shown)
        {
            lock (cameras) cameras[destId] = camera;
            ControlCenter.Show(name + " pane " + destId + (camera == 0 ? " stopped" : " camera " + camera + shown));
        }
    }

    /// <summary>The running client program (what an automation object attaches to): its file and its windows.</summary>
    internal static class ControlCenter
    {
        public const string File = "ControlCenter.txt";
        public static readonly VideoWindow LiveWindow = new VideoWindow("live", Layout.Layout4x4);
        public static readonly VideoWindow PlaybackWindow = new VideoWindow("playback", Layout.Layout2x2);
        public static ApplicationMode Mode;

        public static bool Running { get { return System.IO.File.Exists(File); } }

        /// <summary>The file's lines of one kind, split at ';'; none once the client quits.</summary>
        public static IEnumerable<string[]> Lines(string Kind)
        {
            string[] lines = Running ? System.IO.File.ReadAllLines(File) : new string[0];
            return lines.Select(l => l.Trim().Split(';')).Where(f => f[0] == Kind).ToArray();
        }

        public static void Show(string Text) { Console.WriteLine("ControlCenter: " + Text); }
    }

    /// <summary>Attaches to the running client; throws as COM does when none runs.</summary>
    public class AutomationClass : IAutomation, IGui, ILive, IPlayback, IPtz
    {
        private readonly VideoWindows windows = new VideoWindows(new Dictionary<int, VideoWindow>
            { { 1, ControlCenter.LiveWindow }, { 2, ControlCenter.PlaybackWindow } });

        public AutomationClass()
        {
            if (!ControlCenter.Running)
                throw new COMException("Server execution failed", unchecked((int)0x80080005));
        }

        public IGui Gui { get { return this; } }
        public ILive Live { get { return this; } }
        public IPlayback Playback { get { return this; } }

        public IList<ICamera> Cameras
        {
            get
            {
                return ControlCenter.Lines("camera").Where(f => f.Length >= 4).Select(f => (ICamera)new Camera
                    { Number = uint.Parse(f[1]), Name = f[2], IpAddress = f[3], IsPtz = f.Length > 4 && f[4] == "ptz" }).ToList();
            }
        }

        public IList<IAlarmServer> AlarmServers
        {
            get
            {
                return ControlCenter.Lines("alarmserver").Where(f => f.Length >= 3).Select(f => (IAlarmServer)new AlarmServer
                    { Name = f[1], IpAddress = f[2] }).ToList();
            }
        }

        public VideoWindows VideoWindows { get { return windows; } }
        public ApplicationMode ApplicationMode { get { return ControlCenter.Mode; } set { ControlCenter.Mode = value; } }
        public IPtz Ptz { get { return this; } }
        PaneCameras ILive.CurrentCamera { get { return new PaneCameras(ControlCenter.LiveWindow); } }
        PaneCameras IPlayback.CurrentCamera { get { return new PaneCameras(ControlCenter.PlaybackWindow); } }
        public void StartCamera(uint DestId, uint CameraNumber) { ControlCenter.LiveWindow.Set(DestId, CameraNumber, ""); }
        public void Stop(uint DestId) { ControlCenter.LiveWindow.Set(DestId, 0, ""); }

        public void StartCamera(uint DestId, uint CameraNumber, DateTime Time)
        {
            ControlCenter.PlaybackWindow.Set(DestId, CameraNumber, " at " + Time.ToString("o"));
        }

        public void GoToTime(uint DestId, DateTime Time)
        {
            ControlCenter.Show("playback pane " + DestId + " at " + Time.ToString("o"));
        }

        public void MoveToPreset(uint CameraNumber, uint PresetNumber)
        {
            ControlCenter.Show("camera " + CameraNumber + " preset " + PresetNumber);
        }
    }
}
