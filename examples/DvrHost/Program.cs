// Example host for the DVR plug-ins 002, 003 and 004: it does the security system's part and no more. It creates
// the plug-in's catalogue entry and the class it names, builds the children from a tree file through the child-class
// info and AddBObjToBObjList, loads (and saves) each object through a BObjStorage, prints the state messages it receives
// and runs the commands in order on its own (STA) thread, pumping its message loop while it waits.
//   DvrHost <002|003|004> <tree file> <command>...
// Tree file: one object a line, children indented deeper than their parent; '#' starts a comment line.
//   <kind> <Key>=<value> ...      (a value with spaces in double quotes)
// The first line is the catalogue's object (002, 004: "list"; 003: "recorder"); kinds below it: recorder, camera,
// alarmserver. Keys are the storage keys the objects read: Name, HostName, Connected, Port (002), IidkId (004), Input,
// IpAddress (003 camera), nvrIpAddress (003 alarm server), ClientPath, ... e.g.
//   list userName=guest password=guest
//     recorder Name=rec1 HostName=127.0.0.1 Port=7000
//       camera Name=cam1 Input=1
// Commands (one argument each; objects by Name), each printing one line "<command> -> <result>":
//   connect <recorder>, disconnect <recorder>, state <recorder>, wait <recorder> <state> [seconds], sleep <ms>,
//   cameras <recorder>, live <camera>, alarm <camera>, close <camera>, archive <camera> <time>, seek <camera> <time>,
//   closearchive <camera>, mode <camera> <PLAY|SLOW|STOP>,
//   ptz <camera> <LEFT|RIGHT|UP|DOWN|UP_LEFT|...|ZOOM_IN|ZOOM_OUT|STOP>, preset <camera> <n>,
//   record <camera> <NONE|MANUAL|ALARM>, action <object> <index>, time <recorder> [<time>], page <object> [<n>],
//   save [<file>]      (time: yyyy-MM-ddTHH:mm:ss)
// Each state message received prints "state <object>: <code> <text>".
namespace DvrHost
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using BDeviceLib;
    using BDvrLib;
    using BObjLib;

    /// <summary>The host's storage of one object: the key=value pairs of its tree-file line.</summary>
    internal sealed class TreeStorage : BObjStorage
    {
        /// <summary>
        /// Pairs keep their order of writing, which Save uses as the order on the tree line; a key
        /// is held at most once, because WriteStr removes older entries first.
        /// </summary>
        public readonly List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Linear search returning the first match; an absent key gives null, which the Read
        /// methods turn into their Default.
        /// </summary>
        private string Find(string Name)
        {
            foreach (var pair in Values)
                if (pair.Key == Name)
                    return pair.Value;
            return null;
        }

        /// <summary>
        /// Clears all pairs, so a following write starts from an empty storage.
        /// </summary>
        public void MemCreate() { Values.Clear(); }

        public bool ReadBool(string Name, bool Default)
        {
            bool value;
            // bool.TryParse ignores case, so "true", "True" and "TRUE" all parse, while "1" or an
            // absent key yields Default.
            return bool.TryParse(Find(Name), out value) ? value : Default;
        }

        public int ReadInt(string Name, int Default)
        {
            int value;
            // A value such as "7000" parses to 7000; "abc", an empty string or an absent key
            // yields Default.
            return int.TryParse(Find(Name), out value) ? value : Default;
        }

        public string ReadStr(string Name, string Default) { return Find(Name) ?? Default; }
        public void WriteBool(string Name, bool Value) { WriteStr(Name, Value.ToString()); }
        public void WriteInt(string Name, int Value) { WriteStr(Name, Value.ToString()); }

        /// <summary>
        /// Rewriting a key moves it to the end of the list, e.g. Name, Port, then Name again leaves
        /// Port, Name; a null value is kept as an empty string, which Save writes as "".
        /// </summary>
        public void WriteStr(string Name, string Value)
        {
            Values.RemoveAll(p => p.Key == Name);
            Values.Add(new KeyValuePair<string, string>(Name, Value ?? ""));
        }
    }

    /// <summary>
    /// One parsed tree-file line: Indent is its count of leading spaces, Parent the nearest earlier
    /// line with fewer of them, and Obj the plug-in object it stands for.
    /// </summary>
    internal sealed class Node
    {
        public string Kind;
        public int Indent;
        public object Obj;
        public Node Parent;
    }

    /// <summary>
    /// Also the sink for the root's notifications: Load advises it on the root, and OnState then
    /// prints each state message of any object.
    /// </summary>
    internal sealed class Host : _IBObj
    {
        /// <summary>
        /// The child-class infos a plug-in offers are matched by these Russian captions, so each
        /// tree-file kind word must map to the exact caption text.
        /// </summary>
        private static readonly Dictionary<string, string> Captions = new Dictionary<string, string>
        {
            { "recorder", "Видеорегистратор" }, { "camera", "Видеокамера" }, { "alarmserver", "Сервер тревог" },
        };

        private readonly List<Node> nodes = new List<Node>();
        private readonly Assembly plugin;
        private readonly string treeFile;
        private object root;

        /// <summary>
        /// The root is created from the class id the catalogue entry names; the tree's first line
        /// later loads its values into it.
        /// </summary>
        public Host(Type CatInfoType, string TreeFile)
        {
            plugin = CatInfoType.Assembly;
            treeFile = TreeFile;
            var catInfo = (IBObjCnfgCatInfo)Activator.CreateInstance(CatInfoType);
            root = Create(catInfo.ClassId);
            Console.WriteLine("catalogue {0} data={1} class={2}", catInfo.Name, catInfo.Data, root.GetType().Name);
        }

        /// <summary>Creates the plug-in's object of that class id, as the host does from its catalogue.</summary>
        private object Create(Guid ClassId)
        {
            // Picks the first concrete type of the plug-in assembly whose GUID equals the class
            // id; if none matches, First throws InvalidOperationException. Init(null) runs before
            // the object is used.
            object obj = Activator.CreateInstance(plugin.GetTypes().First(t => t.IsClass && !t.IsAbstract && t.GUID == ClassId));
            (obj as IBObjSpec).Init(null);
            return obj;
        }

        private static string Name(object Obj) { return (Obj as IBObj).Name; }

        public void Load()
        {
            // Indent is plain spaces only, so a tab-indented line fails the match; a quoted value
            // may hold spaces but no double quote. For "  camera Name=cam1 Input=1" it gives
            // indent 2, kind camera and the pairs Name=cam1, Input=1.
            var line = new Regex("^(?<indent> *)(?<kind>\\S+)(\\s+(?<key>[^=\\s]+)=(\"(?<value>[^\"]*)\"|(?<value>\\S*)))*\\s*$");
            foreach (string text in File.ReadAllLines(treeFile))
            {
                if (text.Trim().Length == 0 || text.TrimStart().StartsWith("#"))
                    continue;
                Match match = line.Match(text);
                if (!match.Success)
                    throw new FormatException("tree line: " + text);
                var node = new Node { Kind = match.Groups["kind"].Value, Indent = match.Groups["indent"].Value.Length };
                var storage = new TreeStorage();
                // Each repetition of the pair group adds one key capture and one value capture, so
                // the i-th key belongs to the i-th value.
                for (int i = 0; i < match.Groups["key"].Captures.Count; i++)
                    storage.WriteStr(match.Groups["key"].Captures[i].Value, match.Groups["value"].Captures[i].Value);
                // For lines indented 0, 2, 4 and then 2, the last one gets the 0-indented line as
                // parent, since that is the latest line with less indent.
                node.Parent = nodes.LastOrDefault(n => n.Indent < node.Indent);
                // A line with no shallower predecessor stands for the root made in the
                // constructor; only here is the host subscribed to notifications.
                if (node.Parent == null)
                {
                    node.Obj = root;
                    (root as IBObjConnectionPointContainer).Advise(typeof(_IBObj).GUID, this);
                }
                else
                {
                    string caption;
                    if (!Captions.TryGetValue(node.Kind, out caption))
                        throw new FormatException("unknown kind: " + node.Kind);
                    var infos = new List<object>();
                    (root as BObjCnfg.IBObjCnfgSource).GetCnfgInfoList(infos, node.Parent.Obj);
                    var info = infos.OfType<BObjCnfg.ClassBObjCnfgListInfo>().FirstOrDefault(i => i.Name == caption);
                    if (info == null)
                        throw new FormatException(node.Kind + " can't be a child of " + node.Parent.Kind);
                    node.Obj = Create(info.ClassId);
                    // The new object is attached to its parent before its values are loaded, so it
                    // is already in place in the tree when Load runs.
                    new BObjUtilsClass().AddBObjToBObjList(node.Obj, node.Parent.Obj);
                }
                (node.Obj as IBObjPersistStorage).Load(storage, true, false);
                // Nodes stay in file order; Find searches them from the front and Save writes them
                // back in that order.
                nodes.Add(node);
            }
        }

        /// <summary>
        /// Each object writes its own keys into a fresh storage, so the file gets what the objects
        /// hold now, not what was read; empty values and values with spaces are quoted so Load
        /// reads them back as one value.
        /// </summary>
        public void Save(string File)
        {
            var text = new StringBuilder();
            foreach (Node node in nodes)
            {
                var storage = new TreeStorage();
                (node.Obj as IBObjPersistStorage).Save(storage, false);
                text.Append(new string(' ', node.Indent)).Append(node.Kind);
                foreach (var pair in storage.Values)
                    text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value.Contains(' ') || pair.Value.Length == 0 ? "\"" + pair.Value + "\"" : pair.Value);
                text.AppendLine();
            }
            System.IO.File.WriteAllText(File, text.ToString());
        }

        void _IBObj.OnChange(BObj Source) { }

        /// <summary>
        /// Without message info, the code prints 0 and the raw data; otherwise the text comes from
        /// the source's own Process where it implements IBObjMessageSpec, else from the info's
        /// Text.
        /// </summary>
        void _IBObj.OnState(BObj Source, BObjMessage Message)
        {
            var info = Message.MessageInfo as IBDeviceMessageInfo;
            string text = info == null ? "(no message info) " + Message.Data :
                Source is IBObjMessageSpec ? (Source as IBObjMessageSpec).Process(Message) : info.Text;
            Console.WriteLine("state {0}: {1} {2}", Name(Source), info == null ? 0 : info.MessageCode, text);
        }

        /// <summary>
        /// Returns the first object that implements T and has that Name; a miss throws
        /// ArgumentException, which Main prints as the command's error result.
        /// </summary>
        private T Find<T>(string Name) where T : class
        {
            Node node = nodes.FirstOrDefault(n => n.Obj is T && (n.Obj as IBObj).Name == Name);
            if (node == null)
                throw new ArgumentException("no " + typeof(T).Name + " named " + Name);
            return node.Obj as T;
        }

        /// <summary>The archive player of the camera's DVR list, where the list offers one (002); else null.</summary>
        private IBDvrArchive Archive(string Camera)
        {
            // The lookup only checks that the camera exists and throws otherwise; the result
            // depends on the root alone.
            Find<IBDvrCamera>(Camera);
            return root as IBDvrArchive;
        }

        /// <summary>
        /// StateName tries these names in this order; each must be a member of BDvrState, or
        /// Enum.Parse throws.
        /// </summary>
        private static readonly string[] StateNames = { "Disabled", "Get", "Connected", "Disconnected", "Reconnect", "Failed" };

        private static string StateName(BDvrState State)
        {
            // A state matching none of the names falls back to the enum's own ToString.
            return StateNames.FirstOrDefault(n => (BDvrState)Enum.Parse(typeof(BDvrState), n) == State) ?? State.ToString();
        }

        private static DateTime Time(string Text)
        {
            // Only the exact form yyyy-MM-ddTHH:mm:ss parses; a value without seconds or with a
            // space instead of T throws FormatException.
            return DateTime.ParseExact(Text, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Lets the host's message loop run for that long.</summary>
        public static void Pump(int Milliseconds)
        {
            // The loop runs at least once, so Pump(0) still processes pending messages once;
            // comparing the difference with zero keeps the wait correct when Environment.TickCount
            // wraps past int.MaxValue.
            int end = Environment.TickCount + Milliseconds;
            do
            {
                // DoEvents lets the plug-ins' window messages and callbacks run on this thread
                // while the command waits.
                Application.DoEvents();
                Thread.Sleep(10);
            } while (Environment.TickCount - end < 0);
        }

        public string Run(string[] a)
        {
            // a[0] is the command and the rest its arguments; a missing argument throws
            // IndexOutOfRangeException, which Main reports as an error.
            switch (a[0])
            {
                case "connect":
                case "disconnect":
                    Find<IBDvr>(a[1]).Connected = a[0] == "connect";
                    return "ok";
                case "state":
                    return StateName(Find<IBDvr>(a[1]).State);
                case "wait":
                {
                    IBDvr dvr = Find<IBDvr>(a[1]);
                    // Parsing ignores case, so "connected" matches; the default timeout is 30 s,
                    // and the state is polled every 50 ms while messages are pumped.
                    var wanted = (BDvrState)Enum.Parse(typeof(BDvrState), a[2], true);
                    int end = Environment.TickCount + 1000 * (a.Length > 3 ? int.Parse(a[3]) : 30);
                    while (dvr.State != wanted && Environment.TickCount - end < 0)
                        Pump(50);
                    return dvr.State == wanted ? "ok" : "timeout, " + StateName(dvr.State);
                }
                case "sleep":
                    Pump(int.Parse(a[1]));
                    return "ok";
                case "cameras":
                {
                    // The result reads like "2: 1 cam1; 2 cam2", with the input before the name
                    // for IBDvrCamera entries, or just "0" for an empty list.
                    IBObjUnknownList list = Find<IBDvr>(a[1]).AvailableCameras;
                    var names = new List<string>();
                    for (int i = 0; i < list.Count; i++)
                        names.Add((list[i] is IBDvrCamera ? (list[i] as IBDvrCamera).Input + " " : "") + (list[i] as IBObj).Name);
                    return list.Count + (names.Count > 0 ? ": " + string.Join("; ", names) : "");
                }
                case "live":
                    Find<IBDvrCamera>(a[1]).OpenLive(false);
                    return "ok";
                case "alarm":
                    Find<IBDvrCamera>(a[1]).OpenLive(true);
                    return "ok";
                case "close":
                    Find<IBDvrCamera>(a[1]).CloseLive();
                    return "ok";
                case "archive":
                    Find<IBDvrCamera>(a[1]).OpenArchive(Time(a[2]));
                    return "ok";
                case "seek":
                {
                    // Where the root offers the shared archive player, its time is set; otherwise
                    // the camera seeks its own archive.
                    IBDvrArchive archive = Archive(a[1]);
                    if (archive != null)
                        archive.DateTime = Time(a[2]);
                    else
                        Find<IBDvrCamera>(a[1]).ArchiveSetTime(Time(a[2]));
                    return "ok";
                }
                case "closearchive":
                {
                    IBDvrArchive archive = Archive(a[1]);
                    if (archive != null)
                        archive.Mode = BDvrArchiveMode.BDvrArchiveMode_STOP;
                    else
                        Find<IBDvrCamera>(a[1]).CloseArchive();
                    return "ok";
                }
                case "mode":
                {
                    IBDvrArchive archive = Archive(a[1]);
                    if (archive == null)
                        return "not supported";
                    // The word is upper-cased and prefixed, so "play" selects
                    // BDvrArchiveMode_PLAY; an unknown word makes Enum.Parse throw.
                    archive.Mode = (BDvrArchiveMode)Enum.Parse(typeof(BDvrArchiveMode), "BDvrArchiveMode_" + a[2].ToUpperInvariant());
                    return "ok, " + archive.Mode;
                }
                case "ptz":
                {
                    IBDvrCamera camera = Find<IBDvrCamera>(a[1]);
                    var command = (BDvrPtzCommand)Enum.Parse(typeof(BDvrPtzCommand), "PTZ_COMMAND_" + a[2].ToUpperInvariant());
                    // Only ZOOM_IN and ZOOM_OUT need zoom support; every other command, STOP
                    // included, is checked against pan/tilt support.
                    BDvrPtzSupported need = command == BDvrPtzCommand.PTZ_COMMAND_ZOOM_IN || command == BDvrPtzCommand.PTZ_COMMAND_ZOOM_OUT ?
                        BDvrPtzSupported.PTZ_SUPPORT_ZOOM : BDvrPtzSupported.PTZ_SUPPORT_PAN_TILT;
                    if (!camera.IsPtzSupported(need))
                        return "not supported";
                    camera.PtzControl(command);
                    return "ok";
                }
                case "preset":
                {
                    IBDvrCamera camera = Find<IBDvrCamera>(a[1]);
                    if (!camera.IsPtzSupported(BDvrPtzSupported.PTZ_SUPPORT_PRESET))
                        return "not supported";
                    camera.PtzPreset(int.Parse(a[2]));
                    return "ok";
                }
                case "record":
                {
                    IBDvrCamera camera = Find<IBDvrCamera>(a[1]);
                    // Same naming scheme as the PTZ commands: "alarm" becomes
                    // RECORDING_MODE_ALARM.
                    camera.RecordingMode = (BDvrRecordingMode)Enum.Parse(typeof(BDvrRecordingMode), "RECORDING_MODE_" + a[2].ToUpperInvariant());
                    return "ok, " + camera.RecordingMode;
                }
                case "action":
                    Find<IBDeviceUserAction>(a[1]).Execute(int.Parse(a[2]));
                    return "ok";
                case "time":
                {
                    IBDvr dvr = Find<IBDvr>(a[1]);
                    // With a time, the recorder's clock is set; without one, a ClassBDvr first
                    // reads its clock from the device, and any other recorder just returns its
                    // current value.
                    if (a.Length > 2)
                        dvr.DateTime = Time(a[2]);
                    else if (dvr is BDvrCnfg.ClassBDvr)
                        (dvr as BDvrCnfg.ClassBDvr).ReadDateTime();
                    return dvr.DateTime.ToString("yyyy-MM-ddTHH:mm:ss");
                }
                case "page":
                    // The page index defaults to 0.
                    return Page(Find<IBObj>(a[1]), a.Length > 2 ? int.Parse(a[2]) : 0);
                case "save":
                    // Without a file name, save overwrites the tree file that was loaded.
                    Save(a.Length > 1 ? a[1] : treeFile);
                    return "ok";
                default:
                    throw new ArgumentException("unknown command");
            }
        }

        /// <summary>Shows the object's property page as the host does and prints its fields.</summary>
        private string Page(IBObj Obj, int Index)
        {
            // Pages come from IBObjCnfg when the root implements it, else from the configuration
            // source's property-page list.
            var pages = new List<IBObjCnfgPropertyPage>();
            if (root is IBObjCnfg)
            {
                IBObjCnfgPropertyPageList list = (root as IBObjCnfg).GetPropertyPageList(Obj);
                for (int i = 0; i < list.Count; i++)
                    pages.Add(list.get_Items(i));
            }
            else
            {
                var list = new List<object>();
                (root as BObjCnfg.IBObjCnfgSource).GetCnfgInfoPropertyPageList(list, Obj);
                pages.AddRange(list.OfType<IBObjCnfgPropertyPage>());
            }
            if (Index >= pages.Count)
                return "no page " + Index + " of " + pages.Count;
            IBObjCnfgPropertyPage page = pages[Index];
            var selected = new BObjUnknownListClass();
            selected.Add(Obj);
            using (var frame = new Form())
            {
                // The page is hosted as a child form in a frame, and both are shown before Init,
                // so its controls exist when the selection is passed in.
                var form = page as Form;
                frame.Controls.Add(form);
                form.Show();
                frame.Show();
                page.Init(selected);
                // 200 ms of pumping lets the page fill its fields from the object before they are
                // read.
                Pump(200);
                var fields = new List<string>();
                Fields(form, fields);
                // DoDone runs after the fields are read; the using block then disposes the frame.
                page.DoDone();
                return form.GetType().Name + ": " + string.Join("; ", fields);
            }
        }

        /// <summary>
        /// Walks the controls depth first: text boxes and combo boxes give their text, check boxes
        /// True or False, and list views their item texts, each prefixed with the control's name
        /// when it has one.
        /// </summary>
        private static void Fields(Control Parent, List<string> List)
        {
            foreach (Control control in Parent.Controls)
            {
                string prefix = control.Name.Length > 0 ? control.Name + "=" : "";
                if (control is TextBox || control is ComboBox)
                    List.Add(prefix + control.Text);
                else if (control is CheckBox)
                    List.Add(prefix + (control as CheckBox).Checked);
                else if (control is ListView)
                    List.Add(prefix + string.Join(", ", (control as ListView).Items.Cast<ListViewItem>().Select(i => i.Text)));
                Fields(control, List);
            }
        }

        /// <summary>Removes the objects as the host does when it closes, children first.</summary>
        public void Done()
        {
            // Only the root is told to finish, BeforeDone before Done, and only when it implements
            // IBObjSpec.
            if (root is IBObjSpec)
            {
                (root as IBObjSpec).BeforeDone();
                (root as IBObjSpec).Done();
            }
        }
    }

    internal static class Program
    {
        /// <summary>
        /// The first argument picks the catalogue type of one of the three plug-ins.
        /// </summary>
        private static readonly Dictionary<string, Type> CatInfos = new Dictionary<string, Type>
        {
            { "002", typeof(DvrDomination.ClassCatInfo) },
            { "003", typeof(DvrIndigoVision.ClassCnfg) },
            { "004", typeof(DvrDrarerex.ClassCatInfo) },
        };

        /// <summary>
        /// WinForms expects a single-threaded apartment thread for the property pages and the
        /// pumped message loop the commands rely on.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            Type catInfo;
            if (args.Length < 2 || !CatInfos.TryGetValue(args[0], out catInfo))
            {
                Console.WriteLine("DvrHost <002|003|004> <tree file> <command>...");
                return 2;
            }
            // The host is built outside the try, so a failure while creating the root skips Done.
            var host = new Host(catInfo, args[1]);
            try
            {
                host.Load();
                // Each command is one process argument split on spaces, so a command with
                // arguments must be quoted, e.g. "wait rec1 Connected 10".
                foreach (string command in args.Skip(2))
                {
                    string result;
                    try
                    {
                        result = host.Run(command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception e)
                    {
                        // GetBaseException shows the innermost message, so an error wrapped by
                        // reflection or COM interop still prints its cause.
                        result = "error: " + e.GetBaseException().Message;
                    }
                    Console.WriteLine("{0} -> {1}", command, result);
                }
            }
            finally
            {
                // Done runs even when Load or a command throws out of the loop.
                host.Done();
            }
            // The exit code is 0 even when a command printed an error.
            return 0;
        }
    }
}
