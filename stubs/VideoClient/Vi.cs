// Stand-in for the video client program (its vi namespace): only what 001_Domination calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace vi
{
	public struct CellType
	{
		public int source;
		public string host;
		public int soundNo;
		public string soundHost;
	}

	public interface ILogSystem
	{
		void log_добавитьСобытие(Событие событие);
		void logException(Exception e, string actionDescription);
	}

	public class МаркерИсточника
	{
		public string Host;
		public int Номер;
		/// <summary>Object type code of the source.</summary>
		public int Тип;
	}

	public class Событие
	{
		public МаркерИсточника МаркерИсточника;
		public DateTime Дата;
		/// <summary>Event type code.</summary>
		public int ТипСобытия;
		public string Описание;
	}

	public enum ТипСобытияEnum
	{
		УровеньЖурнала_Все,
		УровеньЖурнала_Тревога
	}

	public class NamedObject
	{
		public readonly string Name;
		public NamedObject(string name) { Name = name; }
		public override string ToString() => Name;
	}

	public class NamedReaderWriterLock
	{
		public readonly string Name;
		internal readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		public NamedReaderWriterLock(string name) { Name = name; }
	}

	/// <summary>Monitor lock taken with a time limit.</summary>
	public sealed class TimedLock : IDisposable
	{
		private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);
		private readonly object target;

		private TimedLock(object target) { this.target = target; }

		public static TimedLock Lock(object target)
		{
			if (!Monitor.TryEnter(target, Limit))
				throw new TimeoutException("TimedLock: " + target);
			return new TimedLock(target);
		}

		public void Dispose() => Monitor.Exit(target);
	}

	public sealed class ReadLock : IDisposable
	{
		private readonly NamedReaderWriterLock rw;
		private ReadLock(NamedReaderWriterLock rw) { this.rw = rw; rw.Lock.EnterReadLock(); }
		public static ReadLock Lock(NamedReaderWriterLock rw) => new ReadLock(rw);
		public void Dispose() => rw.Lock.ExitReadLock();
	}

	public sealed class WriteLock : IDisposable
	{
		private readonly NamedReaderWriterLock rw;
		private WriteLock(NamedReaderWriterLock rw) { this.rw = rw; rw.Lock.EnterWriteLock(); }
		public static WriteLock Lock(NamedReaderWriterLock rw) => new WriteLock(rw);
		public void Dispose() => rw.Lock.ExitWriteLock();
	}

	public sealed class UpgradeableReadLock : IDisposable
	{
		private readonly NamedReaderWriterLock rw;
		private UpgradeableReadLock(NamedReaderWriterLock rw) { this.rw = rw; rw.Lock.EnterUpgradeableReadLock(); }
		public static UpgradeableReadLock Lock(NamedReaderWriterLock rw) => new UpgradeableReadLock(rw);

		public IDisposable UpgradeToWrite(TimeSpan timeout)
		{
			if (!rw.Lock.TryEnterWriteLock(timeout))
				throw new TimeoutException("UpgradeToWrite: " + rw.Name);
			return new Upgraded(rw);
		}

		public void Dispose() => rw.Lock.ExitUpgradeableReadLock();

		private sealed class Upgraded : IDisposable
		{
			private readonly NamedReaderWriterLock rw;
			public Upgraded(NamedReaderWriterLock rw) { this.rw = rw; }
			public void Dispose() => rw.Lock.ExitWriteLock();
		}
	}

	public class PanelConfiguration
	{
		public static PanelConfiguration OneToOne => new PanelConfiguration { Rows = 1, Columns = 1 };

		/// <summary>Panel class code.</summary>
		public int Type;
		public int Rows;
		public int Columns;
	}

	public class ВидType
	{
		public ВидType(object имя) { this.имя = имя; }

		public object имя;
		public PanelConfiguration[] Panels = new PanelConfiguration[0];
		public bool вРеальномВремени = true;
		public int MaxНагрузка;

		public int числоЯчеек
		{
			get
			{
				int count = 0;
				foreach (PanelConfiguration panel in Panels)
					count += panel.Rows * panel.Columns;
				return count;
			}
		}
	}

	public class ServerAttributes
	{
		public ServerAttributes(string host, bool storage, string name, bool autoConnect) { }
	}

	public class ПользовательскиеУстановкиType
	{
		public bool АвтопоискСерверов;
	}

	/// <summary>The client's project: views, cell bindings and user settings, kept in memory (it keeps no server list: nothing reads one).</summary>
	public class TProject
	{
		internal readonly List<ВидType> views = new List<ВидType>();
		internal readonly Dictionary<string, CellType> cells = new Dictionary<string, CellType>();
		private ПользовательскиеУстановкиType установки = new ПользовательскиеУстановкиType();

		public bool Savable { get; set; } = true;

		/// <summary>The view the client has open; Save keeps it among the project's views when it has a name.</summary>
		public ВидType ОткрытыйВид { get; set; }

		public void Save()
		{
			if (!Savable)
				throw new InvalidOperationException("The project is not savable.");
			if (ОткрытыйВид == null || string.IsNullOrEmpty(ОткрытыйВид.имя as string))
				return;
			views.RemoveAll(v => Equals(v.имя, ОткрытыйВид.имя));
			views.Add(ОткрытыйВид);
		}

		public ICollection GetViewList(bool anonymous) => views.ToArray();

		public void SetServer(ServerAttributes attributes) { }

		public void RemoveServer(string host) { }

		internal void SetCellAttributes(string view, int cellNo, CellType cell) => cells[view + "\n" + cellNo] = cell;

		public bool GetCellAttributes(string view, int cellNo, out CellType cell) => cells.TryGetValue(view + "\n" + cellNo, out cell);

		/// <summary>The stand-in binds no sound to a view.</summary>
		public bool GetSoundAttributes(string view, out string host, out int source)
		{
			host = string.Empty;
			source = -1;
			return false;
		}

		public ПользовательскиеУстановкиType GetПользовательскиеУстановки()
			=> new ПользовательскиеУстановкиType { АвтопоискСерверов = установки.АвтопоискСерверов };

		public void SetПользовательскиеУстановки(ПользовательскиеУстановкиType value) => установки = value;
	}
}

namespace vi.Debug
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}

namespace vi.VideoPanel
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}
