using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net.Sockets;

namespace CAControlComms
{
    /// <summary>
    /// TCP client that reconnects on a background thread and exchanges messages framed as a 4-byte
    /// length followed by UTF-8 XML.
    /// </summary>
    public class CAClient
    {
        // Define a thread for the client 
        private Thread ClientThread;

        // Define Events
        public event CAHostMessageReceived MessageReceived;
        public event CAHostConnected HostConnected;
        public event CAHostLost HostLost;

        // when set to false terminate thread
        private bool KeepSwimming = true;

        // create the socket object
        private Socket MySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        // Host connection
        private string HostConnection;
        private int PortNumber;

        // Verbosity for session setup and maintenance
        private LoggingVerbosity LogV;
        public LoggingVerbosity Verbosity
        {
            get { return LogV; }
        }

        private StatusNotification StaNot = StatusNotification.All;
        public StatusNotification Notifications
        {
            get { return StaNot; }
        }

        private EWNotification ErrWarn = EWNotification.Error;
        public EWNotification EWLevel
        {
            get { return ErrWarn; }
        }

        public bool Connected
        {
            get { return MySocket.Connected; }
        }

        ////////////////////////////////////////////////////////////////////////
        // Constructors
        ////////////////////////////////////////////////////////////////////////
        public CAClient(string Host, int Port)
        {
            // Create default socket attributes and start connecting
            Create(Host, Port);
        }

        public CAClient()
        {
        }

        /// <summary>
        /// Only starts a new connect thread when the socket is not connected, so a call while
        /// already connected is ignored.
        /// </summary>
        public void connect(string Host, int Port)
        {
            if (!this.Connected)
            {
                Create(Host, Port);
            }
        }

        /// <summary>
        /// Host and port must be stored before the thread starts because HostConnect reads them.
        /// </summary>
        private void Create(string Host, int Port)
        {
            this.PortNumber = Port;
            this.HostConnection = Host;

            //Create the thread
            ClientThread = new Thread(new ThreadStart(HostConnect));
            ClientThread.Start();
        }

        /// <summary>
        /// These sizes apply only until a connection succeeds, when HostConnect overwrites both
        /// with 200 MB.
        /// </summary>
        public CAClient(string Host, int Port, int socketSize)
        {
            MySocket.ReceiveBufferSize = socketSize;
            MySocket.SendBufferSize = socketSize;
            Create(Host, Port);
        }

        /// <summary>
        /// Stores the session options that are sent in the first CASessionMessage after each
        /// connect.
        /// </summary>
        public CAClient(string Host, int Port, LoggingVerbosity L, StatusNotification S, EWNotification N)
        {
            LogV = L;
            StaNot = S;
            ErrWarn = N;
            Create(Host, Port);
        }

        ////////////////////////////////////////////////////////////////////
        // Thread Method
        ////////////////////////////////////////////////////////////////////
        private void HostConnect()
        {
            // Each pass of the outer loop is one connection attempt; the inner loop reads messages
            // until the link drops or KeepSwimming goes false.
            while (KeepSwimming)  // Loop till somone kills the thread or the terminal DIES.
            {            
                //attempt to connect to the host
                try
                {
                    MySocket.Connect(HostConnection, PortNumber);
                    MySocket.ReceiveBufferSize = 200 * 1024 * 1024; // Just make it impossibly big
                    MySocket.SendBufferSize = 200 * 1024 * 1024;

                    // Add support for Keep Alive messageing
                    SetKeepAlive(MySocket, 1000, 1000);

                    // initialize our communications
                    Send(new CASessionMessage(LogV, StaNot, ErrWarn));

                    //here we need to query host what it needs
                    if (HostConnected != null) // there is somebody listning to the event so we can send what they are expecting
                    {
                        // Handler returns an optional message to send straight after the session
                        // message; null sends nothing.
                        CAMessage theMessage = HostConnected();
                        if(theMessage != null)
                            Send(theMessage);
                    }

                    while (KeepSwimming && MySocket.Connected)
                    {
                        // This is a basic network receive call 
                        int MessageSize = 0;
                        // A 4-byte buffer, the size of an int, for the length prefix.
                        byte[] MessageSizeBuffer = BitConverter.GetBytes(MessageSize);

                        // The 4 prefix bytes may come in several reads; the value is read in
                        // machine byte order, matching Send. A zero-byte read means the peer closed.
                        for (int Got = 0, Read; Got < MessageSizeBuffer.Length; Got += Read)
                        {
                            Read = MySocket.Receive(MessageSizeBuffer, Got, MessageSizeBuffer.Length - Got, SocketFlags.None);
                            if (Read == 0)
                                throw new IOException("Connection closed while receiving message.");
                        }
                        MessageSize = BitConverter.ToInt32(MessageSizeBuffer, 0);

                        // Zero is allowed and yields an empty message buffer; negative sizes end
                        // this connection.
                        if (MessageSize < 0)
                            throw new InvalidDataException("Invalid message size received.");

                        int TotalBytes = 0;// Total bytes read for this message
                        byte[] MessageBuffer;
                        using (MemoryStream MessageStream = new MemoryStream())
                        {
                            // Read in chunks so memory grows only with the data actually received
                            byte[] Chunk = new byte[Math.Min(MessageSize, 8192)];
                            while (TotalBytes < MessageSize)
                            {
                                int Read = MySocket.Receive(Chunk, 0, Math.Min(Chunk.Length, MessageSize - TotalBytes), SocketFlags.None);
                                // A zero-byte read means the peer closed, so the partial message
                                // is abandoned and the reconnect path runs.
                                if (Read == 0)
                                    throw new IOException("Connection closed while receiving message.");
                                MessageStream.Write(Chunk, 0, Read);
                                TotalBytes += Read;
                            }
                            MessageBuffer = MessageStream.ToArray();
                        }

                        // Process the message
                        CAMessage Msg = CAMessageArbitrator.CreateMessage(MessageBuffer);

                        if (MessageReceived != null) // there is somebody listning to the event so we can send what they are expecting
                        {
                            // Handler's non-null return is sent back as the reply on the same
                            // connection.
                            CAMessage Response = MessageReceived(Msg);
                            if (Response != null) //We need to send this reply
                                this.Send(Response);
                        }
    
                    }
                }
                // If something breaks fall out and retry
                catch (Exception)
                {
                    // Without a HostLost handler KeepSwimming stays true and the socket is not
                    // replaced, so the loop retries at once on the same socket.
                    if (HostLost != null)
                    {
                        if (HostLost != null)
                        {
                            // The handler decides whether to keep reconnecting; returning false
                            // ends the thread, and so does a ShutDown made before.
                            KeepSwimming = HostLost() && KeepSwimming;
                        }

                        if (KeepSwimming)
                        {
                            // Needed to retry connection;
                            MySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
        }

        public void SetSocketSendBuffer(int size)
        {
            return;
        }
        
        // Send it out
        public void Send(CAMessage msg)
        {
            // When not connected, any message including null is silently dropped.
            if (MySocket.Connected && (msg != null))
            {

                // Sending a session message also updates the stored options, so later reconnects
                // resend the same settings.
                if (msg.Type == CAMessageType.CASessionMessage)
                {
                    LogV = ((CASessionMessage)msg).log;
                    StaNot = ((CASessionMessage)msg).Stat;
                    ErrWarn = ((CASessionMessage)msg).Notif;
                }

                string sMsg = msg.Message;
                byte[] Bytes = Encoding.UTF8.GetBytes(sMsg);
                // The length counts encoded bytes, not characters, so multibyte text is framed
                // correctly.
                byte[] MsgSize = BitConverter.GetBytes(Bytes.Length);

                // message is the size followed by the msg
                byte[] MessageBuffer = new byte[(Bytes.Length + MsgSize.Length)];
                MsgSize.CopyTo(MessageBuffer, 0);
                Bytes.CopyTo(MessageBuffer, MsgSize.Length);

                // Now Send It
                MySocket.Send(MessageBuffer);

            }
            else if(MySocket.Connected)
            {
                throw new Exception("Null message is not valid for sending!");

            }
        }

        // Close thread here close the socket
        public void ShutDown()
        {
           // Force the thread to shut down
            KeepSwimming = false;

            // Close the socket connection if it is still open
            if (MySocket.Connected)
            {
                MySocket.Shutdown(SocketShutdown.Both);
            }
            // Closing unblocks any pending Receive in the thread, which then sees KeepSwimming
            // false and exits.
            MySocket.Close();
        }

        /// <summary>
        /// Builds the three 4-byte little-endian fields expected by KeepAliveValues: on flag, idle
        /// time, interval. Returns false instead of throwing if the option is rejected.
        /// </summary>
        private bool SetKeepAlive(Socket sock, ulong time, ulong interval)
        {
            try
            {
                int size = sizeof(UInt32);
                // resulting structure
                byte[] keepAlive = new byte[size * 3];

                // array to hold input values
                UInt64[] input = new UInt64[3];

                // put input arguments in input array
                if (time == 0 || interval == 0) // enable disable keep-alive
                    input[0] = 0UL; // off
                else
                    input[0] = 1UL; // on

                input[1] = time; // time in milliseconds
                input[2] = interval; // interval in milliseconds

                // copy array to byte[]
                for (int i = 0; i < input.Length; i++)
                {
                    // Only the low 32 bits of each value are written; higher bits are dropped.
                    keepAlive[i * size + 3] = (byte)(input[i] >> ((size - 1) * 8) & 0xff);
                    keepAlive[i * size + 2] = (byte)(input[i] >> ((size - 2) * 8) & 0xff);
                    keepAlive[i * size + 1] = (byte)(input[i] >> ((size - 3) * 8) & 0xff);
                    keepAlive[i * size + 0] = (byte)(input[i] >> ((size - 4) * 8) & 0xff);
                }

                // create bytestructure for output
                byte[] outValue = BitConverter.GetBytes(0);

                // write SIO_VALS to Socket IOControl
                sock.IOControl(IOControlCode.KeepAliveValues, keepAlive, outValue);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
