// Stand-in for BDvrCnfg, the managed DVR base library of the security system's object framework (host program,
// can't be had here): DVR list, DVR and camera base classes, their settings and property pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BDvrLib;
using BObjCnfg;
using BObjLib;
using BDeviceLib;

namespace BDvrCnfg
{
    /// <summary>A choice list (caption, value) with the selected item.</summary>
    public class PropEnum : IBObjPropEnum
    {
        private readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        public void Add(string Name, object Value) { items.Add(new KeyValuePair<string, object>(Name, Value)); }
        public int Count { get { return items.Count; } }
        public int ItemIndex { get; set; }
        public object Value { get { return ItemIndex >= 0 && ItemIndex < items.Count ? items[ItemIndex].Value : null; } }
    }

    public class PtzProps { public int Speed = 50; }
    public class RecordingProps { public BDvrRecordingMode Mode; }
    public class MotionProps { public bool AlarmEnabled; }

    /// <summary>Base of DVR lists (the root group of DVRs).</summary>
    public abstract class ClassBDvrList : ClassBObj, IBDvrList, IBObjGroup
    {
        /// <summary>The camera with that input on the DVR; Available: among its available cameras.</summary>
        public IBDvrCamera GetCamera(IBDvr Dvr, int Input, bool Available)
        {
            return new BDvrUtilsClass().GetBDvrCameraByInput(Dvr, Input, Available);
        }
    }

    /// <summary>DVR list whose video windows live outside the host (auto-close time, stay on top).</summary>
    public abstract class ClassBDvrListWindowLess : ClassBDvrList, IBDvrListWindowLess
    {
        private int autoCloseTime = 30;
        private bool stayOnTop;

        public int AutoCloseTime
        {
            get { return autoCloseTime; }
            set { autoCloseTime = value; DvrListWindowLessSetAutoCloseTime(value); }
        }

        public bool StayOnTop
        {
            get { return stayOnTop; }
            set { stayOnTop = value; DvrListWindowLessSetStayOnTop(value); }
        }

        public void CloseAll() { DvrListWindowLessCloseAll(); }
        public void ShowAll(bool Visible) { DvrListWindowLessShowAll(Visible); }

        protected virtual void DvrListWindowLessCloseAll() { }
        protected virtual void DvrListWindowLessShowAll(bool Visible) { }
        protected virtual void DvrListWindowLessSetStayOnTop(bool value) { }
        protected virtual void DvrListWindowLessSetAutoCloseTime(int value) { }
    }

    /// <summary>Base of DVRs: host name, wanted connection, state, available cameras.</summary>
    public abstract class ClassBDvr : ClassBObj, IBDvr, IBDeviceUserAction
    {
        private readonly BObjUnknownListClass availableCameras = new BObjUnknownListClass();
        private BDvrState state = BDvrState.Disabled;
        private DateTime dateTime = DateTime.Now;

        protected IBDvr Dvr { get { return this; } }

        public string HostName { get; set; }
        public bool Connected { get; set; }
        public IBObjUnknownList AvailableCameras { get { return availableCameras; } }

        /// <summary>A change is told to the host as a state message of the module's list (the base list when the module
        /// has none); entering Connected
        /// makes the DVR bind its cameras first.</summary>
        public BDvrState State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;
                if (value == BDvrState.Connected)
                    DvrInitCameras();
                state = value;
                IBObjCnfg cnfg = new BObjUtilsClass().FindInterface(this, typeof(IBObjCnfg).GUID) as IBObjCnfg;
                IBObjCnfgMessageInfoList messages = cnfg != null ? cnfg.GetMessageInfoList() : new ClassBObjCnfgMessageInfoList();
                new BObjUtilsClass().FireOnState(this, new BObjMessageClass { DateTime = DateTime.Now, Data = value,
                    MessageInfo = messages.GetItemFor(this, value) });
            }
        }

        /// <summary>The time last set or read; setting it also sends it to the DVR.</summary>
        public DateTime DateTime
        {
            get { return dateTime; }
            set { dateTime = value; DvrSetDateTime(value); }
        }

        /// <summary>Reads the DVR's clock (what the DVR page shows).</summary>
        public DateTime ReadDateTime()
        {
            dateTime = DvrGetDateTime();
            return dateTime;
        }

        void IBDeviceUserAction.Execute(int Index) { DvrExecuteUserAction(Index); }

        protected BDvrCamera GetCamera(int Input, bool Available)
        {
            return new BDvrUtilsClass().GetBDvrCameraByInput(this, Input, Available);
        }

        protected virtual void DvrInitCameras()
        {
            for (int i = 0; i < List.Count; i++)
                if (List[i] is IBDvrCamera)
                    DvrInitCamera(List[i] as IBDvrCamera);
        }

        protected virtual void DvrInitCamera(IBDvrCamera Camera) { }
        protected virtual void DvrExecuteUserAction(int Index) { }
        protected virtual DateTime DvrGetDateTime() { return dateTime; }
        protected virtual void DvrSetDateTime(DateTime value) { }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            HostName = pStorage.ReadStr("HostName", HostName);
            Connected = pStorage.ReadBool("Connected", Connected);
        }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            pStorage.WriteStr("HostName", HostName);
            pStorage.WriteBool("Connected", Connected);
        }
    }

    /// <summary>Base of cameras whose windows live outside the host; the host drives them through IBDvrCamera.</summary>
    public abstract class ClassBDvrCameraWindowLess : ClassBObj, BDvrCamera, IBDvrLive, IBDvrWindowLess
    {
        private System.Threading.Timer autoCloseTimer;
        private int autoCloseInterval;
        private BDvrLiveState liveState = BDvrLiveState.Closed;

        protected ClassBDvrCameraWindowLess()
        {
            Ptz = new PtzProps();
            Recording = new RecordingProps();
            Motion = new MotionProps();
            RecordingRate = new PropEnum();
            RecordingDuration = new PropEnum();
            AdjustFrameRate = new PropEnum();
        }

        protected IBDvrCamera Camera { get { return this; } }
        protected IBDvrCamera Value { get { return this; } }
        protected IBDvr Dvr { get { return Parent as IBDvr; } }
        public int Input { get; set; }
        public PtzProps Ptz { get; private set; }
        public RecordingProps Recording { get; private set; }
        public MotionProps Motion { get; private set; }
        public PropEnum RecordingRate { get; private set; }
        public PropEnum RecordingDuration { get; private set; }
        public PropEnum AdjustFrameRate { get; private set; }
        /// <summary>Seconds left before the auto-close; 0 when no countdown runs.</summary>
        public int AutoCloseTimeCount { get; set; }
        /// <summary>Tick count when live (archive) video was opened; 0 while closed.</summary>
        public int TimeOpenLive { get; private set; }
        public int TimeOpenArchive { get; private set; }

        /// <summary>Counts Interval seconds down once a second, then calls CameraAutoCloseTimer.</summary>
        protected void StartAutoCloseTimer(int Interval)
        {
            StopAutoCloseTimer();
            autoCloseInterval = Interval;
            AutoCloseTimeCount = Interval;
            autoCloseTimer = new System.Threading.Timer(AutoCloseTick, null, 1000, 1000);
        }

        protected void StopAutoCloseTimer()
        {
            System.Threading.Timer timer = autoCloseTimer;
            autoCloseTimer = null;
            if (timer != null)
                timer.Dispose();
        }

        private void AutoCloseTick(object state)
        {
            if (autoCloseTimer == null)
                return;
            if (AutoCloseTimeCount > 0)
                AutoCloseTimeCount--;
            if (AutoCloseTimeCount <= 0)
                CameraAutoCloseTimer(autoCloseInterval);
        }

        protected bool CameraIsPtzCommandPanTilt(BDvrPtzCommand Command)
        {
            return Command >= BDvrPtzCommand.PTZ_COMMAND_LEFT && Command <= BDvrPtzCommand.PTZ_COMMAND_DOWN_RIGHT;
        }

        protected bool CameraIsPtzCommandZoom(BDvrPtzCommand Command)
        {
            return Command == BDvrPtzCommand.PTZ_COMMAND_ZOOM_IN || Command == BDvrPtzCommand.PTZ_COMMAND_ZOOM_OUT;
        }

        protected virtual int CameraGetLicenseId() { return 0; }
        protected virtual bool CameraGetSupported(BDvrCameraSupported value) { return false; }
        protected virtual bool CameraGetAdjustSupported(BDvrLiveAdjustSupported value) { return false; }
        protected virtual bool CameraGetPtzSupported(BDvrPtzSupported value) { return false; }
        protected virtual bool CameraGetRecordingSupported(BDvrRecordingSupported value) { return false; }
        protected virtual void CameraSetPtzControl(BDvrPtzCommand Command) { }
        protected virtual void CameraSetPtzPreset(int PresetNumber) { }
        protected virtual void CameraSetRecordingMode(BDvrRecordingMode value) { }
        protected virtual void CameraSetRecordingRate(object value) { }
        protected virtual void CameraSetAdjustFrameRate(object value) { }
        protected virtual void CameraSetMotionAlarmEnabled(bool value) { }
        protected virtual void CameraArchiveSetTime(DateTime value) { }
        protected virtual void CameraOpenLive(bool AutoCloseEnabled) { TimeOpenLive = Environment.TickCount | 1; }
        protected virtual void CameraCloseLive() { TimeOpenLive = 0; }
        protected virtual void CameraOpenArchive(DateTime value) { TimeOpenArchive = Environment.TickCount | 1; }
        protected virtual void CameraCloseArchive() { TimeOpenArchive = 0; }
        protected virtual void CameraAutoCloseTimer(int Interval) { StopAutoCloseTimer(); }

        void IBDvrCamera.OpenLive(bool AutoCloseEnabled) { CameraOpenLive(AutoCloseEnabled); }
        void IBDvrCamera.CloseLive() { CameraCloseLive(); }
        void IBDvrWindowLess.CloseLive() { CameraCloseLive(); }
        void IBDvrCamera.OpenArchive(DateTime DateTime) { CameraOpenArchive(DateTime); }
        void IBDvrCamera.CloseArchive() { CameraCloseArchive(); }
        void IBDvrCamera.ArchiveSetTime(DateTime DateTime) { CameraArchiveSetTime(DateTime); }
        void IBDvrCamera.PtzControl(BDvrPtzCommand Command) { CameraSetPtzControl(Command); }
        void IBDvrCamera.PtzPreset(int PresetNumber) { CameraSetPtzPreset(PresetNumber); }
        BDvrRecordingMode IBDvrCamera.RecordingMode
        {
            get { return Recording.Mode; }
            set { Recording.Mode = value; CameraSetRecordingMode(value); }
        }
        bool IBDvrCamera.IsSupported(BDvrCameraSupported Value) { return CameraGetSupported(Value); }
        bool IBDvrCamera.IsPtzSupported(BDvrPtzSupported Value) { return CameraGetPtzSupported(Value); }
        bool IBDvrCamera.IsRecordingSupported(BDvrRecordingSupported Value) { return CameraGetRecordingSupported(Value); }

        public BDvrLiveState State
        {
            get { return liveState; }
            set { SetState(value, DateTime.Now); }
        }

        public DateTime StateTime { get; private set; }

        /// <summary>Tells the host the camera's state as a state message (no message info).</summary>
        public void SetState(BDvrLiveState State, DateTime DateTime)
        {
            liveState = State;
            StateTime = DateTime;
            new BObjUtilsClass().FireOnState(this, new BObjMessageClass { DateTime = DateTime, Data = State });
        }

        protected override void ObjLoad(BObjStorage pStorage, bool Init, bool Recursive)
        {
            base.ObjLoad(pStorage, Init, Recursive);
            Input = pStorage.ReadInt("Input", Input);
            Motion.AlarmEnabled = pStorage.ReadBool("AlarmEnabled", Motion.AlarmEnabled);
        }

        protected override void ObjSave(BObjStorage pStorage, bool Recursive)
        {
            base.ObjSave(pStorage, Recursive);
            pStorage.WriteInt("Input", Input);
            pStorage.WriteBool("AlarmEnabled", Motion.AlarmEnabled);
        }
    }

    /// <summary>Catalog entry of a DVR driver: name, class of its list object, data.</summary>
    public abstract class ClassBDvrCatInfo : IBObjCnfgCatInfo
    {
        protected abstract string GetCatInfoDvrName();
        protected abstract Guid GetCatInfoDvrClassId();
        protected abstract int GetCatInfoData();

        public string Name { get { return GetCatInfoDvrName(); } }
        public Guid ClassId { get { return GetCatInfoDvrClassId(); } }
        public object Data { get { return GetCatInfoData(); } }
        public int MaxItems { get { return 1; } }
    }

    /// <summary>The base DVR messages, one per DVR state: Disabled, Get, Connected, Failed, Reconnect, Disconnected.</summary>
    public class ClassBObjCnfgMessageInfoList : IBObjCnfgMessageInfoList
    {
        private static readonly BDvrState[] states =
            { BDvrState.Disabled, BDvrState.Get, BDvrState.Connected, BDvrState.Failed, BDvrState.Reconnect, BDvrState.Disconnected };
        private static readonly IBObjCnfgMessageInfo[] items =
        {
            new BDeviceCnfg.ClassBObjCnfgMessageInfo(BDeviceType.BDevice, 1, BDeviceMessageType.Information, "Отключен.", BDeviceState.Normal, BDevicePriority.DevicePriority01),
            new BDeviceCnfg.ClassBObjCnfgMessageInfo(BDeviceType.BDevice, 2, BDeviceMessageType.Information, "Ожидание связи.", BDeviceState.FatalError, BDevicePriority.DevicePriority03),
            new BDeviceCnfg.ClassBObjCnfgMessageInfo(BDeviceType.BDevice, 3, BDeviceMessageType.Information, "Подключен.", BDeviceState.Online, BDevicePriority.DevicePriority01),
            new BDeviceCnfg.ClassBObjCnfgMessageInfo(BDeviceType.BDevice, 4, BDeviceMessageType.DeviceFallout, "Ошибка связи!", BDeviceState.FatalError, BDevicePriority.DevicePriority06),
            new BDeviceCnfg.ClassBObjCnfgMessageInfo(BDeviceType.BDevice, 5, BDeviceMessageType.Information, "Переподключение.", BDeviceState.FatalError, BDevicePriority.DevicePriority03),
            new BDeviceCnfg.ClassBObjCnfgMessageInfo(BDeviceType.BDevice, 6, BDeviceMessageType.DeviceFallout, "Потеря связи!", BDeviceState.Normal, BDevicePriority.DevicePriority06),
        };

        public int Count { get { return items.Length; } }
        public IBObjCnfgMessageInfo get_Items(int Index) { return items[Index]; }

        public IBObjCnfgMessageInfo GetItemFor(object Source, object Data)
        {
            int index = Data is BDvrState ? Array.IndexOf(states, (BDvrState)Data) : -1;
            return index >= 0 ? items[index] : null;
        }
    }

    /// <summary>Images of the configuration tree, each for an interface id; GetIndexFor picks one for an object.</summary>
    public class ClassBObjCnfgImageList
    {
        public class ImageItem
        {
            public Guid Iid;
            public Image Image;
        }

        private static readonly List<ImageItem> items = new List<ImageItem>();

        public void Add(Guid Iid, Image Image) { lock (items) items.Add(new ImageItem { Iid = Iid, Image = Image }); }
        public int Count { get { lock (items) return items.Count; } }
        public ImageItem this[int Index] { get { lock (items) return items[Index]; } }
        public virtual int GetIndexFor(object Source) { return -1; }
    }

    public class FormBDvrListPP : FormBObjPP { }

    /// <summary>Cameras page of a DVR: the DVR's available cameras on the left, its cameras on the right.</summary>
    public class FormBDvrCameraListPP : FormBObjPP
    {
        protected Panel panel = new Panel();
        protected ListView listViewAvailable = new ListView();
        protected ListView listView = new ListView();
        protected Button buttonUpdateAvailable = new Button();
        protected Label labelMainProps = new Label();

        public FormBDvrCameraListPP()
        {
            listViewAvailable.View = View.Details;
            listViewAvailable.Columns.Add("Камера");
            listView.View = View.Details;
            listView.Columns.Add("Камера");
            panel.Controls.AddRange(new Control[] { listViewAvailable, listView, buttonUpdateAvailable });
            Controls.AddRange(new Control[] { labelMainProps, panel });
        }

        /// <summary>Lists the object's cameras.</summary>
        public override void DoInit()
        {
            base.DoInit();
            listView.Items.Clear();
            if (Obj is IBObjChildren)
            {
                IBObjUnknownList children = (Obj as IBObjChildren).Children;
                for (int i = 0; i < children.Count; i++)
                    if (children[i] is IBObj)
                        AddListViewItem(children[i] as IBObj);
            }
            UpdateAvailableCameras();
        }

        protected virtual void AddListViewItem(IBObj Source)
        {
            listView.Items.Add(new ListViewItem(Source.Name) { Tag = Source });
        }

        /// <summary>Lists the DVR's available cameras.</summary>
        protected void UpdateAvailableCameras()
        {
            listViewAvailable.Items.Clear();
            IBDvr dvr = Obj as IBDvr;
            if (dvr == null)
                return;
            for (int i = 0; i < dvr.AvailableCameras.Count; i++)
                if (dvr.AvailableCameras[i] is IBObj)
                    listViewAvailable.Items.Add(new ListViewItem((dvr.AvailableCameras[i] as IBObj).Name) { Tag = dvr.AvailableCameras[i] });
        }
    }

    /// <summary>Camera page: input, recording and adjustment settings.</summary>
    public class FormBDvrCameraPP : FormBObjPP
    {
        protected Label labelMainProps = new Label();
        protected Label labelInput = new Label();
        protected Label labelRecordProps = new Label();
        protected Label labelRecordingRate = new Label();
        protected Label labelRecordingDuration = new Label();
        protected Label labelAdjustProps = new Label();
        protected Label labelFrameRate = new Label();
        protected ComboBox comboBoxInput = new ComboBox();
        protected ComboBox comboBoxRecordingRate = new ComboBox();
        protected ComboBox comboBoxRecordingDuration = new ComboBox();
        protected ComboBox comboBoxFrameRate = new ComboBox();
        protected CheckBox checkBoxAlarmEnabled = new CheckBox();
        protected Button buttonLive = new Button();

        public FormBDvrCameraPP()
        {
            Controls.AddRange(new Control[] { labelMainProps, labelInput, labelRecordProps, labelRecordingRate, labelRecordingDuration,
                labelAdjustProps, labelFrameRate, comboBoxInput, comboBoxRecordingRate, comboBoxRecordingDuration, comboBoxFrameRate,
                checkBoxAlarmEnabled, buttonLive });
        }

        /// <summary>Shows the camera's input and whether its motion alarms are on.</summary>
        public override void DoInit()
        {
            base.DoInit();
            var camera = Obj as ClassBDvrCameraWindowLess;
            if (camera == null)
                return;
            comboBoxInput.Text = camera.Input.ToString();
            checkBoxAlarmEnabled.Checked = camera.Motion.AlarmEnabled;
        }
    }

    /// <summary>DVR page: host name, user, password, state, connect/disconnect and time synchronisation.</summary>
    public class FormBDvrPP : FormBObjPP
    {
        protected Label labelMainProps = new Label();
        protected Label labelSynchTIme = new Label();
        protected Label labelHostName = new Label();
        protected TextBox textBoxHostName = new TextBox();
        protected Label labelHostNameMessage = new Label();
        protected Label labelUserName = new Label();
        protected TextBox textBoxUserName = new TextBox();
        protected Label labelUserNameMessage = new Label();
        protected Label labelPassword = new Label();
        protected TextBox textBoxPassword = new TextBox();
        protected Label labelPasswordMessage = new Label();
        protected Label labelState = new Label();
        protected TextBox textBoxState = new TextBox();
        protected Button buttonConnect = new Button();
        protected Button buttonDisconnect = new Button();
        protected Button buttonSyncTime = new Button();
        protected Label label1 = new Label();
        protected Label label3 = new Label();
        protected Label labelDvrTime = new Label();
        protected Label labelPcTime = new Label();

        public FormBDvrPP()
        {
            Control[] controls = { labelMainProps, labelSynchTIme, labelHostName, textBoxHostName, labelHostNameMessage,
                labelUserName, textBoxUserName, labelUserNameMessage, labelPassword, textBoxPassword, labelPasswordMessage,
                labelState, textBoxState, buttonConnect, buttonDisconnect, buttonSyncTime, label1, label3, labelDvrTime, labelPcTime };
            Controls.AddRange(controls);
            textBoxState.ReadOnly = true;
            textBoxHostName.TextChanged += (s, e) => HostNameChanged();
            textBoxPassword.TextChanged += (s, e) => ValidatePassword(textBoxPassword.Text);
            buttonConnect.Click += (s, e) => SetConnected(true);
            buttonDisconnect.Click += (s, e) => SetConnected(false);
        }

        private IBDvr Dvr { get { return UnknownList != null && UnknownList.Count > 0 ? UnknownList[0] as IBDvr : null; } }

        public override void DoInit()
        {
            base.DoInit();
            if (Dvr != null)
                textBoxHostName.Text = Dvr.HostName;
        }

        public override void DoUpdate()
        {
            base.DoUpdate();
            if (Dvr == null)
                return;
            textBoxState.Text = new BDvrUtilsClass().GetBDvrStateDescription(Dvr.State);
            buttonDisconnect.Enabled = Dvr.Connected;
            EnableControls(!Dvr.Connected);
            ValidateAll();
        }

        private void HostNameChanged()
        {
            labelHostNameMessage.Text = string.IsNullOrEmpty(textBoxHostName.Text) ? "Адрес сервера не задан" : "";
            if (Dvr != null && string.IsNullOrEmpty(labelHostNameMessage.Text) && Dvr.HostName != textBoxHostName.Text)
            {
                Dvr.HostName = textBoxHostName.Text;
                Changed = true;
            }
            ValidateAll();
        }

        private void SetConnected(bool value)
        {
            if (Dvr == null || (value && !ReadyToConnect(Dvr)))
                return;
            Dvr.Connected = value;
            Changed = true;
            DoUpdate();
        }

        /// <summary>Keeps only the digits of the box.</summary>
        protected void IntTextBoxChanged(TextBox TextBox)
        {
            string digits = new string(Array.FindAll(TextBox.Text.ToCharArray(), char.IsDigit));
            if (digits != TextBox.Text)
                TextBox.Text = digits;
        }

        /// <summary>Puts Value back when the text is no number within Min..Max.</summary>
        protected void IntTextBoxValidate(TextBox TextBox, long Min, long Max, long Value)
        {
            long number;
            if (!long.TryParse(TextBox.Text, out number) || number < Min || number > Max)
                TextBox.Text = Value.ToString();
        }

        /// <summary>Whether an empty password is accepted.</summary>
        protected bool EnabledEmptyPassword { get; set; }

        /// <summary>Writes the password's fault to labelPasswordMessage; true when there is none.</summary>
        protected virtual bool ValidatePassword(string Value)
        {
            labelPasswordMessage.Text = (!EnabledEmptyPassword && string.IsNullOrEmpty(Value)) ? "Пароль не задан" : null;
            ValidateAll();
            return string.IsNullOrEmpty(labelPasswordMessage.Text);
        }

        protected virtual bool ReadyToConnect(object Source) { return true; }
        protected virtual void EnableControls(bool Enabled) { textBoxHostName.ReadOnly = !Enabled; }
        protected virtual void ValidateAll()
        {
            buttonConnect.Enabled = Dvr != null && !Dvr.Connected && string.IsNullOrEmpty(labelHostNameMessage.Text);
        }
    }
}
