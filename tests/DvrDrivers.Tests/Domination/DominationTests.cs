using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BDeviceLib;
using BDvrLib;
using BObjLib;
using DvrDomination;
using Xunit;

namespace DvrDrivers.Tests
{
    /// <summary>002 as the host joins it: the example host (DvrHost) or its tree built alike, the video server played by a VideoServer.</summary>
    public class DominationTests
    {
#if DEBUG
        private const string Configuration = "Debug";
#else
        private const string Configuration = "Release";
#endif
        private static BObjUnknownListClass Selected(object Obj)
        {
            var selected = new BObjUnknownListClass();
            selected.Add(Obj);
            return selected;
        }

        private static T Field<T>(object Owner, string Name)
        {
            return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        [Fact]
        public void DvrPageKeepsThePortWithinRange()
        {
            var dvr = new ClassDvr();
            using (var page = new FormDvrPP())
            {
                page.Init(Selected(dvr));
                var box = Field<TextBox>(page, "textBoxPort");
                Assert.Equal("7000", box.Text);
                box.Text = "70000";
                Assert.Equal(7000, (dvr as IDvrDomination).Port);
                box.Text = "7001";
                Assert.Equal(7001, (dvr as IDvrDomination).Port);
                Assert.True(page.Changed);
            }
        }

        private class MessageInfo : IBDeviceMessageInfo
        {
            public int MessageCode { get; set; }
            public string Text { get; set; }
        }

        [Fact]
        public void CameraMessagesFromCodeSevenTakeTheData()
        {
            var camera = new ClassCamera() as IBObjMessageSpec;
            var message = new BObjMessageClass { Data = "12", MessageInfo = new MessageInfo { MessageCode = 6, Text = "Камера %nb" } };
            Assert.Equal("Камера %nb", camera.Process(message));
            message.MessageInfo = new MessageInfo { MessageCode = 7, Text = "Камера %nb" };
            Assert.Equal("Камера 12", camera.Process(message));
        }

        /// <summary>A DVR list with one DVR meant to be connected to 127.0.0.1:Port, as the host makes them.</summary>
        private static ClassDvr ConnectedDvr(ClassDvrList List, int Port)
        {
            var dvr = new ClassDvr();
            new BObjUtilsClass().AddBObjToBObjList(dvr, List);
            dvr.HostName = "127.0.0.1";
            dvr.Port = Port;
            dvr.Connected = true;
            return dvr;
        }

        private static bool WaitFor(Func<bool> Done)
        {
            for (int i = 0; i < 400 && !Done(); i++)
                Thread.Sleep(50);
            return Done();
        }

        private static void Done(ClassDvrList List)
        {
            (List as IBObjSpec).BeforeDone();
            (List as IBObjSpec).Done();
        }

        /// <summary>The example host run as a user runs it, on a tree file, against the server.</summary>
        private static string RunHost(string Tree, params string[] Commands)
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "main.sln")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            string tree = Path.GetTempFileName();
            File.WriteAllText(tree, Tree);
            var start = new ProcessStartInfo(Path.Combine(repo, "examples", "DvrHost", "bin", Configuration, "net48", "DvrHost.exe"),
                "002 \"" + tree + "\" " + string.Join(" ", Commands.Select(c => "\"" + c + "\"")))
                { UseShellExecute = false, RedirectStandardOutput = true };
            try
            {
                using (var process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            finally
            {
                File.Delete(tree);
            }
        }

        [Fact]
        public void HostConnectsARecorderOnlineAndDisconnectsIt()
        {
            using (var server = new VideoServer(0, "camera 0 PELCO_D Door", "camera 1 NONE Hall"))
            {
                string output = RunHost("list userName=guest password=guest\n  recorder Name=rec1 HostName=127.0.0.1 Port=" +
                    server.Port + "\n    camera Name=cam1 Input=1\n",
                    "connect rec1", "wait rec1 Connected", "cameras rec1", "disconnect rec1", "wait rec1 Disconnected");
                Assert.Contains("wait rec1 Connected -> ok", output);
                Assert.Contains("state rec1: 3 Подключен.", output);
                Assert.Contains("state cam1: 0 (no message info) BDvrLiveStateOpen", output);
                Assert.Contains("cameras rec1 -> 2: 1 Door; 2 Hall", output);
                Assert.Contains("wait rec1 Disconnected -> ok", output);
                Assert.Contains("state rec1: 6 Потеря связи!", output);
            }
        }

        /// <summary>Runs Test on the tree as the example host builds it: list, recorder on a server that greets with Lines,
        /// camera 1 loaded with its motion alarms on; connected and online. Then removes the tree and stops the server.</summary>
        private static void OnlineTree(Action<VideoServer, ClassDvrList, ClassDvr, ClassCamera> Test, params string[] Lines)
        {
            using (var server = new VideoServer(0, Lines))
            {
                var list = new ClassDvrList();
                (list as IBObjSpec).Init(null);
                var dvr = new ClassDvr { Name = "rec1" };
                (dvr as IBObjSpec).Init(null);
                new BObjUtilsClass().AddBObjToBObjList(dvr, list);
                var camera = new ClassCamera();
                (camera as IBObjSpec).Init(null);
                var storage = new BObjStorageClass();
                storage.WriteStr("Name", "cam1");
                storage.WriteInt("Input", 1);
                storage.WriteBool("AlarmEnabled", true);
                (camera as IBObjPersistStorage).Load(storage, true, false);
                new BObjUtilsClass().AddBObjToBObjList(camera, dvr);
                dvr.HostName = "127.0.0.1";
                dvr.Port = server.Port;
                dvr.Connected = true;
                Assert.True(WaitFor(() => dvr.State == BDvrState.BDvrState_ONLINE && list.FormDominationControl != null));
                try
                {
                    Test(server, list, dvr, camera);
                }
                finally
                {
                    Done(list);
                }
            }
        }

        [Fact]
        public void LiveOpensAndClosesAndAnAlarmEndsAfterItsTime()
        {
            OnlineTree((server, list, dvr, camera) =>
            {
                (list as IBDvrListWindowLess).AutoCloseTime = 1;
                (camera as IBDvrCamera).OpenLive(false);
                Assert.False(list.FormDominationControl.GetCell(camera).IsEmpty);
                // An alarm of a camera shown in a regular cell marks the cell for its time.
                (camera as IBDvrCamera).OpenLive(true);
                Assert.True(list.FormDominationControl.GetCell(camera).Alarmed);
                Assert.True(WaitFor(() => !list.FormDominationControl.GetCell(camera).Alarmed));
                (camera as IBDvrCamera).CloseLive();
                Assert.True(WaitFor(() => list.FormDominationControl.GetCell(camera) == null));
                // Otherwise it opens the camera in an alarm cell, which closes after its time.
                (camera as IBDvrCamera).OpenLive(true);
                Assert.False(list.FormDominationControl.GetCell(camera).IsEmpty);
                Assert.True(WaitFor(() => list.FormDominationControl.GetCell(camera) == null));
            }, "camera 0 NONE Door");
        }

        [Fact]
        public void AlarmLinesOfTheServerChangeTheStateOfACameraWithAlarmsOn()
        {
            OnlineTree((server, list, dvr, camera) =>
            {
                server.Send("alarm 0 lost");
                Assert.True(WaitFor(() => camera.State == BDvrLiveState.BDvrLiveState_LOSS));
                server.Send("alarm 0 restored");
                Assert.True(WaitFor(() => camera.State == BDvrLiveState.BDvrLiveState_OPENED));
            }, "camera 0 NONE Door");
        }

        [Fact]
        public void ArchiveOpensAtATimeAndSeeks()
        {
            OnlineTree((server, list, dvr, camera) =>
            {
                // The server's days with records connect the recorder's player.
                server.Send("days 2026-12-18");
                var time = new DateTime(2026, 12, 18, 10, 0, 0);
                (camera as IBDvrCamera).OpenArchive(time);
                // The player plays on from the time it is given, a second a second.
                Func<DateTime, bool> playsFrom = start => DateTime.FromFileTimeUtc(list.DominationControl.PlayController.PlayTime) - start.ToUniversalTime() is TimeSpan d
                    && d >= TimeSpan.Zero && d < TimeSpan.FromSeconds(30);
                Assert.True(WaitFor(() => playsFrom(time)));
                Assert.NotNull(list.FormDominationControl.GetCell(camera));
                (list as IBDvrArchive).DateTime = time.AddHours(1);
                Assert.True(WaitFor(() => playsFrom(time.AddHours(1))));
            });
        }

        [Fact]
        public void ReconnectOnTheListPageLogsInAgainWithItsCredentials()
        {
            OnlineTree((server, list, dvr, camera) =>
            {
                using (var page = new FormDvrListPP())
                {
                    page.Init(Selected(list));
                    Field<TextBox>(page, "textBoxUserName").Text = "operator";
                    Assert.True(page.Changed);
                    typeof(FormDvrListPP).GetMethod("buttonReconnect_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(page, new object[] { null, EventArgs.Empty });
                }
                Assert.Equal(BDvrState.BDvrState_NULL, dvr.State);
                Assert.True(WaitFor(() => list.DominationControl.LoginManager.Name == "operator" && dvr.State == BDvrState.BDvrState_ONLINE));
            });
        }

        [Fact]
        public void DvrWhoseServerIsDownReconnectsUntilItListens()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            server.Stop();
            var list = new ClassDvrList();
            try
            {
                var dvr = ConnectedDvr(list, port);
                Assert.True(WaitFor(() => dvr.State == BDvrState.BDvrState_RECONNECT));
                using (new VideoServer(port))
                    Assert.True(WaitFor(() => dvr.State == BDvrState.BDvrState_ONLINE && list.DominationControl.ConnectedServers.MoveNext()));
            }
            finally
            {
                Done(list);
            }
        }
    }
}
