// Stand-in for ivbind2Lib, the COM binding to the video management system's alarm servers (which can't be had
// here). An alarm server is a TCP listener at its address, written "<ip address>:<port>". Asking it for detector
// notifications connects to it, and the connection stays open until they are cancelled. The server sends one
// detector update a line:
//   <camera ip address> <dtSource|dtServer|dtBinary> <dsActivated|dsDeactivated> <UTC time, e.g. 2024-01-02T03:04:05Z>
// and closing the connection is its disconnect notification (the request-cancel notification is not played).
// An event sent to the server is the line "event <event id> <UTC time>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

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
        /// <summary>Open connections by alarm server address.</summary>
        private readonly Dictionary<string, TcpClient> servers = new Dictionary<string, TcpClient>();

        public event _IvBind2Events_OnDetectorUpdateEventHandler OnDetectorUpdate;
        public event _IvBind2Events_OnDetectorServerDisconnectEventHandler OnDetectorServerDisconnect;
        public event _IvBind2Events_OnDetectorRequestCancelEventHandler OnDetectorRequestCancel;

        public bool RequestDetectorNotifications(string ASIpAddress)
        {
            int colon = (ASIpAddress ?? "").LastIndexOf(':');
            int port;
            if (colon < 0 || !int.TryParse(ASIpAddress.Substring(colon + 1), out port))
                return false;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(ASIpAddress.Substring(0, colon), port);
            }
            catch (SocketException)
            {
                client.Close();
                return false;
            }
            lock (servers) servers[ASIpAddress] = client;
            new Thread(() => Read(ASIpAddress, client)) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>Plays the server's lines as detector updates until it closes; then, unless cancelled here, its disconnect.</summary>
        private void Read(string address, TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        detector detector = new detector
                        {
                            TriggerSource = new TriggerSource { IpAddress = f[0], Type = (DetectorType)Enum.Parse(typeof(DetectorType), f[1]) },
                            State = (DetectorState)Enum.Parse(typeof(DetectorState), f[2]),
                            TimeActivated = DateTime.Parse(f[3], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                        };
                        if (OnDetectorUpdate != null)
                            OnDetectorUpdate(detector);
                    }
                    catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("ivbind2: line skipped: " + line);
                    }
                }
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
            {
            }
            lock (servers)
            {
                TcpClient open;
                if (!servers.TryGetValue(address, out open) || open != client)
                    return;
                servers.Remove(address);
            }
            client.Close();
            if (OnDetectorServerDisconnect != null)
                OnDetectorServerDisconnect(address);
        }

        public void CancelDetectorNotifications(string ASIpAddress)
        {
            TcpClient client;
            lock (servers)
            {
                if (!servers.TryGetValue(ASIpAddress, out client))
                    return;
                servers.Remove(ASIpAddress);
            }
            client.Close();
        }

        public void SendEvent(string ASIpAddress, ushort EventId, object Data, DateTime TimeUtc)
        {
            TcpClient client;
            lock (servers)
                if (!servers.TryGetValue(ASIpAddress, out client))
                    throw new COMException("Alarm server not reachable");
            byte[] line = Encoding.ASCII.GetBytes("event " + EventId + " " + TimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\n");
            client.GetStream().Write(line, 0, line.Length);
        }
    }
}
