using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using NLog;
using packetParser;
using vi;
using Domination;
using Domination.View;
using Domination.VideoOutput;
using Connections;
using Cells;
using ВидеоКлиент;
using ВидеоКлиент.Imp;
using Клиент;

namespace Domination
{
	/// <summary>
	/// Класс для регистрации методов
	/// </summary>
	internal partial class DominationControlInternal : global::ВидеоКлиент.КлиентскаяФорма
	{

		/// <summary>
		/// Стартовал ClientList и ServerList
		/// </summary>
		internal event StartServiceThreadsHandler StartServiceThreads;

		#region LogWrapper
		/// <summary>
		/// LogWrapper
		/// </summary>
		internal LogWrapper LogWrapper
		{
			set
			{
				logControl = value;
			}
		}
		#endregion

		#region PlayController
		/// <summary>
		/// PlayController
		/// </summary>
		internal PlayController PlayController
		{
			set
			{
				playController = value;
			}
		}
		#endregion

		#region ToolBar
		/// <summary>
		/// ToolBar
		/// </summary>
		internal ToolBar ToolBar
		{
			set
			{
				toolBar = value;
			}
		}
		#endregion

		#region CurrentViewManager
		/// <summary>
		/// CurrentViewManager
		/// </summary>
		internal CurrentViewManager CurrentViewManager
		{
			set
			{
				currentViewManager = value;
			}
		}
		#endregion

		#region Конструктор
		/// <summary>
		/// Конструктор
		/// </summary>
		public DominationControlInternal()
		{
		}
		#endregion

		#region Создание визуальных компонентов
		/// <summary>
		/// Создание визуальных компонентов
		/// </summary>
		protected override void наляпатьКонтролы()
		{
			base.наляпатьКонтролы();

			menuItem_Выход.Visible = false;

			logControl.Log			= this.log;
			playController.ПанельПроигрывателя = панельПроигрывателя;
			toolBar.Panel			= panel_менюИТулбаров;
			toolBar.MenuItem_Help	= menuItem_Помощь;
		}
		#endregion

		/// <summary>
		/// АвтопоискСерверов
		/// </summary>
		internal new System.Boolean АвтопоискСерверов
		{
			set
			{
				base.АвтопоискСерверов = value;
			}
			get
			{
				return base.АвтопоискСерверов;
			}
		}

		/// <summary>
		/// Начать работу в сети, регистрация
		/// </summary>
		/// <param name="login">Логин</param>
		/// <param name="password">Пароль</param>
		public override void start(string login, string password)
		{
			byte[] consts = new byte[16];
			packetParser.ProtectedConsts.Deserialize(consts);
			base.start(login, password);

			// Both flags are reset under the same lock the completion callbacks take. That way a
			// callback from an earlier start cannot pair with one from this start to raise
			// StartServiceThreads early.
			using (TimedLock tl = TimedLock.Lock(startEventSync))
			{
				clientList_Started = false;
				serverList_Started = false;
				((Connections.WorkThread)ClientList).BeginInvoke(new NoArgsHandler(OnClientListStarted));
				ServerList.beginInvoke(new NoArgsHandler(OnServerListStarted));
			}
		}

		/// <summary>
		/// Список клиентов запущен
		/// </summary>
		private void OnClientListStarted()
		{
			// The flag is set and both flags are read in one locked step, so exactly one of the
			// two callbacks sees both flags true. The event is then raised after the lock is
			// released.
			bool raise = false;
			using (TimedLock tl = TimedLock.Lock(startEventSync))
			{
				clientList_Started = true;
				raise = clientList_Started && serverList_Started;
			}
			// The event is marshalled to the control's thread with BeginInvoke, so subscribers run
			// on the UI thread and the list thread does not wait for them.
			if (raise && StartServiceThreads != null)
				this.BeginInvoke(new StartServiceThreadsHandler(StartServiceThreads));
		}

		/// <summary>
		/// Список серверов запущен
		/// </summary>
		private void OnServerListStarted()
		{
			bool raise = false;
			using (TimedLock tl = TimedLock.Lock(startEventSync))
			{
				serverList_Started = true;
				raise = clientList_Started && serverList_Started;
			}
			if (raise && StartServiceThreads != null)
				this.BeginInvoke(new StartServiceThreadsHandler(StartServiceThreads));
		}

		/// <summary>
		/// Это отдельный метод потому эти вызовы дважды, для фомы и для MaximizedWindow в child
		/// </summary>
		public void onMove()
		{
			// Called from other threads as well, so it re-posts itself asynchronously to the
			// control's thread before touching panel bounds.
			if (base.InvokeRequired)
			{
				this.BeginInvoke(new NoArgsHandler(onMove));

				return;
			}
			// The cast assumes the primary panel is always a VideoPanelControl; any other
			// implementation throws InvalidCastException here.
			if (VideoPanelsManager.PrimaryVideoPanel != null)
				((Domination.VideoOutput.VideoPanelControl)VideoPanelsManager.PrimaryVideoPanel).CalculateBounds();
		}

		/// <summary>
		/// ViewsDescription
		/// </summary>
		public ViewType[] ViewsDescription
		{
			get
			{
				// Only the first panel configuration of each view is reported. A view with an
				// empty Panels array throws IndexOutOfRangeException.
				ICollection list = рабочийПроект.GetViewList(this.вошлиАнонимно);
				ViewType[] result = new ViewType[list.Count];
				int i = 0;
				// The result array is sized from list.Count before enumerating, so the list must
				// not change during enumeration.
				foreach (ВидType view in list)
				{
					result[i].Name = (string)view.имя;
					result[i].VideoPanelConfiguration.Class = (PanelClass)view.Panels[0].Type;
					result[i].VideoPanelConfiguration.Rows = view.Panels[0].Rows;
					result[i].VideoPanelConfiguration.Columns = view.Panels[0].Columns;
					result[i].RealTime = view.вРеальномВремени;
					result[i].MaxLoad = view.MaxНагрузка;
					i++;
				}
				return result;
			}
		}

		/// <summary>
		/// Views
		/// </summary>
		public String[] Views
		{
			get
			{
				ICollection list = рабочийПроект.GetViewList(this.вошлиАнонимно);
				String[] result = new String[list.Count];
				int i = 0;
				foreach (ВидType view in list)
				{
					result[i++] = (string)view.имя;
				}
				return result;
			}
		}

		/// <summary>
		/// changeView
		/// </summary>
		/// <param name="view"> </param>
		public void changeView(string view)
		{
			// Invoke is synchronous, so a caller on another thread returns only after the view has
			// been switched.
			if (base.InvokeRequired)
			{
				base.Invoke(new changeViewInvoke(changeView), new object[] { view });
				return;
			}

			this.сменаВида(view);
		}

		/// <summary>
		/// Вид поменялся, можно проиграть видео
		/// В фоновом потоке!
		/// </summary>
		public event ViewChangedHandler CurrentViewChanged;

		/// <summary>
		/// Вид поменялся
		/// </summary>
		protected override void OnИзменёнВид()
		{
			base.OnИзменёнВид();
			// Per the event's documentation, handlers may run on a background thread, not the UI
			// thread.
			if (CurrentViewChanged != null)
				CurrentViewChanged();
		}

		/// <summary>
		/// CamAdded
		/// </summary>
		public event CamAddedHandler CamAdded;

		/// <summary>
		/// Камера добавлена в видео ячейку
		/// </summary>
		/// <param name="камера">Камера</param>
		/// <param name="cell">Ячейка, куда добавили камеру</param>
		protected override void OnCamAdded(IВидеовход камера, Cells.TVideoCell cell)
		{
			base.OnCamAdded(камера, cell);
			if (CamAdded != null)
				CamAdded(currentViewManager, new CellWraper(cell, currentViewManager, this));
		}

		/// <summary>
		/// Создать безымянный вид для проигрывания архива
		/// </summary>
		/// <param name="view">вид</param>
		public void openVirtualView(ViewType view)
		{
			// Builds a view with no saved identity. Only one panel is created from the descriptor,
			// and MaxLoad is not carried over.
			if (base.InvokeRequired)
			{
				base.Invoke(new openVirtualViewInvoke(openVirtualView), new object[] { view });
				return;
			}

			ВидType viewWrapper = new ВидType(view.Name);
			viewWrapper.Panels = new PanelConfiguration[] { new PanelConfiguration
			{
				Type = (int)view.VideoPanelConfiguration.Class,
				Rows = view.VideoPanelConfiguration.Rows,
				Columns = view.VideoPanelConfiguration.Columns
			} };
			viewWrapper.вРеальномВремени = view.RealTime;
			((ВидеоКлиент.IViewManager)this).открытьВиртуальныйВид(viewWrapper);
		}

		/// <summary>
		/// Для внутреннего использования
		/// Отладочная ссылка для определения внутренней группировки камер
		/// </summary>
		internal VideoPanelsManager videoPanel
		{
			get
			{
				return VideoPanelsManager;
			}
		}

		/// <summary>
		/// Приостановить вывод видео
		/// </summary>
		public void SuspendVideoOutput()
		{
			foreach (TVideoPanel panel in VideoPanelsManager.Panels)
				panel.Suspend();
		}

		/// <summary>
		/// возобновить вывод видео
		/// </summary>
		public void ResumeVideoOutput()
		{
			foreach (TVideoPanel panel in VideoPanelsManager.Panels)
				panel.Resume();
		}

		private delegate bool ServerOperationInvoke(HOST host);

		/// <summary>
		/// Добавляет локальную отдельную или локальные группы камер
		/// </summary>
		/// <param name="host">IP-адрес локальной отдельной или локальных групп камер</param>
		/// <returns><b>true</b> - локальная отдельная или локальные группы камер добавлена(ы), <b>false</b> - локальная отдельная или локальные группы камер не добавлена(ы)</returns>
		public bool addServer(HOST host)
		{
			// Marshalled synchronously so the boxed bool result can be returned to the calling
			// thread.
			if (base.InvokeRequired)
				return (bool)base.Invoke(new ServerOperationInvoke(addServer), host);

			// An empty or null IP is rejected before any lookup. The port is not checked here.
			if (host.ip == null || host.ip == String.Empty)
				return false;

			// Storages are told apart from servers by IP alone. A storage that is already
			// connected counts as success and is not added twice.
			if (Clients.StorageReader.isStorage(host.ip))
			{
				if (диспетчерХранилищ.Найти(host.ip) != null)
					return true;

				диспетчерХранилищ.подключитьХранилище(host.ip);
				// The storage is also recorded in the project so it appears in the saved server
				// list.
				рабочийПроект.SetServer(new ServerAttributes(host.ip, true, String.Empty, false));
				return true;
			}

			// Servers are connected by IP and port; a null result from the connect call means
			// failure.
			return null != подключитьСервер(host.ip, host.port);
		}

		/// <summary>
		/// Удаляет локальную отдельную или локальные группы камер (подключенную или неподключенную).
		/// Закрывает потоки видео.
		/// </summary>
		/// <param name="host">IP-адрес локальной отдельной или локальных групп камер</param>
		/// <returns><b>true</b> - локальная отдельная или локальные группы камер удалена(ы), <b>false</b> - локальная отдельная или локальные группы камер не удалена(ы)</returns>
		public bool removeServer(HOST host)
		{
			if (base.InvokeRequired)
				return (bool)base.Invoke(new ServerOperationInvoke(removeServer), host);

			// The branch is chosen by the same IP test as in addServer, so removing a storage
			// never touches the server dispatcher.
			if (Clients.StorageReader.isStorage(host.ip))
			{
				global::ВидеоКлиент.Imp.Хранилище хранилище = диспетчерХранилищ.Найти(host.ip);
				if (хранилище == null)
					return false;

				диспетчерХранилищ.удалить(хранилище);
				рабочийПроект.RemoveServer(host.ip);
				return true;
			}

			// Only servers that are connecting or connected are found here. A server that is
			// merely found or not connected makes this return false.
			global::ВидеоКлиент.Imp.Сервер server = диспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Соединяемое | СостоянияСерверов.Подключённое) as global::ВидеоКлиент.Imp.Сервер;
			if (server == null)
				return false;

			диспетчерСерверов.удалитьСервер(server);
			// Video streams of the server are closed before the server is dropped from the
			// project.
			this.общиеДействияПриВыключенииУдаленииСерверов(server.Host, true);
			рабочийПроект.RemoveServer(server.Host);
			return true;
		}

		/// <summary>
		/// Array of ServerState
		/// </summary>
		public IEnumerator Servers
		{
			get
			{
				ArrayList result = new ArrayList();
				if (диспетчерСерверов != null)
				{
					// The order of the groups fixes the order of the returned states: not
					// connected, found, connecting, connected.
					добавитьСервера(ref result, диспетчерСерверов.Неподключённые, СостоянияСерверов.Пустое);
					добавитьСервера(ref result, диспетчерСерверов.Найденные, СостоянияСерверов.Найденное);
					добавитьСервера(ref result, диспетчерСерверов.Подключаемые, СостоянияСерверов.Соединяемое);
					добавитьСервера(ref result, диспетчерСерверов.Подключённые, СостоянияСерверов.Подключённое);
				}
				return result.GetEnumerator();
			}
		}

		/// <summary>
		/// Removes all servers from application.
		/// Closes all video streams.
		/// </summary>
		public void removeAllServers()
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new NoArgsHandler(removeAllServers));
				return;
			}

			// Each group is removed in turn. Cleanup and project removal run for every server
			// whatever its state.
			удалитьСервера(диспетчерСерверов.Неподключённые);
			удалитьСервера(диспетчерСерверов.Найденные);
			удалитьСервера(диспетчерСерверов.Подключаемые);
			удалитьСервера(диспетчерСерверов.Подключённые);
		}

		/// <summary>
		/// Добавляет сервера с определённым состоянием в массив
		/// </summary>
		/// <param name="result"></param>
		/// <param name="сервера"></param>
		/// <param name="состояние"></param>
		private void добавитьСервера(ref ArrayList result, ICollection сервера, СостоянияСерверов состояние)
		{
			foreach (ВидеоКлиент.Imp.IНеподключённыйСервер сервер in сервера)
				result.Add(создатьСостояниеСервера(сервер, состояние));
		}

		/// <summary>
		/// Удаляет указанную коллекцию серверов из приложения
		/// </summary>
		/// <param name="сервера"></param>
		private void удалитьСервера(ICollection сервера)
		{
			foreach (ВидеоКлиент.Imp.IНеподключённыйСервер сервер in сервера)
			{
				// Servers held by the dispatcher and not-connected entries go through different
				// removal calls.
				if (сервер is ВидеоКлиент.Imp.IСерверВДиспетчере)
					диспетчерСерверов.удалитьСервер((ВидеоКлиент.Imp.IСерверВДиспетчере)сервер);
				else
					диспетчерСерверов.удалитьНеподключённый(сервер);
				this.общиеДействияПриВыключенииУдаленииСерверов(сервер.Host, true);
				рабочийПроект.RemoveServer(сервер.Host);
			}
		}

		/// <summary>
		/// Включен ли автопоиск серверов в сети
		/// </summary>
		public bool AutoSearch
		{
			get
			{
				return this.АвтопоискСерверов;
			}
			set
			{
				// The setting is applied to the running control first, then persisted in the user
				// settings and reconciled with the security policy.
				this.АвтопоискСерверов = value;
				ПользовательскиеУстановкиType установки = ((TProject)Project).GetПользовательскиеУстановки();
				установки.АвтопоискСерверов = value;
				((TProject)Project).SetПользовательскиеУстановки(установки);
				this.совместныеУстановкиПрофиляИЛокПолитикиБезопасности();
			}
		}

		/// <summary>
		/// Отлаживаемый метод
		/// </summary>
		/// <param name="host"></param>
		/// <returns></returns>
		public IServer addServer2(HOST host)
		{
			if (host.ip == null || host.ip == String.Empty)
				return null;

			Сервер result = null;

			// Lookup and connect happen under the dispatcher lock so that two callers cannot both
			// connect the same host and port.
			using (TimedLock tl = TimedLock.Lock(this.ДиспетчерСерверов.SyncRoot))
			{
				result = this.ДиспетчерСерверов.найти(host.ip, host.port, СостоянияСерверов.Соединяемое | СостоянияСерверов.Подключённое) as ВидеоКлиент.Imp.Сервер;
				if (result == null)
				{
					// Post-connect actions run only for a newly connected server, not for one that
					// was found.
					result = (ВидеоКлиент.Imp.Сервер)this.ДиспетчерСерверов.подключить(host.ip, host.port);
					this.действияПриПодключенииСервера(result);
				}
			}

			if (result == null)
				return null;

			return new Imp.ServerWrapper(result, this);
		}

		/// <summary>
		/// Возвращает коллекцию подключённых серверов
		/// </summary>
		public IEnumerator ConnectedServers
		{
			get
			{
				ArrayList result = new ArrayList();
				foreach (ВидеоКлиент.Imp.Сервер server in this.ДиспетчерСерверов.Подключённые)
					result.Add(new Imp.ServerWrapper(server, this));
				return result.GetEnumerator();
			}
		}

		/// <summary>
		/// Изменилось состояние сервера (вообще любое)
		/// </summary>
		public event ServerStateChangedHandler ServerStateChanged;

		protected override void создатьВнутреннийОбъекты()
		{
			base.создатьВнутреннийОбъекты();
			// The dispatcher exists only after the base class has created its internal objects, so
			// the subscription must follow the base call.
			this.ДиспетчерСерверов.ИзменилосьСостояниеСервера += new ВидеоКлиент.Imp.ДиспетчерСерверов.ИзменилосьСостояниеСервераHandler(ДиспетчерСерверов_ИзменилосьСостояниеСервера);
		}

		private ServerState создатьСостояниеСервера(ВидеоКлиент.Imp.IНеподключённыйСервер сервер, СостоянияСерверов состояние)
		{
			ServerState result = default(ServerState);

			result.Server.ip = сервер.IP;
			// The port is narrowed to ushort, so values above 65535 wrap around.
			result.Server.port = (ushort)сервер.Порт;

			switch (состояние)
			{
				// Empty and found states both map to Disconnected, as does any state not listed.
				case СостоянияСерверов.Пустое:
				case СостоянияСерверов.Найденное:
					result.State = ConnectionState.Disconnected;
					break;
				case СостоянияСерверов.Соединяемое:
					result.State = ConnectionState.Connecting;
					break;
				case СостоянияСерверов.Подключённое:
					result.State = ConnectionState.Connected;
					break;
				default:
					result.State = ConnectionState.Disconnected;
					break;
			}

			result.ID = null;
			if (сервер is ВидеоКлиент.Imp.Сервер)
				result.ID = ((ВидеоКлиент.Imp.Сервер)сервер).INN;
			else if (сервер is ВидеоКлиент.Imp.НайденныйСервер)
				result.ID = ((ВидеоКлиент.Imp.НайденныйСервер)сервер).INN;
			// An empty ID is turned into null, so callers only need to test for null.
			if (result.ID == String.Empty)
				result.ID = null;
			return result;
		}

		#region Данные (private и internal)
		#region LogWrapper
		private LogWrapper logControl;
		#endregion
		#region PlayController
		private PlayController playController;
		#endregion
		#region ToolBar
		private ToolBar toolBar;
		#endregion
		#region CurrentViewManager
		private Domination.View.CurrentViewManager currentViewManager;
		#endregion
		#region clientList &  serverList started
		private bool clientList_Started = false;
		private bool serverList_Started = false;
		private vi.NamedObject startEventSync = new NamedObject("Control.startEventSync");
		#endregion
		#endregion

		#region Delegates
		private delegate void changeViewInvoke(string view);
		private delegate void openVirtualViewInvoke(ViewType view);
		#endregion
		/// <summary>
		/// Alarms meant for the embedding host are routed to the log wrapper.
		/// </summary>
		protected override void оповещатель_ТревогаДляActiveX(IОбъектСОповещением оповещатель, ТревогаEventArgs args)
		{
			logControl.OnТревога(оповещатель, args);
		}
	}
}
