/*
 * Listens on the loopback address and, on a background thread, accepts each connection, keeps it
 * in a shared list and writes the same greeting to it once. Send then writes one line to every
 * connection kept so far, and Dispose stops the listener before closing those connections; both
 * take the same lock that guards the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DvrDrivers.Tests
{
    /// <summary>A video server for 002 on 127.0.0.1: greets each connection with its lines and the version line that ends a greeting.</summary>
    public sealed class VideoServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> peers = new List<TcpClient>();

        public VideoServer(int Port, params string[] Lines)
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            // The greeting is built once. Lines "camera 0 NONE Door" give "camera 0 NONE
            // Door\nversion 0 0 0\n", and no lines give the version line alone.
            byte[] greeting = Encoding.UTF8.GetBytes(string.Concat(Lines.Select(l => l + "\n")) + "version 0 0 0\n");
            new Thread(() =>
            {
                // Stopping the listener in Dispose makes AcceptTcpClient throw, and the empty
                // catch ends the accepting thread there.
                try
                {
                    while (true)
                    {
                        TcpClient peer = listener.AcceptTcpClient();
                        lock (peers) peers.Add(peer);
                        peer.GetStream().Write(greeting, 0, greeting.Length);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Read from the bound endpoint, so a port of 0 passed to the constructor gives back the
        /// free port the system chose.
        /// </summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Sends a line on every connection.</summary>
        public void Send(string Line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Line + "\n");
            lock (peers)
                foreach (TcpClient peer in peers)
                    peer.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Stop();
            lock (peers)
                foreach (TcpClient peer in peers)
                    peer.Close();
        }
    }
}
