using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Domination.Tests
{
	/// <summary>The control's jobs fed by a server that a TcpListener plays in the stand-in's line form.</summary>
	[Collection("forms")]
	public class ServerTests
	{
		[Fact]
		public void CamerasAreListedAndPtzCommandsGoToPtzCameras()
		{
			using (var shown = new ShownControl())
			{
				var commands = shown.Connect("camera 1 PELCO_D Door", "camera 2 NONE Hall");
				ShownControl.Pump(() => ControlTests.Enumerate<IServer>(shown.Control.ConnectedServers).Single().Cameras.MoveNext() && ControlTests.Enumerate<ICamera>(ControlTests.Enumerate<IServer>(shown.Control.ConnectedServers).Single().Cameras).Count() == 2);
				var cameras = ControlTests.Enumerate<ICamera>(ControlTests.Enumerate<IServer>(shown.Control.ConnectedServers).Single().Cameras);
				IPTZCommandDispatcher ptz = shown.Control.PTZCommandDispatcher;

				Assert.Equal(new[] { "1 Door", "2 Hall" }, cameras.Select(c => c.Index + " " + c.Name));
				Assert.Equal(ErrorCodes.InvalidValue, ptz.Home(shown.Server, 2));
				Assert.Equal(ErrorCodes.InvalidSourceNo, ptz.Home(shown.Server, 3));
				Assert.Equal(ErrorCodes.Success, ptz.Home(shown.Server, 1));
				ptz.GetProtocolName(shown.Server, 1, out string name);
				Assert.Equal("PELCO_D", name);
				Assert.Equal("ptz 1 home", commands.ReadLine());
			}
		}

		[Fact]
		public void FramesBecomeImagesOfSubscribedCameras()
		{
			using (var shown = new ShownControl())
			{
				var misc = (MiscUtils)shown.Control.MiscUtils;
				var images = new List<ImageInfo>();
				int packets = 0;
				misc.ImageRecieved += (ref ImageInfo i) => images.Add(i);
				misc.VideoDataRecieved += (ref VideoDataInfo v) => packets++;
				var server = shown.Connect("camera 1 NONE Door");
				ShownControl.Pump(() => ControlTests.Enumerate<ICamera>(ControlTests.Enumerate<IServer>(shown.Control.ConnectedServers).Single().Cameras).Any());
				Assert.Equal(ErrorCodes.Success, misc.subscribeImage(shown.Server, 1, true, true));
				Assert.Equal("stream 1 1", server.ReadLine());
				server.Send("frame 1 2026-12-18T10:00:00 0a0b0c", "frame 2 2026-12-18T10:00:01 01");
				ShownControl.Pump(() => images.Count > 0);

				Assert.True(misc.Decoding);
				Assert.Equal(1, images.Count);
				Assert.Equal(1, packets);
				Assert.Equal(new byte[] { 10, 11, 12 }, images[0].data.Take(images[0].width));
				Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc), DateTime.FromFileTimeUtc(images[0].time));
			}
		}

		[Fact]
		public void PacketsOfACameraKeepComingUntilItIsItselfUnsubscribed()
		{
			using (var shown = new ShownControl())
			{
				var misc = (MiscUtils)shown.Control.MiscUtils;
				var packets = new List<string>();
				misc.VideoDataRecieved += (ref VideoDataInfo v) => { lock (packets) packets.Add(v.camIndex + " " + v.dataSize); };
				var server = shown.Connect("camera 1 NONE Door", "camera 2 NONE Hall");
				ShownControl.Pump(() => ControlTests.Enumerate<ICamera>(ControlTests.Enumerate<IServer>(shown.Control.ConnectedServers).Single().Cameras).Count() == 2);
				misc.subscribeImage(shown.Server, 1, true, true);
				misc.subscribeImage(shown.Server, 2, true, true);
				misc.subscribeImage(shown.Server, 1, false, true);
				server.Send("frame 1 2026-12-18T10:00:00 0a", "frame 2 2026-12-18T10:00:00 0a0b");
				ShownControl.Pump(() => { lock (packets) return packets.Count > 0; });
				misc.subscribeImage(shown.Server, 2, false, true);
				server.Send("frame 2 2026-12-18T10:00:01 0a0b0c");
				ShownControl.Pump(() => false, 300);

				Assert.Equal(new[] { "2 2" }, packets);
			}
		}

		[Fact]
		public void AlarmsOfSubscribedCamerasReachCamAlarm()
		{
			using (var shown = new ShownControl())
			{
				var misc = (MiscUtils)shown.Control.MiscUtils;
				var alarms = new List<string>();
				misc.CamAlarm += (host, index, e) => { lock (alarms) alarms.Add(host.port + " " + index + " " + e); };
				var server = shown.Connect("camera 1 NONE Door", "camera 2 NONE Hall");
				ShownControl.Pump(() => ControlTests.Enumerate<ICamera>(ControlTests.Enumerate<IServer>(shown.Control.ConnectedServers).Single().Cameras).Count() == 2);
				Assert.Equal(ErrorCodes.Success, misc.alarmsSubscribe(shown.Server, 1, true));
				server.Send("alarm 2 alarm", "alarm 1 lost", "alarm 1 alarm");
				ShownControl.Pump(() => { lock (alarms) return alarms.Count >= 2; });
				ShownControl.Pump(() => false, 200);

				Assert.Equal(new[] { shown.Server.port + " 1 SignalLost", shown.Server.port + " 1 Alarm" }, alarms);
			}
		}

		[Fact]
		public void PtzAnswerOfTheServerReachesPtzAnswerRecieved()
		{
			using (var shown = new ShownControl())
			{
				var ptz = (PTZCommandDispatcher)shown.Control.PTZCommandDispatcher;
				string answer = null;
				ptz.PTZAnswerRecieved += (host, index, data, size) => answer = host.port + " " + index + " " + BitConverter.ToString(data, 0, size);
				var server = shown.Connect("version 0 1 0");
				ShownControl.Pump(() => ((IPTZCommandDispatcher)ptz).SendPTZCommansPacket(shown.Server, 2, 0, 1, new byte[] { 0xA0, 0x01 }) == ErrorCodes.Success);
				Assert.Equal("ptz3 2 0 1 A001", server.ReadLine());
				server.Send("ptz 2 a00102");
				ShownControl.Pump(() => answer != null);

				Assert.Equal(shown.Server.port + " 2 A0-01-02", answer);
			}
		}

		[Fact]
		public void UserEventsAreTheServersMacroEventsWithTheirCaptions()
		{
			using (var shown = new ShownControl())
			{
				var misc = (MiscUtils)shown.Control.MiscUtils;
				List<string> events = null;
				misc.UserEventsRecieved += (host, e) => events = ControlTests.Enumerate<UserEvent>(e).Select(u => host.port + " " + u.ID + " " + u.MacrosTitle).ToList();
				var server = shown.Connect("version 0 0 1");
				ShownControl.Pump(() => misc.getUserEvents(shown.Server) == ErrorCodes.Success);
				Assert.Equal("events?", server.ReadLine());
				Assert.Equal("macros?", server.ReadLine());
				server.Send("events 5:1 6:2 7:9", "macros 1=Open door;2=Lights");
				ShownControl.Pump(() => events != null);

				Assert.Equal(new[] { shown.Server.port + " 5 Open door", shown.Server.port + " 6 Lights" }, events);
			}
		}

		[Fact]
		public void IoAlarmsOfPinsContactsAndLoopsReachTheirLogEvents()
		{
			using (var shown = new ShownControl())
			{
				ILogControl log = shown.Control.LogControl;
				var events = new List<string>();
				log.AdamEvent += (host, index, address, time, state, isOut) => { lock (events) events.Add($"adam {host.port} {index} {address} {state} {isOut}"); };
				log.ContactsEvent += (host, index, time, state) => { lock (events) events.Add($"contact {host.port} {index} {state}"); };
				log.VersEvent += (host, index, address, time, state, duty, fire) => { lock (events) events.Add($"vers {host.port} {index} {address} {state} {duty} {fire}"); };
				shown.Connect("io pin 1 7 1", "io out 2 8 0", "io contact 3 0 1", "io loop 4 9 2 1 0");
				ShownControl.Pump(() => { lock (events) return events.Count >= 4; });

				int port = shown.Server.port;
				Assert.Equal(new[] { $"adam {port} 1 7 True False", $"adam {port} 2 8 False True", $"contact {port} 3 True", $"vers {port} 4 9 2 True False" }, events);
			}
		}

		[Fact]
		public void ServerLogEntriesReachServerLogEvent()
		{
			using (var shown = new ShownControl())
			{
				string entry = null;
				shown.Control.LogControl.ServerLogEvent += (host, login, ip, time, type, message) => entry = $"{host.port} {login} {ip} {(int)type} {message}";
				var server = shown.Connect();
				Assert.Equal(ErrorCodes.Success, shown.Control.MiscUtils.subscribeServerLogEvents(shown.Server, true));
				server.Send("log 3 operator Door opened");
				ShownControl.Pump(() => entry != null);

				Assert.Equal($"{shown.Server.port} operator 127.0.0.1 3 Door opened", entry);
			}
		}

		[Fact]
		public void ArchiveDaysAndDayRecordsComeFromTheServer()
		{
			using (var shown = new ShownControl())
			{
				var player = (IPlayController2)shown.Control.PlayController;
				long[] days = null, records = null;
				player.DaysListRecieved += (host, d) => days = d;
				player.DayRecordsListRecieved += (host, r) => records = r;
				shown.Connect("days 2026-12-17 2026-12-18", "records 2026-12-18 10:00:00 11:30:00");
				DateTime day = new DateTime(2026, 12, 18, 0, 0, 0, DateTimeKind.Utc);

				ShownControl.Pump(() => player.GetDaysList(shown.Server) == ErrorCodes.Success && days != null && days.Length == 2);
				Assert.Equal(new[] { day.AddDays(-1).ToFileTimeUtc(), day.ToFileTimeUtc() }, days);
				Assert.Equal(ErrorCodes.Success, player.GetDayRecordsList(shown.Server, day.ToFileTimeUtc()));
				ShownControl.Pump(() => records != null);
				Assert.Equal(new[] { day.AddHours(10).ToFileTimeUtc(), day.AddHours(11.5).ToFileTimeUtc() }, records);
			}
		}

		[Fact]
		public void ShowArchiveOfAServerNotConnectedOpensItsViewAfterConnecting()
		{
			using (var shown = new ShownControl())
			{
				ICell added = null;
				shown.Control.CamAdded += (view, cell) => added = cell;
				shown.Control.start("operator", "");
				DateTime time = new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc);

				Assert.Equal(ErrorCodes.Success, shown.Control.OneSHelper.ShowArchive("127.0.0.1", shown.Server.port, 3, time, 30));
				Assert.Null(added);
				shown.Accept();
				ShownControl.Pump(() => added != null);

				Assert.Equal(3, added.VideoSource);
				Assert.Equal(3, shown.Control.CurrentView.findCam(shown.Server, 3).VideoSource);
				var player = (IPlayController)shown.Control.PlayController;
				ShownControl.Pump(() => player.PlayTime >= time.ToFileTimeUtc());
				Assert.InRange(DateTime.FromFileTimeUtc(player.PlayTime), time, time.AddSeconds(30));
			}
		}

		[Fact]
		public void TitlesSetAfterStartAreKeptByTheVideoPanel()
		{
			using (var shown = new ShownControl())
			{
				var misc = (MiscUtils)shown.Control.MiscUtils;
				shown.Connect("camera 1 NONE Door");
				shown.Control.openVirtualView(new ViewType { Name = "One", RealTime = true, VideoPanelConfiguration = new VideoPanelType { Rows = 1, Columns = 1 } });

				misc.Titles = TitlesType.Name | TitlesType.Date;
				Assert.Equal(TitlesType.Name | TitlesType.Date, misc.Titles);
				misc.Titles = TitlesType.Time;
				Assert.Equal(TitlesType.Time, misc.Titles);
			}
		}
	}
}
