// Stand-in for the video client program (its Clients namespace and a few empty namespaces): only what 001_Domination calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using vi;

namespace Clients
{
	public delegate void EventListChangedHandler(TControlClient sender, ArrayList eventsList);
	public delegate void MacrosListChangedHandler(TControlClient sender, ArrayList macrosList);
	public delegate void OnDaysListCallback(IPlayer player);
	public delegate void OnDayListCallback(IPlayer player);

	public interface IPlayer
	{
		string Host { get; }
		void GetDaysList();
		void GetDayList(int dayIndex);
		StorageItemRecordCollection DaysList { get; }
		StorageItemRecordCollection DayList { get; }
	}

	public class StorageItemRecord
	{
		public int Index;
		public StorageItemRecord(int index) { Index = index; }
	}

	public class StorageItemRecordCollection : IEnumerable
	{
		private readonly List<StorageItemRecord> items = new List<StorageItemRecord>();

		public NamedReaderWriterLock Lock { get; } = new NamedReaderWriterLock("StorageItemRecordCollection.Lock");

		public int Count => items.Count;

		public void Add(StorageItemRecord item)
		{
			using (WriteLock.Lock(Lock))
				items.Add(item);
		}

		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	/// <summary>Local recording storages are addressed by a folder path instead of a network host.</summary>
	public static class StorageReader
	{
		public static bool isStorage(string address) => !string.IsNullOrEmpty(address) && Path.IsPathRooted(address);
	}

	/// <summary>The command connection of a server.</summary>
	public class TControlClient : Connections.TClient { }

	/// <summary>The real-time video connection of a server.</summary>
	public class TVideoClient : Connections.TClient { }

	public class СобытиеЖурнала
	{
		public МаркерИсточника МаркерИсточника;
		public string Login;
		public IPAddress IP;
		public DateTime Дата;
		/// <summary>Event type code.</summary>
		public int ТипСобытия;
		public string Описание;
	}
}

namespace Clients.Properties
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}

namespace Клиент
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}

namespace Interfaces
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}

namespace aesmLib
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}

namespace adamTools
{
	/// <summary>Holds the namespace 001_Domination names in a using directive.</summary>
	internal static class NamespaceHolder { }
}
