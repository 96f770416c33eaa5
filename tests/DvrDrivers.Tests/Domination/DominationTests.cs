using System;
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
    /// <summary>002 as the host joins it, without a video server: the control thread's loop, the pages, the messages.</summary>
    public class DominationTests
    {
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
        public void ControlThreadTicksFromItsTimerMessages()
        {
            int ticks = 0;
            var thread = new ClassDominationControlThread(null, null);
            thread.TimerTick += () => Interlocked.Increment(ref ticks);
            try
            {
                for (int i = 0; i < 30 && ticks == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(1, ticks);
            }
            finally
            {
                thread.Dispose();
            }
        }

        [Fact]
        public void ListPageEditsTheCredentials()
        {
            var list = new ClassDvrList();
            try
            {
                using (var page = new FormDvrListPP())
                {
                    page.Init(Selected(list));
                    Assert.Equal("guest", Field<TextBox>(page, "textBoxUserName").Text);
                    Assert.False(page.Changed);
                    Field<TextBox>(page, "textBoxUserName").Text = "operator";
                    Assert.Equal("operator", (list as IDvrDominationList).UserName);
                    Assert.True(page.Changed);
                }
            }
            finally
            {
                (list as IBObjSpec).BeforeDone();
                (list as IBObjSpec).Done();
            }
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

        [Fact]
        public void DvrGoesOnlineAgainstAListeningServer()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var list = new ClassDvrList();
            try
            {
                var dvr = ConnectedDvr(list, ((IPEndPoint)server.LocalEndpoint).Port);
                Assert.True(WaitFor(() => dvr.State == BDvrState.BDvrState_ONLINE && list.DominationControl.ConnectedServers.MoveNext()));
            }
            finally
            {
                Done(list);
                server.Stop();
            }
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
                server = new TcpListener(IPAddress.Loopback, port);
                server.Start();
                Assert.True(WaitFor(() => dvr.State == BDvrState.BDvrState_ONLINE && list.DominationControl.ConnectedServers.MoveNext()));
            }
            finally
            {
                Done(list);
                server.Stop();
            }
        }
    }
}
