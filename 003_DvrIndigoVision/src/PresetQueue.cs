/*
 * Throttles PTZ preset calls for one camera. With a Delay of 0, Enqueue calls the camera at once.
 * Otherwise presets are added to a bounded queue that drops the oldest entry when full. A single
 * worker thread then calls them one at a time, waiting the delay between calls. The worker ends
 * when the queue runs dry, and the next Enqueue starts a new one. Done signals the shared event to
 * end a waiting worker early.
 */
using System.Collections.Generic;
using System.Threading;

namespace DvrIndigoVision
{
    class PresetQueue
    {
        #region Data

        private ClassCamera camera;
        private Queue<int> queue;
        private int delay;
        private Thread thread;
        /// <summary>
        /// A manual-reset event that is never reset, so once Done sets it, every later wait returns
        /// at once.
        /// </summary>
        public EventWaitHandle eventWaitHandle;
        /// <summary>
        /// The default of 10 means the 11th queued preset pushes out the first.
        /// </summary>
        private int size = 10;

        #endregion

        #region Methods

        public PresetQueue(ClassCamera Camera)
        {
            this.camera = Camera;
        }

        /// <summary>
        /// Waits up to about 10 seconds, 100 polls of 100 ms, for the worker to end before aborting
        /// it, then drops every reference.
        /// </summary>
        public void Done()
        {
            if (eventWaitHandle != null)
            {
                eventWaitHandle.Set();
            }
            // The worker clears the field as it ends, so it is read once.
            Thread worker = thread;
            if (worker != null)
            {
                int i = 0;
                for (; i < 100; i++)
                {
                    if (!worker.IsAlive)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                if (i >= 100)
                {
                    worker.Abort();
                }
            }

            camera = null;
            queue = null;
            thread = null;
            eventWaitHandle = null;
        }

        /// <summary>
        /// Delay is an index into the seconds table in ThreadProc, so valid values are 0 to 10.
        /// </summary>
        public int Delay
        {
            get
            {
                return delay;
            }
            set
            {
                delay = value;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// The queue and the event are created lazily under the lock. A full queue loses its oldest
        /// preset before the new one is added.
        /// </summary>
        public void Enqueue(int PresetNumber)
        {
            if (delay == 0)
            {
                camera.PresetCall(PresetNumber);
            }
            else
            {
                lock (this)
                {
                    if (queue == null)
                    {
                        queue = new Queue<int>();
                    }
                    else if (queue.Count >= size)
                    {
                        queue.Dequeue();
                    }
                    queue.Enqueue(PresetNumber);
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
                    }
                    if (thread == null)
                    {
                        // One worker per queue; the worker sets thread back to null, under this
                        // lock, when it finds the queue dry, so the next Enqueue starts a new one.
                        thread = new Thread(ThreadProc);
                        thread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// An empty queue returns -1 and clears thread inside the same lock, so an Enqueue racing
        /// with this sees either the new item taken or a null thread and starts a new worker.
        /// </summary>
        private int Dequeue()
        {
            lock (this)
            {
                int n = -1;
                if (queue.Count > 0)
                {
                    n = queue.Dequeue();
                }
                else
                {
                    thread = null;
                }
                return n;
            }
        }

        /// <summary>
        /// Each pass calls one preset, then waits for the delay. The loop ends when the queue is
        /// empty or the event is set.
        /// </summary>
        private void ThreadProc(object obj)
        {
            while (true)
            {
                int PresetNumber = Dequeue();

                if (PresetNumber >= 0)
                {
                    camera.PresetCall(PresetNumber);
                }

                // Maps Delay to seconds; for example, Delay 6 gives secList[6] = 10, so the wait
                // is 10000 ms.
                int[] secList = {0, 1, 2, 3, 4, 5, 10, 15, 20, 25, 30};
                if ((PresetNumber < 0) ||
                    eventWaitHandle.WaitOne(secList[delay] * 1000))
                {
                    break;
                }
            }

            lock (this)
            {
                // Clears the field only if no newer worker has replaced this one.
                if (thread == Thread.CurrentThread)
                {
                    thread = null;
                }
            }
        }

        #endregion
    }
}
