using System;
using System.Linq;
using System.Threading;
using BDvrLib;
using BObjLib;
using DvrDrarerex;
using Stubs.DvrDrarerexWrp;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DvrDrivers.Tests
{
    /// <summary>004 as the host joins it: list, recorder and camera objects on the framework stand-in,
    /// the wrapper being the COM server's stand-in.</summary>
    public class DrarerexTests : IDisposable
    {
        private readonly DvrDrarerexWrpServer server = new DvrDrarerexWrpServer();
        private readonly ClassDvrList list;
        private readonly ClassDvr dvr;
        private readonly ClassCamera camera;

        public DrarerexTests()
        {
            ClassDvrList.LiveWindowCount = ClassDvrList.AlarmWindowCount = ClassDvrList.ArchiveWindowCount = 0;
            server.ReachableHosts.Add("srv");
            ClassDvrList.CreateWrp = () => server;
            list = new ClassDvrList();
            (list as IDvrDrarerexList).AutoStartClientEnabled = false;
            dvr = new ClassDvr { Parent = list, HostName = "srv", IidkId = 7 };
            camera = new ClassCamera { Parent = dvr, Input = 3 };
        }

        public void Dispose()
        {
            (list as IBObjSpec).BeforeDone();
            (list as IBObjSpec).Done();
        }

        private void ConnectDvr()
        {
            dvr.Connected = true;
            for (int i = 0; i < 50 && dvr.State != BDvrState.dsConnected; i++)
                Thread.Sleep(100);
            Assert.Equal(BDvrState.dsConnected, dvr.State);
        }

        private string[] Sent()
        {
            lock (server.Sent) return server.Sent.ToArray();
        }

        [Fact]
        public void LiveVideoOpensOnTheLiveMonitorAndCloses()
        {
            ConnectDvr();
            (camera as IBDvrCamera).OpenLive(false);
            Assert.Equal(new[] { "7:MONITOR|1|DEACTIVATE", "7:MONITOR|1|ACTIVATE", "7:MONITOR|1|DEACTIVATE", "7:MONITOR|1|ACTIVATE",
                "7:MONITOR|1|SETUP|x<0>,y<0>,w<640>,h<480>,overlay<2>,enabled<1>,topmost<1>", "7:MONITOR|1|ADD_SHOW|cam<3>" }, Sent());
            Assert.Equal(1, ClassDvrList.LiveWindowCount);
            Assert.NotNull(FormClosePanel.Value);

            server.Sent.Clear();
            (list as IDvrDrarerexList).CloseLive();
            Assert.Equal(new[] { "7:MONITOR|1|DEACTIVATE", "7:MONITOR|1|REMOVE|cam<3>" }, Sent());
            Assert.Equal(0, ClassDvrList.LiveWindowCount);
        }

        [Fact]
        public void UnreachableServerLeavesTheRecorderFailedAndSendsNothing()
        {
            dvr.HostName = "other";
            dvr.Connected = true;
            for (int i = 0; i < 30 && dvr.State != BDvrState.dsFailed; i++)
                Thread.Sleep(100);
            Assert.Equal(BDvrState.dsFailed, dvr.State);
            Assert.False(dvr.SendReactToCore("X"));
            dvr.Connected = false;
            for (int i = 0; i < 30 && dvr.State != BDvrState.dsDisabled; i++)
                Thread.Sleep(100);
            Assert.Equal(BDvrState.dsDisabled, dvr.State);
        }

        [Fact]
        public void ServerMessagesReachOnlyTheRecorderWithTheirIidkId()
        {
            var other = new ClassDvr { Parent = list, HostName = "srv", IidkId = 8 };
            var otherCamera = new ClassCamera { Parent = other, Input = 3 };
            server.Receive("CAM|3|MD_START", 7);
            Assert.Equal(BDvrLiveState.Alarm, camera.State);
            Assert.Equal(BDvrLiveState.Closed, otherCamera.State);
            server.Receive("CAM|3|DETACH", 7);
            Assert.Equal(BDvrLiveState.Failed, camera.State);
            server.Receive("MONITOR|1|ACTIVATE", 7);
            Assert.Equal(BDvrLiveState.Failed, camera.State);
        }

        [Fact]
        public void RepeatedAlarmRestartsTheCountdownInsteadOfOpeningAnotherWindow()
        {
            ConnectDvr();
            list.AutoCloseTime = 30;
            (camera as IBDvrCamera).OpenLive(true);
            Thread.Sleep(1500);
            Assert.True(camera.AutoCloseTimeCount < 30);
            int sent = Sent().Length;
            (camera as IBDvrCamera).OpenLive(true);
            Assert.Equal(30, camera.AutoCloseTimeCount);
            Assert.Equal(sent, Sent().Length);
            Assert.Equal(1, ClassDvrList.AlarmWindowCount);
            Assert.Contains("7:MONITOR|3|ADD_SHOW|cam<3>", Sent());

            server.Sent.Clear();
            (list as IDvrDrarerexList).CloseAlarm();
            Assert.Equal(new[] { "7:MONITOR|3|DEACTIVATE", "7:MONITOR|3|REMOVE|cam<3>" }, Sent());
            Assert.Equal(0, camera.AutoCloseTimeCount);
        }

        [Fact]
        public void ArchiveOpensAtTheRequestedTime()
        {
            ConnectDvr();
            (camera as IBDvrCamera).OpenArchive(new DateTime(2024, 3, 5, 9, 7, 4));
            Assert.Equal(new[] { "7:MONITOR|2|ACTIVATE", "7:MONITOR|2|SETUP|x<0>,y<0>,w<640>,h<480>,overlay<2>,panel<1>,enabled<1>,topmost<1>",
                "7:MONITOR|2|ADD_SHOW|cam<3>", "7:MONITOR|2|ARCH_FRAME_TIME|cam<3>,date<5-3-2024>,time<9:7:4.000>",
                "7:MONITOR|2|KEY_PRESSED|key<STOP>", "7:MONITOR|2|KEY_PRESSED|key<PLAY>" }, Sent());
            Assert.Equal(1, ClassDvrList.ArchiveWindowCount);
        }

        [Fact]
        public void PtzNeedsAControlIdAndSendsATenthOfTheSpeed()
        {
            ConnectDvr();
            camera.Ptz.Speed = 75;
            (camera as IBDvrCamera).PtzControl(BDvrPtzCommand.dpcLeft);
            Assert.Empty(Sent());
            (camera as IDvrDrarerexCamera).PtzControlId = "5";
            (camera as IBDvrCamera).PtzControl(BDvrPtzCommand.dpcLeft);
            (camera as IBDvrCamera).PtzPreset(2);
            Assert.Equal(new[] { "7:TELEMETRY|5|LEFT|speed<7>,tel_prior<2>", "7:TELEMETRY|5|GO_PRESET|preset<2>,tel_prior<2>" }, Sent());
        }
    
        private static FormDvrPP OpenPage(object Dvr)
        {
            var page = new FormDvrPP();
            var selected = new BObjUnknownListClass();
            selected.Add(Dvr);
            page.Init(selected);
            return page;
        }

        private static T Field<T>(object Owner, string Name)
        {
            return (T)typeof(FormDvrPP).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        [Fact]
        public void DvrPageRefusesAnIidkIdAnotherRecorderHas()
        {
            new ClassDvr { Parent = list, HostName = "srv2", IidkId = 8 };
            using (var page = OpenPage(dvr))
            {
                Field<TextBox>(page, "textBoxIidk").Text = "8";
                Assert.NotEmpty(Field<Label>(page, "labelPortMessage").Text);
                Assert.Equal(7, dvr.IidkId);
                Assert.False(page.Changed);
                Field<TextBox>(page, "textBoxIidk").Text = "9";
                Assert.Empty(Field<Label>(page, "labelPortMessage").Text);
                Assert.Equal(9, dvr.IidkId);
                Assert.True(page.Changed);
            }
        }

        [Fact]
        public void DvrPageBlocksConnectingToAServerAnotherConnectedRecorderUses()
        {
            var other = new ClassDvr { Parent = list, HostName = "SRV", IidkId = 8 };
            using (var page = OpenPage(dvr))
            {
                MethodInfo ready = typeof(FormDvrPP).GetMethod("ReadyToConnect", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True((bool)ready.Invoke(page, new object[] { dvr }));
                other.Connected = true;
                Assert.False((bool)ready.Invoke(page, new object[] { dvr }));
                dvr.IidkId = 0;
                other.Connected = false;
                Assert.False((bool)ready.Invoke(page, new object[] { dvr }));
            }
        }
    }
}
