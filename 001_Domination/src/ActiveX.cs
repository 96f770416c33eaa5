/*
 * Hosts a video client as a COM-visible ActiveX control and provides a COM-visible offscreen
 * decoder. AssemblyResolver hooks assembly resolution so that dependencies are found among loaded
 * assemblies or in the control's own directory. DominationControl forwards almost every interface
 * member to a DominationControlInternal instance, often through a cast to главнаяФорма. Decoder
 * copies each incoming packet into a ClientStub for its host and camera and passes it to a
 * DecodersManager. The decode callbacks then raise ImageDecoded and ImageDecoded2 and mark the
 * decoded buffer as read. DestroyDecoders and DestroyDecoder free the stubs' buffers so that later
 * Decode calls are not left waiting on them.
 */
namespace Domination
{
	using System;
	using System.Net.Sockets;
	using System.Text;
	using System.IO;
	using System.Reflection;
	using System.Threading;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using ВидеоКлиент;
	using ВидеоКлиент.utils.Convertors;
	using vi;
	using vi.VideoPanel;
	using Microsoft.Win32;
	using Point = System.Tuple<int, int>;
	using Cells;
	using Buffers;
	using Decoders;
	using Connections;
	using Clients;
	using Domination.View;

	/// <summary>
	/// Holds at most one instance, and that instance's constructor subscribes the AssemblyResolve
	/// handler for the current AppDomain.
	/// </summary>
	public class AssemblyResolver
	{
		private static AssemblyResolver resolver = null;
		/// <summary>
		/// The null check keeps repeated calls from creating a second resolver and subscribing the
		/// handler twice.
		/// </summary>
		public static void addResolveHadler()
		{
			if(resolver == null)
				resolver = new AssemblyResolver();
		}


		public AssemblyResolver()
		{
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
		}

		/// <summary>
		/// Tries two sources in turn and returns null when neither matches, leaving the request
		/// unresolved.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach(Assembly assembly in loadedAssemblies)
			{
				// A prefix match lets a short request such as "Foo" match a loaded "Foo,
				// Version=..., Culture=...".
				if (assembly.FullName.StartsWith(args.Name))
				{
					return assembly;
				}
			}

			// Well, the assemby is not loaded yet, be we can try to load it from control directory
			Assembly controlAssembly = Assembly.GetExecutingAssembly();
			// The second pass needs an exact match between the request and the display name of an
			// assembly that the executing assembly references.
			foreach(AssemblyName assemblyName in controlAssembly.GetReferencedAssemblies())
			{
				if (assemblyName.ToString() == args.Name)
				{
					string path = Path.GetDirectoryName(controlAssembly.Location);
					// The code base is the assembly's file in the control's directory.
					assemblyName.CodeBase = path + Path.DirectorySeparatorChar + assemblyName.Name + ".dll";
					return AppDomain.CurrentDomain.Load(assemblyName);
				}
			}

			return null;
		}
	}

	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Guid("8B23655B-719E-428a-B76C-E1715B14A1BC")]
	[ProgId("Domination.client")]
	[ComSourceInterfaces("Domination.IViewManagerEvents, ActiveXControl\0Domination.IViewManagerEvents2, ActiveXControl\0Domination.IServersManagerEvents, ActiveXControl\0Domination.IDominationControlEvents, ActiveXControl\0Domination.IDominationControlEvents2, ActiveXControl\0")]
	public sealed partial class DominationControl : UserControl, IDominationControl5, IDominationControl4, IDominationControl3, IDominationControl2, IDominationControl, IViewManager3, IViewManager, IServersManager2, IServersManager, ILoginManager
	{
		#region COM registration

		/// <summary>
		/// Регистрация COM класса в реестре.
		/// </summary>
		[ComRegisterFunction]
		public static void RegisterClass(string key)
		{
			// Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
			StringBuilder sb = new StringBuilder(key);
			// Removing the prefix leaves a path relative to Registry.ClassesRoot, which is the key
			// opened next.
			sb.Replace(@"HKEY_CLASSES_ROOT\", "");

			// Open the CLSID\{guid} key for write access
			RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

			// And create the 'Control' key - this allows it to show up in
			// the ActiveX control container 
			RegistryKey ctrl = regKey.CreateSubKey("Control");
			ctrl.Close();

			// Next create the CodeBase entry - needed if not string named and GACced.
			RegistryKey inprocServer32 = regKey.OpenSubKey("InprocServer32", true);
			Assembly asm = Assembly.GetExecutingAssembly();
			// Records where the executing assembly was loaded from, so that COM can locate the
			// file.
			inprocServer32.SetValue("CodeBase", asm.CodeBase);
			inprocServer32.Close();

			// Finally close the main key
			regKey.Close();
		}

		/// <summary>
		/// Удаление из реестра.
		/// </summary>
		[ComUnregisterFunction]
		public static void UnregisterClass(string key)
		{
			// Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
			StringBuilder sb = new StringBuilder(key);
			sb.Replace(@"HKEY_CLASSES_ROOT\", "");

			// Open HKCR\CLSID\{guid} for write access
			RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

			// Delete the 'Control' key, but don't throw an exception if it does not exist
			regKey.DeleteSubKey("Control", false);

			// Next open up InprocServer32
			RegistryKey inprocServer32 = regKey.OpenSubKey("InprocServer32", true);
			// And delete the CodeBase value, again not throwing if missing 
			inprocServer32.DeleteValue("CodeBase", false);
			inprocServer32.Close();
			// Finally close the main key
			regKey.Close();
		}
		#endregion

		#region IDominationControl

		private Domination.View.CurrentViewManager currentViewManager;

		/// <summary>
		/// Like most members below, this casts dominationControlInternal to главнаяФорма, so any
		/// other runtime type throws InvalidCastException.
		/// </summary>
		public Domination.VideoOutput.IVideoPanelsManager VideoPanelsManager => ((главнаяФорма)dominationControlInternal).VideoPanelsManager;
		#endregion

		#region IDominationControl
		/// <summary>
		/// The control implements IViewManager itself, so it returns itself; ServersManager and
		/// LoginManager do the same.
		/// </summary>
		public IViewManager ViewManager => this;
		#endregion

		#region IDominationControl
		private LogWrapper logControl;
		public ILogControl LogControl => logControl;
		#endregion

		#region IDominationControl
		public IServersManager ServersManager => this;
		#endregion

		#region IDominationControl
		private PlayController playController;
		private ToolBar toolBar;
		private ObjectInspector objectInspector;
		private MiscUtils miscUtils;
		private ProjectWrapper project;
		private PTZCommandDispatcher ptzCommandDispatcher;

		public IPlayController PlayController => playController;

		public IToolBar ToolBar => toolBar;

		public IObjectInspector ObjectInspector => objectInspector;

		public IMiscUtils MiscUtils => miscUtils;

		public IProject Project => project;

		#endregion

		#region IDominationControl2
		public bool AutoLogin
		{
			get { return dominationControlInternal.AutoLogin; }
			// Any exception from the internal setter is swallowed, so a failed assignment is
			// silent to COM callers.
			set { try { dominationControlInternal.AutoLogin = value; } catch {} }
		}

		public event UserActionHandler UserAction
		{
			add
			{
			}
			remove
			{
			}
		}
		#endregion

		#region IDominationControl3
		public event StartServiceThreadsHandler StartServiceThreads
		{
			// Handlers are stored on the internal object, not on this control; the other forwarded
			// events work the same way.
			add => dominationControlInternal.StartServiceThreads += value;

			remove => dominationControlInternal.StartServiceThreads -= value;
		}
		#endregion

		#region IDominationControl3
		public string Name
		{
			set { }
		}
		#endregion

		#region IDominationControl3
		public Form УправляемаяФорма
		{
			set => ((главнаяФорма)dominationControlInternal).УправляемаяФорма = value;
		}
		#endregion

		#region IDominationControl3
		public ВидеоКлиент.Imp.ДиспетчерСерверов ДиспетчерСерверов => ((главнаяФорма)dominationControlInternal).ДиспетчерСерверов;
		#endregion

		#region IDominationControl4
		public IOneSHelper OneSHelper { get; private set; } = null;

		#endregion

		#region IDominationControl3		
		public void setOEMmode() => ((главнаяФорма)dominationControlInternal).setOEMmode();

		/// <summary>
		/// miscUtils is initialised with the form's DecodersManager only after start returns; the
		/// order of the two calls is fixed here.
		/// </summary>
		public void start(string login, string password)
		{
			((главнаяФорма)dominationControlInternal).start(login, password);
			miscUtils.Init(((главнаяФорма)dominationControlInternal).СистемныеОбъекты.DecodersManager);
		}

		public void stop() => ((главнаяФорма)dominationControlInternal).stop();

		public void relogin(string login, string password) => ((главнаяФорма)dominationControlInternal).relogin(login, password);
		#endregion

		#region ILoginManager
		public ILoginManager LoginManager => this;
		#endregion

		#region IDominationControl4
		/// <summary>
		/// The same MiscUtils instance serves both as MiscUtils and as ImageDispatcher.
		/// </summary>
		public IImageDispatcher ImageDispatcher => miscUtils;
		#endregion

		#region IDominationControl5
		public IPTZCommandDispatcher PTZCommandDispatcher => ptzCommandDispatcher;
		#endregion

		#region IViewManager
		public ViewType[] ViewsDescription => dominationControlInternal.ViewsDescription;

		public string[] Views => dominationControlInternal.Views;

		public void changeView(string view) => dominationControlInternal.changeView(view);

		public IView CurrentView => currentViewManager;

		public event ViewChangedHandler CurrentViewChanged
		{
			add => dominationControlInternal.CurrentViewChanged += value;

			remove => dominationControlInternal.CurrentViewChanged -= value;
		}
		#endregion

		#region IViewManager
		public event CamAddedHandler CamAdded
		{
			add => dominationControlInternal.CamAdded += value;

			remove => dominationControlInternal.CamAdded -= value;
		}
		#endregion

		#region IViewManager2
		public void onMove() => dominationControlInternal.onMove();

		private Cells.Stretcher stretcher()
		{
			// A new Stretcher is built over the primary video panel on every call.
			TVideoPanel videoPanel = dominationControlInternal.videoPanel.PrimaryVideoPanel;
			return new Cells.Stretcher(videoPanel);
		}

		#endregion

		#region IViewManager3
		private delegate void openVirtualViewInvoke(ViewType view);

		public void openVirtualView(ViewType view) => dominationControlInternal.openVirtualView(view);

		public void SuspendVideoOutput() => dominationControlInternal.SuspendVideoOutput();

		public void ResumeVideoOutput() => dominationControlInternal.ResumeVideoOutput();

		/// <summary>
		/// A null argument only reads the current flags; a non-null one replaces TitlesSettings
		/// first. For example, (true,false,true) turns captions and date on and time off, keeps the
		/// colours and scale, and then returns (true,false,true).
		/// </summary>
		private System.Tuple<bool, bool, bool> titles(System.Tuple<bool, bool, bool> titles)
		{
			TVideoPanel videoPanel = dominationControlInternal.videoPanel.PrimaryVideoPanel;

			if (titles != null)
			{
				// A fresh settings object is assigned instead of editing the existing one, and the
				// colour and scale values are copied from the current settings.
				var titlesSettings = new TitlesSettings
				{
					NeedCaptionsOutput = titles.Item1,
					NeedTimeCaptionsOutput = titles.Item2,
					NeedDateCaptionsOutput = titles.Item3,
					TitleColor = videoPanel.TitlesSettings.TitleColor,
					TitleBackColor = videoPanel.TitlesSettings.TitleBackColor,
					UserScaleFactor = videoPanel.TitlesSettings.UserScaleFactor
				};

				videoPanel.TitlesSettings = titlesSettings;
			}

			return System.Tuple.Create<bool, bool, bool>(
				videoPanel.TitlesSettings.NeedCaptionsOutput,
				videoPanel.TitlesSettings.NeedTimeCaptionsOutput,
				videoPanel.TitlesSettings.NeedDateCaptionsOutput);
		}

		#endregion

		#region IServersManager
		public bool addServer(HOST host) => dominationControlInternal.addServer(host);

		public bool removeServer(HOST host) => dominationControlInternal.removeServer(host);

		public System.Collections.IEnumerator Servers => dominationControlInternal.Servers;

		public void removeAllServers() => dominationControlInternal.removeAllServers();

		public bool AutoSearch
		{
			// AutoSearch is stored in АвтопоискСерверов on the internal object.
			get => dominationControlInternal.АвтопоискСерверов;

			set => dominationControlInternal.АвтопоискСерверов = value;
		}
		#endregion

		#region IServersManager2
		private ВидеоКлиент.Imp.ДиспетчерСерверов диспетчерСерверов() => ((главнаяФорма)dominationControlInternal).ДиспетчерСерверов;

		public IServer addServer2(HOST host) => dominationControlInternal.addServer2(host);

		public System.Collections.IEnumerator ConnectedServers => dominationControlInternal.ConnectedServers;

		public event ServerStateChangedHandler ServerStateChanged
		{
			add => dominationControlInternal.ServerStateChanged += value;

			remove => dominationControlInternal.ServerStateChanged -= value;
		}
		#endregion

		#region IDominationControl4
		private LocalSecurityManager localSecurityManager;

		public ILocalSecurityManager LocalSecurityManager => localSecurityManager;
		#endregion

		#region IDominationControl5
		public void impersonateSettings(string programName) => ((главнаяФорма)dominationControlInternal).impersonateSettings(programName);

		#region Implementation
		private vi.NamedObject startEventSync;
		private DominationControlInternal dominationControlInternal;
		#endregion

		#region ILoginManager
		/// <summary>
		/// This explicit ILoginManager.Name is readable, unlike the public write-only Name, and it
		/// is read from the internal object.
		/// </summary>
		string ILoginManager.Name => ((ВидеоКлиент.ILoginManager)dominationControlInternal).Name;
		#endregion

		#endregion
	}
}
namespace Domination
{
	using Decoders;
	using Connections;
	using packetParser;
	using ВидеоКлиент.utils.Convertors;
	using vi;
	using ВидеоКлиент;
	using Buffers;
	using Codecs;
	using Cells;
	using TimeSpan = System.TimeSpan;
	using Color = System.Drawing.Color;
	using Clients;
	using System;
	using System.Net.Sockets;
	using System.Text;
	using System.IO;
	using System.Threading;
	using System.Collections;

	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;

	/// <summary>
	/// Класс для работы с offscreеn декодерами
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Guid("BB7E6F0E-FD2D-4436-993D-5536056ACB6A")]
	[ProgId("Domination.Decoder")]
	[ComSourceInterfaces(typeof(IDecoderEvents), typeof(IDecoder2Events))]
	public class Decoder : IDecoder, IDecoder2, IDecoder3, IDisposable
	{
		/// <summary>
		/// The timer's Interval is set to 1000 and the timer is started before it is handed to the
		/// factory together with the two decode callbacks.
		/// </summary>
		public Decoder()
		{
			clientStubs = new Dictionary<string, Dictionary<int, ClientStub>>();

			logSystem = new LogSystemStub();
			memoryWatcher = new MemoryWatcher();

			секундныйТаймер = new Таймер();
			секундныйТаймер.Interval = 1000;
			секундныйТаймер.Start();

			decodersFactory = new DecodersFactory(кадрДекодирован, звукДекодирован, logSystem, memoryWatcher, секундныйТаймер, 0);

			decodersManager = new DecodersManager(decodersFactory, logSystem, () => false);
		}

		/// <summary>
		/// Exceptions from Dispose are swallowed here so that nothing is thrown on the finalizer
		/// thread.
		/// </summary>
		~Decoder()
		{
			try
			{
				Dispose();
			}
			catch { }
		}

		/// <summary>
		/// The disposed flag makes repeated calls harmless and causes later Decode calls to return
		/// at once; the factory and timer fields are nulled after disposal.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;

			disposed = true;

			decodersFactory.Dispose();
			decodersFactory = null;

			секундныйТаймер.Dispose();
			секундныйТаймер = null;
		}

		#region Private members
		private DecodersFactory decodersFactory;
		private DecodersManager decodersManager;

		private ILogSystem logSystem;
		private MemoryWatcher memoryWatcher;
		private ВидеоКлиент.Таймер секундныйТаймер;

		private bool disposed;

		private NamedReaderWriterLock decoders_SyncRoot = new NamedReaderWriterLock("Decoder.decoders_SyncRoot");
		/// <summary>
		/// Maps a host string to the CamerasDecoders shared by all cameras of that host.
		/// </summary>
		private Hashtable decoders = new Hashtable();

		private NamedReaderWriterLock clientStubs_SyncRoot = new NamedReaderWriterLock("Decoder.clientStubs_SyncRoot");
		/// <summary>
		/// Maps a host string and then a camera index to the ClientStub that carries that camera's
		/// packets.
		/// </summary>
		private Dictionary<string, Dictionary<int, ClientStub>> clientStubs;

		/// <summary>
		/// Called with a decoded frame. It reads the image header before the source buffer may be
		/// released, fills both info structs, and raises whichever events have subscribers.
		/// </summary>
		private bool кадрДекодирован(Decoders.IDecoder decoder, IStreamClient client, bool wait)
		{
			SImageHeader outHeader = client.OutBuffer_ImageHeaderCopy;
			if (decoder.IsSynchronized)
				client.OutBuffer_Release("Decoder.кадрДекодирован(" + client + ")");

			// For example, a header time of 90 with TimeOffset 0 gives 90, which timeIndex2time
			// turns back into a DateTime for the file-time field.
			int time = (int)outHeader.time + client.TimeOffset;
			// The HOST and info structs are built only when at least one event has a subscriber.
			if (ImageDecoded != null || ImageDecoded2 != null)
			{
				HOST host = new HOST();
				ВидеоКлиент.Imp.ДиспетчерСерверов.parseHost(client.Host, out host.ip, out host.port);

				TBitmapBuffer bitmapOutBuffer = client.OutDecodedBuffer.BmpBuf;

				ImageInfo imageInfo = new ImageInfo();
				ImageInfo2 imageInfo2 = new ImageInfo2();

				imageInfo2.camHost = imageInfo.camHost = host;
				imageInfo2.camIndex = imageInfo.camIndex = outHeader.source;
				imageInfo2.data = imageInfo.data = bitmapOutBuffer.data;
				imageInfo2.width = imageInfo.width = bitmapOutBuffer.Width;
				imageInfo2.height = imageInfo.height = bitmapOutBuffer.Height;
				imageInfo2.pitch = bitmapOutBuffer.Pitch;
				imageInfo2.colorModel = imageInfo.colorModel = MiscUtils.ColorSpace2ColorModel(bitmapOutBuffer.ColorSpace);
				imageInfo2.time = imageInfo.time = MiscUtils.toFileTimeUtc(ВремяConverter.timeIndex2time(time));
				imageInfo2.decoderTime = imageInfo.decoderTime = client.OutDecodedBuffer.DecoderTimeStamp;
				imageInfo2.recieveTime = MiscUtils.toFileTimeUtc(client.RecieveTime);
      
				if (ImageDecoded != null)
				{
					ImageDecoded(ref imageInfo);
				}

				if (ImageDecoded2 != null)
				{
					ImageDecoded2(ref imageInfo2);
				}
			}

			// Runs whether or not any handler exists, so the decoded buffer is always released for
			// the next frame.
			client.OutDecodedBuffer.setReaded("Decoder.кадрДекодирован");

			return true;
		}

		/// <summary>
		/// Audio is not passed to any event; the buffers are only released.
		/// </summary>
		private bool звукДекодирован(Decoders.IDecoder decoder, IStreamClient client, bool wait)
		{
			if (decoder.IsSynchronized)
				client.OutBuffer_Release("Decoder.звукДекодирован(" + client + ")");

			client.OutDecodedBuffer.setReaded("Decoder.звукДекодирован");

			return true;
		}
		#endregion

		#region IDecoder

		/// <summary>
		/// Looks up or creates the host's decoders and the camera's stub, waits for the stub's
		/// input buffer to be free, copies the packet into it, and hands the stub to the decoders
		/// manager.
		/// </summary>
		public unsafe void Decode(VideoDataInfo videoDataInfo)
		{
			if (disposed)
				return;

			int sourceLength = videoDataInfo.data == null ? 0 : videoDataInfo.data.Length;
			// When data is null, sourceLength is 0, so only a dataSize of 0 passes this check.
			if (videoDataInfo.dataSize < 0 || videoDataInfo.dataSize > sourceLength)
				throw new ArgumentOutOfRangeException("videoDataInfo", "dataSize does not match the length of data.");

			string host = videoDataInfo.camHost.ToString();

			CamerasDecoders camerasDecoders = null;
			// Lookup and insertion take place inside one upgradeable lock scope, and the upgrade
			// to write waits up to 4 seconds.
			using (UpgradeableReadLock decodersLock = UpgradeableReadLock.Lock(decoders_SyncRoot))
			{
				camerasDecoders = (CamerasDecoders)decoders[host];

				if (camerasDecoders == null)
				{
					camerasDecoders = new CamerasDecoders(decodersFactory);
					using (decodersLock.UpgradeToWrite(TimeSpan.FromSeconds(4)))
					{
						decoders[host] = camerasDecoders;
					}
				}
			}
			ClientStub clientStub = null;
			using (UpgradeableReadLock clientStubsLock = UpgradeableReadLock.Lock(clientStubs_SyncRoot))
			{
				Dictionary<int, ClientStub> clients;
				// A new host gets a new inner map that already contains this camera's stub; both
				// are stored under a single write upgrade.
				if (!clientStubs.TryGetValue(host, out clients))
				{
					clients = new Dictionary<int, ClientStub>();
					clientStub = new ClientStub(host, videoDataInfo.camIndex, camerasDecoders, this.logSystem);
					using (clientStubsLock.UpgradeToWrite(TimeSpan.FromSeconds(4)))
					{
						clients[videoDataInfo.camIndex] = clientStub;
						clientStubs[host] = clients;
					}
				}
				else
				{
					if (!clients.TryGetValue(videoDataInfo.camIndex, out clientStub))
					{
						clientStub = new ClientStub(host, videoDataInfo.camIndex, camerasDecoders, this.logSystem);
						using (clientStubsLock.UpgradeToWrite(TimeSpan.FromSeconds(4)))
						{
							clients[videoDataInfo.camIndex] = clientStub;
						}
					}
				}
			}

			// Blocks in 100 ms waits until the previous packet for this camera has been released,
			// either by a decode callback or by DestroyDecoder(s).
			while (!clientStub.OutBuffer.IsFree)
			{
				clientStub.OutBuffer.waitReleased(100);
			}
			clientStub.OutBuffer.Capture("ActiveX.Decoder");
			clientStub.OutBuffer.DataSize = videoDataInfo.dataSize;
			byte[] destBuffer = clientStub.OutBuffer.buffer;
			int destLength = destBuffer == null ? 0 : destBuffer.Length;
			if (videoDataInfo.dataSize > destLength)
			{
				// The buffer is freed before throwing so that the next Decode for this camera does
				// not wait on it forever.
				clientStub.OutBuffer.Free("ActiveX.Decoder");
				throw new ArgumentOutOfRangeException("videoDataInfo", "dataSize exceeds the decoder buffer size.");
			}
			fixed (Byte* dest = destBuffer)
			fixed (Byte* src = videoDataInfo.data)
			{
				// Copies dataSize bytes, which have already been checked against both the source
				// and destination lengths.
				TJpeg.j_copy(dest, src, videoDataInfo.dataSize, 1, 0, 0, 1);
			}

			// The numeric dataTypeCode must use the same values as packetParser.PacketType,
			// because it is cast directly.
			clientStub.OutBuffer.PacketType = (packetParser.PacketType)videoDataInfo.dataTypeCode;
			// The packet's time (UTC file time) goes into the header as seconds since 1970, as кадрДекодирован reads it.
			clientStub.OutBuffer.ImageHeader.time = videoDataInfo.time > 0 ? (uint)(DateTime.FromFileTimeUtc(videoDataInfo.time) - ВремяConverter.timeIndex2time(0)).TotalSeconds : 0;

			decodersManager.Process(clientStub);
		}
		#endregion

		/// <summary>
		/// A null host disposes the whole factory and returns without clearing either map.
		/// </summary>
		public void DestroyDecoders(string host)
		{
			if (host == null)
			{
				decodersFactory.Dispose();
				return;
			}

			CamerasDecoders serverDecoders;
			// Each camera of the host is notified of the disconnect under the write lock before
			// the host entry is removed.
			using (WriteLock.Lock(decoders_SyncRoot))
			{
				serverDecoders = (CamerasDecoders)decoders[host];
				if (serverDecoders != null)
					serverDecoders.OnDisconnected();
				decoders.Remove(host);
			}

            using (WriteLock.Lock(clientStubs_SyncRoot))
            {
                Dictionary<int, ClientStub> clientStubsForHost;
                if (clientStubs.TryGetValue(host, out clientStubsForHost))
                {
					foreach(var entry in clientStubsForHost)
					{
						// Freeing each buffer releases any Decode call still waiting for it to
						// become free.
						entry.Value.OutBuffer.Free("DestroyDecoders");
					}
					clientStubs.Remove(host);
                }
            }
		}

		public void DestroyDecoder(string host, int camIndex)
		{
			CamerasDecoders serverDecoders;
			// A read lock is enough here because the decoders map itself is not changed.
			using (ReadLock.Lock(decoders_SyncRoot))
			{
				serverDecoders = (CamerasDecoders)decoders[host];
                if (serverDecoders != null)
                {
					serverDecoders.OnDisconnected(camIndex);
                }
			}

            using (WriteLock.Lock(clientStubs_SyncRoot))
            {
                Dictionary<int, ClientStub> clientStubsForHost;

                if (clientStubs.TryGetValue(host, out clientStubsForHost))
                {
   					ClientStub clientStub;
                    if (clientStubsForHost.TryGetValue(camIndex, out clientStub))
					{
						clientStub.OutBuffer.Free("DestroyDecoder");
						clientStubsForHost.Remove(camIndex);
                    }
                    // An empty host entry is removed, so the next Decode for that host builds a
                    // new inner map.
                    if (clientStubsForHost.Count == 0)
                    {
                        clientStubs.Remove(host);
                    }
                }
            }
		}

		/// <summary>
		/// The HOST overloads key by host.ToString(), the same key that Decode uses.
		/// </summary>
		public void DestroyDecoders(HOST host) => DestroyDecoders(host.ToString());

		public void DestroyDecoder(HOST host, int camIndex) => DestroyDecoder(host.ToString(), camIndex);
		/// <summary>
		/// Получение декодированного кадра
		/// </summary>
		public event ImageRecievedHandler ImageDecoded;
		/// <summary>
		/// Получение декодированного кадра
		/// </summary>
		public event ImageRecievedHandler2 ImageDecoded2;
	}

	/// <summary>
	/// Хост-клиент для offscreen-декодера
	/// </summary>
	public class ClientStub : Connections.TClient, IVideoClient
	{
		#region Конструктор

		/// <summary>
		/// Host and camIndex are set first because ToString, which names the buffer and the decode
		/// context, reads them.
		/// </summary>
		public ClientStub(string host, int camIndex, CamerasDecoders serverDecoders, ILogSystem logSystem)
		{
			Host = host;
			this.camIndex = camIndex;
			this.serverDecoders = serverDecoders;

			decodeStatistic = new DecodeStatisticRT();
			OutBuffer = new TBuffer(this.ToString() + " OutBuffer");

			// Each stub owns its own decoded buffers, which matches
			// IsDecodeBuffersSharedBetweenChanels returning false.
			InDecodedBuffer = new TDecodedBuffer(this, TDecodedBuffer.Api.wav);
			OutDecodedBuffer = new TDecodedBuffer(this, TDecodedBuffer.Api.jpg);

			decodeContext = new DecodeContext(this.ToString());

			// The byte cast keeps only the low 8 bits, so camera 300 becomes source 44;
			// кадрДекодирован reports this source as camIndex.
			OutBuffer.ImageHeader.source = (Byte)this.camIndex;
		}
		#endregion

		#region IVideoClient
		int IVideoClient.SourceNo => camIndex;

		bool IVideoClient.ПолучаемКадрыПоЗапросу => false;

		/// <summary>
		/// Ignores its argument and always returns this stub's single statistic object.
		/// </summary>
		public override DecodeStatistic GetDecodeStatistic(int camIndex)
		{
			return decodeStatistic;
		}

		CamerasDecoders IVideoClient.ServerDecoders
		{
			get => serverDecoders;
			set => serverDecoders = value;
		}
		#endregion

		#region Переопределенное поведение TClient
		public override bool IsDecodeBuffersSharedBetweenChanels => false;

		public override string ToString() => "clientStub " + Host + "[" + camIndex + "]";

		/// <summary>
		/// Two stubs are equal when both Host and camIndex match; GetHashCode combines the same two
		/// fields with XOR.
		/// </summary>
		public override bool Equals(object obj)
		{
			ClientStub cl = obj as ClientStub;
			if (cl == null)
				return false;
			return Host.Equals(cl.Host) && camIndex.Equals(cl.camIndex);
		}

		public override int GetHashCode()
		{
			return Host.GetHashCode() ^ camIndex.GetHashCode();
		}
		#endregion

		#region Реализация
		private int camIndex;
		private Decoders.CamerasDecoders serverDecoders;
		private DecodeStatistic decodeStatistic;
		#endregion


	}

	/// <summary>
	/// Стабовая реализация интерфейсу ILogSystem. Используется декодером оффскрин.
	/// </summary>
	public class LogSystemStub : ILogSystem
	{
		#region Implementation of ILogSystem
		/// <summary>
		/// Discards every event and exception, so the offscreen decoder writes no log.
		/// </summary>
		void ILogSystem.log_добавитьСобытие(Событие событие)
		{
		}

		void ILogSystem.logException(Exception e, string actionDescription)
		{
		}

		#endregion


	}
}
