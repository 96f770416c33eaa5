// Stand-in for the COM server DvrDrarerexWrp (coclass DvrDrarerexWrpClass, ProgID DvrDrarerexWrp.DvrDrarerexWrp): the video
// server's integration wrapper, which can't be had here. Connect opens a TCP connection to HostName:Port for the IIDK id;
// every reaction or message sent under that id is written to it as one line (UTF-8, "\n"), and every line the server writes
// back is raised as OnMsg(line, IidkId). The session lasts until Disconnect or until the server closes the connection.
// Under Mono, Microsoft.VisualBasic's CreateObject creates this class by its ProgId when its assembly lies beside the host.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DvrDrarerexWrpLib;

namespace Stubs.DvrDrarerexWrp
{
    [ProgId("DvrDrarerexWrp.DvrDrarerexWrp"), Guid("C9733CBF-70E1-4B11-9B05-33ACC601C8B4")]
    public class DvrDrarerexWrpServer : DvrDrarerexWrpLib.DvrDrarerexWrp
    {
        private readonly Dictionary<long, TcpClient> sessions = new Dictionary<long, TcpClient>();

        public event _IDvrDrarerexWrp_OnMsgEventHandler OnMsg;

        public bool Connect(string HostName, int Port, long IidkId)
        {
            Disconnect(IidkId);
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(HostName, Port);
            }
            catch (SocketException)
            {
                client.Close();
                return false;
            }
            lock (sessions) sessions[IidkId] = client;
            new Thread(() => Read(client, IidkId)) { IsBackground = true }.Start();
            return true;
        }

        private void Read(TcpClient Client, long IidkId)
        {
            try
            {
                StreamReader reader = new StreamReader(Client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    _IDvrDrarerexWrp_OnMsgEventHandler handler = OnMsg;
                    if (handler != null)
                        handler(line, IidkId);
                }
            }
            catch (IOException) { }
            catch (System.ObjectDisposedException) { }
            TcpClient current;
            lock (sessions)
                if (sessions.TryGetValue(IidkId, out current) && current == Client)
                    sessions.Remove(IidkId);
            Client.Close();
        }

        public void Disconnect(long IidkId)
        {
            TcpClient client;
            lock (sessions)
                if (sessions.TryGetValue(IidkId, out client))
                    sessions.Remove(IidkId);
            if (client != null)
                client.Close();
        }

        public bool IsConnected(long IidkId)
        {
            lock (sessions) return sessions.ContainsKey(IidkId);
        }

        public bool SendMsg(long IidkId, string Msg)
        {
            return SendReactToCore(IidkId, Msg);
        }

        public bool SendReactToCore(long IidkId, string Msg)
        {
            lock (sessions)
            {
                TcpClient client;
                if (!sessions.TryGetValue(IidkId, out client))
                    return false;
                try
                {
                    byte[] line = Encoding.UTF8.GetBytes(Msg + "\n");
                    client.GetStream().Write(line, 0, line.Length);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }
        }
    }
}
