/*
 * Exposes an ActiveX-facing API over the video client's main form: it resolves servers and cameras
 * by host and index, changes recording and viewing speeds, subscribes to alarms, journal, IO and
 * user-macro events, and forwards the form's camera events and images as COM events. Camera image
 * subscriptions are kept in two shared collections: a set of camera keys and a per-server count.
 * These collections gate both image paths: raw video packets arrive through
 * OnImageListener.OnImage, and decoded frames arrive through the form's OnImage event. Init must
 * be called after construction to give the decoder manager; until then Decoding reads false and
 * ignores writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ВидеоКлиент.Imp;
using ВидеоКлиент;
using Cells;
using Codecs;

namespace Domination
{
	[System.Runtime.InteropServices.ComSourceInterfaces("Domination.ICameraEvents, ActiveXControl\0Domination.IMiscUtilsEvents, ActiveXControl\0Domination.IImageDispatcherEvents, ActiveXControl\0Domination.IImageDispatcher2Events, ActiveXControl\0Domination.IImageDispatcher3Events, ActiveXControl\0")]
	public class MiscUtils : IMiscUtils2, IMiscUtils, IImageDispatcher5, IImageDispatcher4, IImageDispatcher3, IImageDispatcher2, IImageDispatcher, ВидеоКлиент.Imp.OnImageListener
	{
		/// <summary>
		/// Source of the server and storage managers, the current view and the camera events; every
		/// lookup in this class goes through it.
		/// </summary>
		private главнаяФорма главнаяФорма;
		/// <summary>
		/// Getter and setter for the caption flags in one delegate; Titles calls it with null to
		/// read and with a tuple to write, in the order name, time, date.
		/// </summary>
		private Func<Tuple<bool, bool, bool>, Tuple<bool, bool, bool>> titles;
		private Decoders.DecodersManager decodersManager;
		/// <summary>
		/// Called again on every Stretch call, so each call uses whatever stretcher it returns at
		/// that moment.
		/// </summary>
		private Func<Cells.IStretcher> getStretcher;
		/// <summary>
		/// Camera keys built as host string plus camera index, upper-cased, with "A" appended for
		/// archive streams. A key is present exactly while images from that camera are forwarded.
		/// </summary>
		private ArrayList subscribedCameras = new ArrayList();
		/// <summary>
		/// Maps a host string to the number of subscribed camera keys on it; the image listener is
		/// registered on the first key and removed when the count reaches zero.
		/// </summary>
		private Hashtable subscribedServers = new Hashtable();

		public MiscUtils(главнаяФорма главнаяФорма
			, Func<Cells.IStretcher> getStretcher                             
			, Func<Tuple<bool, bool, bool>, Tuple<bool, bool, bool>> titles) // тикторы, заголовки, даты
		{
			this.главнаяФорма = главнаяФорма;
			this.titles = titles;
			this.getStretcher = getStretcher;
			// Both form events are wired for the object's lifetime; nothing here unsubscribes
			// them.
			главнаяФорма.ТревогаДляActiveX += new ВидеоКлиент.Imp.ТревогаНаКамереHandler(главнаяФорма_ТревогаДляActiveX);
			главнаяФорма.OnImage += new главнаяФорма.OnImageHandler(главнаяФорма_OnImage);
		}

		internal void Init(Decoders.DecodersManager decodersManager)
		{
			this.decodersManager = decodersManager;
		}

		/// <summary>
		/// Collects a server's macro list and event list, which arrive asynchronously and in either
		/// order, then reports them once through the handler captured at construction.
		/// </summary>
		private class ПолучательМакросовИСобытий
		{
			private ВидеоКлиент.Imp.Сервер сервер;
			private UserEventsRecievedHandler UserEventsRecieved;
			private System.Collections.ArrayList macrosList;
			private System.Collections.ArrayList eventsList;

			public ПолучательМакросовИСобытий(ВидеоКлиент.Imp.Сервер сервер, UserEventsRecievedHandler UserEventsRecieved)
			{
				this.сервер = сервер;
				this.UserEventsRecieved = UserEventsRecieved;
			}

			/// <summary>
			/// Both handlers are attached before either request is sent, so a reply that comes back
			/// at once is not lost.
			/// </summary>
			public void получить()
			{
				сервер.ПолучилиСписокМакросов += new Clients.MacrosListChangedHandler(сервер_ПолучилиСписокМакросов);
				сервер.ПолучилиСписокСобытий += new Clients.EventListChangedHandler(сервер_ПолучилиСписокСобытий);
				сервер.получитьСписокСобытий();
				сервер.получитьСписокМакросов();
			}

			private void сервер_ПолучилиСписокМакросов(Clients.TControlClient sender,
				System.Collections.ArrayList macrosList)
			{
				// Each handler detaches itself, so a later list change on the same server does not
				// report again through this instance.
				сервер.ПолучилиСписокМакросов -= new Clients.MacrosListChangedHandler(сервер_ПолучилиСписокМакросов);
				this.macrosList = macrosList;
				проверитьПолучениеОбоихСписков();
			}

			private void сервер_ПолучилиСписокСобытий(Clients.TControlClient sender
				, System.Collections.ArrayList eventsList)
			{
				сервер.ПолучилиСписокСобытий -= new Clients.EventListChangedHandler(сервер_ПолучилиСписокСобытий);
				this.eventsList = eventsList;
				проверитьПолучениеОбоихСписков();
			}

			/// <summary>
			/// Runs after each list arrives and does nothing until both are present. A null handler
			/// means the results are dropped.
			/// </summary>
			private void проверитьПолучениеОбоихСписков()
			{
				if (eventsList == null || macrosList == null || UserEventsRecieved == null)
					return;

				var host = new HOST(((ВидеоКлиент.Imp.ПередатчикКомманды)сервер).Host);
				var eventList = new ArrayList();
				// Joins the two lists: only events of macro type are kept, and each one is matched
				// to every macro header with the same macros_id. For example, an event with
				// macros_id 5 and event_arg 12 plus a macro 5 titled "Door" yields ID 12 with
				// title "Door". An event with no matching macro produces nothing.
				foreach (packetParser.SEvent sEvent in eventsList)
				{
					if (sEvent.et == packetParser.EEventType.ET_MACROS)
						foreach (packetParser.SMacrosHeader sMacros in macrosList)
						{
							if (sEvent.macros_id == sMacros.macros_id)
							{
								eventList.Add(new UserEvent
								              	{
								              		ID = sEvent.event_arg,
								              		MacrosTitle = sMacros.caption
								              	});
							}
						}
				}
				UserEventsRecieved(host, eventList.GetEnumerator());
			}
		}

		private delegate void subscribeServerInternalInvoke(ВидеоКлиент.Imp.Сервер сервер, bool receive);

		public event UserEventsRecievedHandler UserEventsRecieved;

		/// <summary>
		/// Tells a known but disconnected server apart from an unknown host. It first looks among
		/// connected servers, then among unconnected ones, and only then reports InvalidHost. On
		/// any failure камера stays null.
		/// </summary>
		public static ErrorCodes найтиКамеру(ДиспетчерСерверов диспетчерСерверов, HOST camHost, int camIndex,
		                                     out Видеовход камера)
		{
			камера = null;
			var сервер = (Сервер) диспетчерСерверов.найти(camHost.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
			{
				if (диспетчерСерверов.найти(camHost.ToString(), СостоянияСерверов.НеПодключен) != null)
					return ErrorCodes.ServerDisconnect;
				return ErrorCodes.InvalidHost;
			}
			камера = сервер.Видеоустройства[camIndex];
			return камера == null ? ErrorCodes.InvalidSourceNo : ErrorCodes.Success;
		}

		/// <summary>
		/// Validates speed in frames per second against the camera's type. It converts the speed to
		/// a period value and writes it as the always-record setting of each operating mode whose
		/// time zone is current. Modes in other time zones are left unchanged.
		/// </summary>
		public ErrorCodes setRecordSpeed(HOST host, int source, uint speed)
		{
			var camSpeed = (int) speed; // кадр/сек
			Сервер сервер = (Сервер) главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
				return ErrorCodes.InvalidHost;
			Видеовход камера = сервер.Видеоустройства[source];
			if (камера == null)
				return ErrorCodes.InvalidSourceNo;
			if (!ВидеоКлиент.Логика.ЛогикаSDKСоединения.значениеСкоростиВерно(камера.IsPRO25, camSpeed))
				return ErrorCodes.InvalidValue;
			var mSpeed = ВидеоКлиент.utils.СкоростьЗаписиConverter.ПеревестиСкоростьВ_КадрСекВПериод(camSpeed);
			foreach (var _режим in камера.РежимыРаботы.Where(_режим => _режим.Временная_зона.Текущая))
			{
				_режим.Режим_записи.Всегда = mSpeed;
			}
			return ErrorCodes.Success;
		}

		public ErrorCodes alarmsSubscribe(HOST host, int source, bool receiveEvents)
		{
			Сервер сервер = (Сервер) главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
				return ErrorCodes.InvalidHost;
			Видеовход камера = сервер.Видеоустройства[source];
			if (камера == null)
				return ErrorCodes.InvalidSourceNo;
			// Only sets a flag on the camera; главнаяФорма_ТревогаДляActiveX reads it to decide
			// whether that camera's alarms are forwarded.
			камера.ПодписаныНаТревогиИзвне = receiveEvents;
			return ErrorCodes.Success;
		}

		public ErrorCodes getUserEvents(HOST host)
		{
			if (главнаяФорма.ДиспетчерСерверов == null)
				return ErrorCodes.InvalidCommand;
			Сервер сервер = (Сервер) главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
				return ErrorCodes.InvalidHost;
			if (!сервер.Версия.ПоддерживаемМакросы)
				return ErrorCodes.InvalidServerVersion;
			// Returns Success before any list arrives; the result comes later through the
			// UserEventsRecieved event, and only if a handler was attached at the time of this
			// call.
			new ПолучательМакросовИСобытий(сервер, UserEventsRecieved).получить();
			return ErrorCodes.Success;
		}

		public ErrorCodes raiseEvent(HOST host, int eventID)
		{
			Сервер сервер = (Сервер) главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
				return ErrorCodes.InvalidHost;
			сервер.вызватьСобытие(eventID);
			return ErrorCodes.Success;
		}

		public TitlesType Titles
		{
			get
			{
				TitlesType result = TitlesType.None;
				// A null argument asks the delegate for the current state without changing it.
				Tuple<bool, bool, bool> t = titles(null);
				if (t.Item1)
					result |= TitlesType.Name;
				if (t.Item2)
					result |= TitlesType.Time;
				if (t.Item3)
					result |= TitlesType.Date;

				return result;
			}
			set
			{
				titles(Tuple.Create(
					value.HasFlag(TitlesType.Name),
					value.HasFlag(TitlesType.Time),
					value.HasFlag(TitlesType.Date)));
			}
		}

		public ErrorCodes subscribeServerLogEvents(HOST host, bool receiveEvents)
		{
		    Сервер сервер = (Сервер) главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
				return ErrorCodes.InvalidHost;
            // The change may be queued onto the form's thread, so Success means the request was
            // accepted, not that it was already applied.
            subscribeServerLogEventsInternal(сервер, receiveEvents);
			return ErrorCodes.Success;
		}
		private void subscribeServerLogEventsInternal(Сервер сервер, bool receive)
		{
			// The journal belongs to the UI, so calls from other threads are re-posted with
			// BeginInvoke and run asynchronously.
			if (главнаяФорма.InvokeRequired)
			{
				главнаяФорма.BeginInvoke(new subscribeServerInternalInvoke(subscribeServerLogEventsInternal), сервер, receive);
				return;
			}
			// The real-time view and the player keep separate journal filters; only the active one
			// is switched, and the real-time journal is refreshed at once.
			if (главнаяФорма.Вид.вРеальномВремени)
			{	
                сервер.Журнал.УровеньТревоги = receive ? vi.ТипСобытияEnum.УровеньЖурнала_Тревога : vi.ТипСобытияEnum.УровеньЖурнала_Все;
                ((ВидеоКлиент.Imp.ЖурналБезОповещения)сервер.Журнал).Refresh();
			}
			else
			{
				((ВидеоКлиент.Imp.ЖурналБезОповещения)сервер.Журнал).ЖурналВПлеере.Фильтр = receive ? ВидеоКлиент.utils.ФильтрПростойEnum.ProblemsOnly : ВидеоКлиент.utils.ФильтрПростойEnum.AllData;
			}
		}

		public ErrorCodes subscribeIOEvents(HOST host, bool receiveEvents)
		{
			Сервер сервер = (Сервер) главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), СостоянияСерверов.Подключен);
			if (сервер == null)
				return ErrorCodes.InvalidHost;
		    // Servers without IO devices are rejected here, because the internal method
		    // dereferences IODevices directly.
		    if (сервер.IODevices == null)
		        return ErrorCodes.InvalidValue;
            subscribeIOEventsInternal(сервер, receiveEvents);
			return ErrorCodes.Success;
		}

		private void subscribeIOEventsInternal(Сервер сервер, bool recieve)
		{
			if (главнаяФорма.InvokeRequired)
			{
				главнаяФорма.BeginInvoke(new subscribeServerInternalInvoke(subscribeIOEventsInternal), сервер, recieve);
				return;
			}
			сервер.IODevices.IODevicesВПлеере.Фильтр = recieve
			                                         	? ВидеоКлиент.utils.ФильтрСложныйEnum.RaisedDevicesOnly
			                                         	: ВидеоКлиент.utils.ФильтрСложныйEnum.AllDevices;
		}

		public event CamAlarmHandler CamAlarm;

		/// <summary>
		/// Forwards only three event kinds: alarm, signal loss and signal restore. Any other kind
		/// is dropped. It also does nothing unless the camera was enabled through alarmsSubscribe
		/// and a COM handler is attached.
		/// </summary>
		private void главнаяФорма_ТревогаДляActiveX(IВидеовход камера, uint маскаЗон, СобытиеКамеры событиеКамеры)
		{
			if (!камера.ПодписаныНаТревогиИзвне || CamAlarm == null)
				return;
			CameraEvent ce = CameraEvent.Alarm;
			if (событиеКамеры == СобытиеКамеры.ПотерьСигнала)
				ce = CameraEvent.SignalLost;
			else if (событиеКамеры == СобытиеКамеры.ВосстановлениеСигнала)
				ce = CameraEvent.SignalRestore;
			else if (событиеКамеры != СобытиеКамеры.Тревога)
				return;
			HOST host = new HOST();
			// The camera carries its host as a single string; it is split into ip and port for the
			// COM HOST structure.
			ДиспетчерСерверов.parseHost(((ВидеоКлиент.Imp.IИсточникСигнала) камера).Host, out host.ip, out host.port);
			CamAlarm(host, ((ВидеоКлиент.Imp.IИсточникСигнала) камера).ПорядковыйНомер, ce);
		}

		#region Методы событий ActiveX

		public ErrorCodes subscribeImage(HOST camHost, int camIndex, bool receiveImages, bool realTime)
		{
			IСерверПлеера сервер = null;
			// Storage hosts are looked up in the storage manager by ip alone; other hosts are
			// looked up by ip and port among player-mode servers.
			if(Clients.StorageReader.isStorage(camHost.ip))
				сервер = главнаяФорма.ДиспетчерХранилищ.Найти(camHost.ip);
			else
                сервер = (Сервер)главнаяФорма.ДиспетчерСерверов.найти(camHost.ip, camHost.port, СостоянияСерверов.ПлеерОтДополнений);
			if (сервер == null)
				return ErrorCodes.ServerDisconnect;

			// Same key format as alreadySubscribed and both image handlers. For example, camera 3
			// in archive mode gets the host string, then "3", upper-cased, then "A".
			string cameraname = camHost.ToString() + camIndex;
			cameraname = cameraname.ToUpper() + (realTime ? "" : "A");
			if (receiveImages)
			{
				// Subscribing twice is a no-op and does not bump the server count. Unsubscribing a
				// key that is not held also returns early.
				if (subscribedCameras.Contains(cameraname))
					return ErrorCodes.Success;
				subscribedCameras.Add(cameraname);
				if (!subscribedServers.Contains(camHost.ToString()))
				{
					// The per-server counter is the number of cameras subscribed on that server;
					// on unsubscribe the listener is removed when it drops to 0.
					subscribedServers.Add(camHost.ToString(), 1);
					сервер.setOnImageListener(this);
				}
				else
					subscribedServers[camHost.ToString()] = (int) subscribedServers[camHost.ToString()] + 1;
			}
			else
			{
				if (!subscribedCameras.Contains(cameraname))
					return ErrorCodes.Success;
				if (subscribedServers.Contains(camHost.ToString()))
				{
					int i = (int) subscribedServers[camHost.ToString()] - 1;
					if (i <= 0)
					{
						сервер.removeOnImageListener(this);
						subscribedServers.Remove(camHost.ToString());
					}
					else
						subscribedServers[camHost.ToString()] = i;
				}
				subscribedCameras.Remove(cameraname);
			}
			// Archive subscriptions end here. For real-time ones the camera is looked up again
			// among connected servers, and the live video stream is started or stopped.
			if (!realTime)
				return ErrorCodes.Success;

			Видеовход видеоКамера;
			ErrorCodes errorCode = найтиКамеру(главнаяФорма.ДиспетчерСерверов, camHost, camIndex, out видеоКамера);
			if (errorCode != ErrorCodes.Success)
				return errorCode;

			// Resets the viewing speed to 1 on both subscribe and unsubscribe before touching the
			// stream.
			видеоКамера.Скорость_просмотра = 1;
			if (receiveImages)
			{
				видеоКамера.Сервер.подписатьсяНаВидеоПоток(видеоКамера.ПорядковыйНомер, 1, -1, true);
				видеоКамера.Сервер.ReconnectClients();
			}
			else
			{
				// Exceptions while disconnecting are swallowed, so unsubscribing still returns
				// Success once the bookkeeping above is updated.
				try
				{
					видеоКамера.отключиться();
					видеоКамера.Сервер.ReconnectClients();
				}
				catch (Exception)
				{
				}
			}
			return ErrorCodes.Success;
		}

		public ErrorCodes setSpeed(HOST camHost, int camIndex, int speed)
		{
			// Converts frames per second into the period value the server expects. It stores that
			// value on the camera and sends it for the live stream.
			int period = ВидеоКлиент.utils.СкоростьЗаписиConverter.ПеревестиСкоростьВ_КадрСекВПериод(speed);
			Видеовход видеоКамера;
			ErrorCodes errorCode = найтиКамеру(главнаяФорма.ДиспетчерСерверов, camHost, camIndex, out видеоКамера);
			if (errorCode != ErrorCodes.Success)
				return errorCode;
			видеоКамера.Скорость_просмотра = period;
			видеоКамера.Сервер.установитьСкоростьДляВидеоПотока(видеоКамера.ПорядковыйНомер, period, -1);
			return ErrorCodes.Success;
		}

		/// <summary>
		/// The first value comes from the local key set. If the camera resolves, it is replaced by
		/// the server's own view of the stream, so the result reflects the server whenever the
		/// lookup succeeds.
		/// </summary>
		public ErrorCodes alreadySubscribed(HOST camHost, int camIndex, bool realTime, ref bool subscribed)
		{
			string cameraname = camHost.ToString() + camIndex;
			cameraname = cameraname.ToUpper() + (realTime ? "" : "A");
			subscribed = subscribedCameras.Contains(cameraname);

			Видеовход видеоКамера;
			ErrorCodes errorCode = найтиКамеру(главнаяФорма.ДиспетчерСерверов, camHost, camIndex, out видеоКамера);
			if (errorCode != ErrorCodes.Success)
				return errorCode;

			subscribed = видеоКамера.Сервер.подписаныНаВидеопоток(видеоКамера.ПорядковыйНомер);
			return ErrorCodes.Success;
		}

	    /// <summary>
	    /// Gives the byte size of a frame from pitch times height, scaled by the chroma layout. For
	    /// example, pitch 640 and height 480 give 307200 bytes for RGB or grayscale, 460800 for
	    /// H2V2 or IYUV, and 614400 for H2V1. Unlisted models fall back to the plain product.
	    /// </summary>
	    public int CalcBufferSize(ColorModel colorModel, int height, int pitch)
	    {
            var result = pitch * height;
            if (colorModel == ColorModel.RGB)
            {
                return result;
            }
            else if (colorModel == ColorModel.YUV_H2V2 || colorModel == ColorModel.IYUV)
            {
                return result + result / 2;
            }
            else if (colorModel == ColorModel.YUV_H2V1)
            {
                return result * 2;
            }
            else if (colorModel == ColorModel.GRAYSCALE)
            {
                return result;
            }
            return result;
        }

        public bool Decoding
		{
			get
			{
                // Before Init there is no decoder manager, so decoding reads as off and the setter
                // silently does nothing.
                if (decodersManager == null)
                    return false;
				return !decodersManager.IgnoreClientsAX;
			}
			set
			{
			    if (decodersManager != null)
			        decodersManager.IgnoreClientsAX = !value;
			}
		}

	    public bool Stretch(int width, int height, int sourcePitch
	        , ColorModel colorModel, byte[] sourceData
	        , int newWidth, int newHeigth, byte[] dstBuffer)
	    {
	        // The color model is mapped to the stretcher's color space with the same table used
	        // for decoded frames.
	        var stretcher = getStretcher();
	        var colorSpace = ColorModel2ColorSpace(colorModel);
	        return stretcher.Stretch(width, height, sourcePitch
	            , colorSpace, sourceData
	            , newWidth, newHeigth, dstBuffer);
	    }

		#endregion Методы событий ActiveX

        #region ImageDispatcher
        public event ImageRecievedHandler ImageRecieved;

        public event ImageRecievedHandler2 ImageRecieved2;

        public event VideoDataRecievedHandler VideoDataRecieved;

        /// <summary>
        /// Supports conversion only into grayscale or RGB and returns false for any other pair,
        /// leaving the destination untouched. The caller owns both buffers and must size them for
        /// the given pitches and heights.
        /// </summary>
        public unsafe bool ConvertToColorModel(ColorModel sourceColorModel, void* sourceData, int width, int height, int sourcePitch
            , ColorModel destColorModel, void* detsData, int destPitch)
        {
            if (destColorModel == ColorModel.GRAYSCALE)
            {
                // For grayscale and the YUV layouts, copies the first width bytes of each of
                // height rows from the start of the source; no color conversion is done.
                if (sourceColorModel == ColorModel.GRAYSCALE 
                    || sourceColorModel == ColorModel.IYUV
                    || sourceColorModel == ColorModel.YUV_H2V1
                    || sourceColorModel == ColorModel.YUV_H2V2)
                {
                    TJpeg.j_copy(detsData, sourceData, width, height, destPitch, sourcePitch, 1);
                }
                else if (sourceColorModel == ColorModel.RGB)
                {
                    YUV2ColorConverter.RGBToGrayscale(new IntPtr(sourceData), width, height, sourcePitch, new IntPtr(detsData), destPitch);
                }
                else
                {
                    return false;
                }
            }
            else if (destColorModel == ColorModel.RGB)
            {
                if (sourceColorModel == ColorModel.YUV_H2V2)
                {
                    YUV2ColorConverter.ConvertH2V2(new IntPtr(sourceData), width, height, height, sourcePitch, new IntPtr(detsData), destPitch, 1);
                }
                else if (sourceColorModel == ColorModel.IYUV)
                {
                    YUV2ColorConverter.ConvertIYUV(new IntPtr(sourceData), width, height, sourcePitch, new IntPtr(detsData), destPitch, 1);
                }
                else if (sourceColorModel == ColorModel.YUV_H2V1)
                {
                    YUV2ColorConverter.ConvertH2V1(new IntPtr(sourceData), width, height, sourcePitch, new IntPtr(detsData), destPitch);
                }
                else if (sourceColorModel == ColorModel.GRAYSCALE)
                {
                    YUV2ColorConverter.ConvertGrayscale(new IntPtr(sourceData), width, height, sourcePitch, new IntPtr(detsData), destPitch);
                }
                else if (sourceColorModel == ColorModel.RGB)
                {
                    // RGB to RGB is a row copy of 4 * width bytes, so RGB here is four bytes per
                    // pixel.
                    TJpeg.j_copy(detsData, sourceData, 4 * width, height, destPitch, sourcePitch, 1);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles undecoded packets. It ignores anything that is not video, and treats a
        /// TVideoClient sender as real time, so that the key matches the one subscribeImage stored.
        /// </summary>
        void OnImageListener.OnImage(Connections.TClient client, Buffers.TBuffer Buffer)
        {
            if (!packetParser.PacketTypeHelper.IsVideo(Buffer.PacketType))
                return;
            int source = Buffer.ImageHeader.source;
            string cameraname = client.Host + source;
            bool realtime = client is Clients.TVideoClient;
            cameraname = cameraname.ToUpper() + (realtime ? "" : "A");
            if (VideoDataRecieved != null && subscribedCameras.Contains(cameraname))
            {
                HOST camHost = new HOST();
                ДиспетчерСерверов.parseHost(client.Host, out camHost.ip, out camHost.port);
                var data = new VideoDataInfo();
                data.camHost = camHost;
                data.camIndex = source;
                // The packet's own buffer is handed out by reference, not copied; dataSize tells
                // the handler how much of it is valid.
                data.data = Buffer.buffer;
                data.dataSize = Buffer.DataSize;
                data.dataTypeCode = (VideoDataType)Buffer.PacketType;
                data.time = toFileTimeUtc(ВидеоКлиент.utils.Convertors.ВремяConverter.timeIndex2time(Buffer.ImageHeader.time));
                VideoDataRecieved(ref data);
            }
        }

        /// <summary>
        /// Earliest instant a Windows file time can represent; toFileTimeUtc compares against it.
        /// </summary>
        private static readonly DateTime FileTimeUtcMinValue = DateTime.FromFileTimeUtc(0);

        /// <summary>
        /// Handles decoded frames. Decoders may wrap the client in a memento, so real-time mode is
        /// taken from the wrapped original client; otherwise archive frames would get the wrong
        /// key.
        /// </summary>
        void главнаяФорма_OnImage(Connections.IStreamClient Client, int source, uint time_sec)
        {
            string cameraname = ((Connections.IClient) Client).Host + source;
            Decoders.ClientDataMemento clientMemento = (Client as Decoders.ClientDataMemento);
            bool realtime = false;
            if (clientMemento != null)
            {
                realtime = clientMemento.OriginalClient is Clients.TVideoClient;
            }
            else
                realtime = Client is Clients.TVideoClient;
            cameraname = cameraname.ToUpper() + (realtime ? "" : "A");
            // Checking for handlers first avoids the key lookup and host parsing when no COM
            // client listens.
            if (ImageRecieved != null || ImageRecieved2 != null)
            {
                if (subscribedCameras.Contains(cameraname))
                {
                    HOST camHost = new HOST();
                    ДиспетчерСерверов.parseHost(((Connections.IClient)Client).Host, out camHost.ip, out camHost.port);
                    // Both structures point at the same decoded bitmap buffer. The second one adds
                    // pitch and the time the packet was received.
                    var buffer = Client.OutDecodedBuffer.BmpBuf;
                    var data = new ImageInfo();
                    var data2 = new ImageInfo2();
                    data.camHost = data2.camHost = camHost;
                    data.camIndex = data2.camIndex = source;
                    data.data = data2.data = buffer.data;
                    data.width = data2.width = buffer.Width;
                    data.height = data2.height = buffer.Height;
                    data2.pitch = buffer.Pitch;
                    data.colorModel = data2.colorModel = ColorSpace2ColorModel(buffer.ColorSpace);
                    data.time = data2.time = toFileTimeUtc(ВидеоКлиент.utils.Convertors.ВремяConverter.timeIndex2time(time_sec));
                    data.decoderTime = data2.decoderTime = Client.OutDecodedBuffer.DecoderTimeStamp;
                    data2.recieveTime = toFileTimeUtc(Client.RecieveTime);
                    if (ImageRecieved != null)
                        ImageRecieved(ref data);
                    if (ImageRecieved2 != null)
                        ImageRecieved2(ref data2);
                }
            }
        }
        #endregion

        #region SafeCalls
        /// <summary>
        /// ToFileTimeUtc throws for times before the file time epoch, so such times, including
        /// default DateTime, are reported as 0 instead.
        /// </summary>
        public static long toFileTimeUtc(DateTime value)
        {
            return value < FileTimeUtcMinValue ? 0 : value.ToFileTimeUtc();
        }
        #endregion SafeCalls

        #region Статические методы
        /// <summary>
        /// Any color space other than the four YUV or gray ones maps to RGB, so an unknown space is
        /// reported as RGB.
        /// </summary>
        public static ColorModel ColorSpace2ColorModel(J_COLOR_SPACE colorSpace)
        {
            return colorSpace == J_COLOR_SPACE.YCbCr422
                ? ColorModel.YUV_H2V2
                : (colorSpace == J_COLOR_SPACE.YCbCrI420 ? ColorModel.IYUV
                    : colorSpace == J_COLOR_SPACE.YCbCrH2V1
                    ? ColorModel.YUV_H2V1
                    : colorSpace == J_COLOR_SPACE.G8 ? ColorModel.GRAYSCALE : ColorModel.RGB);
        }      

        /// <summary>
        /// Inverse of ColorSpace2ColorModel. RGB, and any other unlisted model, maps to BGRA, which
        /// maps back to RGB, so every listed model round-trips.
        /// </summary>
        public static J_COLOR_SPACE ColorModel2ColorSpace(ColorModel colorModel)
        {
            return colorModel == ColorModel.YUV_H2V2
                ? J_COLOR_SPACE.YCbCr422
                : (colorModel == ColorModel.IYUV ? J_COLOR_SPACE.YCbCrI420
                    : colorModel == ColorModel.YUV_H2V1 ? J_COLOR_SPACE.YCbCrH2V1
                    : colorModel == ColorModel.GRAYSCALE ? J_COLOR_SPACE.G8 : J_COLOR_SPACE.CS_BGRA);
        }

        #endregion
    }
}
