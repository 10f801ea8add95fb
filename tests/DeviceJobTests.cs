/*
 * Runs the receiver as a separate process and drives it from both sides. The device side is either
 * the DeviceStandIn program, started under mono against port 7272, or a FramedSocket that signs on
 * and sends CONTROL text messages and data packets. The application side is an AppClient that
 * waits for a device to be listed, reserves it and reads typed messages in arrival order. The
 * tests check that a counted batch reaches the application with its images and is stored on disk,
 * that device events are relayed and GETTIME answered, that document confirmation and queue limits
 * hold documents back or pause the device, and that a device signing on again can close the batch
 * it left open.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using CAControlComms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The receiver's device-side jobs, run as the README runs them: the receiver, the device
    /// stand-in (or a device socket) and an application on 5156 that reserves the device.
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Both images are read once and later compared byte for byte with what the application
        /// receives.
        /// </summary>
        static readonly byte[] Front = File.ReadAllBytes(Image("front", System.Drawing.Color.White));
        static readonly byte[] Back = File.ReadAllBytes(Image("back", System.Drawing.Color.Gray));

        /// <summary>
        /// Writes the PNG to its own fresh folder and returns the path, so the static fields can
        /// read the bytes back.
        /// </summary>
        static string Image(string name, System.Drawing.Color color)
        {
            string path = Path.Combine(DatabaseTests.NewFolder(), name + ".png");
            File.WriteAllBytes(path, DatabaseTests.PngImage(color).ToArray());
            return path;
        }

        internal static System.Diagnostics.Process StandIn(ReceiverProcess receiver, string id, string address, int documents, BlockingCollection<string> output, byte[] image = null)
        {
            // The image files go in the parent of the receiver's storage folder, outside the
            // per-device tree the tests inspect.
            string front = Path.Combine(receiver.Storage, "..", "front.png"), back = Path.Combine(receiver.Storage, "..", "back.png");
            // A given image replaces both sides with the same bytes.
            File.WriteAllBytes(front, image ?? Front);
            File.WriteAllBytes(back, image ?? Back);
            return receiver.Start("mono", "DeviceStandIn.exe 127.0.0.1 7272 " + id + " " + address + " " + front + " " + back + " " + documents,
                line => { if (output != null) output.Add(line); });
        }

        internal static AppClient Reserve(string device)
        {
            var app = new AppClient();
            // Polls ListAllDev up to 50 times at 200 ms, about ten seconds, until the device is
            // listed; ConnectDev must then answer with DevConnected.
            for (int i = 0; i < 50 && !app.Request<DevList>(new ListAllDev(OperationMode.GetParameter)).DeviceList.Contains(device); i++) Thread.Sleep(200);
            Assert.NotNull(app.Request<DevConnected>(new ConnectDev(OperationMode.Synchronous, device)));
            return app;
        }

        [Fact]
        public void BatchReachesApplicationWithImagesAndIsStored()
        {
            using (var receiver = new ReceiverProcess())
            {
                var device = StandIn(receiver, "DEV01", "127.0.0.1", 3, null);
                try
                {
                    using (AppClient app = Reserve("DEV01"))
                    {
                        app.Send(new StartCounting(OperationMode.Synchronous));
                        Assert.Equal("1", app.Next<StartBatch>().BatchNumber);
                        Assert.NotNull(app.Next<StartSub>());
                        Document note = app.Next<Document>();
                        Assert.Equal(new object[] { "USD", "20", "Note", 1u }, new object[] { note.Currency, note.Denomination, note.DocType, note.SequenceNumber });
                        Assert.Equal(Front, note.FrontImage);
                        Assert.Equal(Back, note.BackImage);
                        Assert.NotNull(app.Next<CountingStopped>());
                    }
                    // Storage is laid out as device folder, one batch folder, one sub-batch
                    // folder; Single throws if there is more than one of either.
                    string sub = Directory.GetDirectories(Directory.GetDirectories(Path.Combine(receiver.Storage, "DEV01")).Single()).Single();
                    string[] files = Directory.GetFiles(sub).Select(Path.GetFileName).ToArray();
                    // Three documents give six .dat files, two per document.
                    Assert.Equal(6, files.Count(f => f.EndsWith(".dat")));
                    Assert.Contains("1.xml", files);
                    foreach (string kind in new[] { "valid", "OCRCorrection", "DENOMCorrection", "SDNotification" })
                        Assert.Contains(files, f => f.StartsWith(kind) && f.EndsWith(".xml"));
                    // The OCR correction file must carry the serial number "SN1X".
                    Assert.Contains("SN1X", File.ReadAllText(Directory.GetFiles(sub, "OCRCorrection*").Single()));
                    // A device-level XML file named after the device sits at the top of its
                    // folder.
                    Assert.True(File.Exists(Path.Combine(receiver.Storage, "DEV01", "DEV01.xml")));
                }
                finally { device.Kill(); }
            }
        }

        [Fact]
        public void DeviceEventsAreRelayedAndTimeIsAnswered()
        {
            using (new ReceiverProcess())
            using (FramedSocket device = FramedSocket.SignOn("DEV03"))
            {
                using (AppClient app = Reserve("DEV03"))
                {
                    // GETTIME is answered directly to the device with a SETTIME message.
                    device.Send("CONTROL,GETTIME;");
                    Assert.StartsWith("SETTIME,", device.Receive());
                    string[] events = { "MACHINESTATUS,IDLE,0,0", "READYTOFEEDSTATUS,0,1", "ERROR,42", "ERRORCLEARED", "POCKETCANCELLED,2",
                        "COUNTINGSTARTED", "COUNTINGSTOPPED" };
                    foreach (string e in events)
                        Assert.Equal("ACK;", device.Control(e));
                    // COUNTVALUES and DEVCFG are sent without waiting for any reply.
                    device.Send("CONTROL,COUNTVALUES,1,0,0,USD20,3;");
                    device.Send("CONTROL,DEVCFG,1,800,OFF,COUNT,0,USD,200,FRONT,8;");
                    // The application receives the relayed events in the order the device sent
                    // them.
                    Assert.Equal("IDLE", app.Next<MachineStatus>().MachineState);
                    Assert.NotNull(app.Next<ReadyToFeedStatus>());
                    Assert.Equal("42", app.Next<Error>().Code);
                    Assert.NotNull(app.Next<ErrorCleared>());
                    Assert.Equal("2", app.Next<PocketCancelled>().PocketNumber);
                    Assert.NotNull(app.Next<CountingStarted>());
                    Assert.NotNull(app.Next<CountingStopped>());
                    Assert.NotNull(app.Next<CountValues>());
                    Assert.Equal("800", app.Next<DevCfg>().Speed);

                    // a message cut short by the device's close ends the device
                    device.Client.GetStream().Write(BitConverter.GetBytes(100), 0, 4);
                    device.Write(new byte[10]);
                    device.Client.Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);
                    Assert.Equal("DEV03", app.Next<DevDisconnected>(20000).Device);
                }
            }
        }

        [Fact]
        public void ConfirmedDeviceDocumentWaitsForDocAccepted()
        {
            using (new ReceiverProcess())
            using (FramedSocket device = FramedSocket.SignOn("DEV04"))
            {
                using (AppClient app = Reserve("DEV04"))
                using (FramedSocket data = FramedSocket.Data("127.0.0.1"))
                {
                    // Confirmation is enabled before the batch and sub-batch start.
                    foreach (string m in new[] { "DOCCONFIRMATION,,Enable", "STARTBATCH,,12/01/2026 10:00:00,1", "STARTSUB,,12/01/2026 10:00:01,1,1" })
                        Assert.Equal("ACK;", device.Control(m));
                    // Packet side 0 carries the front image and side 1 the back image of sequence
                    // 1.
                    data.Write(AdapterTests.Packet(1, 0, 0, "USD", "20", "SN1", "Note", Front));
                    data.Write(AdapterTests.Packet(1, 1, 0, "USD", "20", "SN1", "Note", Back));
                    // No document may reach the application within 2 s while it waits for
                    // confirmation.
                    Assert.Null(app.Next<Document>(2000));
                    // Accepting sequence 1 releases the held document.
                    device.Send("CONTROL,DOCACCEPTED,1,,ACCEPT,0,1;");
                    Document doc = app.Next<Document>();
                    Assert.Equal(1u, doc.SequenceNumber);
                    Assert.Equal(Back, doc.BackImage);
                }
            }
        }

        [Fact]
        public void FullQueuePausesTheDeviceAndDrainedQueueResumesIt()
        {
            var output = new BlockingCollection<string>();
            // The receiver is started with a queue high-water mark of 10 and a low-water mark of
            // 2.
            using (var receiver = new ReceiverProcess("Queueing|QueueHWM|#10", "Queueing|QueueLWM|#2"))
            {
                // Images large enough that the socket of an application that stops reading fills, and the queue behind it.
                var device = StandIn(receiver, "DEV05", "127.0.0.1", 40, output, new byte[1 << 20]);
                try
                {
                    using (AppClient app = Reserve("DEV05"))
                    {
                        // Resetting Reading stops the client from reading, so messages back up
                        // into the receiver's queue.
                        app.Reading.Reset();
                        app.Send(new StartCounting(OperationMode.Synchronous));
                        Assert.True(NextLine(output, "iFX, PAUSEPROCESSING;"));
                        app.Reading.Set();
                        Assert.True(NextLine(output, "iFX, RESUMEPROCESSING;"));
                        // With pausing in between, the run takes longer, so 30 s are allowed.
                        Assert.NotNull(app.Next<CountingStopped>(30000));
                    }
                }
                finally { device.Kill(); }
            }
        }

        /// <summary>
        /// Consumes lines until one contains the text; lines before it are dropped, and it returns
        /// false when no line arrives within 30 s.
        /// </summary>
        static bool NextLine(BlockingCollection<string> output, string text)
        {
            string line;
            while (output.TryTake(out line, 30000)) if (line.Contains(text)) return true;
            return false;
        }

        [Fact]
        public void SignedOnAgainDeviceResumesOnlyItsOpenBatch()
        {
            using (new ReceiverProcess())
            {
                // Starts batch 5 and its sub-batch, then drops the connection without ending
                // either.
                FramedSocket device = FramedSocket.SignOn("DEV06");
                Assert.Equal("ACK;", device.Control("STARTBATCH,,12/01/2026 10:00:00,5"));
                Assert.Equal("ACK;", device.Control("STARTSUB,,12/01/2026 10:00:01,5,1"));
                device.Dispose();
                // Waits 2.5 s so the receiver handles the closed connection before the same id
                // signs on again.
                Thread.Sleep(2500);
                device = FramedSocket.SignOn("DEV06");
                // Ending sub-batch and batch 5 on the new connection must be accepted, so the open
                // batch carried over.
                Assert.Equal("ACK;", device.Control("ENDSUB,,12/01/2026 10:01:00,5,1,0"));
                Assert.Equal("ACK;", device.Control("ENDBATCH,,12/01/2026 10:02:00,5,1"));
                device.Dispose();
                Thread.Sleep(2500);
                device = FramedSocket.SignOn("DEV06");
                // After batch 5 has ended, a new batch 6 is accepted.
                Assert.Equal("ACK;", device.Control("STARTBATCH,,12/01/2026 11:00:00,6"));
                device.Dispose();
            }
        }
    }
}
