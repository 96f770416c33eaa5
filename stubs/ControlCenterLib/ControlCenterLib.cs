// Stand-in for ControlCenterLib, the COM automation interface of the video management client program (which
// can't be had here). It models one running client in memory: its cameras and alarm servers, a live and a
// playback video window (id 1 and 2) whose panes show camera numbers, and the PTZ presets called.
using System;
using System.Collections.Generic;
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

        public Layout Layout { get; set; }
        public uint VisiblePanesCount { get { return panes[(int)Layout]; } }
        /// <summary>Start time of each playback pane.</summary>
        public readonly Dictionary<uint, DateTime> Times = new Dictionary<uint, DateTime>();

        internal uint Get(uint destId) { lock (cameras) { uint camera; return cameras.TryGetValue(destId, out camera) ? camera : 0; } }
        internal void Set(uint destId, uint camera) { lock (cameras) cameras[destId] = camera; }
    }

    /// <summary>The running client program (what an automation object attaches to).</summary>
    public static class ControlCenter
    {
        public static bool Running;
        public static readonly List<ICamera> Cameras = new List<ICamera>();
        public static readonly List<IAlarmServer> AlarmServers = new List<IAlarmServer>();
        public static readonly VideoWindow LiveWindow = new VideoWindow { Layout = Layout.Layout4x4 };
        public static readonly VideoWindow PlaybackWindow = new VideoWindow { Layout = Layout.Layout2x2 };
        public static ApplicationMode Mode;
        /// <summary>Presets called, as "&lt;camera number&gt;:&lt;preset&gt;".</summary>
        public static readonly List<string> Presets = new List<string>();

        public static void Reset()
        {
            Running = false;
            Cameras.Clear();
            AlarmServers.Clear();
            for (uint i = 1; i <= 25; i++) { LiveWindow.Set(i, 0); PlaybackWindow.Set(i, 0); }
            LiveWindow.Layout = Layout.Layout4x4;
            PlaybackWindow.Layout = Layout.Layout2x2;
            PlaybackWindow.Times.Clear();
            Mode = ApplicationMode.ApplicationModeLive;
            lock (Presets) Presets.Clear();
        }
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
        public IList<ICamera> Cameras { get { return ControlCenter.Cameras; } }
        public IList<IAlarmServer> AlarmServers { get { return ControlCenter.AlarmServers; } }
        public VideoWindows VideoWindows { get { return windows; } }
        public ApplicationMode ApplicationMode { get { return ControlCenter.Mode; } set { ControlCenter.Mode = value; } }
        public IPtz Ptz { get { return this; } }
        PaneCameras ILive.CurrentCamera { get { return new PaneCameras(ControlCenter.LiveWindow); } }
        PaneCameras IPlayback.CurrentCamera { get { return new PaneCameras(ControlCenter.PlaybackWindow); } }
        public void StartCamera(uint DestId, uint CameraNumber) { ControlCenter.LiveWindow.Set(DestId, CameraNumber); }
        public void Stop(uint DestId) { ControlCenter.LiveWindow.Set(DestId, 0); }

        public void StartCamera(uint DestId, uint CameraNumber, DateTime Time)
        {
            ControlCenter.PlaybackWindow.Set(DestId, CameraNumber);
            ControlCenter.PlaybackWindow.Times[DestId] = Time;
        }

        public void GoToTime(uint DestId, DateTime Time) { ControlCenter.PlaybackWindow.Times[DestId] = Time; }

        public void MoveToPreset(uint CameraNumber, uint PresetNumber)
        {
            lock (ControlCenter.Presets) ControlCenter.Presets.Add(CameraNumber + ":" + PresetNumber);
        }
    }
}
