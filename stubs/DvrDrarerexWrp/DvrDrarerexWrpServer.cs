// Stand-in for the COM server DvrDrarerexWrp (coclass DvrDrarerexWrpClass): the video server's integration
// wrapper, which can't be had here. It keeps one session per IIDK id for the hosts it is told are reachable,
// records what is sent, and raises OnMsg when a message "arrives" from the server.
using System.Collections.Generic;
using DvrDrarerexWrpLib;

namespace Stubs.DvrDrarerexWrp
{
    public class DvrDrarerexWrpServer : DvrDrarerexWrpLib.DvrDrarerexWrp
    {
        private readonly HashSet<long> sessions = new HashSet<long>();

        /// <summary>Host names Connect succeeds for.</summary>
        public readonly HashSet<string> ReachableHosts = new HashSet<string>();

        /// <summary>Everything sent, as "&lt;IidkId&gt;:&lt;text&gt;" (reactions and messages alike).</summary>
        public readonly List<string> Sent = new List<string>();

        public event _IDvrDrarerexWrp_OnMsgEventHandler OnMsg;

        public bool Connect(string HostName, int Port, long IidkId)
        {
            lock (sessions)
            {
                if (!ReachableHosts.Contains(HostName))
                    return false;
                sessions.Add(IidkId);
                return true;
            }
        }

        public void Disconnect(long IidkId)
        {
            lock (sessions) sessions.Remove(IidkId);
        }

        public bool IsConnected(long IidkId)
        {
            lock (sessions) return sessions.Contains(IidkId);
        }

        public bool SendMsg(long IidkId, string Msg)
        {
            return SendReactToCore(IidkId, Msg);
        }

        public bool SendReactToCore(long IidkId, string Msg)
        {
            lock (Sent)
            {
                if (!IsConnected(IidkId))
                    return false;
                Sent.Add(IidkId + ":" + Msg);
                return true;
            }
        }

        /// <summary>A message from the server for session IidkId.</summary>
        public void Receive(string Msg, long IidkId)
        {
            _IDvrDrarerexWrp_OnMsgEventHandler handler = OnMsg;
            if (handler != null)
                handler(Msg, IidkId);
        }
    }
}
