// Stand-in for BObjCnfg, the managed base library of the security system's object framework (host program,
// can't be had here): base object class, aggregation, queues, a Win32 message loop without user32, property pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BObjLib;

namespace BObjCnfg
{
    /// <summary>What the host asks an object's configuration: default name, child classes, property pages.</summary>
    [Guid("5A1F0003-0000-4000-8000-000000000001")]
    public interface IBObjCnfgSource
    {
        Guid ObjectClass { get; }
        string DefaultName { get; }
        bool MultiSelectEnabled { get; }
        void GetCnfgInfoList(List<object> List, object Source);
        void GetCnfgInfoPropertyPageList(List<object> List, object Source);
    }

    /// <summary>Base of the framework's managed objects: name, parent, children, persistence, lifetime.</summary>
    public abstract class ClassBObj : BObj, IBObjChildren, IBObjSpec, IBObjPersistStorage, IBObjCnfgSource, IBObjConnectionPointContainer, IBObjCriticalSection
    {
        private readonly BObjClass obj;
        private readonly BObjUnknownListClass list = new BObjUnknownListClass();
        private Image image;

        protected ClassBObj()
        {
            obj = new BObjClass(this);
        }

        protected void Initialize(object Outer)
        {
            Initialize(Outer, null);
        }

        protected void Initialize(object Outer, Image Image)
        {
            image = Image;
        }

        protected IBObj Obj { get { return this; } }
        protected IBObjUnknownList List { get { return list; } }
        protected IBObjCriticalSection CriticalSection { get { return list; } }

        protected object EnumByInterfaceId(Guid Iid, bool Recursive)
        {
            return new BObjUtilsClass().EnumByInterfaceId(this, Iid, Recursive);
        }

        public string Name { get { return obj.Name; } set { obj.Name = value; } }
        public BObj Parent { get { return obj.Parent; } set { obj.Parent = value; } }
        public BObj Root { get { return obj.Root; } }
        IBObjUnknownList IBObjChildren.Children { get { return list; } }

        protected virtual Guid ObjGetClass() { return GetType().GUID; }
        protected virtual void ObjInit() { }
        protected virtual void ObjBeforeDone() { }
        protected virtual void ObjDone() { }
        protected virtual string ObjGetCnfgInfoDefaultName() { return GetType().Name; }
        protected virtual bool ObjGetCnfgInfoMultiSelectEnabled() { return false; }
        protected virtual void ObjGetCnfgInfoList(List<object> List, object Source) { }
        protected virtual void ObjGetCnfgInfoPropertyPageList(List<object> List, object Source) { }

        protected virtual void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            Name = pStorage.ReadStr("Name", Name);
        }

        protected virtual void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            pStorage.WriteStr("Name", Name);
        }

        /// <summary>IBObjCnfg of a module object (when its class declares the interface).</summary>
        public BDvrCnfg.ClassBObjCnfgImageList GetImageList() { return new BDvrCnfg.ClassBObjCnfgImageList(); }
        public IBObjCnfgMessageInfoList GetMessageInfoList() { return new BDvrCnfg.ClassBObjCnfgMessageInfoList(); }

        public ClassBObjCnfgListInfo[] GetListInfo(object Source)
        {
            List<object> list = new List<object>();
            ObjGetCnfgInfoList(list, Source);
            return list.OfType<ClassBObjCnfgListInfo>().ToArray();
        }

        public IBObjCnfgPropertyPageList GetPropertyPageList(object Source)
        {
            List<object> list = new List<object>();
            ObjGetCnfgInfoPropertyPageList(list, Source);
            return new PropertyPageList(list);
        }

        private class PropertyPageList : IBObjCnfgPropertyPageList
        {
            private readonly List<object> list;
            public PropertyPageList(List<object> List) { list = List; }
            public int Count { get { return list.Count; } }
            public IBObjCnfgPropertyPage get_Items(int Index) { return list[Index] as IBObjCnfgPropertyPage; }
        }

        void IBObjCriticalSection.Enter() { list.Enter(); }
        void IBObjCriticalSection.Leave() { list.Leave(); }
        bool IBObjCriticalSection.TryEnter() { return list.TryEnter(); }

        int IBObjConnectionPointContainer.Advise(Guid Iid, object Sink) { return BObjEvents.Advise(this, Iid, Sink); }
        void IBObjConnectionPointContainer.Unadvise(Guid Iid, int Cookie) { BObjEvents.Unadvise(this, Iid, Cookie); }

        void IBObjSpec.Init(object vData) { ObjInit(); }
        void IBObjSpec.BeforeDone() { ObjBeforeDone(); }
        void IBObjSpec.Done() { ObjDone(); Parent = null; }
        void IBObjPersistStorage.Load(BObjStorage pStorage, bool Init, bool Recursive) { ObjLoad(pStorage, Init, Recursive); }
        void IBObjPersistStorage.Save(BObjStorage pStorage, bool Recursive) { ObjSave(pStorage, Recursive); }
        Guid IBObjCnfgSource.ObjectClass { get { return ObjGetClass(); } }
        string IBObjCnfgSource.DefaultName { get { return ObjGetCnfgInfoDefaultName(); } }
        bool IBObjCnfgSource.MultiSelectEnabled { get { return ObjGetCnfgInfoMultiSelectEnabled(); } }
        void IBObjCnfgSource.GetCnfgInfoList(List<object> List, object Source) { ObjGetCnfgInfoList(List, Source); }
        void IBObjCnfgSource.GetCnfgInfoPropertyPageList(List<object> List, object Source) { ObjGetCnfgInfoPropertyPageList(List, Source); }
    }

    /// <summary>Creates the framework object of class ClassId (aggregated into Outer) and holds it.</summary>
    public class ClassBObjAggregate<T> : IDisposable where T : class
    {
        public ClassBObjAggregate(Guid ClassId, object Outer)
        {
            Type type = typeof(ClassBObjAggregate<>).Assembly.GetTypes().First(t => t.IsClass && t.GUID == ClassId);
            Value = (type.GetConstructor(new[] { typeof(object) }) != null ?
                Activator.CreateInstance(type, Outer) : Activator.CreateInstance(type)) as T;
        }

        public T Value { get; private set; }

        public void Dispose()
        {
            Value = null;
        }
    }

    /// <summary>A child class an object may hold: caption, class id, image index, whether several may be added.</summary>
    public class ClassBObjCnfgListInfo
    {
        public ClassBObjCnfgListInfo(string Name, Guid ClassId, int Image, bool Multiple)
        {
            this.Name = Name;
            this.ClassId = ClassId;
            this.Image = Image;
            this.Multiple = Multiple;
        }

        public string Name { get; private set; }
        public Guid ClassId { get; private set; }
        public int Image { get; private set; }
        public bool Multiple { get; private set; }
    }

    /// <summary>The child classes offered for a source object (filled by Init).</summary>
    public class ClassBObjCnfgList
    {
        public List<object> List = new List<object>();

        public virtual void Init(object Source)
        {
            List.Clear();
        }
    }

    /// <summary>One job of a ClassBObjQueue; Source is the object it concerns.</summary>
    public abstract class ClassBObjQueueData
    {
        protected ClassBObjQueueData(object Source, Guid Action)
        {
            this.Source = Source;
            this.Action = Action;
        }

        public object Source { get; private set; }
        /// <summary>What the job does (open, close...); jobs of one source are told apart by it.</summary>
        public Guid Action { get; private set; }

        public abstract void Execute();
    }

    /// <summary>Runs pushed jobs one after another on its own worker thread.</summary>
    public class ClassBObjQueue : IDisposable
    {
        /// <summary>Jobs waiting, first to run first.</summary>
        protected readonly List<ClassBObjQueueData> List = new List<ClassBObjQueueData>();
        private readonly object queue = new object();
        private readonly Thread thread;
        private bool terminate;

        public ClassBObjQueue(int Data)
        {
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        /// <summary>Called under the queue's lock when a job is pushed: true queues it (the default); an override
        /// may instead change List itself and return false.</summary>
        protected virtual bool Check(ClassBObjQueueData QueueData)
        {
            return true;
        }

        public void Push(ClassBObjQueueData QueueData)
        {
            lock (queue)
            {
                if (Check(QueueData))
                    List.Add(QueueData);
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                ClassBObjQueueData data;
                lock (queue)
                {
                    while (List.Count == 0 && !terminate)
                        Monitor.Wait(queue);
                    if (terminate)
                        return;
                    data = List[0];
                    List.RemoveAt(0);
                }
                try
                {
                    data.Execute();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            lock (queue)
            {
                terminate = true;
                Monitor.Pulse(queue);
            }
            thread.Join(5000);
        }
    }

    /// <summary>The framework's Win32 helpers. Thread timers and the message loop are managed here (no user32):
    /// GetMessage dispatches the thread's Windows Forms messages until its next timer is due and returns its WM_TIMER.</summary>
    public static class ClassBObjWin32
    {
        public const uint WM_TIMER = 0x0113;
        public const uint WM_QUIT = 0x0012;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int x; public int y; }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public POINT pt;
        }

        public delegate void TimerProc(IntPtr hWnd, uint uMsg, IntPtr nIDEvent, uint dwTime);

        private class ThreadTimer { public int Id; public int Interval; public int Due; }

        [ThreadStatic] private static List<ThreadTimer> timers;
        [ThreadStatic] private static bool quit;

        public static int SetTimer(IntPtr hWnd, int nIDEvent, int uElapse, TimerProc lpTimerFunc)
        {
            if (timers == null)
                timers = new List<ThreadTimer>();
            timers.RemoveAll(t => t.Id == nIDEvent);
            timers.Add(new ThreadTimer { Id = nIDEvent, Interval = uElapse, Due = Environment.TickCount + uElapse });
            return nIDEvent;
        }

        public static bool KillTimer(IntPtr hWnd, int uIDEvent)
        {
            return timers != null && timers.RemoveAll(t => t.Id == uIDEvent) > 0;
        }

        public static void PostQuitMessage(int nExitCode)
        {
            quit = true;
        }

        /// <summary>0 on quit; otherwise waits for the next due timer of this thread and returns 1.</summary>
        public static int GetMessage(ref MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
        {
            while (!quit)
            {
                ThreadTimer next = timers == null ? null : timers.OrderBy(t => t.Due - Environment.TickCount).FirstOrDefault();
                if (next == null)
                {
                    Thread.Sleep(100);
                    continue;
                }
                // Windows Forms messages of this thread are dispatched while waiting, as the real loop does.
                int wait;
                while ((wait = next.Due - Environment.TickCount) > 0 && !quit)
                {
                    Application.DoEvents();
                    Thread.Sleep(Math.Min(wait, 10));
                }
                next.Due = Environment.TickCount + next.Interval;
                lpMsg = new MSG { message = WM_TIMER, wParam = (IntPtr)next.Id, time = (uint)Environment.TickCount };
                return 1;
            }
            quit = false;
            lpMsg = new MSG { message = WM_QUIT };
            return 0;
        }

        public const int HWND_TOPMOST = -1;
        public const int HWND_NOTOPMOST = -2;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const int SW_HIDE = 0;
        public const uint WM_SYSCOMMAND = 0x0112;
        public const int SC_RESTORE = 0xF120;

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }

        /// <summary>Window calls on other programs' windows: not carried out without user32.</summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam) { return IntPtr.Zero; }
        public static IntPtr GetForegroundWindow() { return IntPtr.Zero; }
        public static uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId) { return 0; }
        public static uint GetCurrentThreadId() { return (uint)Thread.CurrentThread.ManagedThreadId; }
        public static bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach) { return false; }
        public static bool BringWindowToTop(IntPtr hWnd) { return false; }
        public static bool ShowWindow(IntPtr hWnd, int nCmdShow) { return false; }
        public static bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl) { return false; }
        public static bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl) { return false; }

        public static bool TranslateMessage(ref MSG lpMsg) { return false; }
        public static IntPtr DispatchMessage(ref MSG lpMsg) { return IntPtr.Zero; }

        /// <summary>Only the topmost request is carried out (on a form of this process).</summary>
        public static bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form != null && hWndInsertAfter == -1 && !form.TopMost)
                form.TopMost = true;
            return form != null;
        }
    }

    [Guid("5A1F0003-0000-4000-8000-000000000002")]
    public interface IBObjCnfgPropertyPageAcselerator { }

    /// <summary>Property page: the host calls Init with the selected objects, then DoUpdate on changes.</summary>
    public class FormBObjPP : Form, IBObjCnfgPropertyPage
    {
        public FormBObjPP()
        {
            TopLevel = false;
        }

        public IBObjUnknownList UnknownList { get; private set; }

        /// <summary>The first selected object.</summary>
        public IBObj Obj
        {
            get { return (UnknownList != null && UnknownList.Count > 0) ? UnknownList[0] as IBObj : null; }
        }

        /// <summary>Set when the page changed an object; the host saves and clears it.</summary>
        public bool Changed { get; set; }

        /// <summary>Whether the host calls DoUpdate periodically (for pages showing live state).</summary>
        public bool UpdateEnabled { get; set; }

        public void Init(IBObjUnknownList Objects)
        {
            UnknownList = Objects;
            DoInit();
            DoUpdate();
        }

        public virtual void DoInit() { }
        public virtual void DoUpdate() { }
        public virtual void DoDone() { }
    }
}
