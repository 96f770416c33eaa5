// Stand-in for the video client program (its ВидеоКлиент.Imp namespaces): only what 001_Domination calls.
// Servers are reached over plain TCP and speak a plain line form (a server counts as connected once its greeting, the
// lines it sends before its version line, such as its cameras, has ended with that line),
// one message a line, UTF-8, fields separated by one space (times UTC, yyyy-MM-ddTHH:mm:ss; days yyyy-MM-dd):
//   server -> client
//     version <flush 0|1> <ptz3 0|1> <macros 0|1>       the server's version flags
//     camera <number> <NONE|PELCO_D|PELCO_P> <name>       a camera (numbered from 0) and its PTZ protocol (NONE: no PTZ)
//     frame <camera> <time> <hex bytes>                   a live video frame of a camera
//     alarm <camera> <alarm|lost|restored>                a camera alarm, signal loss or restore
//     ptz <camera> <hex bytes>                            a PTZ3 answer
//     events <event id>:<macro id> ...                    the server's event list
//     macros <macro id>=<caption>;...                     the server's macro list
//     log <event type> <login> <text>                     an entry of the server's log
//     io <pin|out|contact|loop> <number> <address> <state> [<duty 0|1> <fire 0|1>]   an IO device's alarm
//     days <day> ...                                      the days with records
//     records <day> <HH:mm:ss> ...                        a day's records
//   client -> server: the commands, one a line (ptz <camera> <command>, command <code> <argument>, ptz3 ...,
//     event <id>, events?, macros?, days?, records? <day>, stream <camera> <speed>, stop <camera>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Clients;
using packetParser;
using vi;
using ВидеоКлиент.utils;

namespace ВидеоКлиент.Imp
{
	public delegate void NoArgsHandler();
	public delegate void СерверHandler(Сервер сервер);
	public delegate void IСерверПлеераHandler(IСерверПлеера sender);
	public delegate void PTZ3AnswerHandler(TControlClient sender, PTZ3CommandsPacket commandsPacket);
	public delegate void ТревогаНаКамереHandler(IВидеовход камера, uint маскаЗон, СобытиеКамеры событиеКамеры);

	public enum СобытиеКамеры { Тревога, ПотерьСигнала, ВосстановлениеСигнала }

	/// <summary>Server states; a search mask may combine several.</summary>
	[Flags]
	public enum СостоянияСерверов
	{
		Пустое = 1,
		Найденное = 2,
		Соединяемое = 4,
		Подключённое = 8,
		Подключён = Подключённое,
		Подключен = Подключённое,
		Подключается = Соединяемое,
		НеПодключен = Пустое | Найденное | Соединяемое,
		ПлеерОтДополнений = Соединяемое | Подключённое,
		Неактивен = Подключённое,
		Конец = Пустое | Найденное | Соединяемое | Подключённое
	}

	public class ТревогаEventArgs : EventArgs
	{
		public ТревогаEventArgs(DateTime time) { Time = time; }
		public DateTime Time { get; }
	}

	public interface IОбъектСОповещением
	{
		МаркерИсточника Маркер { get; }
	}

	public interface IИсточникСигнала
	{
		string Host { get; }
		int ПорядковыйНомер { get; }
	}

	public interface IВидеовход : IИсточникСигнала
	{
		bool ПодписаныНаТревогиИзвне { get; set; }
	}

	public interface IЖурнал
	{
		ТипСобытияEnum УровеньТревоги { get; set; }
	}

	public interface OnImageListener
	{
		void OnImage(Connections.TClient client, Buffers.TBuffer buffer);
	}

	public interface IСерверПлеера
	{
		void setOnImageListener(OnImageListener listener);
		void removeOnImageListener(OnImageListener listener);
		event IСерверПлеераHandler СерверПодключён;
		event OnDaysListCallback ПолучениеСпискаДнейСЗаписями;
		event OnDayListCallback ПолучениеСпискаЗаписейДня;
	}

	public interface IНеподключённыйСервер
	{
		string Host { get; }
		string IP { get; }
		int Порт { get; }
	}

	public interface IСерверВДиспетчере : IНеподключённыйСервер { }

	public class ВерсияСервера
	{
		public bool ПоддерживаемFlush;
		public bool ПоддерживаемPTZ3;
		public bool ПоддерживаемМакросы;
	}

	public class ВременнаяЗона { public bool Текущая; }
	public class РежимЗаписи { public int Всегда; }

	public class РежимРаботы
	{
		public ВременнаяЗона Временная_зона = new ВременнаяЗона();
		public РежимЗаписи Режим_записи = new РежимЗаписи();
	}

	public class ЖурналВПлеере { public ФильтрПростойEnum Фильтр; }

	/// <summary>A server's log that raises no notifications itself.</summary>
	public class ЖурналБезОповещения : IЖурнал
	{
		public ТипСобытияEnum УровеньТревоги { get; set; }
		public ЖурналВПлеере ЖурналВПлеере { get; } = new ЖурналВПлеере();
		public void Refresh() { }
	}

	public class IODevicesВПлеере { public ФильтрСложныйEnum Фильтр; }

	public class IODevicesType
	{
		public IODevicesВПлеере IODevicesВПлеере { get; } = new IODevicesВПлеере();
	}

	/// <summary>Sends commands to a server.</summary>
	public class ПередатчикКомманды
	{
		public string Host { get; protected set; }
	}

	/// <summary>One camera input of a server.</summary>
	public class Видеовход : IВидеовход, IОбъектСОповещением
	{
		public Видеовход(Сервер сервер, int номер, string название)
		{
			Сервер = сервер;
			ПорядковыйНомер = номер;
			Название = название;
		}

		public Сервер Сервер { get; }
		public int ПорядковыйНомер { get; }
		public string Host => Сервер.Host;
		public string Название { get; set; }
		public МаркерИсточника Маркер => new МаркерИсточника { Host = Host, Номер = ПорядковыйНомер };
		public bool ПодписаныНаТревогиИзвне { get; set; }
		public ВклВыклType Состояние { get; set; } = ВклВыклType.Вкл;
		public bool МожемПодключиться { get; set; } = true;
		public bool МожемНастраивать { get; set; } = true;
		public bool МожемВоспроизводить { get; set; } = true;
		public bool МожемУправлять { get; set; } = true;
		public object PTZ { get; set; }
		public bool IsPTZ => PTZ != null;
		public bool IsPRO25 { get; set; }
		public List<РежимРаботы> РежимыРаботы { get; } = new List<РежимРаботы>();
		public int Скорость_просмотра { get; set; }

		private void Послать(string команда) => Сервер.Послать($"ptz {ПорядковыйНомер} {команда}");

		public void command_pantilt(int direction, int speed, bool stop) => Послать($"pantilt {direction} {speed} {stop}");
		public void command_zoom(int direction, int speed, bool stop) => Послать($"zoom {direction} {speed} {stop}");
		public void command_focus(int direction, int speed) => Послать($"focus {direction} {speed}");
		public void command_autopan(bool on) => Послать($"autopan {on}");
		public void command_home() => Послать("home");
		public void command_preset(int preset, bool store) => Послать($"preset {preset} {store}");
		public void command_menu(int command) => Послать($"menu {command}");
		public void послатьКоммандуPTZ(PTZInterface.PTZCommand command) => Послать($"{command.Command} {command.Text}");

		public void отключиться() => Сервер.отписатьсяОтВидеоПотока(ПорядковыйНомер);
	}

	/// <summary>The camera inputs of a server, by number.</summary>
	public class Видеоустройства : IEnumerable
	{
		private readonly SortedDictionary<int, Видеовход> входы = new SortedDictionary<int, Видеовход>();

		public NamedReaderWriterLock SyncRoot { get; } = new NamedReaderWriterLock("Видеоустройства.SyncRoot");

		public Видеовход this[int номер]
		{
			get { using (ReadLock.Lock(SyncRoot)) return входы.TryGetValue(номер, out Видеовход вход) ? вход : null; }
		}

		public void Add(Видеовход вход)
		{
			using (WriteLock.Lock(SyncRoot))
				входы[вход.ПорядковыйНомер] = вход;
		}

		public IEnumerator GetEnumerator() => входы.Values.ToList().GetEnumerator();
	}

	/// <summary>A video server the client knows; connected while its TCP connection is open.</summary>
	public class Сервер : ПередатчикКомманды, IСерверВДиспетчере, IСерверПлеера, IPlayer
	{
		private TcpClient connection;
		private readonly List<OnImageListener> listeners = new List<OnImageListener>();
		private readonly Dictionary<int, int> потоки = new Dictionary<int, int>();

		public Сервер(string ip, int порт)
		{
			IP = ip;
			Порт = порт;
			Host = ip + ":" + порт;
			Название = Host;
		}

		public string IP { get; }
		string IНеподключённыйСервер.IP => IP;
		public string IPfromHost => IP;
		public int Порт { get; }
		public string INN { get; set; } = string.Empty;
		public string Название { get; set; }
		public DateTime Now { get; set; } = DateTime.Now;
		internal СостоянияСерверов Состояние { get; set; } = СостоянияСерверов.Пустое;
		public bool Подключён => Состояние == СостоянияСерверов.Подключённое;
		public bool Готов => Подключён;
		public bool Готов_ДляActiveX => Подключён;
		public bool МожемВоспроизводить { get; set; } = true;
		public bool МожемУправлять { get; set; } = true;
		public bool ПлеерСоздан => Подключён;
		public ВерсияСервера Версия { get; } = new ВерсияСервера();
		public Видеоустройства Видеоустройства { get; } = new Видеоустройства();
		public IЖурнал Журнал { get; } = new ЖурналБезОповещения();
		public IODevicesType IODevices { get; set; }
		public object Плеер => ПлеерСоздан ? this : null;

		public event IСерверПлеераHandler СерверПодключён;
		public event OnDaysListCallback ПолучениеСпискаДнейСЗаписями;
		public event OnDayListCallback ПолучениеСпискаЗаписейДня;
		public event PTZ3AnswerHandler ПолучилиPTZ3Ответ;
		public event MacrosListChangedHandler ПолучилиСписокМакросов;
		public event EventListChangedHandler ПолучилиСписокСобытий;
		/// <summary>What the server sends for the client's form: camera alarms, IO alarms, log entries, frames to decode.</summary>
		internal event ТревогаНаКамереHandler ТревогаНаКамере;
		internal event Action<IОбъектСОповещением, ТревогаEventArgs> Оповещение;
		internal event Action<СобытиеЖурнала> ЗаписьЖурнала;
		internal event Action<Connections.TClient> Кадр;

		/// <summary>Opens the TCP connection and starts reading its lines; true when the server has greeted within the time limit.</summary>
		internal bool Соединиться(TimeSpan limit)
		{
			var client = new TcpClient();
			try
			{
				IAsyncResult pending = client.BeginConnect(IP, Порт, null, null);
				if (pending.AsyncWaitHandle.WaitOne(limit))
				{
					client.EndConnect(pending);
					connection = client;
					writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
					поздоровался.Reset();
					new Thread(() => Читать(client)) { IsBackground = true, Name = "Сервер " + Host }.Start();
					// The server's greeting ends with its version line: connected once that has come.
					if (поздоровался.WaitOne(limit))
						return true;
					connection = null;
				}
			}
			catch (SocketException) { }
			catch (ArgumentException) { }
			client.Close();
			return false;
		}

		internal void Разъединить()
		{
			connection?.Close();
			connection = null;
		}

		internal void OnСерверПодключён() => СерверПодключён?.Invoke(this);

		/// <summary>Writes one command line to the server; nothing when it is not connected.</summary>
		internal void Послать(string команда)
		{
			try
			{
				lock (this) writer?.WriteLine(команда);
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		private TControlClient управление;
		private TVideoClient видео;
		private StreamWriter writer;
		private ArrayList события, макросы;
		private readonly SortedDictionary<int, List<long>> записи = new SortedDictionary<int, List<long>>();
		private bool днейПолучено;
		private readonly ManualResetEvent поздоровался = new ManualResetEvent(false);

		private void Читать(TcpClient client)
		{
			управление = new TControlClient { Host = Host };
			видео = new TVideoClient { Host = Host, OutBuffer = new Buffers.TBuffer(Host) };
			видео.OutDecodedBuffer = new Buffers.TDecodedBuffer(видео, Buffers.TDecodedBuffer.Api.jpg);
			try
			{
				var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
				string line;
				while ((line = reader.ReadLine()) != null)
					Разобрать(line.TrimEnd('\r').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		private static byte[] Байты(string hex)
		{
			var bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
			return bytes;
		}

		private static DateTime Время(string text) => DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc);

		private static int День(string text) => ВидеоКлиент.utils.Convertors.ВремяConverter.date2dayIndex(Время(text));

		private void Разобрать(string[] f)
		{
			if (f.Length == 0)
				return;
			string rest(int from) => string.Join(" ", f.Skip(from));
			switch (f[0])
			{
				case "version":
					Версия.ПоддерживаемFlush = f[1] == "1";
					Версия.ПоддерживаемPTZ3 = f[2] == "1";
					Версия.ПоддерживаемМакросы = f[3] == "1";
					поздоровался.Set();
					break;
				case "camera":
					var тип = (PTZ.ProtocolType)Enum.Parse(typeof(PTZ.ProtocolType), f[2]);
					Видеоустройства.Add(new Видеовход(this, int.Parse(f[1]), rest(3)) { PTZ = тип == PTZ.ProtocolType.NONE ? null : new PTZ.Протокол(тип) });
					break;
				case "frame":
					byte[] кадр = Байты(f[3]);
					видео.OutBuffer.waitReleased(5000);
					видео.OutBuffer.Capture(Host);
					Array.Copy(кадр, видео.OutBuffer.buffer, кадр.Length);
					видео.OutBuffer.DataSize = кадр.Length;
					видео.OutBuffer.PacketType = PacketType.stdJpeg;
					видео.OutBuffer.ImageHeader = new Buffers.SImageHeader { source = byte.Parse(f[1]), time = (uint)(Время(f[2]) - ВидеоКлиент.utils.Convertors.ВремяConverter.timeIndex2time(0)).TotalSeconds };
					видео.RecieveTime = DateTime.UtcNow;
					OnImageListener[] получатели;
					lock (listeners) получатели = listeners.ToArray();
					foreach (OnImageListener получатель in получатели)
						получатель.OnImage(видео, видео.OutBuffer);
					if (Кадр != null)
						Кадр(видео);
					else
						видео.OutBuffer.Free(Host);
					break;
				case "alarm":
					ТревогаНаКамере?.Invoke(Видеоустройства[int.Parse(f[1])], 1,
						f[2] == "lost" ? СобытиеКамеры.ПотерьСигнала : f[2] == "restored" ? СобытиеКамеры.ВосстановлениеСигнала : СобытиеКамеры.Тревога);
					break;
				case "ptz":
					byte[] ответ = Байты(f[2]);
					ПолучилиPTZ3Ответ?.Invoke(управление, new PTZ3CommandsPacket { CamNo = int.Parse(f[1]), data = ответ, dataLegth = ответ.Length });
					break;
				case "events":
					события = new ArrayList(f.Skip(1).Select(e => e.Split(':'))
						.Select(e => (object)new SEvent { et = EEventType.ET_MACROS, event_arg = int.Parse(e[0]), macros_id = int.Parse(e[1]) }).ToList());
					ПолучилиСписокСобытий?.Invoke(управление, события);
					break;
				case "macros":
					макросы = new ArrayList(rest(1).Split(';').Select(m => m.Split(new[] { '=' }, 2))
						.Select(m => (object)new SMacrosHeader { macros_id = int.Parse(m[0]), caption = m[1] }).ToList());
					ПолучилиСписокМакросов?.Invoke(управление, макросы);
					break;
				case "log":
					ЗаписьЖурнала?.Invoke(new СобытиеЖурнала
					{
						МаркерИсточника = new МаркерИсточника { Host = Host },
						ТипСобытия = int.Parse(f[1]),
						Login = f[2],
						IP = IPAddress.TryParse(IP, out IPAddress ip) ? ip : IPAddress.Loopback,
						Дата = DateTime.Now,
						Описание = rest(3)
					});
					break;
				case "io":
					if (IODevices == null)
						IODevices = new IODevicesType();
					Оповещение?.Invoke(Hardware.Устройство.Создать(f[1], Host, int.Parse(f[2]), int.Parse(f[3]), int.Parse(f[4]),
						f.Length > 5 && f[5] == "1", f.Length > 6 && f[6] == "1"), new ТревогаEventArgs(DateTime.Now));
					break;
				case "days":
					var дни = new StorageItemRecordCollection();
					foreach (string день in f.Skip(1))
						дни.Add(new StorageItemRecord(День(день)));
					DaysList = дни;
					днейПолучено = true;
					ПолучениеСпискаДнейСЗаписями?.Invoke(this);
					break;
				case "records":
					DateTime дата = Время(f[1]);
					lock (записи)
						записи[День(f[1])] = f.Skip(2).Select(t => (long)(дата + TimeSpan.Parse(t, CultureInfo.InvariantCulture) - ВидеоКлиент.utils.Convertors.ВремяConverter.timeIndex2time(0)).TotalSeconds).ToList();
					if (дата.Date == запрошенныйДень)
						GetDayList(День(f[1]));
					break;
			}
		}

		public void послатьКомманду(int код, string аргумент) => Послать($"command {код} {аргумент}".TrimEnd());

		public void послатьПакетPTZКоманд(int camIndex, int delay, int priority, byte[] data)
			=> Послать($"ptz3 {camIndex} {delay} {priority} {BitConverter.ToString(data ?? new byte[0]).Replace("-", "")}");

		public void вызватьСобытие(int id) => Послать($"event {id}");

		/// <summary>Asks the server for its event list; a list it has already sent is handed on at once.</summary>
		public void получитьСписокСобытий()
		{
			Послать("events?");
			if (события != null)
				ПолучилиСписокСобытий?.Invoke(управление, события);
		}

		public void получитьСписокМакросов()
		{
			Послать("macros?");
			if (макросы != null)
				ПолучилиСписокМакросов?.Invoke(управление, макросы);
		}

		public void setOnImageListener(OnImageListener listener)
		{
			lock (listeners) if (!listeners.Contains(listener)) listeners.Add(listener);
		}

		public void removeOnImageListener(OnImageListener listener)
		{
			lock (listeners) listeners.Remove(listener);
		}

		public void подписатьсяНаВидеоПоток(int source, int speed, int quality, bool realTime)
		{
			lock (потоки) потоки[source] = speed;
			Послать($"stream {source} {speed}");
		}

		internal void отписатьсяОтВидеоПотока(int source)
		{
			lock (потоки) потоки.Remove(source);
			Послать($"stop {source}");
		}

		public void установитьСкоростьДляВидеоПотока(int source, int speed, int quality)
		{
			lock (потоки) if (потоки.ContainsKey(source)) потоки[source] = speed;
			Послать($"stream {source} {speed}");
		}

		public bool подписаныНаВидеопоток(int source)
		{
			lock (потоки) return потоки.ContainsKey(source);
		}

		public void ReconnectClients() { }

		#region IPlayer: the server's recording archive
		public StorageItemRecordCollection DaysList { get; private set; } = new StorageItemRecordCollection();
		public StorageItemRecordCollection DayList { get; private set; } = new StorageItemRecordCollection();

		private DateTime запрошенныйДень = DateTime.MinValue;

		/// <summary>Asks the server for its days with records; days it has already sent are handed on at once.</summary>
		public void GetDaysList()
		{
			Послать("days?");
			if (днейПолучено)
				ПолучениеСпискаДнейСЗаписями?.Invoke(this);
		}

		/// <summary>Asks the server for a day's records; records it has already sent for that day are handed on at once.</summary>
		public void GetDayList(int dayIndex)
		{
			запрошенныйДень = ВидеоКлиент.utils.Convertors.ВремяConverter.dayIndex2Date(dayIndex);
			Послать("records? " + запрошенныйДень.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			List<long> times;
			lock (записи)
				if (!записи.TryGetValue(dayIndex, out times))
					return;
			var day = new StorageItemRecordCollection();
			foreach (long time in times)
				day.Add(new StorageItemRecord((int)time));
			DayList = day;
			ПолучениеСпискаЗаписейДня?.Invoke(this);
		}

		/// <summary>The days with records and a day's record times, for the player panel.</summary>
		internal DateTime[] ДниСЗаписями
		{
			get { lock (записи) return DaysList.Cast<StorageItemRecord>().Select(d => ВидеоКлиент.utils.Convertors.ВремяConverter.dayIndex2Date(d.Index)).ToArray(); }
		}

		internal TimeSpan[] ЗаписиДня(DateTime день)
		{
			lock (записи)
				return записи.TryGetValue(ВидеоКлиент.utils.Convertors.ВремяConverter.date2dayIndex(день), out List<long> times)
					? times.Select(t => ВидеоКлиент.utils.Convertors.ВремяConverter.timeIndex2time(t) - день.Date).ToArray() : new TimeSpan[0];
		}
		#endregion
	}

	/// <summary>A server announced on the network and not connected yet.</summary>
	public class НайденныйСервер : IНеподключённыйСервер
	{
		public НайденныйСервер(string ip, int порт, string inn)
		{
			IP = ip;
			Порт = порт;
			INN = inn;
		}

		public string Host => IP + ":" + Порт;
		public string IP { get; }
		public int Порт { get; }
		public string INN { get; }
	}

	/// <summary>The servers the client knows and their connection states.</summary>
	public class ДиспетчерСерверов
	{
		public delegate void ИзменилосьСостояниеСервераHandler(IНеподключённыйСервер сервер, СостоянияСерверов состояние, int действие);

		/// <summary>Action codes passed with ИзменилосьСостояниеСервера.</summary>
		public const int Создан = 0, Удалён = 1, НачатоСоединение = 4, Соединён = 5, СоединениеПотеряно = 6, ПлеерПодключён = 8;

		private static readonly TimeSpan ConnectLimit = TimeSpan.FromSeconds(3);
		private readonly List<Сервер> сервера = new List<Сервер>();

		public object SyncRoot { get; } = new NamedObject("ДиспетчерСерверов.SyncRoot");

		public event ИзменилосьСостояниеСервераHandler ИзменилосьСостояниеСервера;

		/// <summary>Splits "ip:port"; a host without a port gives port 0.</summary>
		public static void parseHost(string host, out string ip, out ushort port)
		{
			port = 0;
			ip = host;
			if (host == null)
				return;
			int colon = host.LastIndexOf(':');
			if (colon >= 0 && ushort.TryParse(host.Substring(colon + 1), out port))
				ip = host.Substring(0, colon);
		}

		private Сервер[] Снимок(СостоянияСерверов states)
		{
			lock (сервера) return сервера.Where(s => (s.Состояние & states) != 0).ToArray();
		}

		public IНеподключённыйСервер найти(string host, СостоянияСерверов states)
			=> Снимок(states).FirstOrDefault(s => string.Equals(s.Host, host, StringComparison.OrdinalIgnoreCase));

		public IНеподключённыйСервер найти(string ip, int port, СостоянияСерверов states)
			=> найти(ip + ":" + port, states);

		/// <summary>Adds the server (or takes the known one) and connects it.</summary>
		public IНеподключённыйСервер подключить(string ip, int port)
		{
			Сервер сервер = (Сервер)найти(ip, port, СостоянияСерверов.Конец);
			if (сервер == null)
			{
				сервер = new Сервер(ip, port);
				lock (сервера) сервера.Add(сервер);
				Сообщить(сервер, Создан);
			}
			if (сервер.Подключён)
				return сервер;
			if (сервер.Состояние == СостоянияСерверов.Соединяемое)
				return сервер;
			сервер.Состояние = СостоянияСерверов.Соединяемое;
			// Connected on a connection thread after подключить has returned, as the client does.
			ThreadPool.QueueUserWorkItem(_ => Соединить(сервер));
			return сервер;
		}

		private void Соединить(Сервер сервер)
		{
			bool connected = сервер.Соединиться(ConnectLimit);
			// The state changes under SyncRoot: a caller that looks the server up under it and
			// subscribes to СерверПодключён there misses no connected event.
			lock (SyncRoot)
			{
				bool known;
				lock (сервера) known = сервера.Contains(сервер);
				if (!known)
				{
					сервер.Разъединить();
					return;
				}
				сервер.Состояние = connected ? СостоянияСерверов.Подключённое : СостоянияСерверов.Пустое;
			}
			// The start is told once the attempt has ended: a greeted server's cameras are known by then.
			ИзменилосьСостояниеСервера?.Invoke(сервер, СостоянияСерверов.Соединяемое, НачатоСоединение);
			if (!connected)
			{
				Сообщить(сервер, СоединениеПотеряно);
				return;
			}
			Сообщить(сервер, Соединён);
			сервер.OnСерверПодключён();
			Сообщить(сервер, ПлеерПодключён);
		}

		public void удалитьСервер(IСерверВДиспетчере сервер) => удалить((Сервер)сервер);

		public void удалитьНеподключённый(IНеподключённыйСервер сервер) => удалить(сервер as Сервер);

		private void удалить(Сервер сервер)
		{
			bool removed;
			lock (сервера) removed = сервер != null && сервера.Remove(сервер);
			if (!removed)
				return;
			сервер.Разъединить();
			сервер.Состояние = СостоянияСерверов.Пустое;
			Сообщить(сервер, Удалён);
		}

		private void Сообщить(Сервер сервер, int действие) => ИзменилосьСостояниеСервера?.Invoke(сервер, сервер.Состояние, действие);

		public ICollection Неподключённые => Снимок(СостоянияСерверов.Пустое);
		public ICollection Найденные => Снимок(СостоянияСерверов.Найденное);
		public ICollection Подключаемые => Снимок(СостоянияСерверов.Соединяемое);
		public ICollection Подключённые => Снимок(СостоянияСерверов.Подключённое);
	}

	/// <summary>A local recording storage, addressed by its folder.</summary>
	public class Хранилище : IСерверПлеера
	{
		private readonly List<OnImageListener> listeners = new List<OnImageListener>();

		public Хранилище(string path) { Path = path; }

		public string Path { get; }

		public event IСерверПлеераHandler СерверПодключён;
		public event OnDaysListCallback ПолучениеСпискаДнейСЗаписями;
		public event OnDayListCallback ПолучениеСпискаЗаписейДня;

		public void setOnImageListener(OnImageListener listener)
		{
			lock (listeners) if (!listeners.Contains(listener)) listeners.Add(listener);
		}

		public void removeOnImageListener(OnImageListener listener)
		{
			lock (listeners) listeners.Remove(listener);
		}
	}

	public class ДиспетчерХранилищ
	{
		private readonly List<Хранилище> хранилища = new List<Хранилище>();

		public Хранилище Найти(string path)
		{
			lock (хранилища) return хранилища.Find(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
		}

		public Хранилище подключитьХранилище(string path)
		{
			var хранилище = new Хранилище(path);
			lock (хранилища) хранилища.Add(хранилище);
			return хранилище;
		}

		public void удалить(Хранилище хранилище)
		{
			lock (хранилища) хранилища.Remove(хранилище);
		}
	}
}

namespace ВидеоКлиент.Imp.Hardware
{
	public interface IPin : IОбъектСОповещением
	{
		int ПорядковыйНомер { get; }
		int Адрес { get; }
		bool Состояние { get; }
	}

	public interface IOutPin : IPin { }

	public interface IКонтакт : IОбъектСОповещением
	{
		int ПорядковыйНомер { get; }
		bool Состояние { get; }
	}

	/// <summary>An IO device of a server as its alarm line names it: an input or output pin, a contact or a loop.</summary>
	internal class Устройство : IОбъектСОповещением
	{
		public static Устройство Создать(string вид, string host, int номер, int адрес, int состояние, bool duty, bool fire)
		{
			Устройство d = вид == "pin" ? new Пин() : вид == "out" ? new Выход() : вид == "contact" ? (Устройство)new Контакт() : new Шлейф();
			d.Маркер = new МаркерИсточника { Host = host, Номер = номер };
			d.ПорядковыйНомер = номер;
			d.Адрес = адрес;
			d.Включено = состояние != 0;
			d.Шлейф = new СостояниеШлейфа { state = состояние, isDuty = duty, isFire = fire };
			return d;
		}

		public МаркерИсточника Маркер { get; private set; }
		public int ПорядковыйНомер { get; private set; }
		public int Адрес { get; private set; }
		protected bool Включено;
		protected СостояниеШлейфа Шлейф;
	}

	internal class Пин : Устройство, IPin { public bool Состояние => Включено; }
	internal class Выход : Пин, IOutPin { }
	internal class Контакт : Устройство, IКонтакт { public bool Состояние => Включено; }
	internal class Шлейф : Устройство, IШлейф { public СостояниеШлейфа Состояние => Шлейф; }

	public class СостояниеШлейфа
	{
		public int state;
		public bool isDuty;
		public bool isFire;
	}

	public interface IШлейф : IОбъектСОповещением
	{
		int ПорядковыйНомер { get; }
		int Адрес { get; }
		СостояниеШлейфа Состояние { get; }
	}
}
