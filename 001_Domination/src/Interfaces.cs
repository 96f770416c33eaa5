/*
 * Declares the COM-visible contracts of an ActiveX video control and of the sub-objects it hands
 * out: views, servers, playback, images, PTZ, logs, toolbar, project, login and local security.
 * Most contracts form numbered chains. Each version inherits the previous one, repeats every
 * inherited member with new in the same order, then appends its own members. It does so because
 * COM interop gives a derived interface a vtable holding only the members it declares itself. Most
 * interfaces named with Events hold methods whose names match events declared on the controller
 * interfaces. The GUIDs and the member order together are the binary contract with clients.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using adamTools;
using aesmLib;

namespace Domination
{
	/// <summary>
	/// Sink-side counterpart of the StartServiceThreads event declared from IDominationControl3
	/// onward; it takes no arguments, so the notification carries no data.
	/// </summary>
	[Guid("243B85EA-F21E-4a1d-B187-90B2069956EB")]
	[ComVisible(true)]
	public interface IDominationControlEvents
	{
		void StartServiceThreads();
	}

	[Guid("A8827A9E-560F-44F2-A8A5-DB35C6034973")]
	[ComVisible(true)]
	public interface IDominationControlEvents2 : IDominationControlEvents
	{
		/// <summary>
		/// Repeated from the base so that this interface's own vtable lists it first, ahead of
		/// UserAction; one public method on an implementing class satisfies both declarations
		/// because the signatures are identical.
		/// </summary>
		void StartServiceThreads();
		void UserAction(String descrioption);
	}

	/// <summary>
	/// Version 4 of the control contract repeats the IDominationControl3 list member for member and
	/// in the same order, then appends LoginManager. A client built against this interface calls
	/// members by slot position, so the repeated block must stay identical to version 3.
	/// </summary>
	[Guid("DA3B0EA2-1FEB-4f87-B113-B0059BA325A4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IDominationControl4 : IDominationControl3
	{
		new void start(string login, string password);
		new void stop();
		new void setOEMmode();
		new void onMove();
		new IViewManager ViewManager { get; }
		new ILogControl LogControl { get; }
		new IServersManager ServersManager { get; }
		new IPlayController PlayController { get; }
		new IObjectInspector ObjectInspector { get; }
		new IToolBar ToolBar { get; }
		new IMiscUtils MiscUtils { get; }
		new IProject Project { get; }
		new void relogin(string login, string password);
		new IImageDispatcher ImageDispatcher { get; }
		new IPTZCommandDispatcher PTZCommandDispatcher { get; }
		new ILocalSecurityManager LocalSecurityManager { get; }
		new void impersonateSettings(string programName);
		new bool AutoLogin { get; set; }
		/// <summary>
		/// Redeclared with new because it first appears on IDominationControl3; a single public
		/// event of the same handler type on the implementing class can back both declarations.
		/// </summary>
		new event StartServiceThreadsHandler StartServiceThreads;
		/// <summary>
		/// The only addition in version 4; appending it last leaves every inherited member in the
		/// same slot it has in IDominationControl3.
		/// </summary>
		ILoginManager LoginManager { get; }
	}

	/// <summary>
	/// Version 5 repeats the whole IDominationControl4 block, LoginManager included, then appends
	/// OneSHelper and the UserAction event, so slot order up to LoginManager matches version 4.
	/// </summary>
	[Guid("8B6B84A0-405B-4C9E-A007-B023CBC40592")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IDominationControl5 : IDominationControl4
	{
		new void start(string login, string password);
		new void stop();
		new void setOEMmode();
		new void onMove();
		new IViewManager ViewManager { get; }
		new ILogControl LogControl { get; }
		new IServersManager ServersManager { get; }
		new IPlayController PlayController { get; }
		new IObjectInspector ObjectInspector { get; }
		new IToolBar ToolBar { get; }
		new IMiscUtils MiscUtils { get; }
		new IProject Project { get; }
		new void relogin(string login, string password);
		new IImageDispatcher ImageDispatcher { get; }
		new IPTZCommandDispatcher PTZCommandDispatcher { get; }
		new ILocalSecurityManager LocalSecurityManager { get; }
		new void impersonateSettings(string programName);
		new bool AutoLogin { get; set; }
		new event StartServiceThreadsHandler StartServiceThreads;
		new ILoginManager LoginManager { get; }
		IOneSHelper OneSHelper { get; }
		/// <summary>
		/// Shares its name with the UserAction sink method of IDominationControlEvents2, which
		/// takes a single string.
		/// </summary>
		event UserActionHandler UserAction;
	}

	/// <summary>
	/// Adds no member of its own. It repeats the IDominationControl list in the same order so that
	/// a client holding this interface reaches every member through its own vtable, and versions 3
	/// to 5 build on it.
	/// </summary>
	[Guid("72A8F1D6-B5F6-41be-962C-157E8D104C21")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public interface IDominationControl2 : IDominationControl
	{
		new void start(string login, string password);
		new void stop();
		new void setOEMmode();
		new void onMove();
		new IViewManager ViewManager { get; }
		new ILogControl LogControl { get; }
		new IServersManager ServersManager { get; }
		new IPlayController PlayController { get; }
		new IObjectInspector ObjectInspector { get; }
		new IToolBar ToolBar { get; }
		new IMiscUtils MiscUtils { get; }
		new IProject Project { get; }
		new void relogin(string login, string password);
		new IImageDispatcher ImageDispatcher { get; }
		new IPTZCommandDispatcher PTZCommandDispatcher { get; }
		new ILocalSecurityManager LocalSecurityManager { get; }
		new void impersonateSettings(string programName);
		new bool AutoLogin { get; set; }
	}

	/// <summary>
	/// Repeats the version-2 list unchanged and appends StartServiceThreads as its last slot, the
	/// first event on the control chain.
	/// </summary>
	[Guid("2C3A9B8B-6222-4394-AE8A-ABAE99E408B4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IDominationControl3 : IDominationControl2
	{
		new void start(string login, string password);
		new void stop();
		new void setOEMmode();
		new void onMove();
		new IViewManager ViewManager { get; }
		new ILogControl LogControl { get; }
		new IServersManager ServersManager { get; }
		new IPlayController PlayController { get; }
		new IObjectInspector ObjectInspector { get; }
		new IToolBar ToolBar { get; }
		new IMiscUtils MiscUtils { get; }
		new IProject Project { get; }
		new void relogin(string login, string password);
		new IImageDispatcher ImageDispatcher { get; }
		new IPTZCommandDispatcher PTZCommandDispatcher { get; }
		new ILocalSecurityManager LocalSecurityManager { get; }
		new void impersonateSettings(string programName);
		new bool AutoLogin { get; set; }
		event StartServiceThreadsHandler StartServiceThreads;
	}

	// Normal interface of the ActiveX control
	[Guid("6FBBEBF3-A207-43ED-B454-9D474BA82DF3")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IDominationControl
	{
	    /// <summary>
	    /// Base of the control chain; each later version repeats these members, so changing a
	    /// signature or the order here means changing all four derived interfaces in step.
	    /// </summary>
	    void start(string login, string password);
		void stop();
		void setOEMmode();
		void onMove();
		
		/// <summary>
		/// Obsolete only warns .NET code compiled against this declaration. The member keeps its
		/// slot, and COM clients see no difference. The derived versions redeclare these members
		/// without the mark, so calls made through IDominationControl2 or later raise no warning.
		/// </summary>
		[Obsolete]
		IViewManager ViewManager
		{
			get;
		}

		[Obsolete]
		ILogControl LogControl
		{
			get;
		}

		[Obsolete]
		IServersManager ServersManager
		{
			get;
		}

		[Obsolete]
		IPlayController PlayController
		{
			get;
		}
		
		[Obsolete]
		IObjectInspector ObjectInspector
		{
			get;
		}

		/// <summary>
		/// Among the getters, ToolBar, Project and LocalSecurityManager are the ones left unmarked
		/// on the base interface.
		/// </summary>
		IToolBar ToolBar
		{
			get;
		}
			
		[Obsolete]
		IMiscUtils MiscUtils
		{
			get;
		}

		IProject Project
		{
			get;
		}

		void relogin(string login, string password);

		[Obsolete]
		IImageDispatcher ImageDispatcher
		{
			get;
		}

		[Obsolete]
		IPTZCommandDispatcher PTZCommandDispatcher
		{
			get;
		}

		ILocalSecurityManager LocalSecurityManager
		{
			get;
		}

		void impersonateSettings(string programName);

		/// <summary>
		/// The only settable property on the control chain.
		/// </summary>
		[Obsolete]
		bool AutoLogin
		{
			get;
			set;
		}
	}
	#region IServer
	/// <summary>
	/// One handler delegate per server version, each typed to its own interface, so a subscriber to
	/// IServer2.Connected receives an IServer2 and needs no cast.
	/// </summary>
	public delegate void IServer2Handler(IServer2 server);

	[Guid("09091B96-A9B3-4dca-9CAB-8A74F5A81988")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IServer2 : IServer
	{
		new HOST Host
		{
			get;
		}

		/// <summary>
		/// Adds a setter, while IServer.time is read-only; a caller holding only an IServer
		/// reference still sees just the getter.
		/// </summary>
		long time
		{
			set;
			get;
		}

		new string Name
		{
			get;
		}

		new ConnectionState State
		{
			get;
		}

		new IEnumerator Cameras
		{
			get;
		}
		
			/// <summary>
			/// Connected and Disconnected are redeclared with IServer2Handler, a delegate type
			/// different from the base events. An implementing class therefore needs a separate
			/// event for each interface, at least one of them implemented explicitly. It must raise
			/// both if subscribers of either version are to be notified.
			/// </summary>
			new event IServer2Handler Connected;
		
		new event IServer2Handler Disconnected;
	}

	public delegate void IServer3Handler(IServer3 server);

	[Guid("125931E8-E2A4-478d-A37B-B502C9A7EE70")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IServer3 : IServer2
	{
		new HOST Host
		{
			get;
		}

		new long time
		{
			get;
			set;
		}

		new string Name
		{
			get;
		}

		new ConnectionState State
		{
			get;
		}

		new IEnumerator Cameras
		{
			get;
		}

		/// <summary>
		/// The only method on the server chain; it reports its outcome as an ErrorCodes value.
		/// </summary>
		ErrorCodes Flush();

		/// <summary>
		/// A third pair of Connected and Disconnected events, typed with IServer3Handler; an
		/// implementer of IServer3 carries three distinct pairs under the same names.
		/// </summary>
		new event IServer3Handler Connected;
		new event IServer3Handler Disconnected;
	}

	public delegate void IServerHandler(IServer server);

	[Guid("26BA8057-C062-4278-BC89-691EEF58DFE2")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IServer
	{
		HOST Host
		{
			get;
		}

		long time
		{
			get;
		}

		string Name
		{
			get;
		}

		ConnectionState State
		{
			get;
		}

		/// <summary>
		/// A non-generic IEnumerator is exported to COM as an IEnumVARIANT enumerator; the contract
		/// does not fix the element type, so callers cast each item.
		/// </summary>
		IEnumerator Cameras
		{
			get;
		}
			
		event IServerHandler Connected;
		event IServerHandler Disconnected;
	}
#endregion

	#region IView
	[Guid("27079EF1-2F60-4170-B8EF-946B90C5AE76")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IView
	{
		ViewType Description
		{
			get;
		}
		IEnumerator Cells
		{
			get;
		}

		ICell SelectedCell
		{
			get;
		}

		/// <summary>
		/// The cell is passed by ref, so the callee may replace the caller's reference. Throughout
		/// the view API a camera is identified by the pair of host and source index, which findCam
		/// takes as well.
		/// </summary>
		void addCam(HOST host, int source, ref ICell cell);
		ICell findCam(HOST host, int source);
	}

	[Guid("403CC928-A134-4c9d-8F21-472841B62A6E")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IView2 : IView
	{
		new ViewType Description { get; }
		new IEnumerator Cells { get; }
		new ICell SelectedCell { get; }
		new void addCam(HOST host, int source, ref ICell cell);
		new ICell findCam(HOST host, int source);
		bool IsEmpty { get; }
		bool HasCameras { get; }
		bool HasSounds { get; }
	}

	//Если COM-клиент будет требовать данный интерфейс
	public interface IView3 : IView2
	{
		/// <summary>
		/// Maps a Domination.VideoOutput.IVideoCell onto the ICell2 contract.
		/// </summary>
		ICell2 ConvertToOldVersion(Domination.VideoOutput.IVideoCell cell);
	}
	#endregion

	#region IServersManager
	[Guid("7F4377DC-8354-409a-A7D0-EB9973C766C4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IServersManager
	{
		/// <summary>
		/// addServer and removeServer report only a bool. addServer2 in version 2 returns the
		/// IServer itself, so a caller can subscribe to its Connected and Disconnected events at
		/// once.
		/// </summary>
		bool addServer(HOST host);
		bool removeServer(HOST host);

		IEnumerator Servers
		{
			get;
		}

		void removeAllServers();

		bool AutoSearch
		{
			get;
			set;
		}
	}

	[Guid("F01D2601-E4E1-4628-A0A3-EF453665A270")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IServersManager2 : IServersManager
	{
		new bool addServer(HOST host);
		new bool removeServer(HOST host);

		new IEnumerator Servers
		{
			get;
		}

		new void removeAllServers();

		new bool AutoSearch
		{
			get;
			set;
		}

		IServer addServer2(HOST host);

		IEnumerator ConnectedServers
		{
			get;
		}

		/// <summary>
		/// Same name as the IServersManagerEvents sink method, which receives a ServerState and a
		/// ServerAction.
		/// </summary>
		event ServerStateChangedHandler ServerStateChanged;
	}

	[Guid("A2333189-ED55-474f-9FC4-E4B23D302753")]
	[ComVisible(true)]
	public interface IMiscUtilsEvents
	{
		/// <summary>
		/// Delivers the user events of one server as an IEnumerator. getUserEvents on IMiscUtils
		/// returns only a status, so this is the only member here that carries user events back.
		/// </summary>
		void UserEventsRecieved(HOST server, IEnumerator enumerator);
	}

	[Guid("5F761506-D084-4763-8E3D-8AD1492FFB0B")]
	[ComVisible(true)]
	public interface IServersManagerEvents
	{
		void ServerStateChanged(ServerState server, ServerAction action);
	}
	#endregion

	#region IMiscUtils
	[Guid("CC5729BE-E44C-454f-A7D3-946AACFF1B18")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IObjectInspector
	{
		bool Visible
		{
			get;
			set;
		}
	}

	[Guid("1B76D307-E42F-4381-8D72-09C45FA85C71")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IObjectInspector2 : IObjectInspector
	{
		/// <summary>
		/// Repeated so that it keeps the first slot in this interface's vtable; one public Visible
		/// property on an implementing class serves both interfaces.
		/// </summary>
		bool Visible
		{
			get;
			set;
		}

		// правая панель с цветовой индикацией камер
		bool PropertyGridVisible
		{
			get;
			set;
		}

		// кнопка закрытия
		bool CloseButtonVisible
		{
			get;
			set;
		}
	}

	[Guid("DF1C20C8-A08F-462d-B80B-3FF3F77EE632")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IMiscUtils
	{
		/// <summary>
		/// Every method here returns an ErrorCodes status, as the image and PTZ dispatchers and the
		/// playback list requests do. Cameras are addressed by server HOST plus an integer source
		/// index.
		/// </summary>
		ErrorCodes setRecordSpeed(HOST host, int source, UInt32 speed);

		ErrorCodes alarmsSubscribe(HOST host, int source, bool receiveEvents);

		ErrorCodes getUserEvents(HOST host);

		ErrorCodes raiseEvent(HOST host, int eventID);

		ErrorCodes subscribeServerLogEvents(HOST host, bool receiveEvents);
	
		ErrorCodes subscribeIOEvents(HOST host, bool receiveEvents);
	
		event UserEventsRecievedHandler UserEventsRecieved;
	}

	[Guid("787B292E-D752-4DBD-B6F2-E9A86888C514")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IMiscUtils2 : IMiscUtils
	{
		new ErrorCodes setRecordSpeed(HOST host, int source, UInt32 speed);

		new ErrorCodes alarmsSubscribe(HOST host, int source, bool receiveEvents);

		new ErrorCodes getUserEvents(HOST host);

		new ErrorCodes raiseEvent(HOST host, int eventID);

		new ErrorCodes subscribeServerLogEvents(HOST host, bool receiveEvents);

		new ErrorCodes subscribeIOEvents(HOST host, bool receiveEvents);

		new event UserEventsRecievedHandler UserEventsRecieved;

		/// <summary>
		/// CamAlarm and Titles are the version-2 additions; the members above them repeat
		/// IMiscUtils in the same order.
		/// </summary>
		event CamAlarmHandler CamAlarm; 

		TitlesType Titles
		{
			get;
			set;
		}

	}
	#endregion

	#region ImagDispatcher

	/// <summary>
	/// Extends the version-1 image sink, repeats ImageRecieved first, then adds VideoDataRecieved.
	/// Both pass their structures by ref, so the sink reads them in place, and a field it changes
	/// is visible to the caller after the call returns.
	/// </summary>
	[Guid("F2D1D40E-6A75-47f5-999A-0B883F91FF09")]
	[ComVisible(true)]
	public interface IImageDispatcher2Events : IImageDispatcherEvents
	{
		void ImageRecieved(ref ImageInfo imageInfo);
		void VideoDataRecieved(ref VideoDataInfo videoDataInfo);
	}

	[Guid("783DCEF0-5D09-4708-A650-BE58998962CA")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IImageDispatcher2 : IImageDispatcher
	{
		new ErrorCodes subscribeImage(HOST camHost, int camIndex, bool receiveImages, bool realtime);
		new ErrorCodes setSpeed(HOST camHost, int camIndex, int speed);
		/// <summary>
		/// Takes the same host, index and realtime flag as subscribeImage; the answer comes back
		/// through the ref bool, while the return value carries only the call status.
		/// </summary>
		new ErrorCodes alreadySubscribed(HOST camHost, int camIndex, bool realtime, ref bool subscribed);

		new event ImageRecievedHandler ImageRecieved;
		new event VideoDataRecievedHandler VideoDataRecieved;
	}

	[Guid("AFE56E7A-703A-4937-82D0-399D8911BB21")]
	[ComVisible(true)]
	public interface IImageDispatcher3Events : IImageDispatcher2Events
	{
			void ImageRecieved(ref ImageInfo imageInfo);
			void VideoDataRecieved(ref VideoDataInfo videoDataInfo);
			/// <summary>
			/// Carries the ImageInfo2 structure and shares its name with the ImageRecieved2 event
			/// added on IImageDispatcher3.
			/// </summary>
			void ImageRecieved2(ref ImageInfo2 imageInfo);
	}

	[Guid("73380B56-9814-48d9-9328-451201BEEFFB")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IImageDispatcher3 : IImageDispatcher2
	{
		new ErrorCodes subscribeImage(HOST camHost, int camIndex, bool receiveImages, bool realtime);
		new ErrorCodes setSpeed(HOST camHost, int camIndex, int speed);
		new ErrorCodes alreadySubscribed(HOST camHost, int camIndex, bool realtime, ref bool subscribed);

		new event ImageRecievedHandler ImageRecieved;
		new event VideoDataRecievedHandler VideoDataRecieved;
		new event ImageRecievedHandler2 ImageRecieved2;

		/// <summary>
		/// Converts width by height pixels from one color model to another through raw pointers,
		/// with a separate pitch for source and destination. The caller owns both buffers and must
		/// keep them pinned or unmanaged for the duration of the call. Managed callers need an
		/// unsafe context.
		/// </summary>
		unsafe bool ConvertToColorModel(ColorModel sourceColorModel, void* sourceData, int width, int height,
			int sourcePitch, ColorModel destColorModel, void* detsData, int destPitch);

		/// <summary>
		/// Takes the height and the pitch but no width, so the size it returns depends on the row
		/// pitch rather than on the visible width.
		/// </summary>
		int CalcBufferSize(ColorModel colorModel, int height, int pitch);
	}

	[Guid("04845D02-9680-4D38-9E0C-18261E52B0EF")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IImageDispatcher4 : IImageDispatcher3
	{
		new ErrorCodes subscribeImage(HOST camHost, int camIndex, bool receiveImages, bool realtime);
		new ErrorCodes setSpeed(HOST camHost, int camIndex, int speed);
		new ErrorCodes alreadySubscribed(HOST camHost, int camIndex, bool realtime, ref bool subscribed);

		new event ImageRecievedHandler ImageRecieved;
		new event VideoDataRecievedHandler VideoDataRecieved;
		new event ImageRecievedHandler2 ImageRecieved2;

		new unsafe bool ConvertToColorModel(ColorModel sourceColorModel, void* sourceData, int width, int height,
			int sourcePitch, ColorModel destColorModel, void* detsData, int destPitch);

		new int CalcBufferSize(ColorModel colorModel, int height, int pitch);

		bool Decoding
		{
			get;
			set;
		}
	}

	[Guid("F708D8E3-7532-4B37-B80B-D8FC2FA5D135")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IImageDispatcher5 : IImageDispatcher4
	{
		new ErrorCodes subscribeImage(HOST camHost, int camIndex, bool receiveImages, bool realtime);
		new ErrorCodes setSpeed(HOST camHost, int camIndex, int speed);
		new ErrorCodes alreadySubscribed(HOST camHost, int camIndex, bool realtime, ref bool subscribed);

		new event ImageRecievedHandler ImageRecieved;
		new event VideoDataRecievedHandler VideoDataRecieved;
		new event ImageRecievedHandler2 ImageRecieved2;

		new unsafe bool ConvertToColorModel(ColorModel sourceColorModel, void* sourceData, int width, int height,
			int sourcePitch, ColorModel destColorModel, void* detsData, int destPitch);

		new int CalcBufferSize(ColorModel colorModel, int height, int pitch);

		new bool Decoding
		{
			get;
			set;
		}

		/// <summary>
		/// Works on managed byte arrays instead of pointers. dstBuffer is passed by value, so the
		/// method cannot allocate or resize it, and the caller must supply it at full size for
		/// newWidth by newHeigth in the given color model. The bool result reports success.
		/// </summary>
		bool Stretch(int width, int height,
			int sourcePitch, ColorModel colorModel, byte[] sourceData, int newWidth, int newHeigth,
			byte[] dstBuffer);
	}

	/// <summary>
	/// Version-1 image sink; each later sink repeats ImageRecieved first so it keeps this slot.
	/// </summary>
	[Guid("B72D6479-93E7-4037-9FFD-A86DEF77BA88")]
	[ComVisible(true)]
	public interface IImageDispatcherEvents
	{
		void ImageRecieved(ref ImageInfo imageInfo);
	}

	[Guid("446B1DFE-066F-49e8-87E0-8FD255BDDE95")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IImageDispatcher
	{
		ErrorCodes subscribeImage(HOST camHost, int camIndex, bool receiveImages, bool realtime);
		ErrorCodes setSpeed(HOST camHost, int camIndex, int speed);
		ErrorCodes alreadySubscribed(HOST camHost, int camIndex, bool realtime, ref bool subscribed);

		event ImageRecievedHandler ImageRecieved;
	}
	#endregion

	#region ILogEvents
	[Guid("353F5234-AFAD-4941-9635-60921DCFE2C6")]
	[ComVisible(true)]
	public interface ILogEvents
	{
		/// <summary>
		/// Each log callback carries the source host and a long timeStamp. AdamEvent and VersEvent
		/// identify a point by source index plus device address, while ContactsEvent uses the
		/// source index alone.
		/// </summary>
		void ClientLogEvent(HOST host, int index, ObjectType type, long timeStamp,
		                    EventType eventType, String message);

		void ServerLogEvent(HOST host, String login, string userIP, long timeStamp,
							EventType eventType, String message);

		void AdamEvent(HOST host, int sourceIndex, int deviceAddr, long timeStamp,
		               bool state, bool isOut);

		void VersEvent(HOST host, int sourceIndex, int deviceAddr, long timeStamp,
		               int state, bool isDuty, bool isFire);

		void ContactsEvent(HOST host, int sourceIndex, long timeStamp, bool state);
	}
	#endregion

	#region ILogControl
	[Guid("56E9DFC4-0F71-40d8-B9E5-5A2769D02181")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ILogControl
	{
		void show();
		void hide();

		bool KeepInvisible
		{
			get;
			set;
		}

		/// <summary>
		/// Five events, one for each ILogEvents sink method and named the same.
		/// </summary>
		event ClientLogEventHandler ClientLogEvent;
		event ServerLogEventHandler ServerLogEvent;
		event AdamEventHandler AdamEvent;
		event VersEventHandler VersEvent;
		event ContactsEventHandler ContactsEvent;
	}
	#endregion

	#region PlayController

	[Guid("B68CEF29-3D31-45cb-9C05-23C59E823216")]
	[ComVisible(true)]
	public interface IPlayerEvents
	{
		void PlayerStopped();
	}

	[Guid("F7B3F0AC-CC9E-46ef-9568-C21F59CF0719")]
	[ComVisible(true)]
	public interface IPlayerEvents2 : IPlayerEvents
	{
		new void PlayerStopped();
		void PlayModeChaged(PlayMode playMode); // {0,1}
		void PlayTimeChaged(Int64 time);//{FILETIME};
		void DaysListRecieved(HOST host, Int64[] daysList);
		void DayRecordsListRecieved(HOST host, Int64[] dayRecordsList);
	}

	/// <summary>
	/// Derives from IPlayerEvents, not IPlayerEvents2. It repeats the IPlayerEvents2 methods in the
	/// same order before adding ReadyToPlay, and a sink written for IPlayerEvents2 satisfies this
	/// interface only if it also implements it.
	/// </summary>
	[Guid("B54A808B-2082-4C95-ACDF-B22D399463B1")]
	[ComVisible(true)]
	public interface IPlayerEvents3 : IPlayerEvents
	{
		new void PlayerStopped();
		void PlayModeChaged(PlayMode playMode);
		void PlayTimeChaged(Int64 time);
		void DaysListRecieved(HOST host, Int64[] daysList);
		void DayRecordsListRecieved(HOST host, Int64[] dayRecordsList);
		void ReadyToPlay(bool ready);
	}

	[Guid("35335C71-502B-4252-B675-D21A82FBF037")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPlayController
	{
		/// <summary>
		/// Version 1 declares this event before the properties. Every later version moves
		/// PlayerStopped after EndDate, so its slot position differs between IPlayController and
		/// IPlayController2.
		/// </summary>
		event PlayerStoppedHandler PlayerStopped;

		Int64 PlayTime
		{
			set;
			get;
		}

		void play();
		void playBack();
		void stop();
		
		Int64 BeginTime
		{
			get;
		}

		Int64 EndTime
		{
			get;
		}

		Int64 BeginDate
		{
			get;
		}

		Int64 EndDate
		{
			get;
		}
	}

	[Guid("753DFCC9-50E9-436f-AF91-82F6A73F8438")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPlayController2 : IPlayController
	{
		new Int64 PlayTime { get; set; }
		new void play();
		new void playBack();
		new void stop();
		new Int64 BeginTime { get; }
		new Int64 EndTime { get; }
		new Int64 BeginDate { get; }
		new Int64 EndDate { get; }
		new event PlayerStoppedHandler PlayerStopped;

		event PlayModeChagedHandler PlayModeChaged;

		event PlayTimeChagedHandler PlayTimeChaged;

		event DaysListRecievedHandler DaysListRecieved;

		event DayRecordsListRecievedHandler DayRecordsListRecieved;

		/// <summary>
		/// GetDaysList and GetDayRecordsList return only a status. The members that carry the
		/// resulting Int64 arrays back are the DaysListRecieved and DayRecordsListRecieved events,
		/// which also pass the HOST.
		/// </summary>
		ErrorCodes GetDaysList(HOST host);

		ErrorCodes GetDayRecordsList(HOST host, Int64 day);
	}

	[Guid("2CCDB52E-9D8A-44d8-AFCC-B3359E7E15FC")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPlayController3 : IPlayController2
	{
		new Int64 PlayTime { get; set; }
		new void play();
		new void playBack();
		new void stop();
		new Int64 BeginTime { get; }
		new Int64 EndTime { get; }
		new Int64 BeginDate { get; }
		new Int64 EndDate { get; }
		new event PlayerStoppedHandler PlayerStopped;
		new event PlayModeChagedHandler PlayModeChaged;
		new event PlayTimeChagedHandler PlayTimeChaged;
		new event DaysListRecievedHandler DaysListRecieved;
		new event DayRecordsListRecievedHandler DayRecordsListRecieved;
		new ErrorCodes GetDaysList(HOST host);
		new ErrorCodes GetDayRecordsList(HOST host, Int64 day);

		/// <summary>
		/// Version-3 stepping controls: two setters taking Int32 amounts and four stepping calls,
		/// none of which returns a status.
		/// </summary>
		void setSkipFrame(Int32 skipFrames);

		void setSkipTime(Int32 skipTime);

		void playFrameForward();

		void playFrameBackward();

		void playTimeForward();

		void playTimeBackward();

		event ReadyToPlayHandler ReadyToPlay;
	}

	[Guid("D634F587-B076-46a5-9633-3E4EF303BAE1")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPlayController4 : IPlayController3
	{
		new Int64 PlayTime { get; set; }
		new void play();
		new void playBack();
		new void stop();
		new Int64 BeginTime { get; }
		new Int64 EndTime { get; }
		new Int64 BeginDate { get; }
		new Int64 EndDate { get; }
		new event PlayerStoppedHandler PlayerStopped;
		new event PlayModeChagedHandler PlayModeChaged;
		new event PlayTimeChagedHandler PlayTimeChaged;
		new event DaysListRecievedHandler DaysListRecieved;
		new event DayRecordsListRecievedHandler DayRecordsListRecieved;
		new ErrorCodes GetDaysList(HOST host);
		new ErrorCodes GetDayRecordsList(HOST host, Int64 day);
		new void setSkipFrame(Int32 skipFrames);
		new void setSkipTime(Int32 skipTime);
		new void playFrameForward();
		new void playFrameBackward();
		new void playTimeForward();
		new void playTimeBackward();
		new event ReadyToPlayHandler ReadyToPlay;

		/// <summary>
		/// The only addition in version 4: a read-write Int32.
		/// </summary>
		Int32 PlaySpeed
		{
			get;
			set;
		}
	}
	#endregion

	#region IToolBar
	[Guid("99B7C0F4-EE7D-493a-8BAB-BD4C8FCB225F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IToolBar
	{
		bool Visible
		{
			get;
			set;
		}
	}

	[Guid("18D36F6D-F744-45e3-A0CB-C2FC006BC47D")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IToolBar2 : IToolBar
	{
		new bool Visible
		{
			get;
			set;
		}

		/// <summary>
		/// The only addition of IToolBar2; Visible is repeated first to keep its slot.
		/// </summary>
		bool MenuItem_Help_Visible
		{
			get;
			set;
		}
	}
	#endregion
	#region IProject
	[Guid("2860EEA1-1896-4f90-93FE-DAF73B47E1AD")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IProject
	{
		bool Savable
		{
			set;
			get;
		}
	}

	[Guid("8F030F5E-1F6E-4715-8A68-22AEB6A36015")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IProject2 : IProject
	{
		new bool Savable
		{
			get;
			set;
		}

		/// <summary>
		/// Version 2 adds an explicit Save call beside the Savable flag.
		/// </summary>
		void Save();
	}
	#endregion

	#region ILoginManager

	[Guid("E6C7A2BC-DB27-4ae1-8F05-27601E823CC0")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ILoginManager
	{
		string Name { get; }
	}

	#endregion

	#region ILocalSecurityManager

	[Guid("3EE94F88-F64D-4146-A01F-08CE1A9D5A16")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ILocalSecurityManager
	{
		/// <summary>
		/// All three flags are set in one call, so a caller must pass a value for each of them
		/// every time.
		/// </summary>
		void applySecuritySettings(bool records, bool profile, bool login);

		bool LocalSecurityMenuItemEnabled
		{
			get;
			set;
		}

	}
	#endregion

	#region IPTZCommandDispatcher
	
	[Guid("2ED614BE-2FAF-4e0e-A777-90D1F3EE1265")]
	[ComVisible(true)]
	public interface IPTZCommandDispatcherEvents
	{
		void PTZAnswerRecieved(HOST host, Int32 camIndex, Byte[] data);
	}

	[Guid("3A58E743-97B0-497c-A672-2763CD8A7CD3")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IPTZCommandDispatcher
	{
		/// <summary>
		/// Every PTZ command addresses a camera by host and index and returns ErrorCodes.
		/// GetProtocolName is the only one with an out result.
		/// </summary>
		ErrorCodes GetProtocolName(HOST camHost, Int32 camIndex, out String protocolName);
		ErrorCodes Pantilt(HOST camHost, Int32 camIndex, PtzDirection direction, Int32 speed);
		/// <summary>
		/// Zoom and Focus take a bool direction, while Pantilt takes a PtzDirection value; all
		/// three take an Int32 speed.
		/// </summary>
		ErrorCodes Zoom(HOST camHost, Int32 camIndex, bool direction, Int32 speed);
		ErrorCodes Focus(HOST camHost, Int32 camIndex, bool direction, Int32 speed);
		ErrorCodes Autopan(HOST camHost, Int32 camIndex, bool on);
		ErrorCodes Home(HOST camHost, Int32 camIndex);
		ErrorCodes Preset(HOST camHost, Int32 camIndex, Int32 preset_no);
		ErrorCodes StorePreset(HOST camHost, Int32 camIndex, Int32 preset_no);
		ErrorCodes Menu(HOST camHost, Int32 camIndex, PTZProtocolMenuCommands menu_cmd);
		ErrorCodes UnsafePTZCommand(HOST camHost, Int32 camIndex, String command);
		/// <summary>
		/// Raw packet form: the caller builds the byte payload and supplies the delay and priority.
		/// The only sink method here that hands PTZ bytes back is PTZAnswerRecieved, which passes
		/// host, camera index and a byte array.
		/// </summary>
		ErrorCodes SendPTZCommansPacket(HOST camHost, Int32 camIndex, Int32 delay, Int32 priority, Byte[] data);
	}

	#endregion

	[Guid("6A2E8214-ECBF-46D1-B3D6-E544260F42F5")]
	[ComVisible(true)]
	public interface IOneSHelper
	{
		/// <summary>
		/// Unlike the other members here, it addresses the server by host string and port rather
		/// than by HOST. DateTime crosses COM as an OLE Automation DATE, a double counting days, so
		/// precision finer than about a millisecond is lost.
		/// </summary>
		ErrorCodes ShowArchive(String host, Int32 port, Int32 camIndex, DateTime time, Int32 playSeconds);
	}

}
