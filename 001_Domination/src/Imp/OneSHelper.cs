/*
 * Plays a fixed window of archived video from one camera. ShowArchive stores the host, camera
 * index and time window in fields. If the server is already connected, it opens a one-panel
 * archive view at once; otherwise it connects or waits for the server's connected event and opens
 * the view from there. When the play controller reports ready, playback starts at the start time,
 * and later time updates stop it at the stop time. Because all of this state lives in fields, a
 * new ShowArchive call replaces the previous window.
 */
using System;
using vi;
using Domination.VideoOutput;
using Cells;
using ВидеоКлиент;
using ВидеоКлиент.Imp;
using packetParser;
using Domination.View;

namespace Domination.Imp
{
	/// <summary>
	/// Помогатор архивянья одиночной камеры в течение N секунд
	/// </summary>
	public class OneSHelper : IOneSHelper
	{
		public OneSHelper(Func<ДиспетчерСерверов> диспетчерСерверов, ВидеоКлиент.IViewManager менеджерВидов, PlayController playController, Func<string, int, Сервер> подключитьСервер)
		{
			f_диспетчерСерверов = диспетчерСерверов;
			this.менеджерВидов = менеджерВидов;
			this.playController = playController;
			this.подключитьСервер = подключитьСервер;
		}

		public ErrorCodes ShowArchive(string ip, int port, int camIndex, DateTime time, int playSeconds)
		{
			// Detaches handlers left from an earlier request so that an older window cannot
			// restart or stop this one.
			unsubscribe();

			host = new HOST(ip, (ushort)port);
			this.camIndex = camIndex;
			startTime = time;
			// For example, a time of 12:00:00 and playSeconds of 30 give a stopTime of 12:00:30.
			stopTime = time.AddSeconds(playSeconds);

			ДиспетчерСерверов диспетчерСерверов = f_диспетчерСерверов();
			// Both lookups and any new connection run under the dispatcher lock, so the server's
			// state cannot change between them.
			using (TimedLock lck = TimedLock.Lock(диспетчерСерверов.SyncRoot))
			{
				Сервер сервер = диспетчерСерверов.найти(ip, port, СостоянияСерверов.Подключённое) as Сервер;
				if (сервер != null)
					return открытьВидСКамерой(сервер);

				сервер = диспетчерСерверов.найти(ip, port, СостоянияСерверов.Соединяемое) as Сервер;
				if (сервер == null)
				{
					// A server still connecting here still returns Success; the view opens later
					// from the connected event.
					сервер = подключитьСервер(ip, port);
					if (сервер == null)
						return ErrorCodes.InvalidHost;
				}

				сервер.СерверПодключён += new IСерверПлеераHandler(сервер_СерверПодключён);
			}
			return ErrorCodes.Success;
		}

		private void сервер_СерверПодключён(IСерверПлеера sender)
		{
			// The handler runs once: it unsubscribes first, so a reconnect does not open a second
			// view.
			sender.СерверПодключён -= new IСерверПлеераHandler(сервер_СерверПодключён);
			открытьВидСКамерой(sender as Сервер);
		}

		private ErrorCodes открытьВидСКамерой(Сервер сервер)
		{
			// Открываем вид с одной панелью
			ВидType view = new ВидType(string.Empty);
			view.Panels = new PanelConfiguration[] { PanelConfiguration.OneToOne };
			view.вРеальномВремени = false;

			// Subscribed before the view opens so that a ready signal raised during view or camera
			// setup is not missed.
			playController.ReadyToPlay += playController_ReadyToPlay;
			менеджерВидов.открытьВиртуальныйВид(view);

			// И тут же проигрываем в ячейке
			return (ErrorCodes)менеджерВидов.добавитьКамеруВВид(host.ToString(), camIndex, null, true, delegate { });
		}

		private void playController_ReadyToPlay(bool ready)
		{
			playController.ReadyToPlay -= playController_ReadyToPlay;
			playController.setPlaytimeInternal(startTime);
			playController.play();
			playController.PlayerStopped += playController_PlayerStopped;
			playController.PlayTimeChaged += playController_PlayTimeChaged;
		}

		private void playController_PlayTimeChaged(long time)
		{
			// Playback time arrives as a UTC file time, and playback stops at the first update at
			// or past stopTime.
			DateTime now = DateTime.FromFileTimeUtc(time);
			if (now >= stopTime)
			{
				playController.stop();
				unsubscribe();
			}
		}

		private void playController_PlayerStopped()
		{
			unsubscribe();
		}

		private void unsubscribe()
		{
			playController.ReadyToPlay -= playController_ReadyToPlay;
			playController.PlayerStopped -= playController_PlayerStopped;
			playController.PlayTimeChaged -= playController_PlayTimeChaged;
		}

		#region Fields
		private Func<ДиспетчерСерверов> f_диспетчерСерверов;
		private ВидеоКлиент.IViewManager менеджерВидов;
		private PlayController playController;
		private Func<string, int, Сервер> подключитьСервер;
		private HOST host;
		private int camIndex;
		private DateTime startTime, stopTime;
		#endregion
	}
}
