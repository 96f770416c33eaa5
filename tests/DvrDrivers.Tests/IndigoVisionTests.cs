/*
 * Each test gets a fresh fixture: a loopback alarm listener on a free port, a client file in the
 * working directory naming a camera and an alarm server at that listener, a recorder created from
 * the plug-in assembly by class id, and a camera child loaded from storage. Create finds a
 * concrete class by its GUID and calls Init. Add looks up a child class by caption in the
 * recorder's list info, attaches the new object and loads its values. WaitFor pumps the message
 * loop while polling, so window and timer work on this thread keeps running.
 */
using System;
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
using DvrIndigoVision;
using Xunit;

namespace DvrDrivers.Tests
{
    /// <summary>003 as the host joins it (the tree built as examples/DvrHost builds it): the client is the stand-in's
    /// ControlCenter.txt, the alarm server a local TCP listener sending detector lines.</summary>
    public class IndigoVisionTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and address is read from it once the listener
        /// has started.
        /// </summary>
        private readonly TcpListener alarmServer = new TcpListener(IPAddress.Loopback, 0);
        private readonly string address;
        private readonly ClassDvr dvr;
        private readonly ClassCamera camera;

        public IndigoVisionTests()
        {
            alarmServer.Start();
            address = "127.0.0.1:" + ((IPEndPoint)alarmServer.LocalEndpoint).Port;
            File.WriteAllText("ControlCenter.txt", "camera;5;Gate;127.0.0.5;ptz\nalarmserver;Hall;" + address + "\n");
            // The recorder's class is found through the configuration object's ClassId; the cast
            // throws if that class is not ClassDvr.
            dvr = (ClassDvr)Create(new ClassCnfg().ClassId);
            camera = (ClassCamera)Add("Видеокамера", s => { s.WriteStr("Name", "gate"); s.WriteStr("IpAddress", "127.0.0.5"); s.WriteInt("Input", 5); });
        }

        public void Dispose()
        {
            (dvr as IBObjSpec).BeforeDone();
            (dvr as IBObjSpec).Done();
            // The listener is stopped only after the recorder has finished its shutdown.
            alarmServer.Stop();
            // The path is relative, so the file is removed from whatever directory the tests run
            // in.
            File.Delete("ControlCenter.txt");
        }

        /// <summary>The plug-in's object of that class id, as the host creates it from its catalogue.</summary>
        private static object Create(Guid ClassId)
        {
            // First throws InvalidOperationException when no concrete class in the plug-in
            // assembly carries that GUID.
            object obj = Activator.CreateInstance(typeof(ClassCnfg).Assembly.GetTypes().First(t => t.IsClass && !t.IsAbstract && t.GUID == ClassId));
            (obj as IBObjSpec).Init(null);
            return obj;
        }

        /// <summary>A child of the recorder of the child class with that caption, loaded from its storage.</summary>
        private object Add(string Caption, Action<BObjStorage> Values)
        {
            // The recorder's list info gives the child classes it accepts; First throws if no
            // entry has that caption.
            object obj = Create((dvr as IBObjCnfg).GetListInfo(dvr).First(i => i.Name == Caption).ClassId);
            new BObjUtilsClass().AddBObjToBObjList(obj, dvr);
            var storage = new BObjStorageClass();
            Values(storage);
            (obj as IBObjPersistStorage).Load(storage, true, false);
            return obj;
        }

        private static void WaitFor(Func<bool> Condition)
        {
            // At most 100 rounds of 100 ms, about 10 s, with DoEvents each round; the final
            // assertion checks the condition once more.
            for (int i = 0; i < 100 && !Condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(Condition());
        }

        [Fact]
        public void RecorderConnectsItsAlarmServerWhoseDetectorLinesSetTheCameraStateAndUserActionsReachIt()
        {
            // The alarm server child is pointed at the local listener, so connecting the recorder
            // makes it dial in there.
            var server = (ClassAlarmServer)Add("Сервер тревог", s => s.WriteStr("nvrIpAddress", address));
            dvr.Connected = true;
            // Pending is polled without blocking, so the AcceptTcpClient below returns at once.
            WaitFor(() => alarmServer.Pending());
            using (TcpClient connection = alarmServer.AcceptTcpClient())
            {
                WaitFor(() => server.State == BDvrState.Connected);
                var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true };
                writer.WriteLine("127.0.0.5 dtSource dsActivated 2024-01-02T03:04:05Z");
                WaitFor(() => camera.State == BDvrLiveState.Alarm);
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime(), camera.StateTime);
                // A deactivated line from the same address moves the camera to Failed.
                writer.WriteLine("127.0.0.5 dtBinary dsDeactivated 2024-01-02T03:04:06Z");
                WaitFor(() => camera.State == BDvrLiveState.Failed);

                (server as IBDeviceUserAction).Execute(3);
                // User action 3 must come back on the same connection as a line beginning "event 3
                // ".
                Assert.StartsWith("event 3 ", new StreamReader(connection.GetStream()).ReadLine());
            }
            // Leaving the using block closes the connection, after which the server is expected to
            // go Failed.
            WaitFor(() => server.State == BDvrState.Failed);
            // AcceptTcpClient blocks until the alarm server dials in again; that connection is
            // closed at once before the recorder is disconnected.
            alarmServer.AcceptTcpClient().Close();
            dvr.Connected = false;
            WaitFor(() => !server.Connected);
        }

        [Fact]
        public void AlarmServerIsSavedAndLoaded()
        {
            var server = Add("Сервер тревог", s => { s.WriteStr("Name", "Hall"); s.WriteStr("nvrIpAddress", address); });
            var storage = new BObjStorageClass();
            (server as IBObjPersistStorage).Save(storage, false);
            var loaded = (ClassAlarmServer)Add("Сервер тревог", s => { });
            (loaded as IBObjPersistStorage).Load(storage, false, false);
            Assert.Equal("Hall " + address, (loaded as IBObj).Name + " " + loaded.IpAddress);
        }

        private static T Field<T>(object Owner, string Name)
        {
            return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        /// <summary>Runs Test on the recorder's alarm-server page, shown in a parent form as the host shows it.</summary>
        private void OnAlarmServerPage(Action<FormAlarmServerListPP> Test)
        {
            var selected = new BObjUnknownListClass();
            selected.Add(dvr);
            using (var frame = new Form())
            using (var page = new FormAlarmServerListPP())
            {
                // The page sits in a shown form before Init, and DoDone runs after the test body.
                frame.Controls.Add(page);
                page.Show();
                frame.Show();
                page.Init(selected);
                Test(page);
                page.DoDone();
            }
        }

        [Fact]
        public void AlarmServerIsAddedAndRemovedOnItsPage()
        {
            dvr.Connected = true;
            OnAlarmServerPage(page =>
            {
                // Waits, with messages pumped, until the button is enabled before clicking it.
                WaitFor(() => Field<Button>(page, "buttonUpdateAvailable").Enabled);
                Field<Button>(page, "buttonUpdateAvailable").PerformClick();
                ListView available = Field<ListView>(page, "listViewAvailable");
                // The only available entry is the Hall server from the client file; once added it
                // leaves the available list.
                available.Items[0].Selected = true;
                Field<Button>(page, "buttonAdd").PerformClick();
                var added = new BObjUtilsClass().EnumByInterfaceId(dvr, typeof(IDvrIndigoVisionAlarmServer).GUID, false);
                Assert.Equal(1, added.Count);
                Assert.Equal("Hall " + address, (added[0] as IBObj).Name + " " + (added[0] as IDvrIndigoVisionAlarmServer).IpAddress);
                Assert.Empty(available.Items);

                Field<ListView>(page, "listView").Items[0].Selected = true;
                // Removing the added server empties the page's list and puts the entry back among
                // the available ones.
                Field<Button>(page, "buttonRemove").PerformClick();
                Assert.Equal(0, new BObjUtilsClass().EnumByInterfaceId(dvr, typeof(IDvrIndigoVisionAlarmServer).GUID, false).Count);
                Assert.Single(available.Items);
                Assert.Empty(Field<ListView>(page, "listView").Items);
            });
        }

        [Fact]
        public void AlarmServerTheRecorderNoLongerOffersIsNotAddedFromThePage()
        {
            var server = Add("Сервер тревог", s => { s.WriteStr("Name", "Old"); s.WriteStr("nvrIpAddress", "127.0.0.1:1"); });
            dvr.Connected = true;
            WaitFor(() => dvr.State == BDvrState.Connected);
            OnAlarmServerPage(page =>
            {
                // Removed elsewhere, the server comes back to the page's available list, though the client lists no such server.
                new BObjUtilsClass().RemoveBObjFromBObjList(server, dvr);
                ListView available = Field<ListView>(page, "listViewAvailable");
                // The second column holds the address; Single throws unless exactly one item
                // matches.
                available.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "127.0.0.1:1").Selected = true;
                Field<Button>(page, "buttonAdd").PerformClick();
                // Adding does nothing here: the selection is cleared and the recorder keeps no
                // alarm server.
                Assert.Empty(available.SelectedItems);
                Assert.Equal(0, new BObjUtilsClass().EnumByInterfaceId(dvr, typeof(IDvrIndigoVisionAlarmServer).GUID, false).Count);
            });
        }

        [Fact]
        public void CameraIsRemovedWhileItsPresetQueueWaits()
        {
            // The ptz camera shares the address and input of the fixture's camera and adds a
            // preset delay.
            var ptz = Add("Видеокамера", s => { s.WriteStr("Name", "ptz"); s.WriteStr("IpAddress", "127.0.0.5"); s.WriteInt("Input", 5); s.WriteInt("presetDelay", 6); });
            dvr.Connected = true;
            WaitFor(() => dvr.State == BDvrState.Connected);
            // The first preset is called at once, the second waits 10 s behind it.
            (ptz as IBDvrCamera).PtzPreset(2);
            (ptz as IBDvrCamera).PtzPreset(3);
            // The pause lets the first preset go out, so the removal below happens while the
            // second still waits; the test only needs the removal to return without throwing.
            Thread.Sleep(500);
            new BObjUtilsClass().RemoveBObjFromBObjList(ptz, dvr);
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
                // 15 characters bring up a password message, and 14 clear it.
                Field<TextBox>(page, "textBoxPassword").Text = new string('x', 15);
                Assert.NotEmpty(Field<Label>(page, "labelPasswordMessage").Text);
                Field<TextBox>(page, "textBoxPassword").Text = new string('x', 14);
                Assert.True(string.IsNullOrEmpty(Field<Label>(page, "labelPasswordMessage").Text));
                // The connect button stays disabled even after the shorter password is accepted.
                Assert.False(Field<Button>(page, "buttonConnect").Enabled);
            }
        }
    }
}
