using System;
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
        public readonly string Folder = Path.GetDirectoryName(typeof(ReceiverProcess).Assembly.Location);
        readonly Process process;

        public ReceiverProcess()
        {
            var start = new ProcessStartInfo("mono", "DataReceiver.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !Listening(7272); i++) Thread.Sleep(100);
            Thread.Sleep(300);
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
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

        public void Dispose() { Client.Close(); }
    }
}
