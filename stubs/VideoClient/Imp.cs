// Stand-in for the video client program (its ВидеоКлиент.Imp namespaces): only what 001_Domination calls.
// Servers are reached over plain TCP (a connection that opens counts as connected); no server protocol is spoken.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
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
		public int RefreshCount { get; private set; }
		public void Refresh() => RefreshCount++;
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

		/// <summary>PTZ commands sent to the camera, in order, as text.</summary>
		public List<string> ПосланныеКоманды { get; } = new List<string>();

		public void command_pantilt(int direction, int speed, bool stop) => ПосланныеКоманды.Add($"pantilt {direction} {speed} {stop}");
		public void command_zoom(int direction, int speed, bool stop) => ПосланныеКоманды.Add($"zoom {direction} {speed} {stop}");
		public void command_focus(int direction, int speed) => ПосланныеКоманды.Add($"focus {direction} {speed}");
		public void command_autopan(bool on) => ПосланныеКоманды.Add($"autopan {on}");
		public void command_home() => ПосланныеКоманды.Add("home");
		public void command_preset(int preset, bool store) => ПосланныеКоманды.Add($"preset {preset} {store}");
		public void command_menu(int command) => ПосланныеКоманды.Add($"menu {command}");
		public void послатьКоммандуPTZ(PTZInterface.PTZCommand command) => ПосланныеКоманды.Add($"{command.Command} {command.Text}");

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

		/// <summary>Commands sent to the server, in order, as text.</summary>
		public List<string> ПосланныеКоманды { get; } = new List<string>();

		public event IСерверПлеераHandler СерверПодключён;
		public event OnDaysListCallback ПолучениеСпискаДнейСЗаписями;
		public event OnDayListCallback ПолучениеСпискаЗаписейДня;
		public event PTZ3AnswerHandler ПолучилиPTZ3Ответ;
		public event MacrosListChangedHandler ПолучилиСписокМакросов;
		public event EventListChangedHandler ПолучилиСписокСобытий;

		/// <summary>Opens the TCP connection; true when it opened within the time limit.</summary>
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
					return true;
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

		public void послатьКомманду(int код, string аргумент) => ПосланныеКоманды.Add($"{код} {аргумент}".TrimEnd());

		public void послатьПакетPTZКоманд(int camIndex, int delay, int priority, byte[] data)
			=> ПосланныеКоманды.Add($"PTZ3 {camIndex} {delay} {priority} {data?.Length ?? 0}");

		public void вызватьСобытие(int id) => ПосланныеКоманды.Add($"event {id}");

		public void получитьСписокСобытий() => ПосланныеКоманды.Add("events?");

		public void получитьСписокМакросов() => ПосланныеКоманды.Add("macros?");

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
		}

		internal void отписатьсяОтВидеоПотока(int source)
		{
			lock (потоки) потоки.Remove(source);
		}

		public void установитьСкоростьДляВидеоПотока(int source, int speed, int quality)
		{
			lock (потоки) if (потоки.ContainsKey(source)) потоки[source] = speed;
		}

		public bool подписаныНаВидеопоток(int source)
		{
			lock (потоки) return потоки.ContainsKey(source);
		}

		public int ReconnectCount { get; private set; }

		public void ReconnectClients() => ReconnectCount++;

		#region IPlayer: the server's recording archive
		public StorageItemRecordCollection DaysList { get; } = new StorageItemRecordCollection();
		public StorageItemRecordCollection DayList { get; private set; } = new StorageItemRecordCollection();

		public void GetDaysList() => ПолучениеСпискаДнейСЗаписями?.Invoke(this);

		public void GetDayList(int dayIndex) => ПолучениеСпискаЗаписейДня?.Invoke(this);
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
			Сообщить(сервер, НачатоСоединение);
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
