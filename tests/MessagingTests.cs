/*
 * Exercises the messaging layer over loopback TCP. CAHost and CAClient are run against each other
 * and against raw sockets that write hand-built frames of a four-byte length followed by UTF-8
 * XML. Every message type is round-tripped through CAMessageArbitrator by its serialized text. The
 * socket tests wait on events or blocking collections with timeouts, and each shuts its host,
 * client or listener down in finally so that a failed assertion does not leave them running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CAControlComms;
using Xunit;

namespace Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// Binding to port 0 makes the system choose an unused port; the listener is stopped before
        /// returning so the caller can bind the port itself.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The host records the message it gets and answers with a one-entry DevList; the client
        /// captures that reply and sets the event. The loop waits up to 10 seconds for the
        /// connection, so Send is only called once the client is connected or the deadline has
        /// passed.
        /// </summary>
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

        /// <summary>
        /// Each message is rebuilt by CreateMessage from its own Message text and must keep both
        /// its Type and the exact text, so field order and formatting have to serialize the same
        /// way both ways.
        /// </summary>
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
            // Messages are rebuilt from text alone, so any message type not recognised here comes
            // back null and fails the NotNull check.
            foreach (var m in messages)
            {
                CAMessage back = CAMessageArbitrator.CreateMessage(m.Message);
                Assert.NotNull(back);
                Assert.Equal(m.Type, back.Type);
                Assert.Equal(m.Message, back.Message);
            }
            // Index 21 is the Document; its front image bytes, sequence number 42 and Deposit
            // operation must survive the text round trip.
            var doc = (Document)CAMessageArbitrator.CreateMessage(messages[21].Message);
            Assert.Equal(new byte[] { 1, 2, 3 }, doc.FrontImage);
            Assert.Equal(42u, doc.SequenceNumber);
            Assert.Equal(OperationMode.Deposit, doc.Operation);
            Assert.Equal(new byte[] { 4, 5 }, ((Document)messages[21]).BackImage);

            // what a message is built from is what it holds, on both sides
            var machines = new CAConnectedMachineMessage(OperationMode.Response, devs);
            Assert.Equal(devs, machines.machineNames);
            Assert.Equal(devs, ((CAConnectedMachineMessage)CAMessageArbitrator.CreateMessage(machines.Message)).machineNames);
            var finished = new CACollectionFinishedMessage(OperationMode.Response, "A1", 3);
            var process = new CACollectionProcessMessage(OperationMode.Response, "A1", 3);
            Assert.Equal(new object[] { "A1", 3, "A1", 3 }, new object[] { finished.Machine, finished.Response, process.Machine, process.Response });
            // The empty second path must survive the round trip, so the rebuilt list keeps both
            // entries.
            var paths = (CAPathsMessage)CAMessageArbitrator.CreateMessage(new CAPathsMessage(OperationMode.Response, new[] { "/data", "" }).Message);
            Assert.Equal(new[] { "/data", "" }, paths.Paths);
        }

        /// <summary>
        /// BitConverter writes the length in the machine's byte order, which is little-endian on
        /// the usual hosts, followed by the UTF-8 body.
        /// </summary>
        static byte[] Frame(string xml)
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(xml);
            return BitConverter.GetBytes(body.Length).Concat(body).ToArray();
        }

        /// <summary>
        /// The host must join a length prefix split across two writes 300 ms apart into one
        /// message, and a frame cut five bytes short by the peer's half-close must raise ClientLost
        /// once and deliver nothing.
        /// </summary>
        [Fact]
        public void FramesSplitOrCutShortAreReadOrDropped()
        {
            byte[] frame = Frame(new ListAllDev(OperationMode.Client).Message);
            int port = FreePort();
            var host = new CAHost(port);
            try
            {
                var received = new BlockingCollection<CAMessage>();
                var lost = new BlockingCollection<CAClientConnection>();
                host.MessageReceived += (conn, msg) => { received.Add(msg); return null; };
                host.ClientLost += lost.Add;
                using (var device = new TcpClient())
                {
                    // Connect is retried up to 100 times, 50 ms apart, in case the host is not
                    // listening yet.
                    for (int i = 0; i < 100 && !device.Connected; i++)
                        try { device.Connect("127.0.0.1", port); } catch (SocketException) { Thread.Sleep(50); }
                    NetworkStream stream = device.GetStream();
                    // the length prefix in two pieces
                    stream.Write(frame, 0, 2); stream.Flush(); Thread.Sleep(300);
                    stream.Write(frame, 2, frame.Length - 2);
                    CAMessage got;
                    Assert.True(received.TryTake(out got, 10000));
                    Assert.IsType<ListAllDev>(got);
                    // a frame cut short by the peer's close: the client is lost once
                    stream.Write(frame, 0, frame.Length - 5);
                    device.Client.Shutdown(SocketShutdown.Send);
                    CAClientConnection gone;
                    Assert.True(lost.TryTake(out gone, 10000));
                    // The second wait of one second confirms ClientLost is not raised again for
                    // the same connection.
                    Assert.False(lost.TryTake(out gone, 1000));
                    // A zero timeout checks at once that no partial frame was handed on as a
                    // message.
                    Assert.False(received.TryTake(out got, 0));
                }
            }
            finally
            {
                host.ShutDown();
            }

            // the client side reads a split prefix too, and stays down after ShutDown though its HostLost asks to go on
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new CAClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                var got = new BlockingCollection<CAMessage>();
                client.MessageReceived += m => { got.Add(m); return null; };
                client.HostLost += () => true;
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream stream = peer.GetStream();
                    stream.Write(frame, 0, 3); stream.Flush(); Thread.Sleep(300);
                    stream.Write(frame, 3, frame.Length - 3);
                    CAMessage message = null;
                    while (!(message is ListAllDev) && got.TryTake(out message, 10000)) { }
                    Assert.IsType<ListAllDev>(message);
                    client.ShutDown();
                    // After ShutDown the client must not reconnect even though its HostLost
                    // handler returns true; 2.5 seconds with no pending connection on the listener
                    // counts as staying down.
                    Thread.Sleep(2500);
                    Assert.False(listener.Pending(), "the client connected again after ShutDown");
                }
            }
            finally
            {
                client.ShutDown();
                listener.Stop();
            }
        }

        /// <summary>
        /// After EnableSocket connects to the listener, WriteLine must send "LogOut," followed by
        /// the formatted text, with no length prefix or line ending, so that one read of up to 256
        /// bytes returns exactly that string; ReceiveTimeout bounds the wait at 10 seconds.
        /// </summary>
        [Fact]
        public void SocketLoggingSendsTheFormattedLine()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                CALogOut.EnableSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    CALogOut.WriteLine("batch {0} of {1}", 7, "DEV01", LoggingVerbosity.Level0, "test");
                    var buffer = new byte[256];
                    peer.ReceiveTimeout = 10000;
                    int n = peer.GetStream().Read(buffer, 0, buffer.Length);
                    Assert.Equal("LogOut,batch 7 of DEV01", System.Text.Encoding.ASCII.GetString(buffer, 0, n));
                }
            }
            finally
            {
                // CALogOut is used through static calls, so the socket stays enabled for later
                // code unless it is turned off here.
                CALogOut.DisableSocket();
                listener.Stop();
            }
        }
    }
}
