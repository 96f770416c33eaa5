/*
 * Represents an IndigoVision alarm server as a configurable device object under a DVR, combining
 * standard object and device behaviour from two aggregates with its own connection logic. Setting
 * Connected to true marks the state Get and starts a background thread that calls Connect or
 * Disconnect every 3 seconds until State matches the wanted flag. Setting Connected to false marks
 * a live link Disconnected and stops that thread. Detector notifications become state changes of
 * the sibling camera with the same IP address. Every change of State fires a state message, and
 * user actions are sent to the server as numbered events.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using BObjLib;
using ivbind2Lib;
using BObjCnfg;
using BDvrLib;
using BDeviceLib;
using BDvrCnfg;
using BDeviceCnfg;

namespace DvrIndigoVision
{
    [Guid("E7924EB9-85B1-4AC9-AC42-1E6A93A52639")]
    public partial class ClassAlarmServer : 
        IBObjSpec, BObj, IBObjCnfgInfo, BObjLib.IBObjPersistStorage,
        IBDevice, IBDeviceUserAction, IDvrIndigoVisionAlarmServer
    {
        #region Data
        
        /// <summary>
        /// The aggregates supply the standard object behaviour (name, parent, root, storage) and
        /// the device behaviour (Sdn, storage), and the explicit interface members below forward to
        /// their Value. Done disposes both and sets them to null, so after Done every member that
        /// reads BObj.Value or BDevice.Value fails, except the guarded Parent getter.
        /// </summary>
        private ClassBObjAggregate<IBObj>
            BObj;
        private ClassBObjAggregate<IBDevice>
            BDevice;

        /// <summary>
        /// Static, so it is shared by every instance of the class; UserActionExecute sends nothing
        /// while it is null.
        /// </summary>
        private static IvBind2 ivBind;
        private string ipAddress;
        /// <summary>
        /// This is the wanted connection flag, set through Connected, while state holds the actual
        /// link state; the worker thread reconciles the two.
        /// </summary>
        private bool connected;
        private BDvrState state = BDvrState.Disabled;
        private bool receiveDetectorNotifications;
        private Thread threadConnect;
        /// <summary>
        /// This is an auto-reset event that Close signals to end the worker's 3 second wait loop.
        /// </summary>
        private EventWaitHandle eventConnect;

        #endregion

        #region Methods

        public ClassAlarmServer()
        {
            BObj = new ClassBObjAggregate<IBObj>(typeof(BObjClass).GUID, this);
            BDevice = new ClassBObjAggregate<IBDevice>(typeof(BDeviceClass).GUID, this);
        }

        /// <summary>
        /// The event and the thread are created only when missing, so calling this again while the
        /// worker runs starts no second thread. The worker runs in the multithreaded COM apartment.
        /// </summary>
        private void Open()
        {
            if (eventConnect == null)
            {
                eventConnect = new EventWaitHandle(false, EventResetMode.AutoReset);
            }
            if (threadConnect == null)
            {
                threadConnect = new Thread(startConnect);
                threadConnect.SetApartmentState(ApartmentState.MTA);
                threadConnect.Start();
            }
        }

        /// <summary>
        /// Signalling the event makes the worker leave its loop and run Disconnect(false). The
        /// worker then gets up to 10 seconds to finish before it is aborted. The thread field is
        /// reset to null so a later Open starts a fresh worker.
        /// </summary>
        private void Close()
        {
            if (eventConnect != null)
            {
                eventConnect.Set();
            }
            if (threadConnect != null)
            {
                if (!threadConnect.Join(10000))
                {
                    threadConnect.Abort();
                }
                threadConnect = null;
            }
            if (eventConnect != null)
            {
                // The handle is closed only after the worker has stopped, because the worker's
                // loop waits on it.
                eventConnect.Close();
                eventConnect = null;
            }
        }

        /// <summary>
        /// This is the worker body. The first check runs at once, then one runs every 3 seconds
        /// until eventConnect is signalled. An exception in one pass is logged and the loop goes
        /// on. After the loop a final Disconnect(false) runs.
        /// </summary>
        private void startConnect()
        {
            try
            {
                do
                {
                    try
                    {
                        // connect
                        if (Connected && State != BDvrState.Connected)
                        {
                            Connect();
                        }
                        // disconnect
                        if (!Connected && BDvrState.Disabled != State)
                        {
                            Disconnect(true);
                        }
                    }
                    catch (Exception exception)
                    {
                        IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                            System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                while (!eventConnect.WaitOne(3000));

                Disconnect(false);
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Enumerates the objects under this server's parent that implement IDvrIndigoVisionCamera.
        /// It returns the first whose IpAddress is exactly equal to the argument, cast to
        /// IBDvrLive. It returns null when no camera matches or the list is empty.
        /// </summary>
        public IBDvrLive GetCamera(string ipAddress)
        {
            BObjUnknownList list = new BObjUtilsClass().EnumByInterfaceId(
                BObj.Value.Parent, typeof(IDvrIndigoVisionCamera).GUID, false);
            for (int i = 0; i < list.Count; i++)
            {
                IDvrIndigoVisionCamera camera = list[i] as IDvrIndigoVisionCamera;
                if (camera.IpAddress == ipAddress)
                {
                    return camera as IBDvrLive;
                }
            }
            return null;
        }

        /// <summary>
        /// Nothing happens unless the aggregate and its parent exist. The parent's critical section
        /// is held around the camera lookup and the state change, and finally releases it even if
        /// SetState throws.
        /// </summary>
        private void ivBind_OnDetectorUpdate(detector detector)
        {
            try
            {
                if (BObj != null && BObj.Value != null && BObj.Value.Parent != null)
                {
                    IBObjCriticalSection cs = BObj.Value.Parent as IBObjCriticalSection;
                    cs.Enter();
                    try
                    {
                        IBDvrLive camera = GetCamera(detector.TriggerSource.IpAddress);
                        if (camera != null)
                        {
                            // Source detectors raise Alarm only on activation, with the time
                            // converted to local time, and their deactivation is ignored. Server
                            // detectors switch DetectionOn or DetectionOff. Binary detectors map
                            // activated to Normal and any other state to Failed. Both of those
                            // pass TimeActivated unconverted, and other detector types are
                            // ignored.
                            switch (detector.TriggerSource.Type)
                            {
                                case DetectorType.dtSource:
                                    if (detector.State == DetectorState.dsActivated)
                                    {
                                        camera.SetState(BDvrLiveState.Alarm, detector.TimeActivated.ToLocalTime());
                                    }
                                    break;
                                case DetectorType.dtServer:
                                    camera.SetState(detector.State == DetectorState.dsActivated ?
                                        BDvrLiveState.DetectionOn : BDvrLiveState.DetectionOff, detector.TimeActivated);
                                    break;
                                case DetectorType.dtBinary:
                                    camera.SetState(detector.State == DetectorState.dsActivated ?
                                        BDvrLiveState.Normal : BDvrLiveState.Failed, detector.TimeActivated);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        cs.Leave();
                    }
                }
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Reacts only when the reported address equals the configured one. Setting State to Failed
        /// fires a state message, and because Connected stays true, the worker's next pass calls
        /// Connect again.
        /// </summary>
        private void ivBind_OnDetectorServerDisconnect(string ASIpAddress)
        {
            try
            {
                if (ipAddress == ASIpAddress)
                {
                    receiveDetectorNotifications = false;
                    State = BDvrState.Failed;
                }
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// A cancelled detector request is handled exactly like a disconnect of that server.
        /// </summary>
        private void ivBind_OnDetectorRequestCancel(string ASIpAddress)
        {
            ivBind_OnDetectorServerDisconnect(ASIpAddress);
        }

        #endregion

        #region Реализация интерфейса IBObjCnfgInfo

        string IBObjCnfgInfo.DefaultName
        {
            get
            {
                return "Сервер тревог";
            }
        }

        bool IBObjCnfgInfo.RenameEnabled
        {
            get
            {
                return true;
            }
        }

        bool IBObjCnfgInfo.RemoveEnabled
        {
            get
            {
                return true;
            }
        }

        bool IBObjCnfgInfo.Singleton
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The image list looks images up by this id, so the alarm server uses the entries
        /// registered for IBDvr, offset by its own State in GetIndexFor.
        /// </summary>
        Guid IBObjCnfgInfo.ImageIid
        {
            get
            {
                return typeof(IBDvr).GUID;
            }
        }


        bool IBObjCnfgInfo.MultiSelectEnabled
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Реализация интерфейса IBObjSpec

        void IBObjSpec.Init(object vData)
        {
        }

        /// <summary>
        /// The worker thread is stopped here, before Done disposes the aggregates that the object's
        /// members depend on.
        /// </summary>
        void IBObjSpec.BeforeDone()
        {
            Close();
        }

        void IBObjSpec.Done()
        {
            if (BObj != null)
            {
                BObj.Dispose();
                BObj = null;
            }
            if (BDevice != null)
            {
                BDevice.Dispose();
                BDevice = null;
            }
        }

        #endregion

        #region Реализация интерфейса IBObj

        string IBObj.Name
        {
            get
            {
                return BObj.Value.Name;
            }
            set
            {
                BObj.Value.Name = value;
            }
        }

        /// <summary>
        /// Unlike the other forwarding members, this getter returns null instead of throwing once
        /// the aggregate has been disposed.
        /// </summary>
        BObj IBObj.Parent
        {
            get
            {
                // получить доступ к свойству через объект приведённый к
                // двоичному интерфейсу только после Init
                if (BObj == null || BObj.Value == null)
                {
                    return null;
                }
                return BObj.Value.Parent;
            }
            set
            {
                BObj.Value.Parent = value;
            }
        }

        BObj IBObj.Root
        {
            get
            {
                return BObj.Value.Root;
            }
        }

        #endregion

        #region Реализация интерфейса IBObjByClass

        public Guid ObjectClass
        {
            get
            {
                return typeof(ClassAlarmServer).GUID;
            }
        }

        #endregion

        #region Реализация интерфейса IBObjIPersistStorage

        /// <summary>
        /// Base object and device data are loaded first, then the address from key nvrIpAddress,
        /// defaulting to an empty string. Loading only assigns the address; it neither connects nor
        /// disconnects.
        /// </summary>
        void BObjLib.IBObjPersistStorage.Load(BObjStorage pStorage, bool Init, bool Recursive)
        {
            (BObj.Value as BObjLib.IBObjPersistStorage).Load(pStorage, Init, Recursive);
            (BDevice.Value as BObjLib.IBObjPersistStorage).Load(pStorage, Init, Recursive);
            IpAddress = pStorage.ReadStr("nvrIpAddress", "");
        }

        void BObjLib.IBObjPersistStorage.Save(BObjStorage pStorage, bool Recursive)
        {
            (BObj.Value as BObjLib.IBObjPersistStorage).Save(pStorage, Recursive);
            (BDevice.Value as BObjLib.IBObjPersistStorage).Save(pStorage, Recursive);
            // Written under the same key that Load reads, so a save followed by a load restores
            // the address.
            pStorage.WriteStr("nvrIpAddress", IpAddress);
        }

        #endregion
        
        #region Реализация интерфейса IBDevice

        object IBDevice.Sdn
        {
            get
            {
                return BDevice.Value.Sdn;
            }
            set
            {
                BDevice.Value.Sdn = value;
            }
        }

        BDeviceType IBDevice.DeviceType
        {
            get
            {
                return BDeviceType.IndigoVisionServer;
            }
        }

        /// <summary>
        /// Connected maps to Online, and Disabled and Disconnected both map to Normal. Any other
        /// value, such as Failed, Get or Reconnect, maps to FatalError.
        /// </summary>
        BDeviceState IBDevice.State
        {
            get
            {
                switch (state)
                {
                    case BDvrState.Connected:
                        return BDeviceState.Online;
                    case BDvrState.Disabled:
                        return BDeviceState.Normal;
                    case BDvrState.Disconnected:
                        return BDeviceState.Normal;
                    default:
                        return BDeviceState.FatalError;
                }
            }
        }

        #endregion

        #region Реализация интерфейса IBDeviceUserAction

        /// <summary>
        /// Sends only while ivBind exists, the link is wanted and State is Connected, and returns
        /// true on success. Index is cast to ushort, which in an unchecked context wraps, so 70000
        /// becomes 4464. The timestamp is the current UTC time. The method returns false when not
        /// connected or when the send throws; Num only numbers the attempt.
        /// </summary>
        private bool UserActionExecute(int Index, int Num)
        {
            try
            {
                if (ivBind != null && Connected &&
                    State == BDvrState.Connected)
                {
                    ivBind.SendEvent(ipAddress, (ushort)Index, null, DateTime.Now.ToUniversalTime());
                    return true;
                }
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Makes up to three attempts, for i = 1, 2 and 3, with no pause between them, and stops at
        /// the first that returns true.
        /// </summary>
        void IBDeviceUserAction.Execute(int Index)
        {
            try
            {
                for (int i = 1; i < 4; i++)
                {
                    if (UserActionExecute(Index, i))
                    {
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                IndigoVisionEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        #endregion
        
        #region Реализация интерфейса IDvrIndigoVisionAlarmServer

        public string IpAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }

        /// <summary>
        /// Acts only on a real change. True sets State to Get before Open starts the worker. False
        /// marks only a Connected link as Disconnected, then Close blocks until the worker has run
        /// its final Disconnect or been aborted.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                if (connected != value)
                {
                    connected = value;

                    if (value)
                    {
                        State = BDvrState.Get; // ждать связи
                        Open();
                    }
                    else
                    {
                        if (State == BDvrState.Connected)
                        {
                            State = BDvrState.Disconnected; // потеря связи
                        }
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a real change. The message is built only when the object exposes IBObjCnfg
        /// with a message info list. The new state goes in as Data, and GetItemFor picks the
        /// matching message info. FireOnState then delivers it.
        /// </summary>
        public BDvrState State
        {
            get
            {
                return state;
            }
            set
            {
                if (state != value)
                {
                    state = value;

                    IBObjCnfg objCnfg = new BObjUtilsClass().FindInterface(this,
                        typeof(IBObjCnfg).GUID) as IBObjCnfg;
                    if (objCnfg != null)
                    {
                        IBObjCnfgMessageInfoList messageInfoList = objCnfg.GetMessageInfoList();
                        if (messageInfoList != null)
                        {
                            BObjMessage msg = new BObjMessageClass();
                            try
                            {
                                msg.DateTime = DateTime.Now;
                                msg.Data = value;
                                msg.MessageInfo = messageInfoList.GetItemFor(this, value);
                                new BObjUtilsClass().FireOnState(this, msg);
                            }
                            finally
                            {
                                // The message is released in finally, so the COM reference is
                                // dropped even when building or firing it throws.
                                if (Marshal.IsComObject(msg)) Marshal.ReleaseComObject(msg);
                                msg = null;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
