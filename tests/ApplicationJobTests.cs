using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CAControlComms;
using VELLENOCommon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The receiver's application (5156) and administration (5156, 5152) jobs, with the device stand-in.
    /// </summary>
    public class ApplicationJobTests
    {
        /// <summary>
        /// Each call opens its own control connection, sends one line, returns one reply and
        /// disposes the connection, so two calls never share a connection.
        /// </summary>
        static string Command(string text)
        {
            using (var control = new FramedSocket("127.0.0.1", ServiceConnection.RECEIVER_PORT))
            {
                control.Send(text);
                return control.Receive();
            }
        }

        [Fact]
        public void ReservedDeviceTakesEveryCommandAndAnswers()
        {
            var device = new BlockingCollection<string>();
            using (var receiver = new ReceiverProcess())
            {
                var standIn = DeviceJobTests.StandIn(receiver, "DEV01", "127.0.0.1", 2, device);
                try
                {
                    using (var app = new AppClient())
                    using (var other = new AppClient())
                    {
                        Assert.Equal("1.0", app.Request<ReceiverInit>(new ClientInit(OperationMode.Client, "1.0")).ProtocolVersion);
                        // Counting is refused while the client has no device connected.
                        Assert.Contains("Client is not connected", app.Request<Nak>(new StartCounting(OperationMode.Synchronous)).Reason);
                        Assert.Contains("NO SUCH DEVICE", app.Request<Nak>(new ConnectDev(OperationMode.Synchronous, "NODEV")).Reason);
                        using (AppClient holder = DeviceJobTests.Reserve("DEV01"))
                        {
                            // While DEV01 is reserved, another client does not see it as available
                            // and cannot connect it, and the holder is told it is already
                            // connected.
                            Assert.Empty(other.Request<AvailDevList>(new ListAvailDev(OperationMode.Client)).DeviceList);
                            Assert.Contains("RESERVED BY", other.Request<Nak>(new ConnectDev(OperationMode.Synchronous, "DEV01")).Reason);
                            Assert.Contains("ALREADY CONNECTED", holder.Request<Nak>(new ConnectDev(OperationMode.Synchronous, "DEV01")).Reason);

                            holder.Send(new SetDevCfg(OperationMode.Synchronous, "1200", "ON", "SORT", "1", "EUR", "300", "BACK", "1"));
                            holder.Send(new GetDevCfg(OperationMode.Synchronous));
                            Assert.Equal("1200", holder.Next<DevCfg>().Speed);
                            holder.Send(new SetDevCfgEx(OperationMode.Synchronous, "900", "OFF", "COUNT", "USD", "ON", "200", "FULL", "BOTH", "8",
                                "OFF", "200", "FULL", "BOTH", "8", "ON", "100", "FULL", "FRONT", "1", "OFF", "200", "FULL", "FRONT", "8", "ON"));
                            holder.Send(new GetDevCfgEx(OperationMode.Synchronous));
                            DevCfgEx ex = holder.Next<DevCfgEx>();
                            Assert.Equal(new object[] { "900", false, true, true }, new object[] { ex.Speed, ex.CheckEnabled, ex.TicketEnabled, ex.SlipEnabled });
                            holder.Send(new GetMachineStatus(OperationMode.Synchronous));
                            Assert.Equal("IDLE", holder.Next<MachineStatus>().MachineState);
                            holder.Send(new ReadyToFeed(OperationMode.Synchronous));
                            Assert.NotNull(holder.Next<ReadyToFeedStatus>());
                            // A raw iFX command sent straight to DEV01 still reads speed 1200, so
                            // the 900 set through SetDevCfgEx did not change the plain
                            // configuration.
                            holder.Send(new CAiFXCommandMessage(OperationMode.Synchronous, "iFX,GETDEVCFG;", "DEV01"));
                            Assert.Equal("1200", holder.Next<DevCfg>().Speed);
                            foreach (CAMessage m in new CAMessage[] { new SetDoubleDetect(OperationMode.Synchronous, true),
                                new PauseProcessing(OperationMode.Synchronous), new ResumeProcessing(OperationMode.Synchronous) })
                                Assert.NotNull(holder.Request<Ack>(m));
                            // Counting one document gives a Document and then CountingStopped, in
                            // that order.
                            holder.Send(new StartCountingN(OperationMode.Synchronous, 1));
                            Assert.NotNull(holder.Next<Document>());
                            Assert.NotNull(holder.Next<CountingStopped>());
                            holder.Send(new GetCounts(OperationMode.Synchronous));
                            Assert.NotNull(holder.Next<CountValues>());
                            Assert.NotNull(holder.Request<Ack>(new StopCounting(OperationMode.Synchronous)));
                            // The first disconnect is acknowledged and the repeated one is
                            // refused.
                            Assert.NotNull(holder.Request<Ack>(new DisconnectDev(OperationMode.Client, "DEV01")));
                            Assert.NotNull(holder.Request<Nak>(new DisconnectDev(OperationMode.Client, "DEV01")));
                        }
                        // Once the holder is closed, DEV01 is listed as available again.
                        Assert.Contains("DEV01", other.Request<AvailDevList>(new ListAvailDev(OperationMode.Client)).DeviceList);
                    }
                    string[] seen = device.ToArray();
                    // Each command must have reached the device as a line containing its text: for
                    // example, StartCountingN with 1 arrives as STARTCOUNTINGN,1 and
                    // SetDoubleDetect(true) as SETDOUBLESDETECTION,ON.
                    foreach (string command in new[] { "SETDOUBLESDETECTION,ON", "PAUSEPROCESSING", "RESUMEPROCESSING", "STARTCOUNTINGN,1", "STOPCOUNTING", "GETCOUNTS" })
                        Assert.Contains(seen, l => l.Contains(command));
                }
                finally { standIn.Kill(); }
            }
        }

        [Fact]
        public void AdministrationOverTheXmlApi()
        {
            using (var receiver = new ReceiverProcess())
            using (var app = new AppClient())
            {
                // A fresh receiver runs on the trial licence: a limit of one connection and demo
                // mode on.
                CAReceiverStatusMessage status = app.Request<CAReceiverStatusMessage>(new CAReceiverStatusMessage(OperationMode.QUERY));
                Assert.Equal(new object[] { "Service Running", 1, true }, new object[] { status.ServiceStatus, status.ConnectionLimit, status.DemoMode });
                // A REQUEST gets its reply through Next, and the QUERY after it confirms the state
                // is kept.
                app.Send(new CAReceiverStatusMessage(OperationMode.REQUEST, "Pause"));
                Assert.Equal("Service Paused", app.Next<CAReceiverStatusMessage>().ServiceStatus);
                Assert.Equal("Service Paused", app.Request<CAReceiverStatusMessage>(new CAReceiverStatusMessage(OperationMode.QUERY)).ServiceStatus);
                app.Send(new CAReceiverStatusMessage(OperationMode.REQUEST, "Resume"));
                // The reply to Resume reads Service Resumed, whereas a later QUERY, as in the
                // control-channel test, gives Service Running.
                Assert.Equal("Service Resumed", app.Next<CAReceiverStatusMessage>().ServiceStatus);

                // Moving the storage path returns the new folder, and later queries keep giving
                // it.
                Assert.Equal(receiver.Storage, app.Request<CAPathsMessage>(new CAPathsMessage(OperationMode.QUERY)).Path);
                string moved = DatabaseTests.NewFolder();
                Assert.Equal(moved, app.Request<CAPathsMessage>(new CAPathsMessage(OperationMode.REQUEST, moved)).Path);
                Assert.Equal(moved, app.Request<CAPathsMessage>(new CAPathsMessage(OperationMode.QUERY)).Path);

                string logs = DatabaseTests.NewFolder();
                // Turning file logging on to the new folder creates exactly one CADOC*.log there.
                app.Send(new CALogConfigMessage(OperationMode.REQUEST, false, true, "Level2", logs));
                Assert.True(app.Next<CALogConfigMessage>().FileLogging);
                CALogConfigMessage log = app.Request<CALogConfigMessage>(new CALogConfigMessage(OperationMode.QUERY));
                Assert.Equal(new object[] { true, "Level2", logs }, new object[] { log.FileLogging, log.LoggingLevel, log.FileLoggingPath });
                Assert.Single(Directory.GetFiles(logs, "CADOC*.log"));

                // A key that is not valid changes nothing: the trial stays in force.
                app.Send(new CALicenseMessage(OperationMode.REQUEST, new byte[] { 1, 2, 3 }));
                Assert.Equal(1, app.Next<CALicenseMessage>().ConnectionLimit);
                Assert.True(app.Request<CALicenseMessage>(new CALicenseMessage(OperationMode.QUERY)).DemoMode);

                // The status goes to every application every 10 seconds.
                Assert.Equal(OperationMode.Broadcast, app.Next<CAReceiverStatusMessage>(12000).Operation);

                var standIn = DeviceJobTests.StandIn(receiver, "DEV07", "127.0.0.1", 1, null);
                using (AppClient holder = DeviceJobTests.Reserve("DEV07"))
                {
                    string enhanced = app.Request<CAReceiverEnhancedStatusMessage>(new CAReceiverEnhancedStatusMessage(OperationMode.QUERY)).EnhancedStatus;
                    // The enhanced status gives the device with its batch and sub-batch state,
                    // with fields parted by carriage returns.
                    Assert.StartsWith("DEV07\rNot In Batch\rNot In Subbatch\rSockets:\r", enhanced);
                    standIn.Kill();
                    Assert.NotNull(holder.Next<DevDisconnected>());
                }
            }
        }

        [Fact]
        public void ControlChannelCommands()
        {
            // Port 0 lets the system pick a free port; the listener is started before the receiver
            // is told to connect to it.
            var logLines = new TcpListener(IPAddress.Loopback, 0);
            logLines.Start();
            using (var receiver = new ReceiverProcess())
            {
                string identity = Environment.MachineName + ",Receiver";
                // Identify answers with the machine name and the role, joined by a comma.
                Assert.Equal(identity, Command("Identify"));
                Assert.Equal("Paths," + receiver.Storage, Command("Get Parameter,Paths"));
                Assert.Equal("ACK", Command("Set Parameter,Paths,/data/a,/data/b"));
                // The paths come back after the Paths label, split on commas; they are sorted so
                // the test does not depend on their order.
                Assert.Equal(new[] { "/data/a", "/data/b" }, Command("Get Parameter,Paths").Split(',').Skip(1).OrderBy(p => p));
                Assert.Equal("ACK", Command("Set Parameter,Logging,Level=Level4"));
                Assert.Contains(",Level=Level4,", Command("Get Parameter,Logging"));
                // Get License gives the connection limit, the demo mode and the days left, which
                // match the 1 device and 120 days in the status text below.
                Assert.Equal("1,True,120", Command("Get License"));
                Assert.Equal("NAK", Command("No Such Command"));

                var service = new ServiceConnection("127.0.0.1", ServiceConnection.RECEIVER_PORT);
                Assert.True(service.OpenConnection());
                Assert.StartsWith(" Receiving from 0 Devices : 0 In Batch : 0 In SubBatch \nServer Licensed for 1 devices. Demonstration period will expire in 120 days.", service.GetStatus());
                // A pause made over the control channel shows in the XML status, and resuming it
                // gives Service Running.
                Assert.True(service.Pause());
                using (var app = new AppClient())
                {
                    Assert.Equal("Service Paused", app.Request<CAReceiverStatusMessage>(new CAReceiverStatusMessage(OperationMode.QUERY)).ServiceStatus);
                    Assert.True(service.Resume());
                    Assert.Equal("Service Running", app.Request<CAReceiverStatusMessage>(new CAReceiverStatusMessage(OperationMode.QUERY)).ServiceStatus);
                }
                Assert.True(service.SendError("jam") && service.SendClear("jam"));
                Assert.True(service.SendLicenseKey(new byte[] { 9, 9, 9, 9 }));
                // With no device signed on, the enhanced status is empty text.
                Assert.Equal("", service.GetEnahancedStatus());
                // The control channel serves one connection at a time.
                Assert.True(service.CloseConnection());
                Assert.Equal("1,True,120", Command("Get License"));

                // Connect Logging answers with the identity and has the receiver open a connection
                // to the given host and port, which the listener then accepts.
                Assert.Equal(identity, Command("Connect Logging,127.0.0.1," + ((IPEndPoint)logLines.LocalEndpoint).Port));
                using (TcpClient logger = logLines.AcceptTcpClient())
                {
                    // This Identify is itself logged, so its line is what the loop waits for on
                    // the logging connection.
                    Command("Identify");
                    var buffer = new byte[4096];
                    // Reads time out after 5000 ms, so a line that never comes makes the read
                    // throw instead of blocking the test.
                    logger.ReceiveTimeout = 5000;
                    string text = "";
                    while (!text.Contains("Message received from ControlUI ... Identify"))
                        text += Encoding.ASCII.GetString(buffer, 0, logger.GetStream().Read(buffer, 0, buffer.Length));
                }
            }
            logLines.Stop();

            // a status whose reply cannot be read is no status, and no exception
            var dropping = new TcpListener(IPAddress.Loopback, 0);
            // This listener accepts the status client, takes its request and then resets the
            // connection instead of replying.
            dropping.Start();
            var lost = new ServiceConnection("127.0.0.1", ((IPEndPoint)dropping.LocalEndpoint).Port);
            Assert.True(lost.OpenConnection());
            Socket peer = dropping.AcceptSocket();
            // Closing with linger on and a zero timeout aborts the connection with a reset rather
            // than closing it normally.
            var reset = System.Threading.Tasks.Task.Run(() => { peer.Receive(new byte[64]); peer.LingerState = new LingerOption(true, 0); peer.Close(); });
            // The reset reaches GetStatus while it waits for the reply.
            Assert.Null(lost.GetStatus());
            // Waiting for the peer task makes sure the reset has happened before the listener
            // stops.
            reset.Wait();
            dropping.Stop();
        }

        [Fact]
        public void LoggingGoesToConsoleFileAndCommsLog()
        {
            string logs = DatabaseTests.NewFolder();
            // Each setting is a section, a name and a value joined by |: console, file and comms
            // logging on, level Level3, and files under the new folder.
            using (var receiver = new ReceiverProcess("Logging|Console|True", "Logging|FileLogging|True", "Logging|LogComms|True",
                "Logging|LogLevel|Level3", "Logging|LogFileBasePath|" + logs))
            using (var app = new AppClient())
            {
                // Console logging shows up in the process output.
                Assert.Contains("Listener Ready", receiver.Output);
                app.Request<ReceiverInit>(new ClientInit(OperationMode.Client, "1.0"));
                // The comms log, receiverlog.txt, records the ClientInit the client sent.
                Assert.Contains("Receiving: ClientInit", File.ReadAllText(Path.Combine(logs, "receiverlog.txt")));
                for (int i = 0; i < 101; i++) Command("Identify");
                string file = null;
                // Polls once a second until a CADOC*.log exists and is not empty, because the file
                // can lag behind the commands.
                for (int i = 0; i < 30 && (file = Directory.GetFiles(logs, "CADOC*.log").FirstOrDefault()) == null || new FileInfo(file).Length == 0; i++)
                    Thread.Sleep(1000);
                Assert.Contains("Message received from ControlUI ... Identify", File.ReadAllText(file));
            }
        }
    }
}
