// Stand-in for an LCS scanning device, which this machine has not. It signs on to the receiver,
// answers the receiver's iFX commands as a device does and, when counting starts, sends a batch of
// documents (front and back image packets taken from two image files) with their validation.
//
// Usage: DeviceStandIn <host> <port> <deviceId> <localAddress> <frontImage> <backImage> [documentsPerBatch]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        static Socket control;
        static Socket data;
        static readonly object sendLock = new object();
        static readonly ManualResetEvent resumed = new ManualResetEvent(true);
        static readonly AutoResetEvent answered = new AutoResetEvent(false);
        static volatile bool stopRequested;
        static volatile bool counting;
        static byte[] frontImage, backImage;
        static string host, address;
        static int port, documentsPerBatch = 3, batchNumber, nextSequence = 1, batchTotal;
        static string machineState = "IDLE";
        // Settings after the version, in the order SETDEVCFG / SETDEVCFGEX send them.
        static string[] config = { "800", "OFF", "SORT", "0", "USD", "200", "BOTH", "256" };
        static string[] configEx = { "800", "OFF", "SORT", "USD", "CURRENCY", "ON", "200", "FULL", "BOTH", "256",
            "CHECK", "OFF", "200", "FULL", "BOTH", "256", "TICKET", "OFF", "200", "FULL", "FACEONLY", "256",
            "GENERIC", "OFF", "200", "FULL", "FACEONLY", "256", "SLIP", "OFF" };

        static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.Error.WriteLine("usage: DeviceStandIn <host> <port> <deviceId> <localAddress> <frontImage> <backImage> [documentsPerBatch]");
                return 2;
            }
            host = args[0];
            port = int.Parse(args[1]);
            address = args[3];
            frontImage = File.ReadAllBytes(args[4]);
            backImage = File.ReadAllBytes(args[5]);
            if (args.Length > 6)
            {
                documentsPerBatch = int.Parse(args[6]);
            }

            control = Connect();
            SendControl("CONTROL,DEVINIT," + args[2] + ",LCS," + address + "," + address + "," + address + ";");
            string reply = ReadFrame(control);
            Console.WriteLine("DEVINIT: " + reply);
            if (reply == null || !reply.StartsWith("ACK"))
            {
                return 1;
            }
            OpenDataSocket();

            for (string frame; (frame = ReadFrame(control)) != null; )
            {
                Console.WriteLine("<- " + frame);
                foreach (string command in frame.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Handle(command.Split(','));
                }
            }
            Console.WriteLine("receiver closed the connection");
            return 0;
        }

        static Socket Connect()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Parse(address), 0));
            socket.Connect(host, port);
            return socket;
        }

        /// <summary>
        /// A second connection that sends nothing: the receiver pings it and takes image packets on it.
        /// </summary>
        static void OpenDataSocket()
        {
            data = Connect();
            byte[] ping = new byte[16];
            for (int got = 0; got < ping.Length; )
            {
                int n = data.Receive(ping, got, ping.Length - got, SocketFlags.None);
                if (n == 0)
                {
                    throw new IOException("data socket closed before the ping");
                }
                got += n;
            }
            data.Send(ping);
        }

        static void Handle(string[] fields)
        {
            string command = fields.Length > 1 ? fields[1].Trim() : "";
            if (fields[0] == "ACK" || fields[0] == "NAK")
            {
                answered.Set();
            }
            switch (command)
            {
                case "STARTCOUNTING":
                    StartCounting(documentsPerBatch);
                    break;
                case "STARTCOUNTINGN":
                    StartCounting(int.Parse(fields[2].Trim()));
                    break;
                case "STOPCOUNTING":
                    stopRequested = true;
                    if (!counting)
                    {
                        SendControl("CONTROL,COUNTINGSTOPPED;");
                    }
                    break;
                case "PAUSEPROCESSING":
                    resumed.Reset();
                    break;
                case "RESUMEPROCESSING":
                    resumed.Set();
                    break;
                case "GETDEVCFG":
                    SendControl("CONTROL,DEVCFG,1," + string.Join(",", config) + ";");
                    break;
                case "SETDEVCFG":
                    Store(fields, config);
                    break;
                case "GETDEVCFGEX":
                    SendControl("CONTROL,DEVCFGEX,1," + string.Join(",", configEx) + ";");
                    break;
                case "SETDEVCFGEX":
                    Store(fields, configEx);
                    break;
                case "MACHINESTATUS":
                    SendControl("CONTROL,MACHINESTATUS," + machineState + ",0,0;");
                    break;
                case "GETCOUNTS":
                    SendControl("CONTROL,COUNTVALUES," + batchNumber + ",0,0,USD20," + batchTotal + ";");
                    break;
                case "READYTOFEED":
                    SendControl("CONTROL,READYTOFEEDSTATUS,0,1;");
                    break;
            }
        }

        /// <summary>
        /// Keeps the settings a SET command carries; an enable flag is kept as ON or OFF.
        /// </summary>
        static void Store(string[] fields, string[] settings)
        {
            for (int i = 0; i < settings.Length && i + 2 < fields.Length; i++)
            {
                string value = fields[i + 2].Trim();
                settings[i] = value == "True" ? "ON" : value == "False" ? "OFF" : value;
            }
        }

        static void StartCounting(int documents)
        {
            if (counting)
            {
                return;
            }
            counting = true;
            stopRequested = false;
            new Thread(() => RunBatch(documents)) { IsBackground = true }.Start();
        }

        static string Now()
        {
            return DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One batch with one sub-batch: every third document a cheque, the others notes.
        /// </summary>
        static void RunBatch(int documents)
        {
            machineState = "COUNTING";
            batchNumber++;
            batchTotal = 0;
            SendAndWait("CONTROL,COUNTINGSTARTED;");
            SendAndWait("CONTROL,STARTBATCH,," + Now() + "," + batchNumber + ",Teller1,Branch1;");
            SendAndWait("CONTROL,STARTSUB,," + Now() + "," + batchNumber + ",1,Deposit;");
            List<string> sent = new List<string>();
            for (int i = 1; i <= documents && !stopRequested; i++)
            {
                resumed.WaitOne();
                uint sequence = (uint)nextSequence++;
                bool cheque = i % 3 == 0;
                string serial = cheque ? "C" + sequence + ":021000021:123456<" : "SN" + batchNumber.ToString("D3") + sequence.ToString("D4");
                SendPacket(sequence, 0, cheque, serial, frontImage);
                SendPacket(sequence, 1, cheque, serial, backImage);
                sent.Add(sequence.ToString());
                batchTotal++;
            }
            if (sent.Count > 0)
            {
                SendAndWait("CONTROL,VALDOC,," + string.Join(",", sent) + ";");
                SendAndWait("CONTROL,OCRCorrection,SerialNumber," + sent[0] + ",SN" + sent[0] + "X;");
                SendAndWait("CONTROL,DENOMCorrection," + sent[0] + ",USD,50;");
                SendAndWait("CONTROL,SD_DETECTED," + sent[0] + ",SD01,ACCEPTED;");
            }
            SendAndWait("CONTROL,ENDSUB,," + Now() + "," + batchNumber + ",1," + sent.Count + ";");
            SendAndWait("CONTROL,ENDBATCH,," + Now() + "," + batchNumber + ",1;");
            SendAndWait("CONTROL,COUNTINGSTOPPED;");
            machineState = "IDLE";
            counting = false;
        }

        /// <summary>
        /// One image packet: a 16-byte header (kind 1, whole length, sequence, image count 0) and the
        /// image with its facing, type, series, currency, denomination, serial and type name.
        /// </summary>
        static void SendPacket(uint sequence, byte facing, bool cheque, string serial, byte[] image)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body);
            w.Write(facing);
            w.Write((byte)(cheque ? 1 : 0));
            w.Write(2013);
            foreach (string text in new[] { "USD", cheque ? "0" : "20", serial, cheque ? "Check" : "Note" })
            {
                w.Write(text.Length);
                w.Write(Encoding.ASCII.GetBytes(text));
            }
            w.Write(image.Length);
            w.Write(image);
            MemoryStream packet = new MemoryStream();
            BinaryWriter h = new BinaryWriter(packet);
            h.Write(1);
            h.Write(16 + (int)body.Length);
            h.Write(sequence);
            h.Write(0);
            h.Write(body.ToArray());
            data.Send(packet.ToArray());
        }

        static void SendControl(string text)
        {
            Console.WriteLine("-> " + text);
            byte[] body = Encoding.ASCII.GetBytes(text);
            lock (sendLock)
            {
                control.Send(BitConverter.GetBytes(body.Length));
                control.Send(body);
            }
        }

        /// <summary>
        /// As a device does within a batch: the next message waits for the receiver's ACK or NAK.
        /// </summary>
        static void SendAndWait(string text)
        {
            answered.Reset();
            SendControl(text);
            answered.WaitOne(5000);
        }

        static string ReadFrame(Socket socket)
        {
            byte[] length = new byte[4];
            if (!Fill(socket, length))
            {
                return null;
            }
            byte[] body = new byte[BitConverter.ToInt32(length, 0)];
            return Fill(socket, body) ? Encoding.ASCII.GetString(body) : null;
        }

        static bool Fill(Socket socket, byte[] buffer)
        {
            try
            {
                for (int got = 0; got < buffer.Length; )
                {
                    int n = socket.Receive(buffer, got, buffer.Length - got, SocketFlags.None);
                    if (n == 0)
                    {
                        return false;
                    }
                    got += n;
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
