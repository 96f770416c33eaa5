using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BDeviceLib;
using BDvrLib;
using BObjLib;
using ControlCenterLib;
using DvrIndigoVision;
using ivbind2Lib;
using Xunit;

namespace DvrDrivers.Tests
{
    /// <summary>003 as the host joins it: the recorder, its cameras and alarm servers on the framework stand-in,
    /// the client program and the alarm servers being their stand-ins.</summary>
    public class IndigoVisionTests : IDisposable, IBObjStateSink
    {
        private readonly ClassDvr dvr = new ClassDvr();
        private readonly ClassCamera camera = new ClassCamera();
        private readonly List<string> messages = new List<string>();

        public IndigoVisionTests()
        {
            ControlCenter.Reset();
            ControlCenter.Cameras.Add(new ControlCenterLib.Camera { Name = "Gate", Number = 5, IpAddress = "10.0.0.5", IsPtz = true });
            lock (IvBind2Class.Servers) IvBind2Class.Servers.Clear();
            lock (IvBind2Class.SentEvents) IvBind2Class.SentEvents.Clear();
            BObjUtilsClass.StateSink = this;
            camera.Init(5, "10.0.0.5");
            camera.Parent = dvr;
        }

        public void Dispose()
        {
            BObjUtilsClass.StateSink = null;
            (dvr as IBObjSpec).BeforeDone();
            (dvr as IBObjSpec).Done();
        }

        void IBObjStateSink.OnState(object Source, BObjMessage Message)
        {
            lock (messages) messages.Add((Message.MessageInfo as IBDeviceMessageInfo).Text);
        }

        private static void WaitFor(Func<bool> Condition)
        {
            for (int i = 0; i < 50 && !Condition(); i++)
                Thread.Sleep(100);
            Assert.True(Condition());
        }

        private static uint LivePane(uint DestId) { return new AutomationClass().Live.CurrentCamera[DestId]; }

        private void ConnectDvr()
        {
            ControlCenter.Running = true;
            dvr.Connected = true;
            WaitFor(() => dvr.State == BDvrState.Connected);
        }

        private ClassAlarmServer AddAlarmServer(string IpAddress)
        {
            var alarmServer = new ClassAlarmServer { IpAddress = IpAddress };
            new BObjUtilsClass().AddBObjToBObjList(alarmServer, dvr);
            return alarmServer;
        }

        [Fact]
        public void LiveVideoGoesToAFreePaneAndAlarmVideoToAnAlarmPane()
        {
            ConnectDvr();
            Assert.True(dvr.UpdateAvailableCamerasComplite);
            Assert.Equal("Gate", (dvr.AvailableCameras[0] as IBObj).Name);

            (camera as IBDvrCamera).OpenLive(false);
            WaitFor(() => LivePane(1) == 5);
            (camera as IBDvrCamera).OpenLive(true);
            WaitFor(() => LivePane(13) == 5);
            Assert.Equal(dvr.AutoCloseTime, camera.AutoCloseTimeCount);

            (camera as IBDvrCamera).CloseLive();
            WaitFor(() => LivePane(1) == 0 && LivePane(13) == 0);
        }

        [Fact]
        public void RecorderFailsWhileTheClientIsNotRunning()
        {
            dvr.Connected = true;
            WaitFor(() => dvr.State == BDvrState.Failed);
            Assert.Null(dvr.Automation);
            ControlCenter.Running = true;
            WaitFor(() => dvr.State == BDvrState.Connected);
        }

        [Fact]
        public void ArchiveStartsThePlaybackPaneAtTheUtcTime()
        {
            ConnectDvr();
            var time = new DateTime(2024, 3, 5, 9, 7, 4, DateTimeKind.Local);
            (camera as IBDvrCamera).OpenArchive(time);
            Assert.Equal(ApplicationMode.ApplicationModePlayback, ControlCenter.Mode);
            Assert.Equal(5u, new AutomationClass().Playback.CurrentCamera[1]);
            Assert.Equal(time.ToUniversalTime(), ControlCenter.PlaybackWindow.Times[1]);
        }

        [Fact]
        public void PresetIsCalledOnAPtzCameraFourTimes()
        {
            ConnectDvr();
            (camera as IBDvrCamera).PtzPreset(7);
            Assert.Equal(Enumerable.Repeat("5:7", 4), ControlCenter.Presets);
        }

        [Fact]
        public void AlarmServerDetectorsSetTheCameraStates()
        {
            lock (IvBind2Class.Servers) IvBind2Class.Servers.Add("10.0.0.9");
            var alarmServer = AddAlarmServer("10.0.0.9");
            alarmServer.Connected = true;
            WaitFor(() => alarmServer.State == BDvrState.Connected);
            Assert.Equal(BDeviceState.Online, (alarmServer as IBDevice).State);
            lock (messages) Assert.Equal(new[] { "Ожидание связи.", "Подключен." }, messages);

            var time = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            IvBind2Class.RaiseDetectorUpdate(new detector { TriggerSource = new TriggerSource { IpAddress = "10.0.0.5", Type = DetectorType.dtSource },
                State = DetectorState.dsActivated, TimeActivated = time });
            Assert.Equal(BDvrLiveState.Alarm, camera.State);
            Assert.Equal(time.ToLocalTime(), camera.StateTime);
            IvBind2Class.RaiseDetectorUpdate(new detector { TriggerSource = new TriggerSource { IpAddress = "10.0.0.5", Type = DetectorType.dtBinary },
                State = DetectorState.dsDeactivated, TimeActivated = time });
            Assert.Equal(BDvrLiveState.Failed, camera.State);

            IvBind2Class.RaiseServerDisconnect("10.0.0.9");
            Assert.Equal(BDvrState.Failed, alarmServer.State);
            Assert.Equal(BDeviceState.FatalError, (alarmServer as IBDevice).State);
            WaitFor(() => alarmServer.State == BDvrState.Connected);

            alarmServer.Connected = false;
            Assert.Equal(BDvrState.Disconnected, alarmServer.State);
        }

        [Fact]
        public void UserActionIsSentOnlyWhileTheAlarmServerIsConnected()
        {
            var alarmServer = AddAlarmServer("10.0.0.9");
            (alarmServer as IBDeviceUserAction).Execute(3);
            lock (IvBind2Class.Servers) IvBind2Class.Servers.Add("10.0.0.9");
            alarmServer.Connected = true;
            WaitFor(() => alarmServer.State == BDvrState.Connected);
            (alarmServer as IBDeviceUserAction).Execute(3);
            lock (IvBind2Class.SentEvents) Assert.Equal(new[] { "10.0.0.9:3" }, IvBind2Class.SentEvents);
            alarmServer.Connected = false;
        }

        private static T Field<T>(object Owner, string Name)
        {
            for (Type type = Owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(Owner);
            }
            throw new MissingFieldException(Name);
        }

        [Fact]
        public void DvrPageNeedsTheClientFileAndAShortPassword()
        {
            var selected = new BObjUnknownListClass();
            selected.Add(dvr);
            using (var page = new FormDvrPP())
            {
                page.Init(selected);
                Assert.Contains(dvr.ClientPath, Field<Label>(page, "labelClientPathMessage").Text);
                Field<TextBox>(page, "textBoxPassword").Text = new string('x', 15);
                Assert.NotEmpty(Field<Label>(page, "labelPasswordMessage").Text);
                Field<TextBox>(page, "textBoxPassword").Text = new string('x', 14);
                Assert.True(string.IsNullOrEmpty(Field<Label>(page, "labelPasswordMessage").Text));
                Assert.False(Field<Button>(page, "buttonConnect").Enabled);
            }
        }

        [Fact]
        public void GuiPageSetsTheLiveLayoutOfTheClient()
        {
            ConnectDvr();
            var selected = new BObjUnknownListClass();
            selected.Add(dvr);
            using (var page = new FormGuiPP())
            {
                page.Init(selected);
                Assert.False(page.Changed);
                Field<ComboBox>(page, "comboBoxLayoutLive").SelectedIndex = (int)DvrIndigoVisionGuiLayout.Layout2x2;
                Assert.True(page.Changed);
                Assert.Equal(DvrIndigoVisionGuiLayout.Layout2x2, dvr.Gui.LayoutLive);
                Assert.Equal(ControlCenterLib.Layout.Layout2x2, ControlCenter.LiveWindow.Layout);
                Field<CheckedListBox>(page, "checkedListBoxAlarmWindows").SetItemChecked(0, true);
                Assert.True((bool)dvr.Gui.AlarmWindows.get_Values(0));
            }
        }
    }
}
