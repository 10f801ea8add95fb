using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CAControlComms;
using Xunit;

namespace Tests
{
    public class MessagingTests
    {
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ClientGetsHostReplyOverFramedSocket()
        {
            int port = FreePort();
            var host = new CAHost(port);
            CAClient client = null;
            try
            {
                CAMessage received = null;
                host.MessageReceived += (conn, msg) => { received = msg; return new DevList(OperationMode.Response, new List<string> { "DEV1" }); };
                var reply = new ManualResetEvent(false);
                DevList got = null;
                client = new CAClient("127.0.0.1", port);
                client.MessageReceived += m => { got = m as DevList; reply.Set(); return null; };
                var deadline = DateTime.Now.AddSeconds(10);
                while (!client.Connected && DateTime.Now < deadline) Thread.Sleep(50);
                client.Send(new ListAllDev(OperationMode.GetParameter));
                Assert.True(reply.WaitOne(10000));
                Assert.IsType<ListAllDev>(received);
                Assert.Equal(new[] { "DEV1" }, got.DeviceList);
            }
            finally
            {
                if (client != null) client.ShutDown();
                host.ShutDown();
            }
        }

        [Fact]
        public void ApiMessagesSurviveArbitratorRoundTrip()
        {
            var devs = new List<string> { "A1", "B2" };
            var messages = new CAMessage[]
            {
                new CASessionMessage(LoggingVerbosity.Level2, StatusNotification.None, EWNotification.Error),
                new ClientInit(OperationMode.Client, "1.0"), new ReceiverInit(OperationMode.Response, "1.0"),
                new ListAllDev(OperationMode.Client), new ListAvailDev(OperationMode.Client),
                new DevList(OperationMode.Response, devs), new AvailDevList(OperationMode.Response, devs),
                new ConnectDev(OperationMode.Synchronous, "A1"), new DevConnected(OperationMode.Response, "A1"),
                new DisconnectDev(OperationMode.Client, "A1"), new GetDevCfgEx(OperationMode.Synchronous),
                new StartCounting(OperationMode.Synchronous), new StopCounting(OperationMode.Synchronous),
                new Ack(), new Nak(-1, "ERROR - NO SUCH DEVICE"),
                new CountingStarted(OperationMode.READY), new CountingStopped(OperationMode.READY),
                new StartBatch(OperationMode.READY_TO_PROCESS, "7"), new StartSub(OperationMode.READY_TO_PROCESS, "7", "1"),
                new EndSub(OperationMode.READY_TO_PROCESS, "7", "1"), new EndBatch(OperationMode.READY_TO_PROCESS, "7"),
                new Document(OperationMode.Deposit, "USD", "20", "Note", 42, "AB123", new byte[] { 1, 2, 3 }, new byte[] { 4, 5 }, 1),
                new ValDoc(OperationMode.READY_TO_PROCESS, devs), new PocketCancelled(OperationMode.READY, "2"),
                new DevDisconnected(OperationMode.NOTIFY, "A1"), new CAErrorMessage("Host connection lost", EWNotification.Error),
            };
            foreach (var m in messages)
            {
                CAMessage back = CAMessageArbitrator.CreateMessage(m.Message);
                Assert.NotNull(back);
                Assert.Equal(m.Type, back.Type);
                Assert.Equal(m.Message, back.Message);
            }
            var doc = (Document)CAMessageArbitrator.CreateMessage(messages[21].Message);
            Assert.Equal(new byte[] { 1, 2, 3 }, doc.FrontImage);
            Assert.Equal(42u, doc.SequenceNumber);
            Assert.Equal(OperationMode.Deposit, doc.Operation);
        }
    }
}
