/*
 * Handles one network device's TCP connections: a control socket that carries the initialization
 * handshake and later commands, plus further data sockets, each served by its own background
 * receiver thread. StartCommandSocket must run first, because it picks a device adapter from the
 * init message and creates the writer and message sender that the handlers and StartReceiverSocket
 * depend on. Each receiver thread reads length-framed messages, hands them to the adapter and
 * sends back whatever reply the adapter returns. The adapter in turn raises events that write or
 * delete files, forward application messages and vet batch starts. The sender's queue events pause
 * and resume the device, and when the control socket's thread ends, all of the device's sockets
 * are closed and the worker threads stopped.
 */
using System;
using System.Net;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using VELLENOCommon;
using VELLENODeviceAdapter;

using CAControlComms;
using Microsoft.Win32;

namespace DataReceiver
{
    /// <summary>
    /// One instance per device; the socket list, adapter, writer and sender are shared by all of
    /// that device's receiver threads.
    /// </summary>
    class DeviceInterface
    {
        /// <summary>
        /// Null until assigned; Adaptor_BatchStartEvent treats null as no application being
        /// attached.
        /// </summary>
        private CAClientConnection applicationListener;
        /// <summary>
        /// The value is also handed to the sender, so forwarded application messages reach the same
        /// listener.
        /// </summary>
        public CAClientConnection ApplicationListener
        {
            get { return applicationListener; }
            set 
            {
                // Sender exists only after StartCommandSocket has created an adapter, so setting
                // this earlier throws a NullReferenceException.
                Sender.ApplicationListener = value;
                applicationListener = value;
            }
        }
       
       
        /// <summary>
        /// The socket given to the latest StartCommandSocket call; sendCommand writes here, and
        /// when this socket's receiver thread exits, every socket of the device is closed.
        /// </summary>
        public Socket ControlSocket;
        /// <summary>
        /// Invoked with the device name during the handshake; a true result means the name is
        /// already taken, and the device gets a duplicate-name NAK.
        /// </summary>
        public event DeviceExists Exists;
        /// <summary>
        /// Every registered socket, control socket included, in registration order; DoneWriting
        /// sends to index 1, and an empty list counts as a lost connection.
        /// </summary>
        public List<Socket> dataSockets = new List<Socket>();
        /// <summary>
        /// Null until the first StartCommandSocket builds it from the init message; once set, later
        /// StartCommandSocket calls skip the handshake.
        /// </summary>
        public DeviceDataAdapter Adaptor = null;
        
        /// <summary>
        /// Writer is created together with the adapter. Reading this before then throws.
        /// </summary>
        public int FilesBacklogged
        { get { return Writer.FilesBacklogged; } }


        /// <summary>
        /// Device name reported by the adapter; stays empty until initialization and prefixes most
        /// log lines.
        /// </summary>
        private string dataDeviceID = "";
        /// <summary>
        /// When true, every file the adapter asks for is written; when false, only .xml files are
        /// written and deletion requests are honored.
        /// </summary>
        private bool writeData = true;
        private DeviceDataWriter Writer;
        private DeviceMessageSender Sender;
       
        /// <summary>
        /// Reads the WriteData flag from the local-machine registry; if the key is absent it is
        /// created with WriteData set to True, and writeData keeps its default of true.
        /// </summary>
        public DeviceInterface()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths");
            if (key == null)
            {
                RegistryKey key2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths");
                key2.SetValue("WriteData", "True");
                key2.Close();
                return;
            }
            
            // A missing value under an existing key defaults to "True"; TryParse ignores case, but
            // an unparseable value such as "1" leaves writeData false, because TryParse writes
            // false on failure.
            bool.TryParse((string)key.GetValue("WriteData", "True"), out writeData);
            key.Close();
        }

        public string DeviceName()
        {
            return dataDeviceID;
        }

        /// <summary>
        /// True when the adapter recognizes the socket's remote address as belonging to this
        /// device; any exception, such as Adaptor still being null, is logged and gives false.
        /// </summary>
        public bool ContainsIPAddress(Socket SocketRef)
        {
            try
            {
                IPAddress remote_addr = ((IPEndPoint)SocketRef.RemoteEndPoint).Address;
                FlexLog.WriteLine("ContainsIPAddress checking Adaptor.IsMe", FlexLog.LogLevel.Verbose, "Data Receiver");
                if (Adaptor.IsMe(remote_addr))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                FlexLog.WriteLine("Contains IP Address " + ex.Message, FlexLog.LogLevel.Error, "Device Interface");
                return false;
            }
        }

        /// <summary>
        /// Reports the device as gone when no socket is registered or the control socket is no
        /// longer connected; an exception, as with ControlSocket still null, also counts as lost.
        /// </summary>
        public bool DeviceConnectionLost()
        {
            try
            {
                if (dataSockets.Count == 0) return true;
                return !this.ControlSocket.Connected;
            }
            catch (Exception)
            { return true; }
        }

        /// <summary>
        /// Both batch queries answer false before an adapter exists and otherwise defer to it.
        /// </summary>
        public bool DeviceInBatch()
        {
            if (Adaptor == null) return false;
            return Adaptor.InBatch();
        }
        public bool DeviceInSubBatch()
        {
            if (Adaptor == null) return false;
            return Adaptor.InSubBatch();
        }

        /// <summary>
        /// Registers a control socket and starts its receiver thread, returning true only once that
        /// thread has started. On the first call it also runs the handshake: choose an adapter,
        /// wire it to this object's handlers, create the writer and sender, and process the init
        /// message. A missing adapter, a null reply or a taken name is answered with a NAK and
        /// false. Once Adaptor is set, later calls only register the socket and make it the new
        /// ControlSocket.
        /// </summary>
        public bool StartCommandSocket(Socket SocketRef, byte[] InitializationMessage) 
        {
            try
            {
                if (Adaptor == null)
                {
                    FlexLog.WriteLine("creating the DeviceDataAdapter "+ Encoding.UTF8.GetString(InitializationMessage), FlexLog.LogLevel.Info, "Data Receiver");
                    DeviceArbitrator arb = new DeviceArbitrator();
                    // The arbitrator chooses the adapter type from the raw init bytes; null means
                    // no known device type matched.
                    Adaptor = arb.GetDeviceClass(InitializationMessage);
                    if (Adaptor == null)
                    {
                        try
                        {
                            FlexLog.WriteLine("StartCommandSocket : No Adapter NAK", FlexLog.LogLevel.Error, "Device Interface");
                            byte[] nak = Encoding.UTF8.GetBytes("NAK,Invalid Device Type;");
                            // Replies carry a 4-byte length prefix from BitConverter, in the
                            // machine's byte order, followed by the text; this 24-byte NAK goes
                            // out as 28 bytes.
                            byte[] wire_buffer = new byte[4 + nak.Length];
                            BitConverter.GetBytes(nak.Length).CopyTo(wire_buffer, 0);
                            nak.CopyTo(wire_buffer, 4);
                            SocketRef.Send(wire_buffer);
                            // Adaptor is still null at this point, so a later call runs the whole
                            // handshake again.
                            return false;
                        }
                        catch (Exception ex)
                        {
                            string errstr = string.Format(dataDeviceID + "StartCommandSocket : No Adapter NAK : WriteReplySocketException : {0}", ex);
                            FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, "Device Interface");
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            FlexLog.WriteLine("INITIALIZING DeviceDataAdapter", FlexLog.LogLevel.Info, "Data Receiver");
                            IPAddress remote_addr = ((IPEndPoint)SocketRef.RemoteEndPoint).Address;
                            // The control connection's address becomes the adapter's base address;
                            // ReceiverThread later uses Adaptor.IPIndex on each socket's address
                            // to choose the message framing.
                            Adaptor.SetBaseIPAddress(remote_addr);
                            // WriteData, DeleteData and SendAppMessage dereference Writer and
                            // Sender, which are created just below, before any message is
                            // processed.
                            Adaptor.WriteDataToDisk += new WriteDataEvent(WriteData);
                            Adaptor.DeleteDataFromDisk += new DeleteDataEvent(DeleteData);
                            Adaptor.ApplicationMessageEvent += new ApplicationMessage(SendAppMessage);
                            Adaptor.BatchStartEvent += new BatchStartHandler(Adaptor_BatchStartEvent);
                            dataDeviceID = Adaptor.GetDeviceName();
                        }
                        catch (Exception ex)
                        {
                            string errstr = string.Format(dataDeviceID + "INITIALIZING DeviceDataAdapter : Exception : {0}", ex);
                            FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, "Device Interface");
                            // A failure here returns with Adaptor already set, so a retry skips
                            // the handshake and only registers the socket.
                            return false;
                        }
                        FlexLog.WriteLine("creatING the DeviceDataWriter", FlexLog.LogLevel.Verbose, "Data Receiver");
                        // Writer and Sender must exist before the init message is processed, since
                        // the handlers wired above, FilesBacklogged and the ApplicationListener
                        // setter all use them.
                        Writer = new DeviceDataWriter(dataDeviceID);
                        Sender = new DeviceMessageSender( Adaptor);
                       
                        Writer.WriterDone += new DoneMessage(DoneWriting);
                        Sender.QueueFullEvent += new DeviceMessageSender.EventHandler(Sender_QueueFullEvent);
                        Sender.QueueEmptyEvent += new DeviceMessageSender.EventHandler(Sender_QueueEmptyEvent);
                        try
                        {
                            //START INIT
                            byte[] reply = Adaptor.ProcessMessage(InitializationMessage);
                            // The adapter's reply is sent as-is only when Exists reports the name
                            // as free; a null reply or a taken name falls to the NAK branch.
                            if (reply != null && !Exists(dataDeviceID))
                            {
                                try
                                {
                                    SocketRef.Send(reply);
                                    FlexLog.WriteLine("Send Completed at tick " + DateTime.Now.Ticks, FlexLog.LogLevel.Debug, "Device Interface");
                                }
                                catch (Exception ex)
                                {
                                    string errstr = string.Format(dataDeviceID + "ReceiverThread : ACK : WriteReplySocketException : {0}", ex);
                                    FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, "Device Interface");
                                }
                            }
                            else
                            {
                                FlexLog.WriteLine("StartCommandSocket : Init message processing failure", FlexLog.LogLevel.Error, "Device Interface");
                                byte[] bnak;
                                // Exists is asked again to pick the NAK text, so a taken name is
                                // reported in preference to a malformed message.
                                if (Exists(dataDeviceID))
                                {
                                    bnak = Encoding.ASCII.GetBytes("NAK,Duplicate Device Name;");
                                }
                                else { bnak = Encoding.ASCII.GetBytes("NAK,Invalid Message Format;"); }

                                reply = new byte[4 + bnak.Length];
                                BitConverter.GetBytes(bnak.Length).CopyTo(reply, 0);
                                bnak.CopyTo(reply, 4);

                                SocketRef.Send(reply);
                                return false;
                            }
                            //END INIT
                        }
                        catch (Exception e)
                        {
                            // An exception while processing the init message is only logged;
                            // execution continues below, so the socket is still registered and its
                            // thread started.
                            FlexLog.WriteLine("StartCommandSocket : Init message processing exception: " + e.Message, FlexLog.LogLevel.Error, "Device Interface");
                        }
                    }
                }

                // Reached after a successful handshake, after a logged init exception, and on
                // every call once Adaptor exists; the first control socket therefore sits at index
                // 0.
                dataSockets.Add(SocketRef);
                ControlSocket = SocketRef;

                FlexLog.WriteLine(dataDeviceID + ": socket added " + dataSockets.Count.ToString(), FlexLog.LogLevel.Info, "Data Receiver");

                IPAddress remote = ((IPEndPoint)SocketRef.RemoteEndPoint).Address;
                FlexLog.WriteLine("Starting Device Control Socket : " + remote.ToString(), FlexLog.LogLevel.Info, "Data Receiver");
                try
                {
                    Thread ReceiveThread = new Thread(new ParameterizedThreadStart(ReceiverThread));
                    // Thread names carry the remote address and the list size at start time.
                    ReceiveThread.Name = "RCV" + remote.ToString() + "_" + dataSockets.Count.ToString();
                    // Background threads do not keep the process alive when it exits.
                    ReceiveThread.IsBackground = true;
                    ReceiveThread.Priority = ThreadPriority.AboveNormal;
                    ReceiveThread.Start(SocketRef);
                    return true;
                }
                catch (Exception ex)
                {
                    string errstr = string.Format(dataDeviceID + " : StartCommandSocket : Thread Start Exception : {0}", ex);
                    FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                    return false;
                }
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Starting device command socket " + e.Message, FlexLog.LogLevel.Error, "Device Interface");
                return false;
            }
        }

        /// <summary>
        /// Opens an additional data socket for a device that already has an adapter: sends the
        /// adapter's ping, waits for a reply exactly one socket header long, then registers the
        /// socket and starts its receiver thread. The reply's content is not examined, and a peer
        /// that closes early still gets its socket registered. An exception outside the inner
        /// handlers closes the socket and removes it from the list.
        /// </summary>
        public void StartReceiverSocket(Socket SocketRef)
        {
            try
            {
                // Throws into the outer handler when Adaptor is null, which closes the socket.
                byte[] pingReply = new byte[Adaptor.GetSocketMessageHeaderLength()];
                IPAddress remote = ((IPEndPoint)SocketRef.RemoteEndPoint).Address;
                FlexLog.WriteLine("Starting Device Data Socket : " + remote.ToString(), FlexLog.LogLevel.Info, "Data Receiver");
                FlexLog.WriteLine(dataDeviceID + ": sending PING, waiting PING", FlexLog.LogLevel.Info, "Data Receiver");
                try 
                {
                    // A failed ping send is logged, and the wait for a reply still follows.
                    SocketRef.Send(Adaptor.SocketMsgPing());
                }
                catch(Exception ex)
                {
                    string errstr = string.Format(dataDeviceID + " :DSP Ping Message Exception: {0}", ex);
                    FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                }
                int cnt = 0;
                string remote_end_point = "(Addr: " + ((IPEndPoint)SocketRef.RemoteEndPoint).Address.ToString() + ", Port: " + ((IPEndPoint)SocketRef.RemoteEndPoint).Port.ToString() + ")";
                // Receive may return fewer bytes than asked, so reading continues at offset cnt
                // until the full header arrives; for a 16-byte header, reads of 10 and then 6
                // bytes complete it.
                while (cnt < pingReply.Length)
                {
                    if (cnt > 0)
                    {
                       FlexLog.WriteLine(dataDeviceID + remote_end_point + " DSP ping receive partial Data read!", FlexLog.LogLevel.Error, dataDeviceID  );
                    }
                    int read = SocketRef.Receive(pingReply,cnt, pingReply.Length-cnt,SocketFlags.None);
                    // Zero bytes means the peer closed; the loop ends, but the socket is still
                    // added below.
                    if (read == 0)
                    {
                        FlexLog.WriteLine(dataDeviceID + remote_end_point + " DSP Ping receive 0 length read!", FlexLog.LogLevel.Error, dataDeviceID );
                        break;
                    }
                    cnt += read;
                }
                dataSockets.Add(SocketRef);
                FlexLog.WriteLine(dataDeviceID + ": socket added " + dataSockets.Count.ToString(), FlexLog.LogLevel.Info, "Data Receiver");
                try
                {
                    Thread ReceiveThread = new Thread(new ParameterizedThreadStart(ReceiverThread));
                    ReceiveThread.Name = "RCV" + remote.ToString() + "_" + dataSockets.Count.ToString();
                    ReceiveThread.Priority = ThreadPriority.AboveNormal;
                    ReceiveThread.IsBackground = true;
                    ReceiveThread.Start(SocketRef);
                }
                catch (Exception ex)
                {
                    string errstr = string.Format(dataDeviceID + " : StartReceiverSocket : Thread Start Exception : {0}", ex);
                    FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                }
            }
            catch (Exception e)
            {
                FlexLog.WriteLine(dataDeviceID + " Starting Receiver Socket Fail " + e.Message, FlexLog.LogLevel.Error, "Device Interface");
                FlexLog.WriteLine("Socket Closing Exception Handler Start Receiver", FlexLog.LogLevel.Error, "Device Interface");
                SocketRef.Close();
                dataSockets.Remove(SocketRef);
            }

        }

        /// <summary>
        /// Closes every registered socket, empties the list and stops the writer and sender
        /// threads; it runs when the control socket's receiver thread exits, and can also be called
        /// from outside.
        /// </summary>
        public void StopSockets()
        {
            FlexLog.WriteLine("StopSockets : " + dataDeviceID, FlexLog.LogLevel.Warning, "Data Receiver");
            if (dataSockets.Count > 0)
            {
                // Iterates over a copy because closing a socket can end its receiver thread, which
                // then calls dataSockets.Remove on the live list.
                foreach (Socket sock in dataSockets.ToArray())
                {
                    try
                    {
                        // Sockets that are already disconnected are not closed here, but the Clear
                        // below still drops them.
                        if (sock.Connected)
                        {
                            FlexLog.WriteLine(dataDeviceID + " closing socket " + ((IPEndPoint)sock.RemoteEndPoint).Address.ToString(), FlexLog.LogLevel.Error, "DataReceiver");
                            FlexLog.WriteLine("Socket Closing Stop Sockets", FlexLog.LogLevel.Error, "Device Interface");
                            sock.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        FlexLog.WriteLine(dataDeviceID + " StopSockets socket error " + e.Message, FlexLog.LogLevel.Error, "DataReceiver");
                    }
                }
                dataSockets.Clear();
            }
            // Writer and Sender stay null if the handshake never got past adapter selection.
            if (Writer != null)
            {
                Writer.StopWriterThread();
            }
            if (Sender != null)
            {
                Sender.StopWriterThread();
            }
        }

        /// <summary>
        /// Serves one socket until it closes or a framing error occurs: reads one framed message,
        /// passes it to the adapter, sends any reply back on the same socket, logs timing and
        /// repeats. On exit it closes the socket. For the control socket it first lets the adapter
        /// write its shutdown information and then tears down all of the device's sockets.
        /// </summary>
        private void ReceiverThread(Object SocketObject)
        {
            bool receiving = true;

            try
            {
                Socket SocketRef = (Socket)SocketObject;
                SocketRef.NoDelay = true;

                string remote_end_point = "(Addr: " + ((IPEndPoint)SocketRef.RemoteEndPoint).Address.ToString() + ", Port: " + ((IPEndPoint)SocketRef.RemoteEndPoint).Port.ToString() + ")";
                byte[] packetlength = new byte[4];//holds bytes representing the (int) length of the upcoming message
                int packetSize = 0;//length of each packet being received
                byte[] mess = new byte[0];//Message that is being built
                int mess_length = 0;//total number of bytes in message
                // Timing marks: hdr_e after the length prefix, body_e after the body, msg_e just
                // before a reply is sent, hdr_r after it.
                DateTime hdr_r = DateTime.Now;
                DateTime hdr_e = DateTime.Now;
                DateTime body_e = DateTime.Now;
                DateTime msg_e = DateTime.Now;
                while (receiving)
                {
                    try
                    {
                        // mess_length restarts at zero for each message, while packetSize keeps
                        // its old value until the new prefix is decoded.
                        mess_length = 0;
                        try
                        {
                            //begin Preload packet size
                            int cnt = 0;
                            // Loops until all 4 prefix bytes arrive, since one Receive can return
                            // fewer; a zero-byte read resets cnt so the check below sees a closed
                            // peer.
                            while (cnt < packetlength.Length)
                            {
                                if (cnt > 0)
                                {
                                    FlexLog.WriteLine(dataDeviceID + remote_end_point + " partial packet header read!", FlexLog.LogLevel.Error, dataDeviceID  );
                                }
                                int read = SocketRef.Receive(packetlength, cnt, packetlength.Length - cnt, SocketFlags.None);
                                if (read == 0)
                                {
                                    FlexLog.WriteLine(dataDeviceID + remote_end_point + " read packet header length 0!" + remote_end_point, FlexLog.LogLevel.Error, dataDeviceID  );
                                    cnt = 0;//flag that failure has ocurred so don't process this packet
                                    break;
                                }
                                cnt += read;
                            }
                            hdr_e = DateTime.Now;
                            // cnt is zero only after a zero-byte read, and that ends the receive
                            // loop.
                            if (cnt == 0)
                            {
                                receiving = false;
                            }
                            else
                            {

                                // The prefix is decoded as an Int32 in the machine's byte order.
                                packetSize = BitConverter.ToInt32(packetlength, 0);
                                int my_index = Adaptor.IPIndex(((IPEndPoint)SocketRef.RemoteEndPoint).Address);
                                FlexLog.WriteLine(dataDeviceID + ": packet size : " + packetSize.ToString() + " : on socket index : " + my_index, FlexLog.LogLevel.Debug, "Data Receiver");

                                // Two framings. On a socket whose adapter index is above 0, or
                                // when the prefix is below 5 (negative values included), the 4
                                // bytes begin the adapter's fixed-length socket header, and the
                                // length comes from that header. Otherwise the prefix itself is
                                // the body length; for example, a prefix of 30 on index 0 reads a
                                // 30-byte message, while a prefix of 2 first reads the rest of a
                                // header.
                                if ((my_index > 0) || (packetSize < 5)) // read entire command
                                {
                                    int socket_header_length = Adaptor.GetSocketMessageHeaderLength();
                                    // The first 4 header bytes are already in packetlength, so
                                    // only the remainder is read, and the two parts are joined
                                    // into packet.
                                    byte[] partpack = new byte[socket_header_length - 4];
                                    byte[] packet = new byte[socket_header_length];

                                    cnt = 0;
                                    while (cnt < partpack.Length)
                                    {
                                        if (cnt > 0)
                                        {
                                            FlexLog.WriteLine(dataDeviceID + remote_end_point + " partial packet body receive ", FlexLog.LogLevel.Error, dataDeviceID );
                                        }
                                        int read = SocketRef.Receive(partpack, cnt, partpack.Length-cnt, SocketFlags.None);
                                        if (read == 0)
                                        {
                                            FlexLog.WriteLine(dataDeviceID + remote_end_point + " body zero length receive " + remote_end_point, FlexLog.LogLevel.Error, dataDeviceID  );
                                            cnt = 0;
                                            break;
                                        }
                                        cnt += read;
                                    }
                                    if (cnt == 0) { receiving = false; }
                                    else
                                    {
                                        Array.ConstrainedCopy(packetlength, 0, packet, 0, 4);
                                        Array.ConstrainedCopy(partpack, 0, packet, 4, partpack.Length);
                                        // In this framing the adapter's length covers the whole
                                        // message including the header, so the header is copied to
                                        // the front of mess and mess_length starts just past it.
                                        packetSize = Adaptor.GetMessageLengthFromSocketHeader(packet);
                                        FlexLog.WriteLine("Packet size is " + packetSize, FlexLog.LogLevel.Verbose, "Device Interface");

                                        // A length shorter than the header, or 10485760 bytes (10
                                        // MiB) and above, ends the thread.
                                        if (packetSize < socket_header_length)
                                        {
                                            string errstr = string.Format(dataDeviceID + " : ReadSocket, image packet length smaller than header: {0}", packetSize);
                                            FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                                            receiving = false;
                                        }
                                        else if (packetSize < 10485760) // limit to 10MB;
                                        {
                                            mess = new byte[packetSize];
                                            Array.ConstrainedCopy(packet, 0, mess, 0, packet.Length);
                                            mess_length = socket_header_length;
                                        }
                                        else
                                        {
                                            string errstr = string.Format(dataDeviceID + " : ReadSocket, image packet length exceeds 10MB: {0}", packetSize);
                                            FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                                            receiving = false;
                                        }
                                    }
                                }
                                else //have to wait for data
                                {
                                    if (packetSize < 10485760) // limit to 10MB;
                                    {
                                        // Here mess holds only the body, without the prefix bytes;
                                        // a prefix of 0 gives an empty message that goes straight
                                        // to ProcessMessage.
                                        mess = new byte[packetSize];
                                    }
                                    else
                                    {
                                        string errstr = string.Format(dataDeviceID + " : ReadSocket, command packet length exceeds 10MB: {0}", packetSize);
                                        FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                                        receiving = false;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            string errstr = string.Format(dataDeviceID + remote_end_point + " : ReadSocketException, Packet Length : {0}", e);
                            FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID);
                            receiving = false;
                        }
                        // Reads the rest of the body until packetSize bytes are held; each pass
                        // asks for exactly what is still missing.
                        while (receiving && mess_length < packetSize)//read data
                        {
                            try
                            {
                                byte[] readbuffer = new byte[packetSize - mess_length];//read the rest of the packet
                                // The 10-second timeout applies only while a body is in progress;
                                // resetting it to 0 afterwards lets the next prefix wait block
                                // indefinitely, and a timeout throws and ends the thread.
                                SocketRef.ReceiveTimeout = 10000;
                                int newbytes = SocketRef.Receive(readbuffer);
                                if (newbytes == 0) // the peer closed before the whole body came
                                    receiving = false;
                                // The buffer is sized to the remainder, so the copy stays inside
                                // mess; any unfilled tail is overwritten by the next pass at the
                                // advanced offset.
                                readbuffer.CopyTo(mess, mess_length);//append new bytes of the message
                                mess_length += newbytes;
                            }
                            catch (Exception e)
                            {
                                FlexLog.WriteLine(dataDeviceID + remote_end_point + " : ReadSocketException, Data Packet " + e.Message, FlexLog.LogLevel.Error, dataDeviceID  );
                                receiving = false;
                            }
                            SocketRef.ReceiveTimeout = 0;
                        }
                        body_e = DateTime.Now;
                        //end packet read

                        if (receiving)
                        {
                            byte[] reply = null;

                            try
                            {
                                // Every complete message goes to the adapter; a non-null result is
                                // sent back on the socket it came from, and failures are logged
                                // without ending the thread.
                                reply = Adaptor.ProcessMessage(mess);
                                if (reply != null)
                                {
                                    try
                                    {
                                        msg_e = DateTime.Now;
                                        SocketRef.Send(reply);

                                    }
                                    catch (Exception ex)
                                    {
                                        string errstr = string.Format(dataDeviceID + remote_end_point + "ReceiverThread : ACK : WriteReplySocketException : {0}", ex);
                                        FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, "Device Interface");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                string errstr = string.Format(dataDeviceID + remote_end_point + " Message Processing exception : {0}", ex);
                                FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, "Device Interface");
                            }
                            hdr_r = DateTime.Now;
                            // Messages answered within 50 ms of the prefix arriving are logged at
                            // Info, slower ones at Error. msg_e keeps its earlier value when no
                            // reply was sent. TimeSpan.Milliseconds is only the millisecond part,
                            // so 1250 ms appears as 250.
                            if ((msg_e - hdr_e).TotalMilliseconds < 50)
                            {
                                FlexLog.WriteLine(dataDeviceID + remote_end_point + " Receive Time = " + (body_e - hdr_e).Milliseconds + " Process Time = " + (msg_e - body_e).Milliseconds + " REsponse Time = " + (hdr_r - msg_e).Milliseconds + "!\n", FlexLog.LogLevel.Info, dataDeviceID);
                            }
                            else
                            {
                                FlexLog.WriteLine(dataDeviceID + remote_end_point + " Receive Time = " + (body_e - hdr_e).Milliseconds + " Process Time = " + (msg_e - body_e).Milliseconds + " REsponse Time = " + (hdr_r - msg_e).Milliseconds + "!\n", FlexLog.LogLevel.Error, dataDeviceID );
                            }
                        }
                        // A 10 ms pause follows every message.
                        Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                        FlexLog.WriteLine(dataDeviceID + remote_end_point + " Socket Receive failure " + e.Message, FlexLog.LogLevel.Error, "Device Interface");
                        receiving = false;
                    }
                }
                try
                {
                    try
                    {
                        // Only the control socket's thread asks the adapter to write shutdown
                        // information.
                        if (ControlSocket == SocketRef)
                        {
                            Adaptor.WriteShutDownInfo();
                        }
                    }
                    catch
                    { FlexLog.WriteLine(dataDeviceID + " shutting down device unavailable!!", FlexLog.LogLevel.Error, dataDeviceID  ); }
                    try
                    {
                        FlexLog.WriteLine("Socket Closing Exception Handler Receiver thread", FlexLog.LogLevel.Error, "Device Interface");
                        SocketRef.Close();
                    }
                    catch 
                    { FlexLog.WriteLine(dataDeviceID + " shutting down socket unavailable!!", FlexLog.LogLevel.Error, dataDeviceID  ); }
                    // Losing the control socket tears down the whole device through StopSockets; a
                    // data socket only removes itself from the list.
                    if (SocketRef == ControlSocket)
                    {
                        StopSockets();
                    }
                    else
                    {
                        dataSockets.Remove(SocketRef);
                    }
                }
                catch (Exception e)
                {
                    FlexLog.WriteLine("Socket Receive shutdown error " + e.Message, FlexLog.LogLevel.Error, "Device Interface");
                    
                }
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Socket Receive Thread " + e.Message, FlexLog.LogLevel.Error, "Device Interface");
            }
        }//end thread

        /// <summary>
        /// Handles the adapter's write requests: with writing enabled every file goes to the
        /// writer; with it disabled only paths containing ".xml" are written and the rest are
        /// skipped.
        /// </summary>
        private void WriteData(string DataFilePath, byte[] DataBytes)
        {
           
            if (writeData)
            {
                Writer.WriteBatchData(DataFilePath, DataBytes);
            }
            else
            {
                if (DataFilePath.Contains(".xml"))
                {
                    Writer.WriteBatchData(DataFilePath, DataBytes);
                }
            }
        }
        /// <summary>
        /// Deletion requests are honored only when writing is disabled.
        /// </summary>
        private void DeleteData(string DataFilePath)
        {
            if (!writeData)
            {
                Writer.DeleteBatchData(DataFilePath);
            }
        }
        /// <summary>
        /// Forwards adapter messages to the sender, whose queue events below pause and resume the
        /// device.
        /// </summary>
        private void SendAppMessage(CAMessage msg)
        {
            Sender.SendApplicationMessage(msg);
        }

        /// <summary>
        /// Decides whether the adapter may start a batch. The license check comes first: with
        /// writing enabled, a license outside demo mode with a connection limit of 0 gives
        /// unlicensed. With writing disabled and no application listener, it gives no_application.
        /// Every other case returns none.
        /// </summary>
        private BatchRejection Adaptor_BatchStartEvent()
        {
            Licensing lic = new Licensing();
            if (writeData && !lic.DemoMode && lic.ConnectionLimit == 0) { return BatchRejection.unlicensed; }
            if (applicationListener == null && !writeData) { return BatchRejection.no_application; }
            return BatchRejection.none;
        }

        /// <summary>
        /// Runs when the writer finishes. Any acknowledgement from the adapter goes out on
        /// dataSockets[1], the second registered socket, which is the first data socket after the
        /// control socket. With fewer than two sockets the index throws, and the error is logged.
        /// </summary>
        private void DoneWriting()
        {
            byte[] ImageSave = Adaptor.GetImageAck();
            if (ImageSave != null)
            {
                try
                {
                    dataSockets[1].Send(ImageSave);
                }
                catch (Exception ex)
                {
                    string errstr = string.Format(dataDeviceID + " : WriteReplySocketException : {0}", ex);
                    FlexLog.WriteLine(errstr, FlexLog.LogLevel.Error, dataDeviceID );
                }
            }
        }

        /// <summary>
        /// Sends an ASCII command on ControlSocket with the same 4-byte length prefix as the NAK
        /// replies; "iFX, PAUSEPROCESSING;" is 21 bytes and goes out as 25. Exceptions, such as
        /// from a null or closed control socket, reach the caller.
        /// </summary>
        public void sendCommand(string command)
        {
            byte[] send_buf = Encoding.ASCII.GetBytes(command);
            byte[] wire_buffer = new byte[4 + send_buf.Length];
            BitConverter.GetBytes(send_buf.Length).CopyTo(wire_buffer, 0);
            send_buf.CopyTo(wire_buffer, 4);

            ControlSocket.Send(wire_buffer);
        }

        /// <summary>
        /// Sends a length-prefixed connection-limit NAK on the given socket; the socket is neither
        /// closed nor registered here.
        /// </summary>
        public void SendConnectionLimitRejection(Socket SocketRef)
        {
            byte[] send_buf = Encoding.ASCII.GetBytes("NAK,CONNECTION_LIMIT_REACHED;");
            byte[] wire_buffer = new byte[4 + send_buf.Length];

            BitConverter.GetBytes(send_buf.Length).CopyTo(wire_buffer, 0);
            send_buf.CopyTo(wire_buffer, 4);

            SocketRef.Send(wire_buffer);


        }
        /// <summary>
        /// Backpressure: a full sender queue tells the device to pause processing, and an emptied
        /// queue tells it to resume, both over the control socket; a failed send throws back to
        /// whatever raised the event.
        /// </summary>
        void Sender_QueueFullEvent()
        {
            PauseProcessing();
        }
        void Sender_QueueEmptyEvent()
        {
            ResumeProcessing();
        }
        void PauseProcessing()
        {
            sendCommand("iFX, PAUSEPROCESSING;");
        }

        void ResumeProcessing()
        {
            sendCommand("iFX, RESUMEPROCESSING;");

        }
    }//end class



}//end namespace
