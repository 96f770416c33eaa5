/*
 * Connects COM callers to the video client's player panel. Play, stop and seek commands are moved
 * onto the panel's UI thread before they touch it, and events from each ЛогикаПлеера the main form
 * sets up are relayed as PlayModeChaged, PlayTimeChaged and ReadyToPlay. Day and record lists are
 * requested from a server by a one-shot receiver object. Its callback converts the reply into
 * arrays of UTC file times and raises DaysListRecieved or DayRecordsListRecieved. The panel
 * arrives through the ПанельПроигрывателя setter after construction, and until then the
 * panel-dependent members return 0 or 1 or do nothing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using packetParser;

using Clients;

using NLog;

using vi;

using ВидеоКлиент;
using ВидеоКлиент.Imp;
using ВидеоКлиент.Logic;

namespace Domination
{
    /// <summary>
    /// Lists the three event interfaces whose events COM clients can sink from this class as
    /// connection points.
    /// </summary>
    [ComSourceInterfaces(typeof(Domination.IPlayerEvents), typeof(Domination.IPlayerEvents2), typeof(Domination.IPlayerEvents3))]
    public class PlayController : IPlayController4
    {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Because of the Conditional attribute, calls to this method, including the evaluation of
        /// their arguments, are compiled out unless PLAYERLOG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("PLAYERLOG")]
        protected void log_Debug(String msg)
        {
            log.Debug(msg);
        }

        private главнаяФорма главнаяФорма;
        private ПанельПроигрывателя панельПроигрывателя;

        /// <summary>
        /// Write-only; assigning it also subscribes to the panel's StopForActiveX, which is relayed
        /// as PlayerStopped.
        /// </summary>
        public ПанельПроигрывателя ПанельПроигрывателя
        {
            set { панельПроигрывателя = value; панельПроигрывателя.StopForActiveX += new EventHandler(панельПроигрывателя_StopForActiveX); }
        }

        /// <summary>
        /// Subscribes to the form's setup and teardown events so the relay handlers below attach to
        /// and detach from each ЛогикаПлеера the form passes in.
        /// </summary>
        public PlayController(главнаяФорма главнаяФорма)
        {
            this.главнаяФорма = главнаяФорма;

            главнаяФорма.НастройкаПлеера += new главнаяФорма.настроитьПлеерHandler(настройкаПлеера);
            главнаяФорма.РасстройкаПлеера += new главнаяФорма.настроитьПлеерHandler(расстройкаПлеера);
        }

        private void настройкаПлеера(Логика.ЛогикаПлеера логикаПлеера)
        {
            логикаПлеера.СменаНаправления += new ChangePlayDirectionHandler(логикаПлеера_СменаНаправления);
            логикаПлеера.СменаВремени += new Логика.ЛогикаПлеера.СменаВремениHandler(логикаПлеера_СменаВремени);
            логикаПлеера.ReadyToPlay += new Логика.ЛогикаПлеера.ReadyToPlayHandler(логикаПлеера_ReadyToPlay);
        }

        /// <summary>
        /// Removing with freshly created delegates works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        private void расстройкаПлеера(Логика.ЛогикаПлеера логикаПлеера)
        {
            логикаПлеера.СменаВремени -= new Логика.ЛогикаПлеера.СменаВремениHandler(логикаПлеера_СменаВремени);
            логикаПлеера.СменаНаправления -= new ChangePlayDirectionHandler(логикаПлеера_СменаНаправления);
            логикаПлеера.ReadyToPlay -= new Логика.ЛогикаПлеера.ReadyToPlayHandler(логикаПлеера_ReadyToPlay);
        }

        /// <summary>
        /// Maps the logic's direction onto PlayMode, with direction 0 as Stop: -3 is Back, 3 is
        /// Forward.
        /// </summary>
        private void логикаПлеера_СменаНаправления(int direction)
        {
            // The cast adds direction to the numeric value of PlayMode.Stop, so the enum must keep
            // Back and Forward at exactly those distances from Stop.
            if (PlayModeChaged != null)
            {
                PlayModeChaged.Invoke((PlayMode)(direction + (int)PlayMode.Stop));
            }
        }

        /// <summary>
        /// Last time seen from the logic; starting at MinValue lets the first real time through.
        /// </summary>
        DateTime времяПлеера = DateTime.MinValue;
        private void логикаПлеера_СменаВремени(DateTime time)
        {
            // Repeated times are dropped, so subscribers get one event per distinct time.
            if (времяПлеера == time)
                return;

            времяПлеера = time;
            if (PlayTimeChaged != null)
            {
                // The event carries the slider's current Время converted to a UTC file time, not
                // the time argument itself.
                PlayTimeChaged(MiscUtils.toFileTimeUtc(панельПроигрывателя.Ползунок.Время));
            }
        }

        private void логикаПлеера_ReadyToPlay(Boolean ready)
        {
            if (ReadyToPlay != null)
            {
                ReadyToPlay(ready);
            }
        }

        #region IPlayController3 Members

        long IPlayController.PlayTime
        {
            get
            {
                // Reports the slider's Время as a UTC file time, or 0 while no panel is set.
                if (панельПроигрывателя != null)
                    return MiscUtils.toFileTimeUtc(панельПроигрывателя.Ползунок.Время);
                else
                    return 0;
            }
            set
            {
                if (панельПроигрывателя != null)
                {
                    // DateTime.FromFileTimeUtc throws ArgumentOutOfRangeException for negative or
                    // too-large values.
                    DateTime newTime = DateTime.FromFileTimeUtc(value);
                    setPlaytimeInternal(newTime);
                }
            }
        }

        delegate void setPlaytimeInternalInvoke(DateTime dateTime);
        /// <summary>
        /// Can be called from any thread: off the UI thread it queues itself with BeginInvoke and
        /// returns at once, so the new date is applied later on the panel's thread.
        /// </summary>
        internal void setPlaytimeInternal(DateTime dateTime)
        {
            if (панельПроигрывателя.InvokeRequired)
            {
                панельПроигрывателя.BeginInvoke(new setPlaytimeInternalInvoke(setPlaytimeInternal), new Object[] { dateTime });
                return;
            }
            // Playback is stopped and ВключенМеханизмПереходаКПоследнейЗаписи cleared before
            // установитьДату, so the date is set on a stopped panel with that flag off.
            панельПроигрывателя.stop();
            главнаяФорма.ВключенМеханизмПереходаКПоследнейЗаписи = false;
            панельПроигрывателя.установитьДату(dateTime);
        }

        void IPlayController.play()
        {
            if (панельПроигрывателя == null)
                return;

            // Re-queues this same method on the UI thread and returns without waiting for it to
            // run.
            if (панельПроигрывателя.InvokeRequired)
            {
                панельПроигрывателя.BeginInvoke(new NoArgsHandler(((IPlayController)this).play));
                return;
            }

            // Clicks only when not already playing, so a repeated call leaves playback as it is.
            if (!панельПроигрывателя.IsPlaying)
                панельПроигрывателя.PerformButtonPlayClick();
        }

        void IPlayController.playBack()
        {
            if (панельПроигрывателя == null)
                return;

            if (панельПроигрывателя.InvokeRequired)
            {
                панельПроигрывателя.BeginInvoke(new NoArgsHandler(((IPlayController)this).playBack));
                return;
            }

            // Same guard as play, using IsPlayingBack, so a repeated call does not click again.
            if (!панельПроигрывателя.IsPlayingBack)
                панельПроигрывателя.PerformButtonPlayBackClick();
        }

        void IPlayController.stop()
        {
            if (панельПроигрывателя == null)
                return;

            if (панельПроигрывателя.InvokeRequired)
            {
                панельПроигрывателя.BeginInvoke(new NoArgsHandler(((IPlayController)this).stop));
                return;
            }

            панельПроигрывателя.stop();
        }

        public event PlayerStoppedHandler PlayerStopped;


        delegate long обходДнейКалендаряInvoke(Boolean поискНачала);
        /// <summary>
        /// Returns the earliest day in the calendar's ПравильныеДни when поискНачала is true, else
        /// the latest, as a UTC file time. No panel, a null list or an empty list gives 0.
        /// </summary>
        long обходДнейКалендаря(Boolean поискНачала)
        {
            if (панельПроигрывателя == null)
                return 0;

            // Uses the blocking Invoke rather than BeginInvoke because the caller needs the
            // result; the re-entered call returns it boxed as an object.
            if (панельПроигрывателя.InvokeRequired)
                return (long)панельПроигрывателя.Invoke(new обходДнейКалендаряInvoke(обходДнейКалендаря), new Object[]{поискНачала});

            DateTime[] правильныеДни = панельПроигрывателя.Календарь.ПравильныеДни;
            if (правильныеДни == null || правильныеДни.Length == 0)
                return 0;

            // Seeds with the opposite extreme so the first day always replaces it. Example: for
            // days on the 3rd, 1st and 5th, true keeps the 1st and false keeps the 5th.
            DateTime крайнийДень = поискНачала ? DateTime.MaxValue : DateTime.MinValue;

            foreach (DateTime день in правильныеДни)
            {
                if (поискНачала)
                {
                    if (день < крайнийДень) крайнийДень = день;
                }
                else
                {
                    if (день > крайнийДень) крайнийДень = день;
                }
            }

            // .Date drops any time of day, so the result is midnight of the chosen day.
            return MiscUtils.toFileTimeUtc(крайнийДень.Date);
        }

        long IPlayController.BeginTime
        {
            get
            {
                if (панельПроигрывателя == null)
                    return 0;

                // Adds the slider's НачалоЗаписей offset to midnight of the slider's current day.
                // Any exception while reading the slider yields 0, the same value as when no panel
                // is set.
                try
                {
                    DateTime date = панельПроигрывателя.Ползунок.Время;
                    return MiscUtils.toFileTimeUtc(date.Date.Add(панельПроигрывателя.Ползунок.НачалоЗаписей));
                }
                catch
                {
                    return 0;
                }
            }
        }

        long IPlayController.EndTime
        {
            get
            {
                if (панельПроигрывателя == null)
                    return 0;

                // Same as BeginTime, but with КонецЗаписей as the offset.
                try
                {
                    DateTime date = панельПроигрывателя.Ползунок.Время;
                    return MiscUtils.toFileTimeUtc(date.Date.Add(панельПроигрывателя.Ползунок.КонецЗаписей));
                }
                catch
                {
                    return 0;
                }
            }
        }

        long IPlayController.BeginDate
        {
            get { return обходДнейКалендаря(true); }
        }

        long IPlayController.EndDate
        {
            get { return обходДнейКалендаря(false); }
        }

        /// <summary>
        /// Relays the panel's StopForActiveX as the parameterless PlayerStopped event.
        /// </summary>
        void панельПроигрывателя_StopForActiveX(object sender, EventArgs e)
        {
            if (PlayerStopped != null)
            {
                PlayerStopped();
            }
        }

        #endregion

        #region IPlayController2 Members

        /// <summary>
        /// These IPlayController2 members forward to the IPlayController implementations, so
        /// behaviour changes belong there.
        /// </summary>
        long IPlayController2.PlayTime
        {
            get
            {
                return ((IPlayController)this).PlayTime;
            }
            set
            {
                ((IPlayController)this).PlayTime = value;
            }
        }

        void IPlayController2.play()
        {
            ((IPlayController)this).play();
        }

        void IPlayController2.playBack()
        {
            ((IPlayController)this).playBack();
        }

        void IPlayController2.stop()
        {
            ((IPlayController)this).stop();
        }

        long IPlayController2.BeginTime
        {
            get { return ((IPlayController)this).BeginTime; }
        }

        long IPlayController2.EndTime
        {
            get { return ((IPlayController)this).EndTime; }
        }

        long IPlayController2.BeginDate
        {
            get { return ((IPlayController)this).BeginDate; }
        }

        long IPlayController2.EndDate
        {
            get { return ((IPlayController)this).EndDate; }
        }

        public event PlayModeChagedHandler PlayModeChaged;

        public event PlayTimeChagedHandler PlayTimeChaged;

        public event DaysListRecievedHandler DaysListRecieved;

        public event DayRecordsListRecievedHandler DayRecordsListRecieved;

        public event ReadyToPlayHandler ReadyToPlay;

        /// <summary>
        /// One-shot receiver: it subscribes to the server player's OnDaysListCallback event, sends
        /// the request, and unsubscribes itself when the reply arrives. While it is subscribed, the
        /// event's delegate keeps the instance reachable, so the caller need not hold a reference.
        /// </summary>
        private class ПолучательDaysList
        {
            private Сервер сервер;
            private PlayController playController;

            public ПолучательDaysList(PlayController playController, Сервер сервер)
            {
                this.playController = playController;
                this.сервер = сервер;
            }

            /// <summary>
            /// Subscribing before GetDaysList means a reply raised during or right after the
            /// request still reaches this handler.
            /// </summary>
            public void GetDaysList()
            {
                ((IСерверПлеера)сервер.Плеер).ПолучениеСпискаДнейСЗаписями += new OnDaysListCallback(новыйСписокДнейСЗаписями);
                ((IPlayer)сервер.Плеер).GetDaysList();
            }

            /// <summary>
            /// Detaches first so this receiver handles a single reply, then hands the player to
            /// OnDaysListInvoke.
            /// </summary>
            void новыйСписокДнейСЗаписями(IPlayer player)
            {
                ((IСерверПлеера)сервер.Плеер).ПолучениеСпискаДнейСЗаписями -= new OnDaysListCallback(новыйСписокДнейСЗаписями);
                playController.OnDaysListInvoke(player);
            }
        }

        /// <summary>
        /// Same one-shot pattern as ПолучательDaysList, for one day's record list identified by a
        /// day index.
        /// </summary>
        private class ПолучательDayList
        {
            private Сервер сервер;
            private PlayController playController;

            public ПолучательDayList(PlayController playController, Сервер сервер)
            {
                this.playController = playController;
                this.сервер = сервер;
            }

            public void GetDayList(int dayIndex)
            {
                ((IСерверПлеера)сервер.Плеер).ПолучениеСпискаЗаписейДня += new OnDayListCallback(ПолучениеСпискаЗаписейДня);
                ((IPlayer)сервер.Плеер).GetDayList(dayIndex);
            }

            void ПолучениеСпискаЗаписейДня(IPlayer player)
            {
                ((IСерверПлеера)сервер.Плеер).ПолучениеСпискаЗаписейДня -= new OnDayListCallback(ПолучениеСпискаЗаписейДня);
                playController.OnDayListInvoke(player);
            }
        }


        ErrorCodes IPlayController2.GetDaysList(HOST host)
        {
            // The host is looked up as a string with СостоянияСерверов.Неактивен. When that lookup
            // fails, a second lookup with Конец decides between ServerDisconnect (found) and
            // InvalidHost (not found).
            Сервер server = (Сервер)главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Неактивен);
            if (server == null)
            {
                if (главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Конец) != null)
                    return Domination.ErrorCodes.ServerDisconnect;
                else
                    return Domination.ErrorCodes.InvalidHost;
            }

            // A server whose player is not created gets InvalidCommand before any request is sent.
            if (!server.ПлеерСоздан)
                return Domination.ErrorCodes.InvalidCommand;

            // Success only means the request was sent; the list arrives later through
            // DaysListRecieved, raised from the server player's callback.
            new ПолучательDaysList(this, server).GetDaysList();
            return Domination.ErrorCodes.Success;
        }

        ErrorCodes IPlayController2.GetDayRecordsList(HOST host, long day)
        {
            Сервер server = (Сервер)главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Неактивен);
            if (server == null)
            {
                if (главнаяФорма.ДиспетчерСерверов.найти(host.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Конец) != null)
                    return Domination.ErrorCodes.ServerDisconnect;
                else
                    return Domination.ErrorCodes.InvalidHost;
            }

            if (!server.ПлеерСоздан)
                return Domination.ErrorCodes.InvalidCommand;

            // day is a UTC file time; it is turned into a DateTime and then into the day index
            // that GetDayList takes.
            int dayIndex = ВидеоКлиент.utils.Convertors.ВремяConverter.date2dayIndex(DateTime.FromFileTimeUtc(day));
            new ПолучательDayList(this, server).GetDayList(dayIndex);

            return Domination.ErrorCodes.Success;
        }

        void OnDaysListInvoke(IPlayer player)
        {
            // With no subscriber, the copy is skipped entirely.
            if (DaysListRecieved == null)
                return;

            long[] days = null;

            StorageItemRecordCollection orgDays = player.DaysList;
            // Count and the enumeration are read under the same read lock, so the array length
            // matches the items copied as long as writers take that lock too.
            using (ReadLock day_lock = ReadLock.Lock(orgDays.Lock))
            {
                Int32 idx = 0;
                days = new long[orgDays.Count];
                foreach (StorageItemRecord day in orgDays)
                {
                    // Each record's Index is a day index, converted to a date and then to a UTC
                    // file time.
                    days[idx++] = MiscUtils.toFileTimeUtc(ВидеоКлиент.utils.Convertors.ВремяConverter.dayIndex2Date(day.Index));
                }
            }

            // The host is built from player.Host so subscribers know which server answered.
            HOST host = new HOST(player.Host);
            DaysListRecieved(host, days);
        }

        void OnDayListInvoke(IPlayer player)
        {
            if (DayRecordsListRecieved == null)
                return;

            long[] records = null;

            StorageItemRecordCollection orgDay = player.DayList;
            using (ReadLock day_lock = ReadLock.Lock(orgDay.Lock))
            {
                Int32 idx = 0;
                records = new long[orgDay.Count];
                foreach (StorageItemRecord dayrecord in orgDay)
                {
                    // Same copy as OnDaysListInvoke, but each Index is a time index converted with
                    // timeIndex2time.
                    records[idx++] = MiscUtils.toFileTimeUtc(ВидеоКлиент.utils.Convertors.ВремяConverter.timeIndex2time(dayrecord.Index));
                }
            }

            HOST host = new HOST(player.Host);
            DayRecordsListRecieved(host, records);
        }

        #endregion

        /// <summary>
        /// These public members repeat the interface members for callers using the class type, and
        /// they forward to the IPlayController or IPlayController2 implementations.
        /// </summary>
        public long PlayTime
        {
            get
            {
                return ((IPlayController)this).PlayTime;
            }
            set
            {
                ((IPlayController)this).PlayTime = value;
            }
        }

        public void play()
        {
            ((IPlayController)this).play();
        }

        public void playBack()
        {
            ((IPlayController)this).playBack();
        }

        public void stop()
        {
            ((IPlayController)this).stop();
        }

        public long BeginTime
        {
            get { return ((IPlayController)this).BeginTime; }
        }

        public long EndTime
        {
            get { return ((IPlayController)this).EndTime; }
        }

        public long BeginDate
        {
            get { return ((IPlayController)this).BeginDate; }
        }

        public long EndDate
        {
            get { return ((IPlayController)this).EndDate; }
        }

        public ErrorCodes GetDaysList(HOST host)
        {
            return ((IPlayController2)this).GetDaysList(host);
        }

        public ErrorCodes GetDayRecordsList(HOST host, long day)
        {
            return ((IPlayController2)this).GetDayRecordsList(host, day);
        }

        /// <summary>
        /// The skip and single-step members below act only when a panel is set, and they call the
        /// panel directly on the caller's thread.
        /// </summary>
        public void setSkipFrame(Int32 skipFrames)
        {
            if (панельПроигрывателя != null)
                панельПроигрывателя.setSkipFrame(skipFrames);
        }

        public void setSkipTime(Int32 skipTime)
        {
            if (панельПроигрывателя != null)
                панельПроигрывателя.setSkipSec(skipTime);
        }

        public void playFrameForward()
        {
            if (панельПроигрывателя != null)
                панельПроигрывателя.PerformButtonFrameForwardClick();
        }

        public void playFrameBackward()
        {
            if (панельПроигрывателя != null)
                панельПроигрывателя.PerformButtonFrameBackClick();
        }

        public void playTimeForward()
        {
            if (панельПроигрывателя != null)
                панельПроигрывателя.PerformButtonSecForwardClick();
        }

        public void playTimeBackward()
        {
            if (панельПроигрывателя != null)
                панельПроигрывателя.PerformButtonSecBackClick();
        }

        public Int32 PlaySpeed
        {
            // Reads 1 and ignores writes while no panel is set.
            get { return панельПроигрывателя != null ? панельПроигрывателя.СкоростьПроигрывателя : 1; }
            set { if (панельПроигрывателя != null) панельПроигрывателя.СкоростьПроигрывателя = value; }
        }
    }
}
