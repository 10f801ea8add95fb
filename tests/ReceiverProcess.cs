using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CAControlComms;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The receiver started as its README says (mono DataReceiver.exe), with a registry of its own.
    /// </summary>
    sealed class ReceiverProcess : IDisposable
    {
        public readonly string Registry = DatabaseTests.NewFolder();
        public readonly string Storage = DatabaseTests.NewFolder();
        public static readonly string Folder = Path.GetDirectoryName(typeof(ReceiverProcess).Assembly.Location);
        public readonly BlockingCollection<string> Output = new BlockingCollection<string>();
        readonly Process process;

        /// <summary>
        /// Settings are "subkey of SOFTWARE\LanviTo\VELLENO\Receiver|name|value", set as the README does before the start.
        /// </summary>
        public ReceiverProcess(params string[] settings)
        {
            Seed(Registry, new[] { @"Receiver\StoragePaths|StoragePath0|" + Storage }.Concat(settings.Select(s => @"Receiver\" + s)));
            process = Start("mono", "DataReceiver.exe", Output.Add);
            for (int i = 0; i < 100 && !Listening(7272); i++) Thread.Sleep(100);
            Thread.Sleep(300);
        }

        /// <summary>
        /// Sets "subkey of SOFTWARE\LanviTo\VELLENO|name|value" values in a registry folder, as the README does with csharp;
        /// a value "#n" is set as the number n.
        /// </summary>
        public static void Seed(string registry, IEnumerable<string> settings)
        {
            var script = new StringBuilder("var r = Microsoft.Win32.Registry.LocalMachine;");
            foreach (string setting in settings)
            {
                string[] p = setting.Split('|');
                string value = p[2].StartsWith("#") ? p[2].Substring(1) : "\"" + p[2] + "\""; // #n: a DWORD
                script.Append("r.CreateSubKey(@\"SOFTWARE\\LanviTo\\VELLENO\\" + p[0] + "\").SetValue(\"" + p[1] + "\", " + value + ");");
            }
            Start("csharp", "-e \"" + script.Replace("\"", "\\\"") + "\"", registry, null).WaitForExit();
        }

        /// <summary>A program of the suite under Mono, with this receiver's registry; output lines go to the sink.</summary>
        public Process Start(string file, string arguments, Action<string> output)
        {
            return Start(file, arguments, Registry, output);
        }

        public static Process Start(string file, string arguments, string registry, Action<string> output)
        {
            var start = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process p = Process.Start(start);
            p.OutputDataReceived += (s, e) => { if (e.Data != null && output != null) output(e.Data); };
            p.BeginOutputReadLine();
            return p;
        }

        /// <summary>Whether the port listens. The probe comes from an address no device uses: the receiver keeps
        /// it waiting, and one from 127.0.0.1 would be taken for the next device's data socket.</summary>
        static bool Listening(int port)
        {
            try { using (new FramedSocket("127.0.0.254", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// An application on the receiver's XML API (5156): every message it gets is kept.
    /// </summary>
    sealed class AppClient : IDisposable
    {
        readonly CAClient client = new CAClient("127.0.0.1", 5156);
        readonly BlockingCollection<CAMessage> received = new BlockingCollection<CAMessage>();
        /// <summary>While reset, the client reads nothing after its next message, as a slow application.</summary>
        public readonly ManualResetEvent Reading = new ManualResetEvent(true);

        public AppClient()
        {
            client.MessageReceived += m => { received.Add(m); Reading.WaitOne(); return null; };
            for (int i = 0; i < 100 && !client.Connected; i++) Thread.Sleep(100);
        }

        public void Send(CAMessage message) { client.Send(message); }

        public T Next<T>(int milliseconds = 15000) where T : CAMessage { return Next<T>(received, milliseconds); }

        /// <summary>The next message of that type; the ones before it are passed over.</summary>
        public static T Next<T>(BlockingCollection<CAMessage> received, int milliseconds) where T : CAMessage
        {
            CAMessage m;
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (received.TryTake(out m, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (m is T) return (T)m;
            return null;
        }

        public T Request<T>(CAMessage message) where T : CAMessage
        {
            Send(message);
            return Next<T>();
        }

        public void Dispose() { client.ShutDown(); }
    }

    /// <summary>A device control socket, or the receiver control channel: frames are [int32 LE length][ASCII].</summary>
    sealed class FramedSocket : IDisposable
    {
        public readonly TcpClient Client = new TcpClient();

        public FramedSocket(string fromAddress, int port = 7272)
        {
            Client.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(fromAddress), 0));
            Client.Connect("127.0.0.1", port);
            Client.ReceiveTimeout = 15000;
        }

        public void Send(string text)
        {
            byte[] body = Encoding.ASCII.GetBytes(text);
            Client.GetStream().Write(BitConverter.GetBytes(body.Length), 0, 4);
            Client.GetStream().Write(body, 0, body.Length);
        }

        public string Receive()
        {
            byte[] length = ReadExactly(4);
            return Encoding.UTF8.GetString(ReadExactly(BitConverter.ToInt32(length, 0)));
        }

        public byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count; )
            {
                int n = Client.GetStream().Read(buffer, got, count - got);
                if (n == 0) throw new IOException("closed");
                got += n;
            }
            return buffer;
        }

        /// <summary>A device control socket from 127.0.0.1 that has signed on (ACK).</summary>
        public static FramedSocket SignOn(string deviceId)
        {
            var device = new FramedSocket("127.0.0.1");
            device.Send("CONTROL,DEVINIT," + deviceId + ",LCS,127.0.0.1,127.0.0.1,127.0.0.1;");
            Xunit.Assert.Equal("ACK;", device.Receive());
            return device;
        }

        /// <summary>Sends "CONTROL,message;" and returns the receiver's reply.</summary>
        public string Control(string message)
        {
            Send("CONTROL," + message + ";");
            return Receive();
        }

        /// <summary>A device data socket: the receiver pings it and it answers with a header of its own.</summary>
        public static FramedSocket Data(string fromAddress)
        {
            var data = new FramedSocket(fromAddress);
            byte[] ping = data.ReadExactly(16);
            data.Client.GetStream().Write(ping, 0, ping.Length);
            return data;
        }

        public void Write(byte[] bytes) { Client.GetStream().Write(bytes, 0, bytes.Length); }

        public void Dispose() { Client.Close(); }
    }
}
