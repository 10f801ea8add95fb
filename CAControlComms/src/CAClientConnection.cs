/*
 * Serves one accepted TCP socket. startRead launches a thread that reads length-prefixed frames,
 * turns each one into a CAMessage through CAMessageArbitrator and hands it to HandleMessage.
 * Session messages update this connection's verbosity and notification settings; every other
 * message goes to the MessageReceived handler, and Send returns its non-null reply on the same
 * socket. Send writes the framing the reader expects: a four-byte length from BitConverter, then
 * that many UTF-8 bytes. ShutDown clears the loop flag and shuts the socket, and ClientLost is
 * raised when the peer closes or the socket fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VELLENOCommon;

namespace CAControlComms
{
    public class CAClientConnection
    {
        public enum AppType { Deposit, SliverBullet, Other}
        #region Declarations
        private Socket MySocket;
        private Thread TDRead;
        /// <summary>
        /// Loop flag for Read; only ShutDown clears it, so the read loop ends at its next test
        /// after ShutDown.
        /// </summary>
        private bool KeepSwimming = true;
        private List<CAClientConnection> Clients = new List<CAClientConnection>();
        public event CAClientConnectionMessageReceived MessageReceived;
        public event CAConnectedClientLost ClientLost;
        private AppType associatedApplication = AppType.Other;
        public AppType AssociatedApplication
        {
            get { return associatedApplication; }
            set { associatedApplication = value; }
        }
        private LoggingVerbosity LogV;
        /// <summary>
        /// Returns the prevailing connected-client logging verbosity of
        /// the message destined for the control application
        /// </summary>
        public LoggingVerbosity Verbosity
        {
            get { return LogV; }
        }

        /// <summary>
        /// These three settings keep their defaults until a CASessionMessage arrives and
        /// HandleMessage overwrites them.
        /// </summary>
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
        #endregion
        #region Constructors
        public CAClientConnection(Socket skt)
        {
            MySocket = skt;
        }

        public void startRead()
        {
            // A second call does nothing, so at most one reader thread ever runs per connection.
            if (TDRead == null)
            {
                TDRead = new Thread(Read);
                TDRead.Start();
            }
        }

        private void Read()
        {
            // Read while connected: a socket that is shut down no longer reports its peer.
            EndPoint remote = MySocket.RemoteEndPoint;
            while (KeepSwimming && MySocket.Connected)
            {
                try
                {
                    //first four bytes give the buffer size
                    int bufferSize = 0;
                    // GetBytes of an int is used only to size the four-byte receive buffer;
                    // Receive overwrites its contents.
                    byte[] bufferSizeBytes = BitConverter.GetBytes(bufferSize);
                    // the four bytes may come in several reads; a connection closed before them leaves the size 0
                    for (int got = 0, read = 1; got < bufferSizeBytes.Length && read > 0; got += read)
                        read = MySocket.Receive(bufferSizeBytes, got, bufferSizeBytes.Length - got, SocketFlags.None);
                    // The length is decoded in the machine's byte order, matching
                    // BitConverter.GetBytes in Send; a zero or negative length ends the connection
                    // just as a closed one does.
                    bufferSize = BitConverter.ToInt32(bufferSizeBytes, 0);

                    if (bufferSize <= 0)
                    {
                        if (ClientLost != null)
                        {
                            ClientLost(this);
                        }
                        this.ShutDown();
                        break;
                    }

                    int totalBytesReceived = 0;
                    byte[] buffer;
                    // At most 8192 bytes are requested per Receive: a 20000-byte frame asks for
                    // 8192, 8192 and then 3616 bytes, and gets fewer whenever Receive returns
                    // less.
                    byte[] chunk = new byte[Math.Min(bufferSize, 8192)];

                    // grow the frame only as its bytes actually arrive
                    using (MemoryStream frame = new MemoryStream())
                    {
                        while (totalBytesReceived < bufferSize)
                        {
                            int received = MySocket.Receive(chunk, 0, Math.Min(chunk.Length, bufferSize - totalBytesReceived), SocketFlags.None);
                            if (received == 0) // closed before the whole frame came: the client is lost
                            {
                                this.ShutDown();
                                // ShutDown has already cleared the loop flag, so the loop exits
                                // after the SocketException handler logs the error and raises
                                // ClientLost.
                                throw new SocketException((int)SocketError.ConnectionReset);
                            }
                            frame.Write(chunk, 0, received);
                            totalBytesReceived += received;
                        }
                        buffer = frame.ToArray();
                    }

                    // The arbitrator decodes the frame as UTF-8 XML and chooses the message class
                    // from the element name.
                    CAMessage MSG = CAMessageArbitrator.CreateMessage(buffer);
                    HandleMessage(MSG);
                }
                catch (System.Xml.XmlException)
                {
                    // A malformed frame is only logged, and reading moves on to the next frame
                    // because all of this frame's bytes were already consumed.
                    FlexLog.WriteLine("Error parsing xml", FlexLog.LogLevel.Critical, "CAClientConnection");
                }
                catch (SocketException ex)
                {
                    FlexLog.WriteLine("Socket Failed: " + ex.Message, FlexLog.LogLevel.Critical, "CAClientConnection");
                    if (ClientLost != null)
                        ClientLost(this);
                }
                catch (Exception ex)
                {
                    // Exceptions of other types, such as ones thrown from a MessageReceived
                    // handler, are logged and reading continues.
                    FlexLog.WriteLine("Communication Exception: " + ex.Message, FlexLog.LogLevel.Critical, "CAClientConnection");
                }
            }
            FlexLog.WriteComms("Socket Dropped Connection: " + remote.ToString());
        }

        private void HandleMessage(CAMessage MSG)
        {
            CAMessage response;
            CAMessageType MSGType = MSG.Type;

            // Session messages are consumed here: they set the three notification fields, are not
            // passed to MessageReceived and get no reply.
            if (MSGType == CAMessageType.CASessionMessage)
            {
                LogV = ((CASessionMessage)MSG).log;
                StaNot = ((CASessionMessage)MSG).Stat;
                ErrWarn = ((CASessionMessage)MSG).Notif;
                return;
            }

            // This runs on the reader thread, so no further frames are read until the handler
            // returns; a non-null return is sent straight back to this client.
            response = MessageReceived(this, MSG);
            if (response != null) 
                this.Send(response);
        }

        public void ShutDown()
        {
            KeepSwimming = false;
            MySocket.Shutdown(SocketShutdown.Both);
        }
        #endregion
        #region Socket Functions
        public void Send(CAMessage msg)
        {
            // When a device name has been set, every outgoing message is stamped with it.
            if (associatedDevice != null)
            {
                msg.setDeviceName(associatedDevice);
            }
            // If the socket is no longer connected, nothing is sent and no error is raised.
            if (MySocket.Connected)
            {
                FlexLog.WriteComms("Sending: " + msg.Type);
                String s = msg.Message;
                Byte[] sBytes = System.Text.Encoding.UTF8.GetBytes(s);
                // The prefix counts UTF-8 bytes, not characters: a 100-byte message becomes a
                // 104-byte buffer whose first four bytes hold 100.
                byte[] lengthPrefix = System.BitConverter.GetBytes(sBytes.Length); //should be int32
                byte[] sendBuffer = new byte[sBytes.Length + lengthPrefix.Length];
                lengthPrefix.CopyTo(sendBuffer, 0);
                sBytes.CopyTo(sendBuffer, lengthPrefix.Length);

                MySocket.Send(sendBuffer);
            }
        }

        public bool Alive
        {
            get { return MySocket.Connected; }
        }
        #endregion
        #region ToString
        public override string ToString()
        {
            return MySocket.RemoteEndPoint.ToString();
        }
        #endregion

        #region Drive Management
        private string associatedDevice = null;
        public string AssociatedDevice
        {
            get { return associatedDevice; }
            set { associatedDevice = value; }
        }
        #endregion
    }
}
