// Stand-in for the video client program (ВидеоКлиент.utils, .Logic, .Security and the small ВидеоКлиент types): only what 001_Domination calls.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Clients;
using vi;

namespace ВидеоКлиент.utils
{
	public enum ВклВыклType { Выкл, Вкл }
	public enum ФильтрПростойEnum { AllData, ProblemsOnly }
	public enum ФильтрСложныйEnum { AllDevices, RaisedDevicesOnly }

	public static class СкоростьЗаписиConverter
	{
		/// <summary>Frames per second to the period between frames in milliseconds; 0 for no frames.</summary>
		public static int ПеревестиСкоростьВ_КадрСекВПериод(int кадровВСекунду) => кадровВСекунду <= 0 ? 0 : 1000 / кадровВСекунду;
	}

	/// <summary>The program's event log view; also the program's log system.</summary>
	public class Log : ListBox, ILogSystem
	{
		public class КонтекстДобавленияСобытия { }

		public delegate void добавитьСобытиеInvoke(Событие событие, КонтекстДобавленияСобытия контекст);
		public delegate void добавитьСобытиеLogInvoke(СобытиеЖурнала событие, КонтекстДобавленияСобытия контекст);

		public event добавитьСобытиеInvoke OnClientLog;
		public event добавитьСобытиеLogInvoke OnServerLog;

		public bool ОставатьсяНевидимым { get; set; }

		public void log_добавитьСобытие(Событие событие)
		{
			Items.Add(событие.Дата + " " + событие.Описание);
			OnClientLog?.Invoke(событие, new КонтекстДобавленияСобытия());
		}

		public void logException(Exception e, string actionDescription)
			=> log_добавитьСобытие(new Событие { Дата = DateTime.Now, Описание = actionDescription + ": " + e.Message });

		/// <summary>Adds an entry of a server's log.</summary>
		public void добавитьСобытиеСервера(СобытиеЖурнала событие)
		{
			Items.Add(событие.Дата + " " + событие.Описание);
			OnServerLog?.Invoke(событие, new КонтекстДобавленияСобытия());
		}
	}
}

namespace ВидеоКлиент.utils.Convertors
{
	/// <summary>Time indexes are seconds, day indexes days, since 1970-01-01 UTC.</summary>
	public static class ВремяConverter
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime timeIndex2time(long timeIndex) => Epoch.AddSeconds(timeIndex);

		public static int date2dayIndex(DateTime date) => (int)(date.ToUniversalTime().Date - Epoch).TotalDays;

		public static DateTime dayIndex2Date(int dayIndex) => Epoch.AddDays(dayIndex);
	}
}

namespace ВидеоКлиент.Logic
{
	public delegate void ChangePlayDirectionHandler(int direction);
}

namespace ВидеоКлиент.Security
{
	public class ПолитикаБезопасностиНастраиваемая
	{
		private ПолитикаБезопасностиНастраиваемая() { }

		public static ПолитикаБезопасностиНастраиваемая создать(string имя) => new ПолитикаБезопасностиНастраиваемая();

		public bool СнимкиЗаписьЭкспорт { get; set; } = true;
		public bool Профиль { get; set; } = true;
		public bool ВходВСистему { get; set; } = true;
	}
}

namespace ВидеоКлиент
{
	public interface ILoginManager
	{
		string Name { get; }
	}

	public interface IViewManager
	{
		void открытьВиртуальныйВид(ВидType вид);
		packetParser.ErrorCodes добавитьКамеруВВид(string host, int source, Cells.TVideoCell cell, bool изАрхива, Imp.NoArgsHandler готово);
	}

	public class СистемныеОбъектыType
	{
		public Decoders.DecodersManager DecodersManager { get; internal set; }
	}

	/// <summary>Posts calls to the server list's own thread.</summary>
	public class ServerListType
	{
		private readonly Connections.WorkThread thread = new Connections.WorkThread();

		public void beginInvoke(Delegate method, params object[] args) => thread.BeginInvoke(method, args);
	}

	/// <summary>A timer ticking on a pool thread every Interval milliseconds once started.</summary>
	public class Таймер : IDisposable
	{
		private System.Threading.Timer timer;

		public int Interval { get; set; } = 1000;

		public event EventHandler Tick;

		public void Start()
		{
			timer?.Dispose();
			timer = new System.Threading.Timer(_ => Tick?.Invoke(this, EventArgs.Empty), null, Interval, Interval);
		}

		public void Dispose()
		{
			timer?.Dispose();
			timer = null;
		}
	}

	public class Логика
	{
		public class ЛогикаSDKСоединения
		{
			/// <summary>Frame rates a camera can record: 1..25 for PRO25 cameras, 1..30 otherwise.</summary>
			public static bool значениеСкоростиВерно(bool isPRO25, int кадровВСекунду)
				=> кадровВСекунду >= 1 && кадровВСекунду <= (isPRO25 ? 25 : 30);
		}

		/// <summary>The player of an archive view: its direction, time and readiness.</summary>
		public class ЛогикаПлеера
		{
			public delegate void СменаВремениHandler(DateTime время);
			public delegate void ReadyToPlayHandler(bool ready);

			public event Logic.ChangePlayDirectionHandler СменаНаправления;
			public event СменаВремениHandler СменаВремени;
			public event ReadyToPlayHandler ReadyToPlay;

			public int Направление { get; private set; }

			internal void установитьНаправление(int направление)
			{
				if (Направление == направление)
					return;
				Направление = направление;
				СменаНаправления?.Invoke(направление);
			}

			internal void установитьВремя(DateTime время) => СменаВремени?.Invoke(время);

			internal void готов(bool ready) => ReadyToPlay?.Invoke(ready);
		}
	}

	public class Календарь
	{
		public DateTime[] ПравильныеДни { get; set; } = new DateTime[0];
	}

	public class Ползунок
	{
		public DateTime Время { get; set; } = DateTime.Now;
		public TimeSpan НачалоЗаписей { get; set; }
		public TimeSpan КонецЗаписей { get; set; } = TimeSpan.FromDays(1);
	}

	/// <summary>The player panel: play, play back, step and stop over the archive.</summary>
	public class ПанельПроигрывателя : Panel
	{
		private int skipFrame = 1, skipSec = 1;
		private Imp.Сервер архив;
		private readonly System.Windows.Forms.Timer таймер = new System.Windows.Forms.Timer { Interval = 1000 };

		/// <summary>While playing, the play time advances by the player's speed each second.</summary>
		public ПанельПроигрывателя()
		{
			таймер.Tick += (s, e) =>
			{
				if (IsPlaying || IsPlayingBack)
					установитьДату(Ползунок.Время.AddSeconds(IsPlaying ? СкоростьПроигрывателя : -СкоростьПроигрывателя));
			};
			таймер.Start();
		}

		/// <summary>The server whose archive is played: its days fill the calendar, the day's records the slider's range.</summary>
		internal Imp.Сервер Архив
		{
			set
			{
				архив = value;
				обновитьДиапазон();
			}
		}

		private void обновитьДиапазон()
		{
			if (архив == null)
				return;
			Календарь.ПравильныеДни = архив.ДниСЗаписями;
			TimeSpan[] записи = архив.ЗаписиДня(Ползунок.Время);
			Ползунок.НачалоЗаписей = записи.Length > 0 ? записи.Min() : TimeSpan.Zero;
			Ползунок.КонецЗаписей = записи.Length > 0 ? записи.Max() : TimeSpan.FromDays(1);
		}

		public event EventHandler StopForActiveX;

		public Логика.ЛогикаПлеера Логика { get; set; }
		public Ползунок Ползунок { get; } = new Ползунок();
		public Календарь Календарь { get; } = new Календарь();
		public bool IsPlaying { get; private set; }
		public bool IsPlayingBack { get; private set; }
		public int СкоростьПроигрывателя { get; set; } = 1;

		public void stop()
		{
			bool played = IsPlaying || IsPlayingBack;
			IsPlaying = IsPlayingBack = false;
			Логика?.установитьНаправление(0);
			if (played)
				StopForActiveX?.Invoke(this, EventArgs.Empty);
		}

		public void установитьДату(DateTime дата)
		{
			Ползунок.Время = дата;
			обновитьДиапазон();
			Логика?.установитьВремя(дата);
		}

		public void PerformButtonPlayClick()
		{
			IsPlayingBack = false;
			IsPlaying = true;
			Логика?.установитьНаправление(3);
		}

		public void PerformButtonPlayBackClick()
		{
			IsPlaying = false;
			IsPlayingBack = true;
			Логика?.установитьНаправление(-3);
		}

		public void setSkipFrame(int frames) => skipFrame = frames;

		public void setSkipSec(int seconds) => skipSec = seconds;

		public void PerformButtonFrameForwardClick() => Шаг(1, TimeSpan.Zero);

		public void PerformButtonFrameBackClick() => Шаг(-1, TimeSpan.Zero);

		public void PerformButtonSecForwardClick() => Шаг(2, TimeSpan.FromSeconds(skipSec));

		public void PerformButtonSecBackClick() => Шаг(-2, TimeSpan.FromSeconds(-skipSec));

		private void Шаг(int направление, TimeSpan сдвиг)
		{
			stop();
			Логика?.установитьНаправление(направление);
			установитьДату(Ползунок.Время + сдвиг);
		}
	}
}
