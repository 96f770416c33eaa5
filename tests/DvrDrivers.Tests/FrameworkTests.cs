/*
 * The test class is itself the sink: it advises itself on the list's connection point, and OnState
 * records each state message as "name: text". A recorder is connected to a VideoServer, polled
 * until Connected, then disconnected, and the collected messages must be exactly the two expected
 * texts in that order. The list of messages is written and read under the same lock.
 */
using System.Collections.Generic;
using System.Threading;
using BDeviceLib;
using BDvrLib;
using BObjLib;
using DvrDomination;
using Xunit;

namespace DvrDrivers.Tests
{
    /// <summary>The framework stand-in as a host hears it: a recorder's states reach the sink advised on its list.</summary>
    public class FrameworkTests : _IBObj
    {
        private readonly List<string> messages = new List<string>();

        void _IBObj.OnChange(BObj Source) { }

        void _IBObj.OnState(BObj Source, BObjMessage Message)
        {
            // Only the message text is kept, so two states with the same text would appear as two
            // equal entries.
            lock (messages) messages.Add(Source.Name + ": " + (Message.MessageInfo as IBDeviceMessageInfo).Text);
        }

        [Fact]
        public void RecorderStatesReachTheHostAndADisconnectedRecorderStaysDisconnected()
        {
            var server = new VideoServer(0);
            var list = new ClassDvrList();
            try
            {
                (list as IBObjConnectionPointContainer).Advise(typeof(_IBObj).GUID, this);
                var dvr = new ClassDvr { Name = "rec" };
                new BObjUtilsClass().AddBObjToBObjList(dvr, list);
                dvr.HostName = "127.0.0.1";
                dvr.Port = server.Port;
                dvr.Connected = true;
                // Polls for at most 200 × 50 ms = 10 s; if Connected never comes, the loop simply
                // ends and the assertions below fail.
                for (int i = 0; i < 200 && dvr.State != BDvrState.Connected; i++)
                    Thread.Sleep(50);
                dvr.Connected = false;
                // The fixed 3 s pause leaves time for any further state message, so a third
                // message would make the exact comparison below fail.
                Thread.Sleep(3000);
                Assert.Equal(BDvrState.Disconnected, dvr.State);
                lock (messages) Assert.Equal(new[] { "rec: Подключен.", "rec: Потеря связи!" }, messages);
            }
            finally
            {
                (list as IBObjSpec).BeforeDone();
                (list as IBObjSpec).Done();
                server.Dispose();
            }
        }
    }
}
