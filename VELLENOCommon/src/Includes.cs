/*
 * Provides two sides of a simple TCP message protocol and a static logger. On the wire every
 * message is a four-byte length, made by BitConverter in the machine's byte order, followed by
 * that many ASCII bytes. ServiceConnection is the client: OpenConnection must run before any
 * command, and each command sends one framed message and then blocks until one framed reply
 * arrives. ControlSocket is the server: its thread accepts one client at a time, passes each
 * message body to the ControlMessageReceived handler and sends back the handler's string, or "NAK"
 * when that is null. FlexLog filters lines by level and sends each one to the console, a socket
 * and a queue that a background thread writes to a file every ten seconds. GetLogLevel loads
 * FlexLog's settings and sets the registry key that all of its later writes use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace VELLENOCommon
{
    /// <summary>
    /// This calls connects to the services exposed in the exe on the specific port on the other end.  Once connected its just an exchange of messages across the socket in each direction.
    /// </summary>
    public class ServiceConnection
    {
        public const int INSERTER_PORT = 5151;
        public const int RECEIVER_PORT = 5152;
        public const int MONITOR_PORT = 5153;
        public const int BACKGROUND_PORT = 5154;
        /// <summary>
        /// Only OpenConnection assigns this socket, and every command uses it, so OpenConnection
        /// must run first. Before that, CloseConnection and the status getters throw on a null
        /// reference, while the other commands catch the error and return false.
        /// </summary>
        private System.Net.Sockets.Socket Connection;
        private string sName;
        int portNumber;
        string sComputerName;
        private string sConnectionString;

        private enum Response
        {
            Received,
            Waiting,
            Lost,
        };
        Response response = Response.Waiting;

        /// <summary>
        /// Only stores the host and port; nothing touches the network until OpenConnection.
        /// </summary>
        public ServiceConnection(string sConnect, int iPort)
        {
            sConnectionString = sConnect;
            this.portNumber = iPort;
        }

        /// <summary>
        /// The prefix counts characters and the body is ASCII, so the two agree at one byte per
        /// character. For "Get Status" the result is 14 bytes: the four prefix bytes (0A 00 00 00
        /// on a little-endian machine) followed by the 10 text bytes.
        /// </summary>
        byte[] ComposeMessageArray(string sMessage)
        {
            byte[] bLength = System.BitConverter.GetBytes(sMessage.Length);
            byte[] sendArray = new byte[sMessage.Length + bLength.Length];
            bLength.CopyTo(sendArray, 0);
            System.Text.Encoding.ASCII.GetBytes(sMessage).CopyTo(sendArray, bLength.Length);
            return sendArray;
        }

        /// <summary>
        /// Reads one length-prefixed message from the connection.  Returns null if the read fails.
        /// </summary>
        string ReceiveMessage()
        {
            // Any socket error, and any exception from ReceiveBody such as a negative length or a
            // peer that closes mid-body, is caught here and becomes a null result.
            try
            {
                int iLength = 0;
                byte[] bLength = System.BitConverter.GetBytes(iLength);
                // the four length bytes may come in several reads
                for (int bytesRead = 0, n = 1; bytesRead < bLength.Length && n > 0; bytesRead += n)
                    n = Connection.Receive(bLength, bytesRead, bLength.Length - bytesRead, System.Net.Sockets.SocketFlags.None);
                // The four prefix bytes are decoded in the same byte order ComposeMessageArray
                // used to write them.
                iLength = System.BitConverter.ToInt32(bLength, 0);

                // Blocks until the whole announced body has arrived, however many socket reads
                // that takes.
                byte[] data = ReceiveBody(Connection, iLength);

                // Each byte becomes one character; ASCII decoding turns bytes above 127 into '?'.
                return System.Text.Encoding.ASCII.GetString(data);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Reads a message body of the announced length, growing the buffer only as data actually arrives.
        /// </summary>
        private static byte[] ReceiveBody(Socket connection, int iLength)
        {
            // A negative length can only come from a corrupt or foreign prefix, so it is rejected
            // before any buffer is made.
            if (iLength < 0)
                throw new InvalidDataException("Invalid message length " + iLength);

            using (MemoryStream body = new MemoryStream())
            {
                // The chunk buffer is capped at 64 KiB, so a large announced length allocates
                // memory only as data actually arrives. A length of zero makes an empty chunk, the
                // loop never runs, and an empty array is returned.
                byte[] chunk = new byte[Math.Min(iLength, 64 * 1024)];
                while (body.Length < iLength)
                {
                    // Asks for no more than what is still missing, so the read never takes bytes
                    // that belong to the next message. For a length of 100000, the first read asks
                    // for 65536 bytes and, if it gets them all, the second asks for 34464.
                    int iToRead = (int)Math.Min(chunk.Length, iLength - body.Length);
                    int iRead = connection.Receive(chunk, 0, iToRead, System.Net.Sockets.SocketFlags.None);
                    // Receive returns 0 when the peer has closed the connection; treating that as
                    // an error keeps the loop from spinning forever on a short body.
                    if (iRead <= 0)
                        throw new IOException("Connection closed while reading message");
                    body.Write(chunk, 0, iRead);
                }
                return body.ToArray();
            }
        }

        /// <summary>
        /// Creates a new IPv4 TCP socket on every call and replaces the stored one. Returns false
        /// instead of throwing when the host cannot be resolved or reached.
        /// </summary>
        public bool OpenConnection()
        {
            try
            {
                // Start of socket code to replace remoting
                Connection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);

                IPAddress iTest = null;
                // Parse throws on anything that is not an address literal; the empty catch leaves
                // iTest null so the host-name branch below is taken.
                try
                {
                    iTest = IPAddress.Parse(sConnectionString);
                }
                catch
                {

                }

                if (iTest != null)
                {
                    Connection.Connect(iTest, portNumber);
                }
                else
                {
                    Connection.Connect(sConnectionString, portNumber);
                }
                // A blocking Connect either succeeds or throws, so the false branch is reached
                // only if the state changes between the two calls.
                if (Connection.Connected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the socket was connected beforehand and reports itself
        /// disconnected afterwards. Calling it on a socket that is already closed returns false and
        /// does nothing.
        /// </summary>
        public bool CloseConnection()
        {
            if (Connection.Connected)
            {
                Connection.Shutdown(SocketShutdown.Both);
                Connection.Close();
                // After Close this check normally finds the socket disconnected, which gives the
                // true result.
                if (Connection.Connected)
                {
                    return false;
                }
                else return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Pauses the inserter and waits for the service's reply.
        /// </summary>
        /// <returns></returns>
        public bool Pause()
        {
            // The reply is read only to keep requests and replies paired on the stream, and its
            // content is discarded. ReceiveMessage does not throw, so true means the send
            // succeeded, not that the service agreed.
            try
            {
                Connection.Send(ComposeMessageArray("Pause Activity"));

                ReceiveMessage();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same exchange as Pause, with its own command text; the reply is discarded.
        /// </summary>
        public bool Resume()
        {
            try
            {
                Connection.Send(ComposeMessageArray("Resume Activity"));
                ReceiveMessage();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The command and its argument are separated by a comma, so the message reads "Error,"
        /// followed by the text. The reply is read and discarded as in Pause.
        /// </summary>
        public bool SendError(string sError)
        {
            try
            {
                Connection.Send(ComposeMessageArray("Error," + sError));
                ReceiveMessage();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same shape as SendError with the "ErrorCleared," prefix.
        /// </summary>
        public bool SendClear(string sError)
        {
            try
            {
                Connection.Send(ComposeMessageArray("ErrorCleared," + sError));
                ReceiveMessage();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the frame by hand because the key is raw bytes that ComposeMessageArray's
        /// string-only path cannot carry. A null key throws inside the try block and gives false.
        /// </summary>
        public bool SendLicenseKey(byte[] encryptedKey)
        {
            try
            {
                byte[] sMessage = System.Text.Encoding.ASCII.GetBytes("LicenseKey,");
                // The length covers both the 11-byte "LicenseKey," text and the key. For a 16-byte
                // key the prefix holds 27 and the whole frame is 31 bytes.
                byte[] bLength = System.BitConverter.GetBytes(sMessage.Length + encryptedKey.Length);
                byte[] sendArray = new byte[bLength.Length + sMessage.Length + encryptedKey.Length];
                bLength.CopyTo(sendArray, 0);
                sMessage.CopyTo(sendArray, bLength.Length);
                encryptedKey.CopyTo(sendArray, bLength.Length + sMessage.Length);
                Connection.Send(sendArray);

                ReceiveMessage();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Not wrapped in try, so a failed send throws to the caller, while a failed read gives
        /// null.
        /// </summary>
        public string GetStatus()
        {
            Connection.Send(ComposeMessageArray("Get Status"));
            // The reply's first comma-separated field is dropped: "Status,Running" gives
            // "Running". With no comma, IndexOf returns -1, the substring starts at 0, and the
            // whole reply comes back.
            string s = ReceiveMessage();
            // null when no reply could be read
            return s == null ? null : s.Substring(s.IndexOf(',') + 1);

        }

        /// <summary>
        /// Same exchange and parsing as GetStatus with the enhanced command text.
        /// </summary>
        public string GetEnahancedStatus()
        {
            Connection.Send(ComposeMessageArray("Get Enhanced Status"));
            string s = ReceiveMessage();
            return s == null ? null : s.Substring(s.IndexOf(',') + 1);

        }
    }

    /// <summary>
    /// Server side of the framing that ServiceConnection uses as the client. The listener and the
    /// message loop run on their own thread, which the constructor starts.
    /// </summary>
    public class ControlSocket
    {
        Thread threadObj;
        int iPort;
        /// <summary>
        /// Called on the listener thread with the raw body bytes of each message; the string it
        /// returns is sent back as the reply. Because the thread starts in the constructor, a
        /// handler should be attached right after construction, since a message handled with no
        /// subscriber throws and ends that client's connection.
        /// </summary>
        public event ControlMessage ControlMessageReceived;

        /// <summary>
        /// Only stores the port and starts the thread. Bind and listen errors happen later on that
        /// thread and are logged there, not thrown here.
        /// </summary>
        public ControlSocket(int iPortIn)
        {
            iPort = iPortIn;

            // Only a failure to create or start the thread is caught here; it is logged and the
            // object is left without a listener.
            try
            {
                threadObj = new Thread(new ThreadStart(ControlThread));
                threadObj.Start();

            }
            catch (Exception ex)
            {
                string sMessage = string.Format("ControlSocket : Thread Start Exception : {0}", ex);
                FlexLog.WriteLine(sMessage, FlexLog.LogLevel.Always, "ControlSocket");
                return;
            }

        }

        /// <summary>
        /// Runs for the life of the process: bind and listen once, then accept a client, serve it
        /// until it disconnects or fails, and accept the next one. Only one client is served at a
        /// time.
        /// </summary>
        void ControlThread()
        {
            try
            {
                FlexLog.WriteLine("Starting the socket connection thread", FlexLog.LogLevel.Level3, "Service Control");
                System.Net.Sockets.Socket listenSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // Sets both buffers to 200 * 1024 * 1024 = 209,715,200 bytes.
                listenSocket.ReceiveBufferSize = 200 * 1024 * 1024;
                listenSocket.SendBufferSize = 200 * 1024 * 1024;
                // IPAddress.Any listens on every IPv4 interface of the machine.
                listenSocket.Bind(new IPEndPoint(IPAddress.Any, iPort));
                // A backlog of 0 leaves the size of the pending-connection queue to the system.
                listenSocket.Listen(0);
                // After any per-client failure the loop comes back here and accepts the next
                // client; only a failure outside this loop ends the thread.
                while (true)
                {
                    FlexLog.WriteLine("Accepting connection", FlexLog.LogLevel.Level2, "Service Control");
                    // Blocks until a client connects. Clients that arrive while another is being
                    // served wait in the backlog.
                    System.Net.Sockets.Socket Connection = listenSocket.Accept();
                    FlexLog.WriteLine("Socket Connected", FlexLog.LogLevel.Level2, "Service Control");
                    int bytesRead = 0;
                    try
                    {
                        do
                        {
                            int iLength = 0;
                            byte[] bLength = System.BitConverter.GetBytes(iLength);
                            // the four length bytes may come in several reads
                            bytesRead = 0;
                            // The four prefix bytes may come in several reads; the loop stops
                            // early only when Receive returns 0, which means the client has
                            // closed.
                            for (int n = 1; bytesRead < bLength.Length && n > 0; bytesRead += n)
                                n = Connection.Receive(bLength, bytesRead, bLength.Length - bytesRead, System.Net.Sockets.SocketFlags.None);
                            // Zero prefix bytes means the client closed cleanly between messages,
                            // which is the normal way a session ends.
                            if (bytesRead == 0)
                                break; // the client closed the connection
                            // Decoded in the same byte order ComposeMessageArray writes.
                            iLength = System.BitConverter.ToInt32(bLength, 0);

                            // A negative length or a close partway through the body throws here
                            // and ends this client's session through the catch below.
                            byte[] data = ReceiveBody(Connection, iLength);
                            // Runs the subscribed handler on this thread, so the next message from
                            // this client is not read until the handler returns.
                            string sReturn = ControlMessageReceived(data);
                            // A null reply is replaced so the client always gets an answer and its
                            // blocking read returns.
                            if (sReturn == null)
                            {
                                sReturn = "NAK";
                            }
                            // Every message gets exactly one framed reply, which matches
                            // ServiceConnection's send-then-receive pattern.
                            Connection.Send(ComposeMessageArray(sReturn));
                        } while (bytesRead > 0);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the loop moves on to Accept. The client's socket
                        // is not closed here.
                        FlexLog.WriteLine("Socket Connection lost " + ex.Message, FlexLog.LogLevel.Level2, "Service Control");
                    }
                    FlexLog.WriteLine("Socket lost", FlexLog.LogLevel.Level2, "Service Control");
                }
            }
            catch (Exception ex)
            {
                // Reached when socket creation, Bind or Listen fails, for example when the port is
                // already in use; the thread then ends and no control messages are served.
                FlexLog.WriteLine("Failed to create Control Socket listener " + ex.Message, FlexLog.LogLevel.Level2, "Service Control");
            }
        }

        /// <summary>
        /// Reads a message body of the announced length, growing the buffer only as data actually arrives.
        /// </summary>
        private static byte[] ReceiveBody(Socket connection, int iLength)
        {
            // Same body reader as ServiceConnection's: a negative length is rejected, reads go in
            // chunks of at most 64 KiB, and a close before the full length throws IOException.
            if (iLength < 0)
                throw new InvalidDataException("Invalid message length " + iLength);

            using (MemoryStream body = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(iLength, 64 * 1024)];
                while (body.Length < iLength)
                {
                    int iToRead = (int)Math.Min(chunk.Length, iLength - body.Length);
                    int iRead = connection.Receive(chunk, 0, iToRead, System.Net.Sockets.SocketFlags.None);
                    if (iRead <= 0)
                        throw new IOException("Connection closed while reading message");
                    body.Write(chunk, 0, iRead);
                }
                return body.ToArray();
            }
        }

        /// <summary>
        /// Same framing as ServiceConnection's: a four-byte character count followed by the ASCII
        /// bytes.
        /// </summary>
        byte[] ComposeMessageArray(string sMessage)
        {
            byte[] bLength = System.BitConverter.GetBytes(sMessage.Length);
            byte[] sendArray = new byte[sMessage.Length + bLength.Length];
            bLength.CopyTo(sendArray, 0);
            System.Text.Encoding.ASCII.GetBytes(sMessage).CopyTo(sendArray, bLength.Length);
            return sendArray;
        }
    }

    /// <summary>
    /// Static class for logging.  Provides options for console, file or socket logging
    /// </summary>
    public class FlexLog
    {
        /// <summary>
        /// Thread safe queue that is used to buffer our output so our logging every well multi-threaded app
        /// </summary>
        static SafeQueue<string> fileQueue = new SafeQueue<string>();

        /// <summary>
        /// Indicates that we are logging to the console (True) or not (False)
        /// </summary>
        private static bool bConsole = false;
        /// <summary>
        /// Indicates that we are logging out to a socket (True) or not (False)
        /// </summary>
        private static bool bSocket = false;
        /// <summary>
        /// Indicates that we are logging to a temporary base path, setup in EnableFile
        /// </summary>
        private static bool bFile = false;

        /// <summary>
        /// Turns WriteComms on or off. It is loaded from the "LogComms" registry value by
        /// GetLogLevel and is never written back.
        /// </summary>
        private static bool bComms = false;

        /// <summary>
        /// Indicates the socket that we are using for output.
        /// </summary>
        static System.Net.Sockets.Socket sSocket;
        /// <summary>
        /// Provides the base path for file output.
        /// </summary>
        static string sBaseLogPath;
        /// <summary>
        /// Provides the currently used filename for logging.
        /// </summary>
        static string sCurrentLogFile;

        /// <summary>
        /// Registry key base string.
        /// </summary>
        static string sCurrentKey = "software\\lanvito\\inserter\\logging";

        /// <summary>
        /// Log levels possible.  These are defined in the registry key and we assume the better to be more important
        /// automatically.  Right now we are only defining the Always (0) level and 1-4.  Less is more important.
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// A message is emitted when its level's number is at or below the configured one, so
            /// lower means more important. With Level3 (2) configured, Always (0), Level2 (1) and
            /// Level3 (2) pass and Level4 (3) is dropped.
            /// </summary>
            Always = 0, Level2, Level3, Level4, Level5,
            // The same five levels under the names the suite logs with, by meaning.
            ALWAYS = Always, FATAL = Always, CRITICAL = Always, Critical = Always,
            /// <summary>
            /// The alias names share the five numbers above, so for example ERROR and Level2 are
            /// the same value and compare and print the same way.
            /// </summary>
            ERROR = Level2, Error = Level2, Err = Level2, Default = Level2, NONE = Level2,
            WARNING = Level3, Warning = Level3, INFO = Level3, Info = Level3, Information = Level3,
            DEBUG = Level4, Debug = Level4,
            VERBOSE = Level5, Verbose = Level5, TRACE = Level5, Trace = Level5, STATUS = Level5, CREATION = Level5, FUNCTION = Level5, ALL = Level5
        };
        /// <summary>
        /// Provides the input log level for deciding if we capture/send information or not.
        /// </summary>
        static LogLevel iLogLevel;
        /// <summary>
        /// Shared thread for when we are processing to a file.  Handles handle closing/opening/writing of files.
        /// </summary>
        static Thread tFileSaver = null;

        /// <summary>
        /// The Win32 calls give the process a console window and detach it again, so
        /// Console.WriteLine output is visible from a process that has none of its own.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        static extern bool FreeConsole();


        #region Properties
        /// <summary>
        /// True / False if we are using console logging
        /// </summary>
        public static bool ConsoleLogging
        {
            get
            {
                return bConsole;
            }
        }

        /// <summary>
        /// True / False if we are using file based logging
        /// </summary>
        public static bool FileLogging
        {
            get
            {
                return bFile;
            }
        }

        /// <summary>
        /// True / False if we are using socket based logging
        /// </summary>
        public static bool SocketLogging
        {
            get
            {
                return bSocket;
            }
        }
        /// <summary>
        /// String provide of our current logging level.
        /// </summary>
        public static string LoggingLevel
        {
            get
            {
                // Because the aliases share values, any alias maps to its base name here: DEBUG
                // gives "Level4". These strings are the ones LogLevelFromString reads back, so the
                // registry value survives a round trip.
                switch (iLogLevel)
                {
                    case LogLevel.Always:
                        return "Always";
                        break;
                    case LogLevel.Level2:
                        return "Level2";
                        break;
                    case LogLevel.Level3:
                        return "Level3";
                        break;
                    case LogLevel.Level4:
                        return "Level4";
                        break;
                    case LogLevel.Level5:
                        return "Level5";
                        break;
                }
                // Reached only for a number outside 0 to 4, such as a cast integer.
                return "None";
            }
        }

        public static string LogFilePath
        {
            get
            {
                return sBaseLogPath;
            }
        }

        #endregion

        #region Console Logging
        /// <summary>
        /// Each Enable and Disable method stores its new state under sCurrentKey, so GetLogLevel
        /// brings it back on the next start.
        /// </summary>
        public static void EnableConsole()
        {
            bConsole = true;
            AllocConsole();

            RegistryKey Key;

            // CreateSubKey opens the key, or creates it when it is missing. SetValue stores a bool
            // as its text, "True" or "False", which is why GetLogLevel reads these values with
            // bool.Parse.
            Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            Key.SetValue("Console", bConsole);

        }

        /// <summary>
        /// Saves the setting before FreeConsole detaches the console window.
        /// </summary>
        public static void DisableConsole()
        {
            bConsole = false;

            RegistryKey Key;

            Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            Key.SetValue("Console", bConsole);

            FreeConsole();
        }

        #endregion

        #region File Logging
        /// <summary>
        /// The path is saved right away, even if the writer thread then fails to start.
        /// </summary>
        public static void EnableFile(string sBasePath)
        {
            sBaseLogPath = sBasePath;

            SaveBasePath(sBaseLogPath);
            try
            {
                // Only one writer thread is started. If it is already running, it keeps its open
                // file, so a new path takes effect only after DisableFile and then EnableFile,
                // which is the order SetLoggingFromMessage uses.
                if (tFileSaver == null) // not already using.
                {
                    // a background thread: it does not keep the process from ending
                    tFileSaver = new Thread(FileRollingThread) { IsBackground = true };
                    tFileSaver.Start();
                    // The writer opens its file from sBaseLogPath when it starts, and that value
                    // is already set above.
                    Thread.Sleep(100);
                }
                bFile = true;
            }
            catch (Exception ex)
            {
                // bFile is still false at this point on a first enable, so this message reaches
                // only the console or socket outputs.
                string sMessage = string.Format("FlexLog : EnableFile : Thread Start Exception : {0}", ex);
                WriteLine(sMessage, FlexLog.LogLevel.Always, "FlexLog");
                bFile = false;

                return;
            }

            // Reached only after a successful start, so the saved "FileLogging" value is true only
            // when a writer thread exists.
            RegistryKey Key;

            Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            Key.SetValue("FileLogging", bFile);
        }

        /// <summary>
        /// Only writes the registry value; the live sBaseLogPath is left as it is. Any registry
        /// failure, such as missing rights, gives false.
        /// </summary>
        public static bool SaveBasePath(string sBaseLogPath)
        {
            try
            {
                RegistryKey Key;

                Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
                Key.SetValue("LogFileBasePath", sBaseLogPath);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Abort raises an exception inside FileRollingThread, whose catch closes the file. Lines
        /// still in the queue at that moment are not written by that thread.
        /// </summary>
        public static void DisableFile()
        {
            bFile = false;

            if (tFileSaver != null)
                tFileSaver.Abort();
            tFileSaver = null;

            RegistryKey Key;

            Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            Key.SetValue("FileLogging", bFile);

        }

        #endregion

        #region Socket Logging
        /// <summary>
        /// Every later WriteLine that passes the level check sends raw bytes on this socket, with
        /// no length prefix or separator.
        /// </summary>
        public static void EnableSocket(System.Net.Sockets.Socket sOutputSocket)
        {
            sSocket = sOutputSocket;
            bSocket = true;
        }

        /// <summary>
        /// Connects before enabling; a connect failure throws to the caller and leaves socket
        /// logging as it was.
        /// </summary>
        public static void EnableSocket(string sConnection, int iPort)
        {
            Socket outputSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            outputSocket.Connect(sConnection, iPort);

            EnableSocket(outputSocket);
        }

        /// <summary>
        /// The catch covers closing a socket that is null or already closed, so this can be called
        /// more than once.
        /// </summary>
        public static void DisableSocket()
        {
            try
            {
                bSocket = false;
                sSocket.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// The first failed send turns socket logging off, so later lines are not sent.
        /// </summary>
        private static void SendSocket(byte[] bt)
        {
            try
            {
                sSocket.Send(bt);
            }
            catch
            {
                DisableSocket();
            }
        }

        #endregion

        // create a filename from the current datetime
        private static string CreateFileName()
        {
            // The date and time parts are appended as plain numbers without zero padding, so month
            // 3 and day 7 appear as "37". The name is taken once, when the writer thread opens its
            // file.
            string sFile = "CADOC" + System.DateTime.Now.Year + System.DateTime.Now.Month + System.DateTime.Now.Day +
                System.DateTime.Now.Hour + System.DateTime.Now.Minute + ".log";

            return sFile;
        }

        /// <summary>
        /// Gets the log level from the Registry.  If there is no registry key we create based on default
        /// </summary>
        /// <param name="sKey"></param>
        public static void GetLogLevel(string sKey)
        {
            // Sets sCurrentKey, which every later registry write in this class uses, so this
            // should run before the other setters.
            sCurrentKey = sKey;

            RegistryKey LogKey = Registry.LocalMachine.OpenSubKey(sCurrentKey);
            RegistryKey Key;

            // On the first run, the key is created with defaults: level Always, base path c:\Temp,
            // and console, file and comms logging all off.
            if (LogKey == null)
            {
                Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);

                // Create the initial value.      
                Key.SetValue("LogLevel", "Always");
                Key.SetValue("LogFileBasePath", @"c:\Temp");
                Key.SetValue("Console", false);
                Key.SetValue("FileLogging", false);
                Key.SetValue("LogComms", false);

            }

            // Reopened read-only after the defaults are created, so both the new-key and the
            // existing-key cases read the values the same way.
            Key = Registry.LocalMachine.OpenSubKey(sCurrentKey);

            if (Key != null)
            {
                // The text is mapped through LogLevelFromString, so an unknown string falls back
                // to Always.
                string sTemp = (string)Key.GetValue("LogLevel", LogLevel.Always.ToString());

                iLogLevel = LogLevelFromString(sTemp);

                sBaseLogPath = (string)Key.GetValue("LogFileBasePath", @"c:\Temp");


                // bool.Parse throws on anything other than "True" or "False", ignoring case. Such
                // a value stops the rest of the load and is not caught here.
                if (bool.Parse((string)Key.GetValue("Console", "False")))
                {
                    EnableConsole();
                }
                else
                {
                    DisableConsole();
                }
                if (bool.Parse((string)Key.GetValue("FileLogging", "False")))
                {
                    EnableFile(sBaseLogPath);
                }
                else
                {
                    DisableFile();
                }
                // Only the comms flag is loaded without an enable call, because WriteComms opens
                // its file on each call.
                bComms = bool.Parse((string)Key.GetValue("LogComms", "False"));
            }
        }

        /// <summary>
        /// Stores the level's base name rather than the alias passed in:
        /// SetLogLevel(LogLevel.DEBUG) saves "Level4".
        /// </summary>
        public static void SetLogLevel(LogLevel NewLogLevel)
        {
            iLogLevel = NewLogLevel;

            RegistryKey Key;

            Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            Key.SetValue("LogLevel", LoggingLevel);
        }

        /// <summary>
        /// An unknown string sets the level to Always, and that is what gets saved.
        /// </summary>
        public static void SetLogLevel(string NewLogLevel)
        {
            iLogLevel = LogLevelFromString(NewLogLevel);


            RegistryKey Key;

            Key = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            Key.SetValue("LogLevel", LoggingLevel);
        }

        /// <summary>
        /// Only "Always" and "Level2" through "Level5" are recognised, with exact case. Any other
        /// text, including an alias such as "Debug", gives Always.
        /// </summary>
        private static LogLevel LogLevelFromString(string sLogLevel)
        {
            switch (sLogLevel)
            {
                case "Always":
                    return LogLevel.Always;
                    break;
                case "Level2":
                    return LogLevel.Level2;
                    break;
                case "Level3":
                    return LogLevel.Level3;
                    break;
                case "Level4":
                    return LogLevel.Level4;
                    break;
                case "Level5":
                    return LogLevel.Level5;
                    break;
                default:
                    return LogLevel.Always;
                    break;
            }
        }

        /// <summary>
        /// Manager thread for file logging.  We do perform fairly quickly so we are using a thread and output.  Will work on the buffering more, but we do
        /// let the queue expand for debugging purposes
        /// </summary>
        public static void FileRollingThread()
        {
            StreamWriter file;
            try
            {
                // Opens the file for appending, so a restart within the same minute adds to the
                // same file. The file stays open until this thread ends.
                file = new StreamWriter(sBaseLogPath + "\\\\" + CreateFileName(), true);
            }
            catch (DirectoryNotFoundException ex)
            {
                // On a missing directory, the whole path is created and the open is tried once
                // more; a second failure is not caught.
                System.IO.Directory.CreateDirectory(sBaseLogPath);
                file = new StreamWriter(sBaseLogPath + "\\\\" + CreateFileName(), true);
            }
            catch (Exception ex)
            {
                // Any other open failure ends this thread before the loop starts, and nothing in
                // the queue is written.
                throw ex;
            }

            RegistryKey Key = Registry.LocalMachine.OpenSubKey(sCurrentKey);

            // The counter is never reset, so it only tells the first wake-ups apart from the later
            // ones.
            int iTicksWithoutHit = 0;
            bool bLoop = true;
            while (bLoop)
            {
                try
                {
                    // Wakes every 10 seconds. An abort from DisableFile usually lands during this
                    // sleep.
                    Thread.Sleep(10 * 1000);
                    iTicksWithoutHit++;
                    // The first write happens at the fifth wake-up, about 50 s in, unless more
                    // than 100 lines are waiting sooner. After that the counter stays above 4 and
                    // every wake-up writes.
                    if (fileQueue.Count > 100 || iTicksWithoutHit > 4)
                    {
                        // Writes each line GetAllQueueItems returns, then flushes so the text
                        // reaches the disk at each write.
                        List<string> o = fileQueue.GetAllQueueItems();
                        foreach (string v in o)
                        {
                            file.WriteLine(v);
                        }
                        file.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including the abort from DisableFile, closes the file and
                    // ends the loop, so a write error stops file logging for good.
                    if (file != null)
                    {
                        file.Close();
                        file.Dispose();
                        file = null;
                    }
                    bLoop = false;
                }
            }
            if (file != null)
            {
                file.Close();
                file.Dispose();
            }
        }

        static void WriteSourceDateTime(string sSource)
        {
        }
        #region WriteLine Overloads

        /// <summary>
        /// All WriteLine overloads follow this pattern: the level check, then the console, the
        /// socket only when enabled and connected, then the file queue. The &amp;&amp; check skips
        /// a null socket while socket logging is off. File lines are queued only while a writer
        /// thread exists, in the form source, then timestamp, then " ~~ ", then text, with no space
        /// between source and timestamp.
        /// </summary>
        public static void WriteLine(LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine();
                }
                // An empty byte array is sent here, so this overload puts nothing on the socket.
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes(""));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ ");
                }
            }
        }

        /// <summary>
        /// On the socket a bool goes as one binary byte, not as text.
        /// </summary>
        public static void WriteLine(bool vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        /// <summary>
        /// BitConverter writes a char as two bytes in UTF-16, not as one ASCII byte.
        /// </summary>
        public static void WriteLine(char vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut);
                }
            }
        }

        /// <summary>
        /// The socket gets the characters as ASCII text.
        /// </summary>
        public static void WriteLine(char[] vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes(new string(vOut)));
                }
                if (bFile)
                {
                    string sT = new string(vOut); 
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + sT);
                }
            }
        }

        /// <summary>
        /// A decimal goes to the socket as ASCII text of its ToString.
        /// </summary>
        public static void WriteLine(decimal vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes(vOut.ToString()));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        /// <summary>
        /// This overload and the numeric ones below send BitConverter's binary form to the socket:
        /// 8 bytes for double, long and ulong, and 4 for int, uint and float, while the console and
        /// file get text.
        /// </summary>
        public static void WriteLine(double vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        public static void WriteLine(int vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        public static void WriteLine(long vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        /// <summary>
        /// A null vOut throws from ToString once console is off and socket or file output is on;
        /// the exception goes to the caller.
        /// </summary>
        public static void WriteLine(object vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes(vOut.ToString()));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        public static void WriteLine(float vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        /// <summary>
        /// The socket gets the string as ASCII text, so characters outside ASCII arrive as '?'.
        /// </summary>
        public static void WriteLine(string vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes(vOut.ToString()));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut);
                }
            }
        }

        public static void WriteLine(uint vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        public static void WriteLine(ulong vOut, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.BitConverter.GetBytes(vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut.ToString());
                }
            }
        }

        /// <summary>
        /// The outputs differ here: the console fills in the composite format, the socket gets only
        /// "LogOut," and the format string, and the file gets the format string with the argument
        /// joined on. For "Count {0}" and 5 the console shows "Count 5" and the file shows "Count
        /// {0}5".
        /// </summary>
        public static void WriteLine(string vOut, object vOut2, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes("LogOut," + vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut + vOut2.ToString());
                }
            }
        }

        /// <summary>
        /// The array goes to Console.WriteLine as its format arguments, while the file gets one
        /// queued line for each element. An empty array queues nothing.
        /// </summary>
        public static void WriteLine(string vOut, object[] vOut2, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes("LogOut," + vOut));
                }
                if (bFile)
                {
                    // Each line holds the format string followed by one element.
                    foreach (var o in vOut2)
                    {
                        if (tFileSaver != null)
                            fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut + o);
                    }
                }
            }
        }

        /// <summary>
        /// The console writes only vOut3 characters starting at index vOut2, while the file line
        /// holds the whole array followed by the two numbers as text.
        /// </summary>
        public static void WriteLine(char[] vOut, int vOut2, int vOut3, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes("LogOut," + vOut));
                }
                if (bFile)
                {
                    string sT = new string(vOut);
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + sT + vOut2.ToString() + vOut3.ToString());
                }
            }
        }

        /// <summary>
        /// As with the two-argument form, the file line joins the raw format string and each
        /// argument's ToString. A null argument throws there when file logging is on.
        /// </summary>
        public static void WriteLine(string vOut, object vOut2, object vOut3, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes("LogOut," + vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut + vOut2.ToString() + vOut3.ToString());
                }
            }
        }

        /// <summary>
        /// Same handling with three format arguments.
        /// </summary>
        public static void WriteLine(string vOut, object vOut2, object vOut3, object vOut4, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3, vOut4);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes("LogOut," + vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut + vOut2.ToString() + vOut3.ToString() + vOut4.ToString());
                }

            }
        }

        /// <summary>
        /// Same handling with four format arguments.
        /// </summary>
        public static void WriteLine(string vOut, object vOut2, object vOut3, object vOut4, object vOut5, LogLevel iLevel, string sSource)
        {
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3, vOut4, vOut5);
                }
                if (bSocket && sSocket.Connected)
                {
                    SendSocket(System.Text.Encoding.ASCII.GetBytes("LogOut," + vOut));
                }
                if (bFile)
                {
                    if (tFileSaver != null)
                        fileQueue.Enqueue(sSource + System.DateTime.Now.ToString() + " ~~ " + vOut + vOut2.ToString() + vOut3.ToString() + vOut4.ToString() + vOut5.ToString());
                }
            }
        }
        #endregion

        #region Write Comms Logging
        /// <summary>
        /// Separate from the queued file: each call appends one line to receiverlog.txt under the
        /// base path right away, opening and closing the file each time. A failure prints a notice
        /// to the console and the line is lost.
        /// </summary>
        public static void WriteComms(string line)
        {
            if (bComms)
            {
                try
                {
                    File.AppendAllText(sBaseLogPath + "\\receiverlog.txt", line + Environment.NewLine);
                }
                catch
                {
                    Console.WriteLine("Failed to log to file.");
                }
                
            }
        }
        #endregion

        #region Communication Commands
        /// <summary>
        /// Builds a message to send to ADOC with the logging commands.
        /// </summary>
        /// <returns></returns>
        public static string BuildLoggingMessage()
        {
            // Gives one comma-led Name=Value item per setting, for example
            // ",Console=False,File=True,Level=Level3,Path=c:\Temp". The bools print as "True" or
            // "False", which SetLoggingFromMessage can parse back.
            StringBuilder sBuilder = new StringBuilder();

            sBuilder.Append(",Console=" + ConsoleLogging);
            sBuilder.Append(",File=" + FileLogging);
            sBuilder.Append(",Level=" + LoggingLevel);
            sBuilder.Append(",Path=" + sBaseLogPath);

            return sBuilder.ToString();
        }

        /// <summary>
        /// Takes one Name=Value item of the kind BuildLoggingMessage writes, for example
        /// "Level=Level2" or "File=true". bool.Parse ignores case. The result is false for an
        /// unknown name, a missing '=', or any exception from the setting applied.
        /// </summary>
        public static bool SetLoggingFromMessage(string sTemp)
        {
            try
            {
                // Without an '=', sItems has one element, and reading sItems[1] throws, which the
                // catch turns into false.
                string[] sItems = sTemp.Split('=');

                switch (sItems[0])
                {
                    case "Console":
                        if (bool.Parse(sItems[1]))
                        {
                            FlexLog.EnableConsole();
                        }
                        else
                        {
                            FlexLog.DisableConsole();
                        }
                        break;
                    case "File":
                        if (bool.Parse(sItems[1]))
                        {
                            FlexLog.EnableFile(sBaseLogPath);
                        }
                        else
                        {
                            FlexLog.DisableFile();
                        }
                        break;
                    case "Level":
                        FlexLog.SetLogLevel(sItems[1]);
                        break;
                    // The new path always goes to the registry. The live path changes only if file
                    // logging is on, when the writer is restarted so that it opens a new file in
                    // the new place. Otherwise sBaseLogPath keeps its old value until GetLogLevel
                    // runs.
                    case "Path":
                        SaveBasePath(sItems[1]);
                        if (bFile)
                        {
                            FlexLog.DisableFile();
                            FlexLog.EnableFile(sItems[1]);
                        }
                        break;
                    // An unknown name changes nothing and reports false.
                    default:
                        return false;
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

    }

}
