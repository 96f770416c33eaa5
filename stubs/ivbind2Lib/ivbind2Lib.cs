// Stand-in for ivbind2Lib, the COM binding to the video management system's alarm servers (which can't be had
// here). Alarm servers are the reachable addresses listed in Servers; detector notifications and events sent
// are kept in memory, and Raise* plays a server's notifications to every binding.
using System;
using System.Collections.Generic;

namespace ivbind2Lib
{
    public enum DetectorType { dtSource, dtServer, dtBinary }
    public enum DetectorState { dsDeactivated, dsActivated }

    public class TriggerSource
    {
        public string IpAddress { get; set; }
        public DetectorType Type { get; set; }
    }

    public class detector
    {
        public TriggerSource TriggerSource { get; set; }
        public DetectorState State { get; set; }
        public DateTime TimeActivated { get; set; }
    }

    public delegate void _IvBind2Events_OnDetectorUpdateEventHandler(detector detector);
    public delegate void _IvBind2Events_OnDetectorServerDisconnectEventHandler(string ASIpAddress);
    public delegate void _IvBind2Events_OnDetectorRequestCancelEventHandler(string ASIpAddress);

    public interface IvBind2
    {
        event _IvBind2Events_OnDetectorUpdateEventHandler OnDetectorUpdate;
        event _IvBind2Events_OnDetectorServerDisconnectEventHandler OnDetectorServerDisconnect;
        event _IvBind2Events_OnDetectorRequestCancelEventHandler OnDetectorRequestCancel;
        /// <summary>Asks the alarm server for detector notifications; false when it can't be reached.</summary>
        bool RequestDetectorNotifications(string ASIpAddress);
        void CancelDetectorNotifications(string ASIpAddress);
        void SendEvent(string ASIpAddress, ushort EventId, object Data, DateTime TimeUtc);
    }

    public class IvBind2Class : IvBind2
    {
        /// <summary>Alarm servers that answer.</summary>
        public static readonly HashSet<string> Servers = new HashSet<string>();
        /// <summary>Events sent, as "&lt;address&gt;:&lt;event id&gt;".</summary>
        public static readonly List<string> SentEvents = new List<string>();
        private static readonly List<IvBind2Class> bindings = new List<IvBind2Class>();

        public IvBind2Class()
        {
            lock (bindings) bindings.Add(this);
        }

        public event _IvBind2Events_OnDetectorUpdateEventHandler OnDetectorUpdate;
        public event _IvBind2Events_OnDetectorServerDisconnectEventHandler OnDetectorServerDisconnect;
        public event _IvBind2Events_OnDetectorRequestCancelEventHandler OnDetectorRequestCancel;

        public bool RequestDetectorNotifications(string ASIpAddress)
        {
            lock (Servers) return Servers.Contains(ASIpAddress);
        }

        public void CancelDetectorNotifications(string ASIpAddress) { }

        public void SendEvent(string ASIpAddress, ushort EventId, object Data, DateTime TimeUtc)
        {
            lock (Servers)
                if (!Servers.Contains(ASIpAddress))
                    throw new System.Runtime.InteropServices.COMException("Alarm server not reachable");
            lock (SentEvents) SentEvents.Add(ASIpAddress + ":" + EventId);
        }

        private static IvBind2Class[] All() { lock (bindings) return bindings.ToArray(); }

        public static void RaiseDetectorUpdate(detector Detector)
        {
            foreach (IvBind2Class b in All()) if (b.OnDetectorUpdate != null) b.OnDetectorUpdate(Detector);
        }

        public static void RaiseServerDisconnect(string ASIpAddress)
        {
            foreach (IvBind2Class b in All()) if (b.OnDetectorServerDisconnect != null) b.OnDetectorServerDisconnect(ASIpAddress);
        }
    }
}
