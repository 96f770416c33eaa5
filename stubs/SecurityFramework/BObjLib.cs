// Stand-in for BObjLib, the COM type library of the security system's object framework (host program, can't
// be had here): object tree, lists, storage, messages and utilities, as plain managed classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace BObjLib
{
    [Guid("5A1F0001-0000-4000-8000-000000000001")]
    public interface IBObj
    {
        string Name { get; set; }
        /// <summary>Setting the parent also moves the object into the new parent's child list.</summary>
        BObj Parent { get; set; }
        BObj Root { get; }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000002")]
    public interface BObj : IBObj { }

    /// <summary>An object holding children (the list a parent enumerates).</summary>
    [Guid("5A1F0001-0000-4000-8000-000000000003")]
    public interface IBObjChildren
    {
        IBObjUnknownList Children { get; }
    }

    /// <summary>A group of the tree (a DVR list is one).</summary>
    [Guid("5A1F0001-0000-4000-8000-000000000018")]
    public interface IBObjGroup { }

    [Guid("5A1F0001-0000-4000-8000-000000000004")]
    public interface IBObjCriticalSection
    {
        void Enter();
        void Leave();
        bool TryEnter();
    }

    /// <summary>One COM indexed property reached three ways: list[0], list.Items[0], list.get_Items(0).</summary>
    [Guid("5A1F0001-0000-4000-8000-000000000005")]
    public interface IBObjUnknownList
    {
        int Count { get; }
        object this[int Index] { get; set; }
        IBObjUnknownList Items { get; }
        object get_Items(int Index);
        void set_Items(int Index, object Value);
        void Add(object Value);
        void Remove(object Value);
        void Clear();
    }

    [Guid("5A1F0001-0000-4000-8000-000000000006")]
    public interface BObjUnknownList : IBObjUnknownList { }

    [Guid("5A1F0001-0000-4000-8000-000000000007")]
    public class BObjUnknownListClass : BObjUnknownList, IBObjCriticalSection
    {
        private readonly List<object> items = new List<object>();
        private readonly object sync = new object();

        public int Count { get { lock (sync) return items.Count; } }
        public object this[int Index]
        {
            get { lock (sync) return items[Index]; }
            set { lock (sync) items[Index] = value; }
        }
        public IBObjUnknownList Items { get { return this; } }
        public object get_Items(int Index) { return this[Index]; }
        public void set_Items(int Index, object Value) { this[Index] = Value; }
        public void Add(object Value) { lock (sync) items.Add(Value); }
        public void Remove(object Value) { lock (sync) items.Remove(Value); }
        public void Clear() { lock (sync) items.Clear(); }
        public void Enter() { Monitor.Enter(sync); }
        public void Leave() { Monitor.Exit(sync); }
        public bool TryEnter() { return Monitor.TryEnter(sync); }
    }

    /// <summary>Plain object of the tree; aggregated by objects that implement IBObj themselves.</summary>
    [Guid("5A1F0001-0000-4000-8000-000000000008")]
    public class BObjClass : BObj, IBObjPersistStorage
    {
        private readonly object outer;
        private BObj parent;

        public BObjClass() : this(null) { }
        public BObjClass(object Outer) { outer = Outer ?? this; }

        public string Name { get; set; }
        public BObj Parent
        {
            get { return parent; }
            set { BObjTree.Move(outer, parent, value); parent = value; }
        }
        public BObj Root { get { return BObjTree.RootOf(outer as IBObj ?? this); } }

        public void Load(BObjStorage pStorage, bool Init, bool Recursive) { Name = pStorage.ReadStr("Name", Name); }
        public void Save(BObjStorage pStorage, bool Recursive) { pStorage.WriteStr("Name", Name); }
    }

    /// <summary>Sinks advised on root objects.</summary>
    public static class BObjEvents
    {
        private static readonly List<Tuple<object, Guid, int, object>> sinks = new List<Tuple<object, Guid, int, object>>();
        private static int lastCookie;

        public static int Advise(object Root, Guid Iid, object Sink)
        {
            lock (sinks)
            {
                sinks.Add(Tuple.Create(Root, Iid, ++lastCookie, Sink));
                return lastCookie;
            }
        }

        public static void Unadvise(object Root, Guid Iid, int Cookie)
        {
            lock (sinks) sinks.RemoveAll(t => t.Item1 == Root && t.Item2 == Iid && t.Item3 == Cookie);
        }

        /// <summary>Calls every sink of type T advised on the root of Source.</summary>
        public static void Fire<T>(IBObj Source, Action<T> Call) where T : class
        {
            object root = Source == null ? null : (object)Source.Root ?? Source;
            object[] found;
            lock (sinks) found = sinks.Where(t => t.Item1 == root && t.Item2 == typeof(T).GUID).Select(t => t.Item4).ToArray();
            foreach (object sink in found)
                if (sink is T)
                    Call(sink as T);
        }
    }

    internal static class BObjTree
    {
        public static void Move(object child, BObj oldParent, BObj newParent)
        {
            if (ReferenceEquals(oldParent, newParent))
                return;
            if (oldParent is IBObjChildren)
                (oldParent as IBObjChildren).Children.Remove(child);
            if (newParent is IBObjChildren)
                (newParent as IBObjChildren).Children.Add(child);
        }

        public static BObj RootOf(IBObj obj)
        {
            BObj root = obj as BObj;
            while (root != null && root.Parent != null)
                root = root.Parent;
            return root;
        }

        public static bool Implements(object obj, Guid iid)
        {
            if (obj == null)
                return false;
            Type type = obj.GetType();
            return type.GUID == iid || type.GetInterfaces().Any(i => i.GUID == iid);
        }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000019")]
    public interface BObjStorage
    {
        void MemCreate();
        bool ReadBool(string Name, bool Default);
        int ReadInt(string Name, int Default);
        string ReadStr(string Name, string Default);
        void WriteBool(string Name, bool Value);
        void WriteInt(string Name, int Value);
        void WriteStr(string Name, string Value);
    }

    /// <summary>Settings storage of one object: typed values under string keys, kept in memory.</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000001A")]
    public class BObjStorageClass : BObjStorage
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private T Read<T>(string Name, T Default)
        {
            object value;
            return values.TryGetValue(Name, out value) && value is T ? (T)value : Default;
        }

        public void MemCreate() { values.Clear(); }
        public bool ReadBool(string Name, bool Default) { return Read(Name, Default); }
        public int ReadInt(string Name, int Default) { return Read(Name, Default); }
        public string ReadStr(string Name, string Default) { return Read(Name, Default); }
        public void WriteBool(string Name, bool Value) { values[Name] = Value; }
        public void WriteInt(string Name, int Value) { values[Name] = Value; }
        public void WriteStr(string Name, string Value) { values[Name] = Value; }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000009")]
    public interface IBObjPersistStorage
    {
        void Load(BObjStorage pStorage, bool Init, bool Recursive);
        void Save(BObjStorage pStorage, bool Recursive);
    }

    /// <summary>Lifetime calls the host makes on an object: Init after creation, BeforeDone and Done on removal.</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000000A")]
    public interface IBObjSpec
    {
        void Init(object vData);
        void BeforeDone();
        void Done();
    }

    [Guid("5A1F0001-0000-4000-8000-00000000000B")]
    public interface BObjMessage
    {
        DateTime DateTime { get; set; }
        object Data { get; set; }
        object MessageInfo { get; set; }
    }

    [Guid("5A1F0001-0000-4000-8000-00000000000C")]
    public class BObjMessageClass : BObjMessage
    {
        public DateTime DateTime { get; set; }
        public object Data { get; set; }
        public object MessageInfo { get; set; }
    }

    [Guid("5A1F0001-0000-4000-8000-00000000000D")]
    public interface IBObjMessageSpec
    {
        string Process(BObjMessage Source);
    }

    /// <summary>Receives the state messages an object fires (the host's event log).</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000000E")]
    public interface IBObjStateSink
    {
        void OnState(object Source, BObjMessage Message);
    }

    /// <summary>Configuration of a module: its tree images, messages, child classes and property pages.</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000000F")]
    public interface IBObjCnfg
    {
        BDvrCnfg.ClassBObjCnfgImageList GetImageList();
        IBObjCnfgMessageInfoList GetMessageInfoList();
        BObjCnfg.ClassBObjCnfgListInfo[] GetListInfo(object Source);
        IBObjCnfgPropertyPageList GetPropertyPageList(object Source);
    }

    [Guid("5A1F0001-0000-4000-8000-00000000001B")]
    public interface IBObjCnfgMessageInfo { }

    [Guid("5A1F0001-0000-4000-8000-000000000010")]
    public interface IBObjCnfgMessageInfoList
    {
        int Count { get; }
        IBObjCnfgMessageInfo get_Items(int Index);
        IBObjCnfgMessageInfo GetItemFor(object Source, object Data);
    }

    /// <summary>A property page as the host drives it.</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000001C")]
    public interface IBObjCnfgPropertyPage
    {
        void Init(IBObjUnknownList Objects);
        void DoUpdate();
        void DoDone();
        bool Changed { get; set; }
    }

    [Guid("5A1F0001-0000-4000-8000-00000000001D")]
    public interface IBObjCnfgPropertyPageList
    {
        int Count { get; }
        IBObjCnfgPropertyPage get_Items(int Index);
    }

    /// <summary>Events of objects: a change, a state message.</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000001E")]
    public interface _IBObj
    {
        void OnChange(BObj Source);
        void OnState(BObj Source, BObjMessage Message);
    }

    /// <summary>Events of object lists: an object added, being removed, removed.</summary>
    [Guid("5A1F0001-0000-4000-8000-00000000001F")]
    public interface _IBObjList
    {
        void OnAdded(BObj Source);
        void OnRemoving(BObj Source);
        void OnRemoved(BObj Source);
    }

    /// <summary>Event subscription on the root object: Advise returns a cookie (from 1) for Unadvise.</summary>
    [Guid("5A1F0001-0000-4000-8000-000000000020")]
    public interface IBObjConnectionPointContainer
    {
        int Advise(Guid Iid, object Sink);
        void Unadvise(Guid Iid, int Cookie);
    }

    [Guid("5A1F0001-0000-4000-8000-000000000011")]
    public interface IBObjCnfgCatInfo
    {
        string Name { get; }
        Guid ClassId { get; }
        object Data { get; }
        int MaxItems { get; }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000012")]
    public interface IBObjCnfgInfo
    {
        string DefaultName { get; }
        bool RenameEnabled { get; }
        bool RemoveEnabled { get; }
        bool Singleton { get; }
        Guid ImageIid { get; }
        bool MultiSelectEnabled { get; }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000013")]
    public interface IBObjPropEnum
    {
        int Count { get; }
        int ItemIndex { get; set; }
        object Value { get; }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000014")]
    public interface IBObjUtils
    {
        BObjUnknownList EnumByInterfaceId(object Parent, Guid Iid, bool Recursive);
        object FindInterface(object Source, Guid Iid);
        void CatalogRegister(Guid Iid, Guid ClassId, bool Register);
        void FireOnState(object Source, BObjMessage Message);
        void AddBObjToBObjList(object Obj, object Parent);
        void RemoveBObjFromBObjList(object Obj, object Parent);
    }

    [Guid("5A1F0001-0000-4000-8000-000000000015")]
    public class BObjUtilsClass : IBObjUtils
    {
        /// <summary>Catalog of registered classes by interface (what CatalogRegister fills).</summary>
        public static readonly List<KeyValuePair<Guid, Guid>> Catalog = new List<KeyValuePair<Guid, Guid>>();
        /// <summary>Where FireOnState delivers (the host's message log); none by default.</summary>
        public static IBObjStateSink StateSink;

        public BObjUnknownList EnumByInterfaceId(object Parent, Guid Iid, bool Recursive)
        {
            BObjUnknownListClass result = new BObjUnknownListClass();
            Collect(Parent as IBObjChildren, Iid, Recursive, result);
            return result;
        }

        private static void Collect(IBObjChildren group, Guid iid, bool recursive, BObjUnknownListClass result)
        {
            if (group == null)
                return;
            for (int i = 0; i < group.Children.Count; i++)
            {
                object child = group.Children[i];
                if (BObjTree.Implements(child, iid))
                    result.Add(child);
                if (recursive)
                    Collect(child as IBObjChildren, iid, true, result);
            }
        }

        /// <summary>The object itself or the nearest parent that implements the interface; null when none.</summary>
        public object FindInterface(object Source, Guid Iid)
        {
            object obj = Source;
            while (obj != null)
            {
                if (BObjTree.Implements(obj, Iid))
                    return obj;
                obj = (obj is IBObj) ? (obj as IBObj).Parent : null;
            }
            return null;
        }

        public void CatalogRegister(Guid Iid, Guid ClassId, bool Register)
        {
            lock (Catalog)
            {
                Catalog.RemoveAll(p => p.Key == Iid && p.Value == ClassId);
                if (Register)
                    Catalog.Add(new KeyValuePair<Guid, Guid>(Iid, ClassId));
            }
        }

        public void FireOnState(object Source, BObjMessage Message)
        {
            IBObjStateSink sink = StateSink;
            if (sink != null)
                sink.OnState(Source, Message);
            if (Source is IBObj)
                BObjEvents.Fire<_IBObj>(Source as IBObj, e => e.OnState(Source as BObj, Message));
        }

        /// <summary>Puts Obj under Parent (it becomes its child) and tells the root's list sinks.</summary>
        public void AddBObjToBObjList(object Obj, object Parent)
        {
            (Obj as IBObj).Parent = Parent as BObj;
            BObjEvents.Fire<_IBObjList>(Obj as IBObj, e => e.OnAdded(Obj as BObj));
        }

        /// <summary>Takes Obj from under Parent: the list sinks hear OnRemoving, the object BeforeDone, the sinks hear
        /// OnRemoved (the object still names its parent), then it leaves its parent and is done.</summary>
        public void RemoveBObjFromBObjList(object Obj, object Parent)
        {
            IBObj obj = Obj as IBObj;
            BObj root = obj.Root;
            BObjEvents.Fire<_IBObjList>(root, e => e.OnRemoving(Obj as BObj));
            if (Obj is IBObjSpec)
                (Obj as IBObjSpec).BeforeDone();
            BObjEvents.Fire<_IBObjList>(root, e => e.OnRemoved(Obj as BObj));
            obj.Parent = null;
            if (Obj is IBObjSpec)
                (Obj as IBObjSpec).Done();
        }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000016")]
    public interface IBObjDictionary
    {
        int Count { get; }
        void Add(string Key, object Value);
        ValuesList Values { get; }
        object get_Values(int Index);
        void set_Values(int Index, object Value);
    }

    /// <summary>Indexed view of a dictionary's values (Values[i]).</summary>
    public class ValuesList
    {
        private readonly List<object> values;
        internal ValuesList(List<object> Values) { values = Values; }
        public object this[int Index]
        {
            get { return values[Index]; }
            set { values[Index] = value; }
        }
    }

    [Guid("5A1F0001-0000-4000-8000-000000000017")]
    public class BObjDictionaryClass : IBObjDictionary
    {
        private readonly List<string> keys = new List<string>();
        private readonly List<object> values = new List<object>();

        public int Count { get { return keys.Count; } }
        public void Add(string Key, object Value) { keys.Add(Key); values.Add(Value); }
        public ValuesList Values { get { return new ValuesList(values); } }
        public object get_Values(int Index) { return values[Index]; }
        public void set_Values(int Index, object Value) { values[Index] = Value; }
    }
}
