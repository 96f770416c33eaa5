// Stand-in for the video client program (its main forms главнаяФорма and КлиентскаяФорма): only what 001_Domination calls.
// Real Windows Forms: a menu, a tool bar panel, the video panels, the player panel and the log.
using System;
using System.Windows.Forms;
using Cells;
using vi;
using ВидеоКлиент.Imp;
using ВидеоКлиент.Security;

namespace ВидеоКлиент
{
	public class главнаяФорма : Form
	{
		public delegate void OnImageHandler(Connections.IStreamClient client, int source, uint time_sec);
		public delegate void настроитьПлеерHandler(Логика.ЛогикаПлеера логикаПлеера);

		public event OnImageHandler OnImage;
		public event настроитьПлеерHandler НастройкаПлеера;
		public event настроитьПлеерHandler РасстройкаПлеера;
		public event ТревогаНаКамереHandler ТревогаДляActiveX;
		public event СерверHandler OnСерверПодключён;
		public event СерверHandler OnСерверОтключён;

		protected ДиспетчерСерверов диспетчерСерверов;
		protected ДиспетчерХранилищ диспетчерХранилищ;
		protected Логика.ЛогикаПлеера логикаПлеера;

		public ДиспетчерСерверов ДиспетчерСерверов => диспетчерСерверов;
		public ДиспетчерХранилищ ДиспетчерХранилищ => диспетчерХранилищ;
		public VideoPanelsManager VideoPanelsManager { get; } = new VideoPanelsManager();
		public Form УправляемаяФорма { get; set; }
		public СистемныеОбъектыType СистемныеОбъекты { get; } = new СистемныеОбъектыType();
		public TProject рабочийПроект { get; protected set; }
		public TProject активныйПроект => рабочийПроект;
		public object Project => рабочийПроект;
		public ВидType Вид { get; protected set; }
		public bool ВключенМеханизмПереходаКПоследнейЗаписи { get; set; } = true;
		public bool LocalSecurityMenuItemEnabled { get; set; } = true;
		public string Login { get; protected set; }

		public void setOEMmode() { }

		public void impersonateSettings(string programName) { }

		public void установитьПолитикуБезопасности(ПолитикаБезопасностиНастраиваемая политика) { }

		/// <summary>Logs in (any login; an empty one is anonymous) and creates the working objects.</summary>
		public virtual void start(string login, string password)
		{
			Login = login;
			if (рабочийПроект == null)
				рабочийПроект = new TProject();
			создатьВнутреннийОбъекты();
		}

		public virtual void relogin(string login, string password) => Login = login;

		/// <summary>Stops the player and disconnects every server.</summary>
		public virtual void stop()
		{
			if (диспетчерСерверов == null)
				return;
			foreach (IНеподключённыйСервер сервер in диспетчерСерверов.Подключённые)
				диспетчерСерверов.удалитьСервер((IСерверВДиспетчере)сервер);
		}

		protected virtual void создатьВнутреннийОбъекты()
		{
			диспетчерСерверов = new ДиспетчерСерверов();
			диспетчерХранилищ = new ДиспетчерХранилищ();
			СистемныеОбъекты.DecodersManager = new Decoders.DecodersManager(
				new Decoders.DecodersFactory(КадрДекодирован, КадрДекодирован, null, null, null, 0), null, () => false);
			диспетчерСерверов.ИзменилосьСостояниеСервера += (сервер, состояние, действие) =>
			{
				if (действие == ДиспетчерСерверов.Создан)
				{
					var с = (Сервер)сервер;
					с.ТревогаНаКамере += ТревогаНаКамере;
					с.Оповещение += (оповещатель, args) => оповещатель_ТревогаДляActiveX(оповещатель, args);
					с.ЗаписьЖурнала += ЗаписьЖурнала;
					с.Кадр += client => СистемныеОбъекты.DecodersManager.Process(client);
				}
				else if (действие == ДиспетчерСерверов.Соединён)
					OnСерверПодключён?.Invoke((Сервер)сервер);
				else if (действие == ДиспетчерСерверов.Удалён || действие == ДиспетчерСерверов.СоединениеПотеряно)
					OnСерверОтключён?.Invoke((Сервер)сервер);
			};
		}

		protected void ПоказатьКадр(Connections.IStreamClient client, int source, uint time_sec) => OnImage?.Invoke(client, source, time_sec);

		/// <summary>A decoded frame of a server is shown, then its buffers are handed back.</summary>
		private bool КадрДекодирован(Decoders.IDecoder decoder, Connections.IStreamClient client, bool wait)
		{
			Buffers.SImageHeader header = client.OutBuffer_ImageHeaderCopy;
			client.OutBuffer_Release("главнаяФорма");
			ПоказатьКадр(client, header.source, header.time);
			client.OutDecodedBuffer.setReaded("главнаяФорма");
			return true;
		}

		protected virtual void ЗаписьЖурнала(Clients.СобытиеЖурнала событие) { }

		protected virtual void оповещатель_ТревогаДляActiveX(IОбъектСОповещением оповещатель, ТревогаEventArgs args) { }


		protected void ТревогаНаКамере(IВидеовход камера, uint маскаЗон, СобытиеКамеры событие) => ТревогаДляActiveX?.Invoke(камера, маскаЗон, событие);

		protected void НастроитьПлеер(bool настроить)
		{
			if (настроить)
				НастройкаПлеера?.Invoke(логикаПлеера);
			else
				РасстройкаПлеера?.Invoke(логикаПлеера);
		}
	}

	public class КлиентскаяФорма : главнаяФорма, IViewManager, ILoginManager
	{
		private bool контролыНаляпаны;
		private readonly Panel панельВидео = new Panel { Dock = DockStyle.Fill };
		private readonly Panel инспектор = new Panel { Dock = DockStyle.Right, Visible = false };
		private readonly PropertyGrid панельСвойств = new PropertyGrid { Dock = DockStyle.Fill };
		private readonly Button кнопкаЗакрытьПанельСвойств = new Button { Dock = DockStyle.Top, Text = "x" };

		protected MenuItem menuItem_Выход;
		protected MenuItem menuItem_Помощь;
		protected utils.Log log;
		protected ПанельПроигрывателя панельПроигрывателя;
		protected Panel panel_менюИТулбаров;
		protected Connections.WorkThread ClientList;
		protected ServerListType ServerList;
		protected bool вошлиАнонимно;

		public bool AutoLogin { get; set; }
		public bool АвтопоискСерверов { get; set; }
		public bool ИнспекторВидим => инспектор.Visible;
		public bool ПанельСвойствВидима => панельСвойств.Visible;
		public bool КнопкаЗакрытьПанельСвойствВидима => кнопкаЗакрытьПанельСвойств.Visible;

		string ILoginManager.Name => Login;

		/// <summary>The controls are made once, when the form's window is first created.</summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (контролыНаляпаны)
				return;
			контролыНаляпаны = true;
			наляпатьКонтролы();
		}

		protected virtual void наляпатьКонтролы()
		{
			menuItem_Выход = new MenuItem("Выход", (s, e) => Close());
			menuItem_Помощь = new MenuItem("Помощь");
			Menu = new MainMenu(new[] { new MenuItem("Файл", new[] { menuItem_Выход }), menuItem_Помощь });
			panel_менюИТулбаров = new Panel { Dock = DockStyle.Top, Height = 24 };
			панельПроигрывателя = new ПанельПроигрывателя { Dock = DockStyle.Bottom, Height = 32, Visible = false };
			log = new utils.Log { Dock = DockStyle.Bottom, Height = 80, Visible = false };
			инспектор.Controls.Add(панельСвойств);
			инспектор.Controls.Add(кнопкаЗакрытьПанельСвойств);
			Controls.AddRange(new Control[] { панельВидео, инспектор, log, панельПроигрывателя, panel_менюИТулбаров });
		}

		/// <summary>Logs in and opens the layout's view: the project's first saved view, else one real-time cell.</summary>
		public override void start(string login, string password)
		{
			вошлиАнонимно = string.IsNullOrEmpty(login);
			base.start(login, password);
			ВидType вид = null;
			foreach (ВидType сохранённый in рабочийПроект.GetViewList(вошлиАнонимно))
				if (вид == null)
					вид = сохранённый;
			открытьВид(вид ?? new ВидType(string.Empty) { Panels = new[] { PanelConfiguration.OneToOne } });
		}

		protected override void создатьВнутреннийОбъекты()
		{
			base.создатьВнутреннийОбъекты();
			ClientList = new Connections.WorkThread();
			ServerList = new ServerListType();
		}

		public void LogShow(bool show)
		{
			if (log != null)
				log.Visible = show && !log.ОставатьсяНевидимым;
		}

		public void установитьВидимостьИнспектора(bool visible) => инспектор.Visible = visible;

		public void установитьВидимостьПанелиСвойств(bool visible) => панельСвойств.Visible = visible;

		public void установитьВидимостьКнопкиЗакрытьПанелиСвойств(bool visible) => кнопкаЗакрытьПанельСвойств.Visible = visible;

		#region Views
		void IViewManager.открытьВиртуальныйВид(ВидType вид)
		{
			if (InvokeRequired)
				Invoke(new Action<ВидType>(открытьВид), вид);
			else
				открытьВид(вид);
		}

		/// <summary>Opens a saved view of the working project by name; an unknown name changes nothing.</summary>
		protected void сменаВида(string имя)
		{
			foreach (ВидType вид in рабочийПроект.GetViewList(вошлиАнонимно))
				if ((string)вид.имя == имя)
				{
					открытьВид(вид);
					return;
				}
		}

		private void открытьВид(ВидType вид)
		{
			if (логикаПлеера != null)
			{
				НастроитьПлеер(false);
				логикаПлеера = null;
			}
			Вид = вид;
			рабочийПроект.ОткрытыйВид = вид;
			VideoPanelsManager.Build(панельВидео, вид.Panels);
			if (!вид.вРеальномВремени)
			{
				логикаПлеера = new Логика.ЛогикаПлеера();
				if (панельПроигрывателя != null)
					панельПроигрывателя.Логика = логикаПлеера;
				НастроитьПлеер(true);
			}
			if (панельПроигрывателя != null)
				панельПроигрывателя.Visible = !вид.вРеальномВремени;
			OnИзменёнВид();
		}

		protected virtual void OnИзменёнВид() { }

		/// <summary>Binds a camera of a known server or storage to the given cell, or to the first free one.</summary>
		packetParser.ErrorCodes IViewManager.добавитьКамеруВВид(string host, int source, TVideoCell cell, bool изАрхива, NoArgsHandler готово)
		{
			if (InvokeRequired)
				return (packetParser.ErrorCodes)Invoke(new Func<string, int, TVideoCell, bool, NoArgsHandler, packetParser.ErrorCodes>(
					((IViewManager)this).добавитьКамеруВВид), host, source, cell, изАрхива, готово);
			Сервер сервер = диспетчерСерверов?.найти(host, СостоянияСерверов.Конец) as Сервер;
			if (сервер == null && диспетчерХранилищ?.Найти(host) == null)
				return packetParser.ErrorCodes.InvalidHost;
			if (cell == null)
				cell = Array.Find(VideoPanelsManager.Cells, c => c.SourceNo < 0);
			if (cell == null)
				return packetParser.ErrorCodes.InvalidSourceNo;
			cell.Host = host;
			cell.SourceNo = source;
			рабочийПроект.SetCellAttributes((string)Вид.имя, cell.CellNo, new CellType { host = host, source = source, soundNo = -1, soundHost = string.Empty });
			OnCamAdded(сервер?.Видеоустройства[source], cell);
			готово?.Invoke();
			if (изАрхива || !Вид.вРеальномВремени)
			{
				if (панельПроигрывателя != null)
					панельПроигрывателя.Архив = сервер;
				логикаПлеера?.готов(true);
			}
			return packetParser.ErrorCodes.Success;
		}

		protected virtual void OnCamAdded(IВидеовход камера, TVideoCell cell) { }

		public void выключитьЯчейкуИОтвязатьОтКамеры(TVideoCell cell)
		{
			cell.SourceNo = -1;
			cell.Host = string.Empty;
		}

		public void стеретьИзПроектаИДиспетчераТрВида(TVideoCell cell)
			=> рабочийПроект.SetCellAttributes((string)Вид.имя, cell.CellNo, new CellType { source = -1, host = string.Empty, soundNo = -1, soundHost = string.Empty });

		public void убратьZoom()
		{
			foreach (TVideoCell cell in VideoPanelsManager.Cells)
				cell.Expanded = false;
		}

		public void поставитьZoom(TVideoCell cell)
		{
			убратьZoom();
			cell.Expanded = true;
		}
		#endregion

		#region Servers
		/// <summary>Connects a server and records it in the working project; null when it is not known afterwards.</summary>
		public Сервер подключитьСервер(string ip, int port)
		{
			Сервер сервер = (Сервер)диспетчерСерверов.подключить(ip, port);
			действияПриПодключенииСервера(сервер);
			return сервер;
		}

		protected void действияПриПодключенииСервера(Сервер сервер)
		{
			if (сервер != null)
				рабочийПроект.SetServer(new ServerAttributes(сервер.Host, false, сервер.Название, true));
		}

		/// <summary>Frees the cells showing the server's cameras.</summary>
		protected void общиеДействияПриВыключенииУдаленииСерверов(string host, bool удаление)
		{
			foreach (TVideoCell cell in VideoPanelsManager.Cells)
				if (string.Equals(cell.Host, host, StringComparison.OrdinalIgnoreCase))
				{
					выключитьЯчейкуИОтвязатьОтКамеры(cell);
					if (удаление && Вид != null)
						стеретьИзПроектаИДиспетчераТрВида(cell);
				}
		}

		/// <summary>Applies the user's saved settings.</summary>
		protected void совместныеУстановкиПрофиляИЛокПолитикиБезопасности()
			=> АвтопоискСерверов = рабочийПроект.GetПользовательскиеУстановки().АвтопоискСерверов;

		/// <summary>A server's log entry goes to the log view.</summary>
		protected override void ЗаписьЖурнала(Clients.СобытиеЖурнала событие)
		{
			if (log == null)
				return;
			if (InvokeRequired)
				BeginInvoke(new Action<Clients.СобытиеЖурнала>(log.добавитьСобытиеСервера), событие);
			else
				log.добавитьСобытиеСервера(событие);
		}
		#endregion
	}
}
