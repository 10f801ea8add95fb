/*
 * Drives the device adapter directly, without sockets, and checks the framed replies and the disk
 * and application events it raises. A DEVINIT message picks the adapter and signs it on. Text
 * commands and hand-built image packets then go through ProcessMessage. Packet builds the binary
 * image messages that both the adapter test and the parser test feed in. Run holds one adapter
 * with the lists its handlers fill, so a test can read back the files written, the folders deleted
 * and the messages raised, in order. The parser test also covers a document made of several
 * packets and raw data files, and the batch test covers each refusal given to out-of-order control
 * messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CAControlComms;
using VELLENODeviceAdapter;
using Xunit;

namespace Tests
{
    public class AdapterTests
    {
        /// <summary>An image packet in the layout LCSDataFileParsing documents.</summary>
        internal static byte[] Packet(uint seq, int facing, int docType, string currency, string denomination, string serial, string typeName, byte[] image)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            w.Write((byte)facing); w.Write((byte)docType); w.Write(3);
            // The length written is the character count, which equals the byte count because ASCII
            // encoding gives one byte per character.
            foreach (string s in new[] { currency, denomination, serial, typeName }) { w.Write(s.Length); w.Write(Encoding.ASCII.GetBytes(s)); }
            w.Write(image.Length); w.Write(image);
            var packet = new MemoryStream();
            var h = new BinaryWriter(packet);
            // The 16-byte header is four ints: 1, the whole packet length (16 plus the body), the
            // sequence number, and 0. For the note packet of the first test the body is 6 + 7 + 6
            // + 9 + 8 + 7 = 43 bytes, so the length field holds 59.
            h.Write(1); h.Write(16 + (int)body.Length); h.Write(seq); h.Write(0); h.Write(body.ToArray());
            return packet.ToArray();
        }

        /// <summary>
        /// StartAnswer is what the BatchStartEvent handler returns, so a test can make the host
        /// refuse a batch by changing it between sends.
        /// </summary>
        class Run
        {
            public DeviceDataAdapter Adapter;
            public List<string> Written = new List<string>();
            public List<string> Deleted = new List<string>();
            public List<CAMessage> Messages = new List<CAMessage>();
            public BatchRejection StartAnswer = BatchRejection.OK;

            /// <summary>
            /// Text commands go in as ASCII bytes, the same way the DEVINIT message does.
            /// </summary>
            public string Send(string text) { return Reply(Adapter.ProcessMessage(Encoding.ASCII.GetBytes(text))); }

            public static string Reply(byte[] framed)
            {
                // A null reply, as an image packet gets, passes through unchanged. Otherwise the
                // first four bytes must be an int equal to the length of the rest, which is
                // decoded as UTF-8: for ACK; that int is 4.
                if (framed == null) return null;
                Assert.Equal(framed.Length - 4, BitConverter.ToInt32(framed, 0));
                return Encoding.UTF8.GetString(framed, 4, framed.Length - 4);
            }
        }

        /// <summary>
        /// Each sign-on gets a new storage folder, which is set as StoragePath0 before the adapter
        /// is built; GetDeviceName must give back the id sent as the third DEVINIT field.
        /// </summary>
        static Run SignOn(string deviceId)
        {
            string storage = DatabaseTests.NewFolder();
            DatabaseTests.SetValues(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths", "StoragePath0", storage);
            byte[] init = Encoding.ASCII.GetBytes("CONTROL,DEVINIT," + deviceId + ",LCS,127.0.0.1,127.0.0.2,127.0.0.3;");
            var run = new Run { Adapter = new DeviceArbitrator().GetDeviceClass(init) };
            Assert.Equal(deviceId, run.Adapter.GetDeviceName());
            run.Adapter.WriteDataToDisk += (path, data) => run.Written.Add(path);
            run.Adapter.DeleteDataFromDisk += path => run.Deleted.Add(path);
            run.Adapter.ApplicationMessageEvent += msg => run.Messages.Add(msg);
            run.Adapter.BatchStartEvent += () => run.StartAnswer;
            // The handlers are attached before the DEVINIT is processed, so whatever the sign-on
            // writes is already recorded.
            Assert.Equal("ACK;", Run.Reply(run.Adapter.ProcessMessage(init)));
            return run;
        }

        [Fact]
        public void DeviceSequenceGivesRepliesFilesAndApplicationMessages()
        {
            Run run = SignOn("DEV1");
            Assert.Equal("ACK;", run.Send("CONTROL,STARTBATCH,,12/01/2026 10:00:00,7,A,B,C,D;"));
            Assert.Equal("ACK;", run.Send("CONTROL,STARTSUB,,12/01/2026 10:00:01,7,1;"));
            byte[] front = Packet(1, 0, 0, "USD", "20", "AB123", "Note", new byte[] { 9, 9, 9 });
            // An image packet gets no reply at all.
            Assert.Null(run.Adapter.ProcessMessage(front));
            Assert.Equal("ACK;", run.Send("CONTROL,VALDOC,,1;"));
            Assert.Equal("ACK;", run.Send("CONTROL,ENDSUB,,12/01/2026 10:01:00,7,1,1;"));
            Assert.Equal("ACK;", run.Send("CONTROL,ENDBATCH,,12/01/2026 10:02:00,7,1;"));
            // An unknown command is refused with NAK followed by the text of the message it got.
            Assert.StartsWith("NAK,Bad Message : CONTROL,NOSUCHTHING", run.Send("CONTROL,NOSUCHTHING,1;"));

            Assert.Contains(run.Written, p => p.EndsWith("\\DEV1\\DEV1.xml") || p.EndsWith("DEV1.xml"));
            Assert.Contains(run.Written, p => p.EndsWith("\\7.xml"));
            Assert.Contains(run.Written, p => p.EndsWith("\\1.xml"));
            Assert.Contains(run.Written, p => p.Contains("\\valid"));
            // The one folder deleted is the batch folder: the written path ending in \7.xml with
            // 7.xml dropped and the trailing backslash kept.
            string batchDir = run.Written.First(p => p.EndsWith("\\7.xml"));
            Assert.Equal(batchDir.Substring(0, batchDir.Length - "7.xml".Length), run.Deleted.Single());
            // The list is compared in full, so signing on and the refused command raised no
            // application message; Messages[3] is the ValDoc carrying the 1 sent in VALDOC.
            Assert.Equal(new[] { "StartBatch", "StartSub", "RawDocument", "ValDoc", "EndSub", "EndBatch" },
                run.Messages.Select(m => m.Type.ToString()));
            Assert.Equal(new[] { "1" }, ((ValDoc)run.Messages[3]).ValidList);
        }

        [Fact]
        public void PacketParsesTheSameWithAndWithoutLengthPrefix()
        {
            byte[] packet = Packet(42, 1, 1, "EUR", "50", "MICR1", "Check", new byte[] { 1, 2, 3, 4 });
            // The second form has an extra four-byte int holding the packet length in front of it.
            byte[] prefixed = BitConverter.GetBytes(packet.Length).Concat(packet).ToArray();
            var parser = new LCSDataFileParsing();
            // Given only the first GetSocketMSGSize bytes, GetMessageLength must read the whole
            // packet length from the header.
            Assert.Equal(packet.Length, parser.GetMessageLength(packet.Take(parser.GetSocketMSGSize()).ToArray()));
            foreach (byte[] bytes in new[] { packet, prefixed })
            {
                var p = new LCSDataFileParsing();
                p.LoadDataBytes(bytes);
                Assert.Equal(42u, p.GetSequenceNumber(bytes));
                Assert.Equal(42u, p.sequenceNumber);
                // The facing 1 and document type 1 written by Packet read back as BACK_SIDE and
                // DOC_CHECK.
                Assert.Equal(LCSDataFileParsing.Facing.BACK_SIDE, p.documentFacing);
                Assert.Equal(LCSDataFileParsing.DOCTYPE.DOC_CHECK, p.documentType);
                Assert.Equal(new[] { "EUR", "50", "MICR1", "Check" }, new[] { p.Currency, p.denomination, p.SnMCnTn, p.DocType });
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, p.TiffImage);
            }
            // A document whose header announces three images is complete with the third.
            byte[] header = new byte[16];
            // A bare header has type 1, length 16 so that no body follows, sequence 42, and 3 at
            // offset 12.
            BitConverter.GetBytes(1).CopyTo(header, 0); BitConverter.GetBytes(16).CopyTo(header, 4);
            BitConverter.GetBytes(42).CopyTo(header, 8); BitConverter.GetBytes(3).CopyTo(header, 12);
            var parts = new List<LCSDataFileParsing>();
            foreach (byte[] bytes in new[] { header, packet, packet, packet })
            {
                parts.Add(new LCSDataFileParsing());
                parts.Last().LoadDataBytes(bytes);
            }
            var document = new iFXDocument(parts[0]);
            document.AddPacket(parts[1]);
            document.AddPacket(parts[2]);
            // Two of the three announced packets leave the document open.
            Assert.False(document.IsDocumentComplete);
            document.AddPacket(parts[3]);
            Assert.True(document.IsDocumentComplete);

            string file = Path.Combine(DatabaseTests.NewFolder(), "packet.dat");
            File.WriteAllBytes(file, packet);
            Assert.True(new LCSDataFileParsing().LoadRawDataFile(file));
            // A file that does not hold a packet makes LoadRawDataFile give false rather than
            // throw.
            File.WriteAllText(file, "not a packet");
            Assert.False(new LCSDataFileParsing().LoadRawDataFile(file));
        }

        [Fact]
        public void BatchRulesRefuseOutOfOrderMessages()
        {
            Run run = SignOn("DEV2");
            // Before any batch is open, both sub-batch starts and batch ends are refused with
            // NOTINBATCH.
            Assert.Equal("NAK,STARTSUB,NOTINBATCH;", run.Send("CONTROL,STARTSUB,,12/01/2026 10:00:01,7,1;"));
            Assert.Equal("NAK,ENDBATCH,NOTINBATCH;", run.Send("CONTROL,ENDBATCH,,12/01/2026 10:02:00,7,0;"));
            // The host's refusal comes back in the NAK as the number of the BatchRejection value.
            run.StartAnswer = BatchRejection.unlicensed;
            Assert.Equal("NAK,STARTBATCH," + (int)BatchRejection.unlicensed + ";", run.Send("CONTROL,STARTBATCH,,12/01/2026 10:00:00,7;"));
            run.StartAnswer = BatchRejection.none;
            // BatchRejection.none lets a batch through, as the ACK after it shows, so this NAK
            // comes from the empty batch number.
            Assert.Equal("NAK,STARTBATCH," + (int)BatchRejection.INVALIDBATCHINFO + ";", run.Send("CONTROL,STARTBATCH,,12/01/2026 10:00:00,;"));
            Assert.Equal("ACK;", run.Send("CONTROL,STARTBATCH,,12/01/2026 10:00:00,7;"));
            // A second batch is refused while one is open, even under a different number.
            Assert.Equal("NAK,STARTBATCH," + (int)BatchRejection.ALREADYINBATCH + ";", run.Send("CONTROL,STARTBATCH,,12/01/2026 10:00:00,8;"));
            Assert.Equal("ACK;", run.Send("CONTROL,STARTSUB,,12/01/2026 10:00:01,7,1;"));
            Assert.Equal("NAK,STARTSUB,INSUBBATCH;", run.Send("CONTROL,STARTSUB,,12/01/2026 10:00:01,7,2;"));
            // A forced sub-batch ends the open one and starts its own.
            Assert.Equal("ACK;", run.Send("CONTROL,FORCESUB,,12/01/2026 10:00:05,7,2;"));
            // While a sub-batch is open, the batch cannot end.
            Assert.Equal("NAK,ENDBATCH,INSUBBATCH;", run.Send("CONTROL,ENDBATCH,,12/01/2026 10:02:00,7,1;"));
            // A cancelled batch closes its open sub-batch, ends, and lets the next batch start.
            Assert.Equal("ACK;", run.Send("CONTROL,CANCELBATCH,,;"));
            Assert.False(run.Adapter.InBatch());
            // The two skipped messages belong to the accepted STARTBATCH and STARTSUB, as in the
            // first test, so the refused commands raised none. FORCESUB gave EndSub then StartSub,
            // and CANCELBATCH gave EndSub then EndBatch.
            Assert.Equal(new[] { "EndSub", "StartSub", "EndSub", "EndBatch" }, run.Messages.Skip(2).Select(m => m.Type.ToString()));
            Assert.Equal("ACK;", run.Send("CONTROL,STARTBATCH,,12/01/2026 11:00:00,8;"));
        }
    }
}
