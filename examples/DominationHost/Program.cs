/*
 * Drives the DominationControl from the command line: it connects to one server, waits for the
 * wanted camera, shows it in a 2x2 view, subscribes to its images, sends PTZ home and, with
 * --archive, opens the archive at the given time. A WinForms timer polls the server each tick and
 * closes the form after a fixed count of ticks. The --decode mode instead feeds hex JPEG packets
 * to a Decoder.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Domination;

namespace DominationHost
{
	/// <summary>Example host of the 001 control: DominationHost &lt;ip:port&gt; &lt;camera&gt; [--archive &lt;time&gt;] | DominationHost --decode &lt;file&gt;.</summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "--decode")
				return Decode(args[1]);
			// Accepts exactly two arguments, or four with --archive as the third; "--decode" with
			// two arguments is handled above.
			if (args.Length != 2 && !(args.Length == 4 && args[2] == "--archive"))
			{
				Console.Error.WriteLine("usage: DominationHost <ip:port> <camera number> [--archive <time>] | DominationHost --decode <file>");
				return 2;
			}
			// A missing ":port" makes ipPort[1] throw, and ushort.Parse rejects ports above 65535.
			string[] ipPort = args[0].Split(':');
			var host = new HOST { ip = ipPort[0], port = ushort.Parse(ipPort[1]) };
			int camera = int.Parse(args[1]);
			var form = new Form { Text = "DominationHost", Width = 640, Height = 480 };
			var control = new DominationControl { Dock = DockStyle.Fill };
			form.Controls.Add(control);
			var misc = (MiscUtils)control.MiscUtils;
			int images = 0, step = 0, listed = 0;
			IServer server = null;
			misc.ImageRecieved += (ref ImageInfo i) => Interlocked.Increment(ref images);
			control.ServerStateChanged += (state, action) => Console.WriteLine("server " + state.Server.ip + ":" + state.Server.port + " " + action + " " + state.State);
			// At a 100 ms interval, step counts tenths of a second: step 50 is about 5 s, and step
			// 1040 comes about 4 s after the camera is handled.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				step++;
				ICamera[] cameras = server == null ? new ICamera[0] : List<ICamera>(server.Cameras);
				// listed survives between ticks, so each camera is printed once as the server
				// reports more of them.
				for (; listed < cameras.Length; listed++)
					Console.WriteLine("camera " + cameras[listed].Index + " " + cameras[listed].Name);
				if (step < 1000 && server != null && server.State == ConnectionState.Connected && cameras.Any(c => c.Index == camera))
				{
					control.openVirtualView(new ViewType { Name = "2x2", RealTime = true, VideoPanelConfiguration = new VideoPanelType { Rows = 2, Columns = 2 } });
					ICell cell = null;
					control.CurrentView.addCam(host, camera, ref cell);
					Console.WriteLine("view " + control.CurrentView.Description.Name + ": camera " + cell.VideoSource + " added");
					Console.WriteLine("subscribeImage: " + misc.subscribeImage(host, camera, true, true));
					Console.WriteLine("ptz home: " + control.PTZCommandDispatcher.Home(host, camera));
					if (args.Length == 4)
					{
						var player = (PlayController)control.PlayController;
						player.PlayModeChaged += m => Console.WriteLine("player mode " + m);
						player.PlayTimeChaged += t => Console.WriteLine("player time " + DateTime.FromFileTimeUtc(t).ToString("s"));
						player.ReadyToPlay += r => Console.WriteLine("player ready " + r);
						player.PlayerStopped += () => Console.WriteLine("player stopped");
						DateTime time = DateTime.Parse(args[3], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
						Console.WriteLine("ShowArchive: " + control.OneSHelper.ShowArchive(host.ip, host.port, camera, time, 30));
					}
					// Jumping to 1000 keeps this block from running again (it needs step < 1000)
					// and starts the 40-tick countdown to the close at 1040.
					step = 1000;
				}
				// If the camera was not set up by tick 50, the form closes without it.
				if (step == 50)
					Console.WriteLine("no camera " + camera + " on a connected server after 5 s");
				if (step == 50 || step == 1040)
					form.Close();
			};
			// start and addServer2 run only once the form is shown, and the timer starts after
			// server is assigned.
			form.Shown += (s, e) =>
			{
				control.start("operator", "");
				server = control.addServer2(host);
				timer.Start();
			};
			// Blocks until the timer closes the form; only then is the image count printed.
			Application.Run(form);
			Console.WriteLine("images: " + images);
			return 0;
		}

		/// <summary>The file holds one packet a line in hex (a stdJpeg packet of camera 1); each becomes one image.</summary>
		private static int Decode(string file)
		{
			using (var decoder = new Decoder())
			{
				decoder.ImageDecoded += (ref ImageInfo i) => Console.WriteLine("image camera " + i.camIndex + " " + i.width + "x" + i.height + " " + i.colorModel);
				foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
				{
					string hex = line.Trim();
					// Two hex digits make one byte, e.g. "FFD8" gives 0xFF, 0xD8; an odd trailing
					// digit is dropped by the integer division.
					byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
					decoder.Decode(new VideoDataInfo { camHost = new HOST { ip = "127.0.0.1", port = 0 }, camIndex = 1, data = data, dataSize = data.Length, dataTypeCode = VideoDataType.stdJpeg });
				}
			}
			return 0;
		}

		/// <summary>
		/// Drains a non-generic enumerator into an array, casting each element; an element of
		/// another type throws InvalidCastException.
		/// </summary>
		private static T[] List<T>(IEnumerator e)
		{
			var list = new System.Collections.Generic.List<T>();
			while (e.MoveNext())
				list.Add((T)e.Current);
			return list.ToArray();
		}
	}
}
