using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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

		/// <summary>Starts the control, adds the listener as its server and greets it with the lines; the reader gives the commands it gets.</summary>
		public Peer Connect(params string[] lines)
		{
			Control.start("operator", "");
			IServer added = Control.addServer2(Server);
			Peer peer = Accept(lines);
			Pump(() => added.State == ConnectionState.Connected);
			return peer;
		}

		/// <summary>Accepts the control's connection and sends the lines, ended by a version line (the end of the server's greeting).</summary>
		public Peer Accept(params string[] lines)
		{
			Pump(() => server.Pending());
			var peer = new Peer(server.AcceptTcpClient());
			peer.Send(lines);
			if (!lines.Any(l => l.StartsWith("version ")))
				peer.Send("version 0 0 0");
			return peer;
		}

		public sealed class Peer : System.IO.StreamReader
		{
			private readonly System.IO.StreamWriter writer;

			public Peer(TcpClient client) : base(client.GetStream())
			{
				client.ReceiveTimeout = 5000;
				writer = new System.IO.StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			}

			public void Send(params string[] lines)
			{
				foreach (string line in lines)
					writer.WriteLine(line);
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
				shown.Accept();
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
				ShownControl.Pump(() => Enumerate<ServerState>(shown.Control.Servers).Any(s => s.State == ConnectionState.Disconnected));

				Assert.Equal(ConnectionState.Disconnected, Enumerate<ServerState>(shown.Control.Servers).Single().State);
				Assert.Equal(ErrorCodes.ServerDisconnect, shown.Control.PTZCommandDispatcher.Home(closed, 1));
				Assert.Equal(ErrorCodes.InvalidHost, shown.Control.PTZCommandDispatcher.Home(new HOST { ip = "10.9.9.9", port = 1 }, 1));
			}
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

		internal static IEnumerable<T> Enumerate<T>(IEnumerator e)
		{
			var list = new List<T>();
			while (e.MoveNext())
				list.Add((T)e.Current);
			return list;
		}
	}
}
