using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Domination;
using Xunit;

namespace Domination.Tests
{
	/// <summary>The control shown in a form, as a host program holds it; a TCP listener plays a video server.</summary>
	public sealed class ShownControl : IDisposable
	{
		public readonly Form Host = new Form { Width = 400, Height = 300, ShowInTaskbar = false };
		public readonly DominationControl Control = new DominationControl { Dock = DockStyle.Fill };
		private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

		public ShownControl()
		{
			Host.Controls.Add(Control);
			Host.Show();
			server.Start();
			Pump(() => false, 100);
		}

		public HOST Server => new HOST { ip = "127.0.0.1", port = (ushort)((IPEndPoint)server.LocalEndpoint).Port };

		public Form Inner => (Form)Control.Controls[0];

		public static void Pump(Func<bool> done, int milliseconds = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public void Dispose()
		{
			server.Stop();
			Host.Dispose();
		}
	}

	[Collection("forms")]
	public class ControlTests
	{
		[Fact]
		public void ControlHostsTheClientFormAndItsToolBar()
		{
			using (var shown = new ShownControl())
			{
				Assert.False(shown.Inner.TopLevel);
				IToolBar toolBar = shown.Control.ToolBar;
				toolBar.Visible = false;
				Assert.False(toolBar.Visible);
				toolBar.Visible = true;
				Assert.True(toolBar.Visible);
			}
		}

		[Fact]
		public void StartRaisesStartServiceThreadsOnce()
		{
			using (var shown = new ShownControl())
			{
				int raised = 0;
				shown.Control.StartServiceThreads += () => raised++;

				shown.Control.start("operator", "secret");
				ShownControl.Pump(() => raised > 0);
				ShownControl.Pump(() => false, 200);

				Assert.Equal(1, raised);
				Assert.Equal("operator", ((ILoginManager)shown.Control).Name);
			}
		}

		[Fact]
		public void ServerIsConnectedReportedAndRemoved()
		{
			using (var shown = new ShownControl())
			{
				var changes = new List<Tuple<ServerState, ServerAction>>();
				shown.Control.ServerStateChanged += (state, action) => changes.Add(Tuple.Create(state, action));
				shown.Control.start("operator", "");

				IServer server = shown.Control.addServer2(shown.Server);
				ShownControl.Pump(() => server.State == ConnectionState.Connected);

				Assert.Equal(ConnectionState.Connected, server.State);
				Assert.Contains(changes, c => c.Item2 == ServerAction.ConnectionComplete && c.Item1.State == ConnectionState.Connected && c.Item1.Server.port == shown.Server.port);
				ServerState listed = Enumerate<ServerState>(shown.Control.Servers).Single();
				Assert.Equal(ConnectionState.Connected, listed.State);
				Assert.Null(listed.ID);

				Assert.True(shown.Control.removeServer(shown.Server));
				Assert.Empty(Enumerate<ServerState>(shown.Control.Servers));
				Assert.False(shown.Control.removeServer(shown.Server));
			}
		}

		[Fact]
		public void ServerThatDoesNotAnswerIsListedAsDisconnected()
		{
			using (var shown = new ShownControl())
			{
				shown.Control.start("operator", "");
				HOST closed = shown.Server;
				shown.Dispose();

				Assert.True(shown.Control.addServer(closed));
				Assert.False(shown.Control.addServer(new HOST { ip = "", port = 1 }));
				ShownControl.Pump(() => Enumerate<ServerState>(shown.Control.Servers).Single().State == ConnectionState.Disconnected);

				Assert.Equal(ConnectionState.Disconnected, Enumerate<ServerState>(shown.Control.Servers).Single().State);
				Assert.Equal(ErrorCodes.ServerDisconnect, shown.Control.PTZCommandDispatcher.Home(closed, 1));
				Assert.Equal(ErrorCodes.InvalidHost, shown.Control.PTZCommandDispatcher.Home(new HOST { ip = "10.9.9.9", port = 1 }, 1));
			}
		}

		[Fact]
		public void PtzCommandsGoOnlyToPtzCameras()
		{
			using (var shown = new ShownControl())
			{
				shown.Control.start("operator", "");
				IServer server = shown.Control.addServer2(shown.Server);
				ShownControl.Pump(() => server.State == ConnectionState.Connected);
				var сервер = (ВидеоКлиент.Imp.Сервер)shown.Control.ДиспетчерСерверов.найти(shown.Server.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Подключён);
				var камера = new ВидеоКлиент.Imp.Видеовход(сервер, 1, "Door");
				сервер.Видеоустройства.Add(камера);
				IPTZCommandDispatcher ptz = shown.Control.PTZCommandDispatcher;

				Assert.Equal(ErrorCodes.InvalidSourceNo, ptz.Home(shown.Server, 2));
				Assert.Equal(ErrorCodes.InvalidValue, ptz.Home(shown.Server, 1));
				ptz.GetProtocolName(shown.Server, 1, out string none);
				Assert.Equal(string.Empty, none);

				камера.PTZ = new Ptz();
				Assert.Equal(ErrorCodes.Success, ptz.Home(shown.Server, 1));
				Assert.Equal(ErrorCodes.Success, ptz.Menu(shown.Server, 1, PTZProtocolMenuCommands.SET));
				ptz.GetProtocolName(shown.Server, 1, out string name);

				Assert.Equal("PELCO_D", name);
				Assert.Equal(new[] { "home", "menu 8" }, камера.ПосланныеКоманды);
			}
		}

		private class Ptz : PTZ.IPTZ
		{
			public PTZ.ProtocolType Type => PTZ.ProtocolType.PELCO_D;
		}

		[Fact]
		public void VirtualViewIsDescribedFromItsFirstPanel()
		{
			using (var shown = new ShownControl())
			{
				int changed = 0;
				shown.Control.start("operator", "");
				shown.Control.CurrentViewChanged += () => changed++;

				shown.Control.openVirtualView(new ViewType
				{
					Name = "Hall",
					RealTime = true,
					MaxLoad = 5,
					VideoPanelConfiguration = new VideoPanelType { Class = PanelClass._15, Rows = 2, Columns = 3 }
				});
				ViewType d = shown.Control.CurrentView.Description;

				Assert.Equal(1, changed);
				Assert.Equal("Hall", d.Name);
				Assert.Equal(PanelClass._15, d.VideoPanelConfiguration.Class);
				Assert.Equal(2, d.VideoPanelConfiguration.Rows);
				Assert.Equal(3, d.VideoPanelConfiguration.Columns);
				Assert.True(d.RealTime);
				Assert.Equal(0, d.MaxLoad);
				Assert.Equal(6, Enumerate<ICell>(shown.Control.CurrentView.Cells).Count());
			}
		}

		[Fact]
		public void CameraAddedToViewFillsACellUntilCleared()
		{
			using (var shown = new ShownControl())
			{
				ICell added = null;
				shown.Control.CamAdded += (view, cell) => added = cell;
				shown.Control.start("operator", "");
				shown.Control.addServer2(shown.Server);
				shown.Control.openVirtualView(new ViewType { Name = "One", RealTime = true, VideoPanelConfiguration = new VideoPanelType { Rows = 1, Columns = 1 } });

				ICell cell = null;
				shown.Control.CurrentView.addCam(shown.Server, 4, ref cell);

				Assert.Equal(4, cell.VideoSource);
				Assert.Equal(4, added.VideoSource);
				Assert.True(((IView3)shown.Control.CurrentView).HasCameras);
				Assert.Equal(4, shown.Control.CurrentView.findCam(shown.Server, 4).VideoSource);
				cell.clear();
				Assert.True(cell.IsEmpty);
				Assert.False(((IView3)shown.Control.CurrentView).HasCameras);
			}
		}

		[Fact]
		public void ArchivePlayerReportsModesAndStop()
		{
			using (var shown = new ShownControl())
			{
				var modes = new List<PlayMode>();
				int stopped = 0;
				var player = (Domination.PlayController)shown.Control.PlayController;
				player.PlayModeChaged += m => modes.Add(m);
				player.PlayerStopped += () => stopped++;
				shown.Control.start("operator", "");
				shown.Control.openVirtualView(new ViewType { Name = "Archive", RealTime = false, VideoPanelConfiguration = new VideoPanelType { Rows = 1, Columns = 1 } });

				player.play();
				player.play();
				player.stop();

				Assert.Equal(new[] { PlayMode.Forward, PlayMode.Stop }, modes.ToArray());
				Assert.Equal(1, stopped);
			}
		}

		[Fact]
		public void AdamPinAlarmIsReportedAsAdamEventAndContactAsContactsEvent()
		{
			using (var shown = new ShownControl())
			{
				var events = new List<string>();
				ILogControl log = shown.Control.LogControl;
				log.AdamEvent += (host, source, address, time, state, isOut) => events.Add($"adam {host.ip} {source} {address} {state} {isOut}");
				log.ContactsEvent += (host, source, time, state) => events.Add($"contact {host.ip} {source} {state}");
				MethodInfo alarm = shown.Inner.GetType().GetMethod("оповещатель_ТревогаДляActiveX", BindingFlags.Instance | BindingFlags.NonPublic);
				var args = new ВидеоКлиент.Imp.ТревогаEventArgs(DateTime.Now);

				alarm.Invoke(shown.Inner, new object[] { new OutPin(), args });
				alarm.Invoke(shown.Inner, new object[] { new Contact(), args });

				Assert.Equal(new[] { "adam 10.1.1.1 2 17 True True", "contact 10.1.1.1 5 False" }, events);
			}
		}

		private class OutPin : ВидеоКлиент.Imp.Hardware.IOutPin
		{
			public vi.МаркерИсточника Маркер => new vi.МаркерИсточника { Host = "10.1.1.1:9000" };
			public int ПорядковыйНомер => 2;
			public int Адрес => 17;
			public bool Состояние => true;
		}

		private class Contact : ВидеоКлиент.Imp.Hardware.IКонтакт
		{
			public vi.МаркерИсточника Маркер => new vi.МаркерИсточника { Host = "10.1.1.1:9000" };
			public int ПорядковыйНомер => 5;
			public bool Состояние => false;
		}

		private static IEnumerable<T> Enumerate<T>(IEnumerator e)
		{
			var list = new List<T>();
			while (e.MoveNext())
				list.Add((T)e.Current);
			return list;
		}
	}
}
