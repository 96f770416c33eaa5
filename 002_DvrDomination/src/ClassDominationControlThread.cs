/*
 * Runs a background thread with its own Win32 message loop, and the Domination control form lives
 * on that thread. A one-second thread timer keeps messages arriving, and about every three seconds
 * the loop raises TimerTick on this thread, so work done by its subscribers, such as calling
 * Start, happens here. Start builds the form and re-raises the control's server, alarm, day-list
 * and play-mode events through this class's own events. When the loop ends, Stop removes those
 * subscriptions and disposes the form on the same thread. Dispose sets a flag that ends the loop
 * and waits for the thread.
 */
using System;
using System.Linq;
using System.Threading;
using BObjLib;
using BDvrLib;
using BObjCnfg;
using BDvrCnfg;
using BDeviceLib;
using Domination;

namespace DvrDomination
    {
    /// <summary>
    /// Owns a dedicated thread that runs a Win32 message loop; the control form and its event
    /// subscriptions are created by Start, which the DVR list calls from this thread's TimerTick,
    /// and torn down by Stop on this thread when the loop ends.
    /// </summary>
    public class ClassDominationControlThread
        {
        /// <summary>
        /// Win32 message id of a timer expiry; the loop uses it to pick the one-second ticks out
        /// from other messages before raising TimerTick.
        /// </summary>
        private const uint WM_TIMER = 0x0113;

        //члены
        ClassDvrList classDvrList = null;
        IDvrDominationGui gui = null;
        /// <summary>
        /// Created by Start and cleared by Stop; null whenever no control is up, which the
        /// DominationControl property and Start's early return rely on.
        /// </summary>
        FormDominationControl formDominationControl = null;
        private Thread thread = null;
        /// <summary>
        /// Set by Dispose from another thread and read by the loop only after GetMessage returns,
        /// so the loop sees it at the next message, at the latest the next one-second timer
        /// message.
        /// </summary>
        private bool threadTerminate = false;

        //Управление сервером
        public ClassDominationControlThread(ClassDvrList ClassDvrList, IDvrDominationGui Gui)
            {
            classDvrList = ClassDvrList;
            gui = Gui;
            // The thread and its timer run from construction on, but the form does not exist until
            // Start is called.
            thread = new Thread(ThreadStart); thread.SetApartmentState(ApartmentState.MTA); thread.Start();
            }

        /// <summary>
        /// Sets the stop flag, then waits up to 10 seconds for the loop to exit and run Stop before
        /// aborting the thread.
        /// </summary>
        public void Dispose()
            {
            threadTerminate = true;
            if (thread != null && thread.ThreadState == ThreadState.Running)
                {
                if (!thread.Join(10000))
                    thread.Abort();
                thread = null;
                }
            }

        //События
        public event ServerStateChangedHandler ServerStateChanged;
        public event CamAlarmHandler CamAlarm;
        public event DaysListRecievedHandler DaysListRecieved;
        public event PlayModeChagedHandler PlayModeChaged;

        //Свойства
        public FormDominationControl FormDominationControl
            {
            get { return formDominationControl; }
            }

        /// <summary>
        /// Null until Start has built the form and again after Stop, so every use here checks it
        /// first.
        /// </summary>
        public DominationControl DominationControl
            {
            get
                {
                if (formDominationControl == null)
                    return null;
                return formDominationControl.DominationControl;
                }
            }

        public delegate void TimerTickHandler();

        /// <summary>
        /// Raised on the message-loop thread, at most once per 3000 ms of message time.
        /// </summary>
        public event TimerTickHandler TimerTick;

        //Реализация
        private void ThreadStart()
            {
            try
                {
                // Thread timer with no window: its WM_TIMER messages arrive in this thread's queue
                // every 1000 ms. lastTickTime starts at 0, so the first timer message stamped 3000
                // ms or later raises TimerTick.
                ClassBObjWin32.SetTimer(IntPtr.Zero, 2, 1000, null); uint lastTickTime = 0;
                ClassBObjWin32.MSG msg = new ClassBObjWin32.MSG();
                // GetMessage returns 0 on WM_QUIT; the flag is checked only after a message
                // arrives, so a pending Dispose ends the loop at the next message.
                while (ClassBObjWin32.GetMessage(ref msg, IntPtr.Zero, 0, 0) != 0 && !threadTerminate)
                    {
                    // The per-message try keeps one failing tick or handler from ending the loop;
                    // the error is logged and the loop goes on.
                    try
                        {
                        ClassBObjWin32.TranslateMessage(ref msg);
                        // With timer messages at 5000, 6000, 7000 and 8000 ms, TimerTick fires at
                        // 5000, skips 6000 and 7000, and fires again at 8000.
                        if (msg.time - lastTickTime >= 3000 && msg.message == WM_TIMER && TimerTick != null)
                            {
                            TimerTick();
                            lastTickTime = msg.time;
                            }
                        // Dispatch delivers window messages, including those of the form created
                        // on this thread.
                        ClassBObjWin32.DispatchMessage(ref msg);
                        }
                    catch (Exception Err)
                        {
                        DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                        }
                    }
                ClassBObjWin32.KillTimer(IntPtr.Zero, 2);
                // Stop runs here, on the thread that created the form, after the timer is killed.
                Stop();
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        public void Start()
            {
            try
                {
                // A second call while the form exists returns at once, so repeated ticks neither
                // stack forms nor duplicate subscriptions.
                if (formDominationControl != null)
                    return;
                formDominationControl = new FormDominationControl(classDvrList);
                // The property reads through the new form; if it exposes no control, only the GUI
                // init below runs.
                if (DominationControl != null)
                    {
                    DominationControl.ServerStateChanged += new ServerStateChangedHandler(DominationControl_ServerStateChanged);
                    (DominationControl.MiscUtils as IMiscUtils2).CamAlarm += new CamAlarmHandler(DominationControl_CamAlarm);
                    (DominationControl.PlayController as IPlayController4).DaysListRecieved += new DaysListRecievedHandler(DominationControl_DaysListRecieved);
                    (DominationControl.PlayController as IPlayController4).PlayModeChaged += new PlayModeChagedHandler(DominationControl_PlayModeChaged);
                    }
                gui.Init(formDominationControl);
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        private void Stop()
            {
            try
                {
                if (DominationControl != null)
                    {
                    // Removing with fresh delegates works because delegate equality compares
                    // target and method, matching those added in Start.
                    DominationControl.ServerStateChanged -= new ServerStateChangedHandler(DominationControl_ServerStateChanged);
                    (DominationControl.MiscUtils as IMiscUtils2).CamAlarm -= new CamAlarmHandler(DominationControl_CamAlarm);
                    (DominationControl.PlayController as IPlayController4).DaysListRecieved -= new DaysListRecievedHandler(DominationControl_DaysListRecieved);
                    (DominationControl.PlayController as IPlayController4).PlayModeChaged -= new PlayModeChagedHandler(DominationControl_PlayModeChaged);
                    }

                if (formDominationControl != null)
                    {
                    // Nulling the form lets a later Start build a new one.
                    formDominationControl.Dispose(); formDominationControl = null;
                    }
                }
            catch (Exception Err)
                {
                DominationEventLog.WriteEntry(Err.Message + "\r\n" + Err.StackTrace + "\r\n" + Err.InnerException, System.Diagnostics.EventLogEntryType.Error);
                }
            }

        //Domination
        //События
        void DominationControl_PlayModeChaged(PlayMode playMode)
            {
            // Each forwarding handler passes the control's arguments through unchanged and does
            // nothing when this class has no subscriber.
            if (PlayModeChaged != null)
                PlayModeChaged(playMode);
            }
        void DominationControl_DaysListRecieved(HOST host, long[] daysList)
            {
            if (DaysListRecieved != null)
                DaysListRecieved(host, daysList);
            }

        void DominationControl_CamAlarm(HOST camHost, int camIndex, CameraEvent camEvent)
            {
            if (CamAlarm != null)
                CamAlarm(camHost, camIndex, camEvent);
            }

        void DominationControl_ServerStateChanged(ServerState server, ServerAction action)
            {
            if (this.ServerStateChanged != null)
                this.ServerStateChanged(server, action);
            }
        }
    }
