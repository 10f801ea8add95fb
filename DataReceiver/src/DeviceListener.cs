/*
 * Runs a TCP receiver that accepts device connections on the ports listed in the registry, turns
 * them into DeviceInterface objects, and lets application clients reserve and command those
 * devices. StartListening writes missing registry defaults, then opens a ControlSocket for
 * plain-text control messages and a CAHost for typed client messages. It also starts a 10-second
 * status timer and then DeviceListenThread. That thread accepts sockets, wraps each in a
 * SocketInWaiting, and prunes dead devices and inactive waiting sockets; waiting sockets call back
 * into SeekExistence to become a new device or SeekOwner to join an existing one as a data socket.
 * The devices list, deviceNames and deviceAppConnections are shared by these paths, and the
 * thread, both callbacks, host_ClientLost and host_MessageReceived hold the lock on this instance
 * while changing them.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

using CAControlComms;
using VELLENOCommon;

namespace DataReceiver
{
    /// <summary>
    /// Holds the listening sockets, the connected devices and the client reservations. The instance
    /// itself is the lock object: Monitor.Enter(this) in DeviceListenThread and the methods marked
    /// MethodImplOptions.Synchronized take the same lock, so those sections never run at the same
    /// time.
    /// </summary>
    class DeviceListener
    {
        /// <summary>
        /// Port of the ControlSocket whose plain-text commands are answered by
        /// CS_ControlMessageReceived; device data arrives on the registry-listed ports instead.
        /// </summary>
        public const int RECEIVER_PORT = 5152;
        /// <summary>
        /// Backlog passed to Listen for each device port: how many connections the operating system
        /// may queue before Accept takes them.
        /// </summary>
        public const int MAX_LISTENER_BACKLOG = 50;

        /// <summary>
        /// Control channel created in StartListening; its ControlMessageReceived event is answered
        /// by CS_ControlMessageReceived, whose returned string is the reply text.
        /// </summary>
        private ControlSocket CS;

        /// <summary>
        /// Typed message host for application clients, opened on port 5156; it delivers messages to
        /// host_MessageReceived and is used to broadcast status, log, path and license changes to
        /// every connected client.
        /// </summary>
        private CAControlComms.CAHost host;

        /// <summary>
        /// Set by the Pause and Resume commands from either channel; within this class it only
        /// changes what the status replies and the timer broadcast report.
        /// </summary>
        private bool paused;

        /// <summary>
        /// Listening sockets, one per registry port, filled by DeviceListenThread and emptied by
        /// StopListening; the thread's accept loop keeps running only while this list has entries.
        /// </summary>
        ArrayList listenList = new ArrayList();
        /// <summary>
        /// Devices whose command socket started successfully in SeekExistence; the listener thread
        /// removes those whose connection is lost.
        /// </summary>
        private List<DeviceInterface>   devices                 = new List<DeviceInterface>();
        /// <summary>
        /// The same devices keyed by DeviceName, used by deviceDisconnect, processConnectDev and
        /// processiFXCommandMessage; SeekExistence adds to this and to devices together.
        /// </summary>
        private Dictionary<string, DeviceInterface> deviceNames = new Dictionary<string, DeviceInterface>();

        // For applications
        private Dictionary<CAControlComms.CAClientConnection, DeviceInterface> deviceAppConnections = new Dictionary<CAControlComms.CAClientConnection, DeviceInterface>();

        /// <summary>
        /// Accepted connections not yet claimed as a new device or as another socket of an existing
        /// device. SeekExistence and SeekOwner remove an entry once they place it, and the listener
        /// thread removes inactive ones.
        /// </summary>
        private List<SocketInWaiting> waitingSocketsInfo = new List<SocketInWaiting>();

        /// <summary>
        /// Must run before any connection is accepted, because DeviceListenThread opens the ports
        /// key and reads it straight away. Keys are created only when missing and no existing value
        /// is overwritten, so edited settings survive restarts. Creating keys under LocalMachine
        /// needs administrative rights; without them CreateSubKey throws and the method ends before
        /// any socket is opened.
        /// </summary>
        public void StartListening()
        {
            //load the logging level from the registry
            FlexLog.GetLogLevel("software\\lanvito\\VELLENO\\receiver\\logging");

            /* check to see if there exists a registry folder for the suite */
            if ((Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo", false)) == null)
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo");
            }
            /* check to see if there exists a registry folder for the VELLENO program  */
            if ((Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO", false)) == null)
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO");
            }
            /* check to see if there exists a registry folder for the Receiver program  */
            if ((Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver", false)) == null)
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver");
            }


            /* regsitry must have ports listed will post defaults for most common cases. */
            RegistryKey ports;
            // Four default device ports, 7272 to 7275, are written only when the ports key is
            // absent. Every value under this key becomes one listening socket whatever its name,
            // so each must be a string that parses as an integer.
            if ((Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\ports", false)) == null)
            {
                ports = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\ports");
                ports.SetValue("Port0", "7272");
                ports.SetValue("Port1", "7273");
                ports.SetValue("Port2", "7274");
                ports.SetValue("Port3", "7275");
            }

            /* registry for program logging has to be created if it's not there. */
            RegistryKey logging;
            // FlexLog.GetLogLevel is called at the top of this method, so on a first run it runs
            // before this key and its string defaults exist.
            if ((Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\Logging", false)) == null)
            {
                logging = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\Logging");
                logging.SetValue("Console", "False");
                logging.SetValue("FileLogging", "False");
                logging.SetValue("LogLevel", "Always");
                logging.SetValue("LogFileBasePath", "c:\\temp");
                logging.Close();
            }

            /* registry for storage path has to be created if it is not there  */
            string program_path = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            // program_path is two directory levels above the entry assembly: for an executable at
            // C:\App\bin\Receiver.exe the first GetDirectoryName gives C:\App\bin and the second
            // C:\App, so the default StoragePath0 becomes C:\App\TempData.
            RegistryKey paths;
            if ((Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths", false)) == null)
            {
                paths = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths");
                paths.SetValue("StoragePath0", program_path + @"\TempData");
                paths.Close();
            }

            /* Queueing Registry */
            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\Queueing", false) == null)
            {
                // Queue watermark defaults, stored as strings like every value written here;
                // nothing in this class reads them back.
                RegistryKey queueing;
                queueing = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\Queueing");
                queueing.SetValue("QueueHWM", "40");
                queueing.SetValue("QueueLWM", "8");
                queueing.Close();
            }


            // Both channels are created and hooked before the device thread starts; their handlers
            // read devices, which stays empty until SeekExistence adds the first device.
            CS = new ControlSocket(RECEIVER_PORT);
            CS.ControlMessageReceived += CS_ControlMessageReceived;

            host = new CAControlComms.CAHost(5156);
            host.MessageReceived += host_MessageReceived;
            // ClientLost frees any device the client had reserved; ClientConnected only logs.
            host.ClientLost += host_ClientLost;
            host.ClientConnected += host_ClientConnected;

                // Fires time_Elapsed every 10000 ms on a thread-pool thread to broadcast the
                // service status to all clients; setting Enabled starts it.
                System.Timers.Timer time = new System.Timers.Timer(10000);
                time.Elapsed += time_Elapsed;
                time.Enabled = true;


            try
            {
                // Device ports are bound and served on their own thread so StartListening can
                // return; if the thread cannot start, the error is logged and Listener Ready is
                // never written.
                Thread deviceThread = new Thread(this.DeviceListenThread);
                deviceThread.Start();
                
            }
            catch (Exception ex)
            {
                string msg;
                msg = string.Format("Data Receiver : StartListening : Thread Start Exception : {0}", ex);
                FlexLog.WriteLine(msg, FlexLog.LogLevel.ERROR, "Data Receiver");
                return;
            }

            FlexLog.WriteLine("Listener Ready", FlexLog.LogLevel.ALWAYS, "Data Receiver");
        }

        /// <summary>
        /// Closes every listening socket and asks every device to stop its sockets; the devices
        /// list itself is left unchanged. Once listenList is empty, DeviceListenThread's loop exits
        /// after its current pass. That thread also calls this from its finally block, so it runs
        /// whenever the thread ends.
        /// </summary>
        public void StopListening()
        {
            if (listenList.Count > 0) // Server New
            {
                // The list is copied first because removing from an ArrayList while enumerating
                // that same list throws.
                ArrayList newList = new ArrayList(listenList);
                foreach (Socket s in newList)
                {
                    s.Close();
                    listenList.Remove(s);
                }
            }
            if (devices.Count > 0) // Server New
            {
                // Iterating a copy keeps the loop valid if devices changes while it runs.
                DeviceInterface[] deviceArr = devices.ToArray();
                foreach (DeviceInterface dev in deviceArr)
                {
                    dev.StopSockets();
                }
            }
        }

        /// <summary>
        /// Body of the device thread. It binds one listener per registry port, then loops: wait up
        /// to one second for pending connections, take the instance lock, drop dead devices and
        /// inactive waiting sockets, and accept each pending connection as a new SocketInWaiting.
        /// An error while reading the ports or binding ends the thread, and the finally block then
        /// calls StopListening.
        /// </summary>
        private void DeviceListenThread()
        {
            try
            {
                ArrayList newList = new ArrayList();
                try
                {
                    newList = new ArrayList();

                    /* changes in the registry will not change what ports are used  */
                    /* must restart the service to change what ports are used.      */
                    RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\ports");
                    // Every value name under the ports key is read, so the number of listeners
                    // equals the number of values, and ports[k] lines up with keys[k]; a value
                    // that is not a string throws here and ends the thread through the outer
                    // catch.
                    string[] keys = localKey.GetValueNames();
                    string[] ports = new string[keys.Length];
                    int kcount = 0;
                    foreach (string name in keys)
                    {
                        ports[kcount] = (string)localKey.GetValue(name);
                        FlexLog.WriteLine(ports[kcount], FlexLog.LogLevel.DEBUG, "Data Receiver");
                        kcount++;
                    }

                    /* create the port that listens for new connections   */
                    foreach (string port in ports)
                    {
                        // IPAddress.Any binds the port on every local IPv4 interface. A port
                        // already in use, or a value int.Parse rejects, throws and stops the whole
                        // thread, and StopListening in the finally then closes the ports already
                        // bound.
                        Socket newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        newSocket.Bind(new IPEndPoint(IPAddress.Any, int.Parse(port)));
                        newSocket.Listen(MAX_LISTENER_BACKLOG);
                        listenList.Add(newSocket);
                    }

                    // Listen on all required ports.
                    while (listenList.Count > 0)
                    {
                        try
                        {
                            // Select trims the list it is given down to the readable sockets, so a
                            // fresh copy of listenList is needed on each pass. The timeout is in
                            // microseconds: 1000000 is one second, after which newList is empty
                            // and the pass still runs the cleanup below.
                            newList = new ArrayList(listenList);

                            ///* The listener will be trapped here waiting for some socket have activity */
                            ///* this spot is say Socket.Accept()...and waits for new connections         */
                            Socket.Select(newList, null, null, 1000000);
                            // This is the same lock the Synchronized methods take, so SeekOwner,
                            // SeekExistence, host_ClientLost and host_MessageReceived wait until
                            // this pass is done; the finally below releases it even when a step
                            // throws.
                            Monitor.Enter(this); // the lists below are also changed by the sockets in waiting and the applications

                            /* real time info on the number of device listeners */
                            FlexLog.WriteLine("Device Count : " + devices.Count.ToString() + " : " + DateTime.Now.ToString(), FlexLog.LogLevel.ALWAYS, "Data Receiver");

                            /* this part of the code checks for connections clean ups */
                            DeviceInterface[] deviceArr = devices.ToArray();
                            // A device is dropped when DeviceConnectionLost reports it, or when
                            // checking it throws. deviceDisconnect notifies the client that
                            // reserved it and clears its name entry, while Remove takes it out of
                            // devices; both are needed because deviceDisconnect does not touch
                            // devices.
                            foreach (DeviceInterface dev in deviceArr)
                            {
                                try
                                {
                                    if (dev.DeviceConnectionLost())
                                    {
                                        // Shutdown info is written through the device's adaptor
                                        // before the device is forgotten, while it is still
                                        // reachable.
                                        dev.Adaptor.WriteShutDownInfo();
                                        FlexLog.WriteLine("Dead device found, removing " + dev.DeviceName(), FlexLog.LogLevel.DEBUG, "Data Receiver");
                                        deviceDisconnect(dev.DeviceName());
                                        devices.Remove(dev);

                                    }
                                }
                                catch
                                {
                                    FlexLog.WriteLine("error checking device " + dev.DeviceName(), FlexLog.LogLevel.ERROR, "Data Receiver");
                                    deviceDisconnect(dev.DeviceName());
                                    devices.Remove(dev);
                                }
                            }

                            /* this part checks the sockets lists */
                            /* adds an listens to connections that are in the list */
                            SocketInWaiting[] waitingSockets = waitingSocketsInfo.ToArray();
                            // Waiting sockets that report Active false are dropped, and so is any
                            // whose Active check or ToString call throws; dropping only removes
                            // the list entry and does not shut the socket down.
                            foreach (SocketInWaiting siw in waitingSockets)
                            {
                                try
                                {
                                    if (!siw.Active)
                                    {
                                        waitingSocketsInfo.Remove(siw);
                                    }
                                    siw.ToString();
                                }
                                catch (Exception)
                                {
                                    waitingSocketsInfo.Remove(siw);
                                }
                            }

                            /* Add a new connection: Main device connection listener */
                            if (newList.Count > 0)
                            {
                                // newList now holds only listeners that Select found readable,
                                // meaning each has a queued connection, so Accept takes that
                                // connection.
                                foreach (Socket s in newList)
                                {
                                    Socket client = s.Accept();

                                    /* set keepalive just incase this is a wifi connection  */
                                    s.Listen(MAX_LISTENER_BACKLOG);
                                    // Keepalive probes start after 1000 ms of silence and repeat
                                    // every 1000 ms, so the socket layer notices a peer that
                                    // vanished; if setting them fails, it is logged and the
                                    // connection is kept.
                                    SetKeepAlive(client, 1000, 1000);

                                    SocketInWaiting siwNew = new SocketInWaiting(client);
                                    FlexLog.WriteLine("new Socket from " + siwNew.ToString(), FlexLog.LogLevel.DEBUG, "Data Receiver");
                                    // Two waiting sockets count as the same when their ToString
                                    // texts are equal; an earlier one is taken off the list and
                                    // shut down so only the newest remains.
                                    SocketInWaiting oldInstance = waitingSocketsInfo.Find(delegate(SocketInWaiting siw) { return siw.ToString().Equals(siwNew.ToString()); });

                                    /* if the device was found but we have more than one connection            */
                                    /* close the old connection, and open this new connection in its place.    */
                                    if (oldInstance != null)
                                    {
                                        FlexLog.WriteLine("Deleteing an old instance of the new socket from " + oldInstance.ToString(), FlexLog.LogLevel.DEBUG, "Data Receiver");
                                        waitingSocketsInfo.Remove(oldInstance);
                                        FlexLog.WriteLine("Socket in waiting removed " + oldInstance.ToString() + " " + waitingSocketsInfo.Count + " remaining", FlexLog.LogLevel.DEBUG, "Data Receiver");
                                        oldInstance.ShutDown();
                                    }

                                    // Both handlers are attached before Start so the waiting
                                    // socket can call back as soon as it runs. A socket already
                                    // inactive here is still started but is not tracked in
                                    // waitingSocketsInfo.
                                    siwNew.SeekOwner += siwNew_SeekOwner;
                                    siwNew.SeekExistence += siwNew_SeekExistence;

                                    if (siwNew.Active)
                                    {
                                        waitingSocketsInfo.Add(siwNew);
                                    }
                                    siwNew.Start();
                                    FlexLog.WriteLine("Socket in waiting added : " + siwNew.ToString() + " " + waitingSocketsInfo.Count + " waiting", FlexLog.LogLevel.DEBUG, "Data Receiver");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error in one pass is logged and the loop goes on. In the finally,
                            // IsEntered covers errors thrown by Select, before the lock was taken.
                            FlexLog.WriteLine("General error in DeviceListenThread " + ex.Message, FlexLog.LogLevel.ERROR, "Data Receiver");
                        }
                        finally
                        {
                            if (Monitor.IsEntered(this)) Monitor.Exit(this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg;
                    msg = string.Format("Dev Control Listener Socket Exception : {0}", ex);
                    FlexLog.WriteLine(msg, FlexLog.LogLevel.ERROR, "Data Receiver");
                }
            }
            finally
            {
                // However the thread ends, listeners and device sockets are closed here.
                StopListening();
            }
        }

        /* This is the main device receiving socket. */
        /* This should allow us to create a new device and start the socket listeners to receive data from */
        /* the Product */
        // the device and application lists are changed by one thread at a time
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool siwNew_SeekExistence(SocketInWaiting siwSender, byte[] bytesIn)
        {
            
            // Makes a new device from a waiting socket. A device that ContainsIPAddress matches
            // for this socket is disconnected and stopped first, so a reconnecting device replaces
            // its old entry. Then the license limit is checked, and StartCommandSocket gets the
            // socket and the bytesIn passed along. True is returned only when the device started
            // and was recorded, which also takes the socket off the waiting list.
            try
            {
                if (devices.Count > 0)
                {
                    DeviceInterface[] deviceArr = devices.ToArray();
                    foreach (DeviceInterface dev in deviceArr)
                    {
                        // Only the first matching device is replaced: deviceDisconnect clears its
                        // name and reservation, and the device is then taken out of devices and
                        // its sockets are stopped.
                        if (dev.ContainsIPAddress(siwSender.GetSocket()))
                        {
                            // The DeviceDisconnect will take care of removing the object
                            deviceDisconnect (dev.DeviceName());
                            devices.Remove(dev);
                            dev.StopSockets();                        
                            break;
                        }
                    }
                }
                FlexLog.WriteLine("SocketWaitThread : " + siwSender.ToString() + " : New Device Connecting", FlexLog.LogLevel.ALWAYS, "Data Receiver");

                DeviceInterface newInterface = new DeviceInterface();
                // Exists lets the new device ask whether a name is already present among the
                // connected devices; newInterface_Exists answers it.
                newInterface.Exists += newInterface_Exists;

                FlexLog.WriteLine("Checking Licensing for connection limits", FlexLog.LogLevel.INFO, "Data Receiver");
                Licensing l = new Licensing();
                FlexLog.WriteLine(devices.Count + " Devices out of " + l.ConnectionLimit + " Connected!", FlexLog.LogLevel.INFO, "Data Receiver");
                // The limit is checked before the device starts, so a rejected device never enters
                // devices. The Count != 0 test always lets the first device in: with a limit of 2
                // and 2 connected the third is rejected, and with a limit of 0 and none connected
                // one is still accepted.
                if (devices.Count != 0 && devices.Count >= l.ConnectionLimit)
                {
                    newInterface.SendConnectionLimitRejection(siwSender.GetSocket());
                    FlexLog.WriteLine("Connection Limit Exceeded: Denying Connection.", FlexLog.LogLevel.INFO, "Data Receiver");
                    return false;
                }
                

                // Both tables are filled only after a successful start; on failure the device is
                // not kept and the socket stays in the waiting list.
                if (newInterface.StartCommandSocket(siwSender.GetSocket(), bytesIn))
                {
                    FlexLog.WriteLine("New Device Initialized at ip address: " + siwSender.ToString(), FlexLog.LogLevel.INFO, "Data Receiver");
                    devices.Add(newInterface);
                    deviceNames.Add(newInterface.DeviceName(), newInterface);
                    waitingSocketsInfo.Remove(siwSender);
                    FlexLog.WriteLine("Socket in waiting removed " + siwSender.ToString() + " " + waitingSocketsInfo.Count + " remaining", FlexLog.LogLevel.DEBUG, "Data Receiver");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                FlexLog.WriteLine("SeekExistence exception " + ex.Message, FlexLog.LogLevel.ERROR, "Data Receiver");
                return false;
            }
        }

        /// <summary>
        /// Linear scan over a snapshot of devices with a case-sensitive ordinal match on
        /// DeviceName, so a name counts as present exactly while its device is in the list the
        /// cleanup pass prunes.
        /// </summary>
        private bool newInterface_Exists(string DeviceID)
        {
            DeviceInterface[] dia = devices.ToArray();
            foreach (DeviceInterface di in dia)
            {
                if (di.DeviceName().Equals(DeviceID))
                {
                    return true;
                }
            }
            return false;
        }

        // the device and application lists are changed by one thread at a time
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool siwNew_SeekOwner(SocketInWaiting siwSender)
        {
            // Tries to attach a waiting socket to an existing device as an extra data socket. The
            // first device that ContainsIPAddress matches decides the result. The socket is handed
            // over only when its address-and-port text differs from that of the device's control
            // socket; otherwise false is returned. No match, or any error, also gives false.
            try
            {
                if (devices.Count > 0)
                {
                    DeviceInterface[] deviceArr = devices.ToArray();
                    foreach (DeviceInterface dev in deviceArr)
                    {
                        try
                        {
                            if (dev.ContainsIPAddress(siwSender.GetSocket()))
                            {

                                string newclientip = "";
                                try
                                {
                                    // The text is the address followed directly by the port with
                                    // no separator: an address ending in .5 on port 5000 gives
                                    // text ending in .55000. If the endpoint cannot be read, the
                                    // socket is closed and newclientip stays empty.
                                    newclientip = IPAddress.Parse(((IPEndPoint)siwSender.GetSocket().RemoteEndPoint).Address.ToString()) + (((IPEndPoint)siwSender.GetSocket().RemoteEndPoint).Port.ToString());
                                }
                                catch (Exception exiplookup)
                                {
                                    FlexLog.WriteLine("Seeking Owner GetSocketAddress fail " + exiplookup.Message, FlexLog.LogLevel.INFO, "Data Receiver");
                                    FlexLog.WriteLine("Socket Closing Exception Handler Seek Owner", FlexLog.LogLevel.ERROR, "Device Interface");
                                    siwSender.GetSocket().Close();
                                }

                                // The device's control socket is formatted the same way, so equal
                                // strings mean the waiting socket has the same address and port as
                                // the control connection, and it is not taken as a data socket.
                                string oldclientip = IPAddress.Parse(((IPEndPoint)dev.ControlSocket.RemoteEndPoint).Address.ToString()) + (((IPEndPoint)dev.ControlSocket.RemoteEndPoint).Port.ToString());

                                FlexLog.WriteLine("Owner Found, Control Socket IP = " + oldclientip + " New Socket IP = " + newclientip, FlexLog.LogLevel.INFO, "Data Receiver");

                                if (!oldclientip.Equals(newclientip))
                                {
                                    FlexLog.WriteLine("Socket In waiting " + siwSender.ToString() + " owner found", FlexLog.LogLevel.INFO, "Data Receiver");
                                    dev.StartReceiverSocket(siwSender.GetSocket());
                                    waitingSocketsInfo.Remove(siwSender);
                                    FlexLog.WriteLine("Socket in waiting removed " + siwSender.ToString() + " " + waitingSocketsInfo.Count + " remaining", FlexLog.LogLevel.DEBUG, "Data Receiver");
                                    return true;
                                }
                                return false;
                            }
                        }
                        catch (Exception dexc)
                        {
                            // An error while checking one device ends the whole search with false;
                            // later devices are not tried.
                            FlexLog.WriteLine("Device Access Error - device removed " + dexc.Message, FlexLog.LogLevel.ERROR, "Data Receiver");
                                    return false;
                        }
                    }
                }
                return false;
            }
            catch (Exception exc)
            {
                FlexLog.WriteLine("SeekOwner Exception " + exc.Message, FlexLog.LogLevel.ERROR, "Data Receiver");
                return false;
            }
        }

       /* set keep alive is used by wifi systems. */
        bool SetKeepAlive(Socket sock, ulong time, ulong interval)
        {
            // Builds the 12-byte block that the Windows keepalive IOControl takes: three 32-bit
            // little-endian fields for on/off, idle time in milliseconds and probe interval in
            // milliseconds. If either value is 0, keepalive is turned off. After logging, it
            // returns false when the call fails.
            try
            {
                //Array to hold input values
                int size = sizeof(UInt32);
                byte[] inOptionValues = new byte[size * 3];
                UInt64[] input = new UInt64[3];
                if (time == 0 || interval == 0)
                    input[0] = (0);
                else
                    input[0] = (1);
                input[1] = (time);
                input[2] = (interval);


                //Pack input into byte struct
                for (int i = 0; i < input.Length; i++)
                {
                    // Each value is written low byte first, four bytes per field, so only the low
                    // 32 bits are kept; for time 1000 (0x3E8) the field bytes are E8, 03, 00, 00.
                    inOptionValues[(i * size) + 3] = (byte)(input[i] >> ((size - 1) * 8) & 0xFF);
                    inOptionValues[(i * size) + 2] = (byte)(input[i] >> ((size - 2) * 8) & 0xFF);
                    inOptionValues[(i * size) + 1] = (byte)(input[i] >> ((size - 3) * 8) & 0xFF);
                    inOptionValues[(i * size) + 0] = (byte)(input[i] >> ((size - 4) * 8) & 0xFF);
                }
                //Create bytestruct for result (bytes pending on server socket)
                byte[] outOptionValues = BitConverter.GetBytes(0);

                // The output buffer is a 4-byte zero array; its contents are not read afterwards.
                sock.IOControl(IOControlCode.KeepAliveValues, inOptionValues, outOptionValues);
            }
            catch (Exception)
            {
                FlexLog.WriteLine("Failed to set keep alive values", FlexLog.LogLevel.ERROR, "Data Receiver");
                return false;
            }
            return true;

        }

        /* serviceon control messages come in here */
        private string CS_ControlMessageReceived(byte[] btMessage)
        {
            StringBuilder ret;
            string message;
            DeviceInterface[] cia;

            // Answers one plain-text control message; the returned string is the reply and null
            // means no reply text. The bytes are read as ASCII with padding NULs trimmed, then
            // split at the first comma: Get Parameter,Paths gives command Get Parameter and data
            // Paths. A message with no comma, or whose first character is the comma, is taken
            // whole as the command. Any exception becomes a reply of Error, followed by its
            // message.
            try
            {
                message = Encoding.ASCII.GetString(btMessage);
                message = message.Trim('\0');
                int commaIndex = message.IndexOf(',');
                string command = message;
                string commandData = "";
                if (commaIndex > 0)
                {
                    command = message.Substring(0, message.IndexOf(','));
                    commandData = message.Substring(message.IndexOf(',') + 1);
                }
                // Every message except Get Status is logged.
                if (!message.Equals("Get Status"))
                {
                    FlexLog.WriteLine("Message received from ControlUI ... " + message, FlexLog.LogLevel.ALWAYS, "Control Socket");
                }
                switch (command)
                {
                    case "Identify":
                        // Replies with this machine's name and the role Receiver, for example
                        // HOST1,Receiver.
                        return System.Environment.MachineName + ",Receiver";
                    case "Get Parameter":
                        switch (commandData)
                        {
                            case "Paths":
                                // The reply is Paths followed by each value whose name contains
                                // StoragePath, comma-separated, such as Paths,C:\App\TempData, in
                                // the order GetValueNames returns them; it is null when the key is
                                // missing.
                                string ret_path = null;
                                RegistryKey paths;
                                if ((paths = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths")) != null)
                                {
                                    string[] keys = paths.GetValueNames();

                                    StringBuilder builder = new StringBuilder();
                                    builder.Append("Paths");
                                    foreach (string name in keys)
                                    {
                                        if (name.Contains("StoragePath"))
                                        {

                                            builder.Append("," + paths.GetValue(name));
                                        }
                                    }
                                    ret_path = builder.ToString();
                                }
                                return ret_path;
                            case "Logging":
                                StringBuilder logformat = new StringBuilder();
                                logformat.Append("Logging");
                                // The reply is the word Logging with FlexLog's own settings text
                                // appended directly after it.
                                logformat.Append(FlexLog.BuildLoggingMessage());

                                return logformat.ToString();
                        }
                        break;
                    case "Set Parameter":
                        // commandData is split again at its first comma into parameter and data;
                        // with no comma IndexOf gives -1, Substring throws, and the reply becomes
                        // an Error reply.
                        string parameter = commandData.Substring(0, commandData.IndexOf(','));
                        string data = commandData.Substring(commandData.IndexOf(',') + 1);

                        /* set ports is no longer supported here */

                        switch (parameter)
                        {
                            // Replaces the whole storage list: all values are deleted, then each
                            // comma-separated entry is stored as StoragePath0, StoragePath1 and so
                            // on. For Set Parameter,Paths,D:\a,E:\b the key ends up with
                            // StoragePath0 D:\a and StoragePath1 E:\b. A missing key makes
                            // OpenSubKey return null and the reply an Error.
                            case "Paths":
                                int count1 = 0;
                                RegistryKey paths;
                                paths = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths", true);
                                string[] saKeyNames = paths.GetValueNames();
                                foreach (string keys in saKeyNames)
                                {
                                    paths.DeleteValue(keys);
                                }
                                string[] path_paths = data.Split(',');
                                foreach (string path in path_paths)
                                {
                                    paths.SetValue("StoragePath" + count1, path);
                                    count1++;
                                }
                                return "ACK";
                            case "Logging":
                                // Each comma-separated piece is handed to FlexLog on its own, in
                                // order.
                                string[] log_paths = data.Split(',');
                                foreach (string param in log_paths)
                                {
                                    FlexLog.SetLoggingFromMessage(param);
                                }
                                return "ACK";


                        }
                        break;
                    // Pause and Resume only flip paused and answer ACK; unlike the client channel,
                    // nothing is broadcast.
                    case "Pause Activity":
                        try
                        {
                            paused = true;
                            return "ACK";
                        }
                        catch
                        {
                            return "NAK";
                        }
                    case "Resume Activity":
                        try
                        {
                            paused = false;
                            return "ACK";
                        }
                        catch
                        {
                            return "NAK";
                        }
                    /* event for connecting to the logger...this keeps us from using a static IP */
                    case "Connect Logging":
                        // commandData must be host,port; the port is parsed as an integer and
                        // FlexLog is pointed at that endpoint. The reply repeats the Identify
                        // answer.
                        string[] parms = commandData.Split(',');
                        FlexLog.EnableSocket(parms[0], int.Parse(parms[1]));
                        FlexLog.WriteLine("Receiver Logging Socket Connected", FlexLog.LogLevel.ERROR, "Receiver Control Socket");
                        return System.Environment.MachineName + ",Receiver";

                    /* get the status of the machine */
                    case "Get Status":
                        // In-batch and in-subbatch devices are counted separately, so one device
                        // can add to both. With three devices, two in batch and one in subbatch,
                        // the first line reads Status, Receiving from 3 Devices : 2 In Batch : 1
                        // In SubBatch, followed by the licensed limit and, in demo mode, the days
                        // left or that the demo has expired.
                        ret = new StringBuilder();

                        int inBatch = 0, inSubBatch = 0;
                        cia = devices.ToArray();
                        foreach (DeviceInterface di in cia)
                        {
                            if (di.DeviceInBatch())
                                inBatch++;
                            if (di.DeviceInSubBatch())
                                inSubBatch++;
                        }
                        ret.Append("Status, Receiving from " + devices.Count + " Devices : " + inBatch + " In Batch : " + inSubBatch + " In SubBatch \n");
                        Licensing licensing = new Licensing();
                        ret.Append("Server Licensed for " + licensing.ConnectionLimit + " devices.");
                        if (licensing.DemoMode)
                        {
                            if (licensing.DemoDurationRemaining > 0)
                            {
                                ret.Append(" Demonstration period will expire in " + licensing.DemoDurationRemaining + " days.");
                            }
                            else
                            {
                                ret.Append(" Demonstration period is expired.");
                            }
                        }
                        return ret.ToString();
                    case "Get License":
                        // The reply is limit,DemoMode and, in demo mode, the days left, with 0 for
                        // an expired demo: 5,False or 5,True,12; bool.ToString gives True and
                        // False.
                        StringBuilder l = new StringBuilder();
                        Licensing cl = new Licensing();
                        l.Append(cl.ConnectionLimit.ToString() + ",");
                        l.Append(cl.DemoMode.ToString());
                        if (cl.DemoMode)
                        {
                            if (cl.DemoDurationRemaining > 0)
                            {
                                l.Append("," + cl.DemoDurationRemaining);
                            }
                            else
                            {
                                l.Append("," + 0);
                            }
                        }
                        return l.ToString();
                    case "Error":
                        return "ACK";
                    case "ErrorCleared":
                        return "ACK";
                    case "Get Enhanced Status":
                        // One block per device with lines ended by carriage returns and a blank
                        // pair between devices; an error on one device appends an error line and
                        // the loop moves on to the next.
                        ret = new StringBuilder();
                        cia = devices.ToArray();
                        foreach (DeviceInterface di in cia)
                        {
                            try
                            {
                                ret.Append(di.Adaptor.GetDeviceName() + "\r");
                                ret.Append((di.Adaptor.InBatch()) ? "In Batch\r" : "Not In Batch\r");
                                ret.Append((di.Adaptor.InSubBatch()) ? "In Subbatch\r" : "Not In Subbatch\r");
                                ret.Append("Sockets:\r");
                                foreach (Socket s in di.dataSockets.ToArray())
                                {
                                    ret.Append(s.RemoteEndPoint + ((s.Connected) ? ": Connected\r" : ": Not Connected\r"));
                                }
                                ret.Append("Files backlogged " + di.FilesBacklogged + "\r");
                                ret.Append("\r\r");
                            }
                            catch (Exception e)
                            {
                                ret.Append("\rError Getting Device Status: " + e.Message);
                            }
                        }
                        return ret.ToString();
                    case "LicenseKey":
                        FlexLog.WriteLine("LicenseKey received " + commandData, FlexLog.LogLevel.ERROR, "DeviceListener");
                        // The key is cut from the raw bytes after the first comma, not from the
                        // trimmed string, so any trailing NUL bytes are included. For the 15-byte
                        // message LicenseKey,ABCD the key is 15 - 10 - 1 = 4 bytes.
                        byte[] bKey = new byte[btMessage.Length - command.Length - 1];
                        Array.ConstrainedCopy(btMessage, command.Length + 1, bKey, 0, bKey.Length);
                        // The bytes go to the Licensing constructor; the object is not used again
                        // here and the reply is ACK once the constructor returns.
                        Licensing licHolder = new Licensing(bKey);
                        return "ACK";
                }
            }
            catch (Exception e)
            {
                return "Error," + e.Message;
            }
            // Reached for unknown commands and for Get Parameter or Set Parameter with an unknown
            // name, so the reply is then null.
            return null;
        }

        /// <summary>
        /// Forwards a raw command to the device with that name; an unknown name is ignored, and the
        /// client gets no reply because host_MessageReceived returns null for this type.
        /// </summary>
        void processiFXCommandMessage(CAiFXCommandMessage msg)
        {
            if (deviceNames.ContainsKey(msg.DeviceName))
            {
                deviceNames[msg.DeviceName].sendCommand(msg.Command);
            }
        }

        /// <summary>
        /// Reserves a device for one client. A free device is linked both ways, through
        /// deviceAppConnections and ApplicationListener, and the client's AssociatedDevice is set.
        /// Because the map is keyed by client, Add throws for a client that already holds a
        /// different device. It rejects with -1 when this client already holds the device, and with
        /// -150 when another client does or the name is unknown.
        /// </summary>
        CAMessage processConnectDev(ConnectDev msg, CAClientConnection client)
        {
            if (deviceNames.ContainsKey(msg.Device))
            {
                DeviceInterface dI = deviceNames[msg.Device];

                if (dI.ApplicationListener == null)
                {
                    deviceAppConnections.Add(client, dI);
                    dI.ApplicationListener = client;
                    client.AssociatedDevice = dI.DeviceName();

                    FlexLog.WriteLine(client + " has reseserved device " + dI.DeviceName(), FlexLog.LogLevel.DEBUG, "Data Receiver");
                    return new DevConnected(OperationMode.Response, msg.Device);
                }
                else if (dI.ApplicationListener == client) {
                    return new Nak(-1, "ERROR - ALREADY CONNECTED TO " + dI.DeviceName());
                }
                else {
                    return new Nak(-150, "ERROR - RESERVED BY: " + dI.ApplicationListener.ToString());
                }
            }
            else {
                return new Nak(-150, "ERROR - NO SUCH DEVICE");
            }
        }

        /// <summary>
        /// Releases whatever device the client holds; the message content is not used. All three
        /// links that processConnectDev sets are cleared.
        /// </summary>
        CAMessage processDisconnectDev(DisconnectDev msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.ApplicationListener = null;
                deviceAppConnections.Remove(client);
                client.AssociatedDevice = null;

                FlexLog.WriteLine("Device released: " + dI.DeviceName(), FlexLog.LogLevel.DEBUG, "Data Receiver");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "ERROR - Not Connected To a device");
            }
        }

        /// <summary>
        /// Lists every connected device name, reserved or not; processListAvailDevices returns only
        /// the unreserved ones.
        /// </summary>
        CAMessage processListAllDevices(ListAllDev msg, CAClientConnection client)
        {
            List<string> l = new List<string>();

            foreach (DeviceInterface di in devices)
            {
                l.Add(di.DeviceName());                
            }
            return new DevList(OperationMode.Response, l);
        }

        CAMessage processListAvailDevices(ListAvailDev msg, CAClientConnection client)
        {
            List<string> l = new List<string>();

            foreach (DeviceInterface di in devices) {
                if (di.ApplicationListener == null) {
                    l.Add(di.DeviceName());
                }
            }
            return new AvailDevList(OperationMode.Response, l);
        }

        /// <summary>
        /// Each command method from here on follows one pattern: look up the device the client
        /// reserved, send it a fixed command string, and answer Ack. A client with no reservation
        /// gets Nak -1. The Ack only means the string was passed to sendCommand; any answer from
        /// the device is not part of this reply.
        /// </summary>
        CAMessage processStartCounting(StartCounting msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, STARTCOUNTING;");
                    return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processStopCounting(StopCounting msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, STOPCOUNTING;");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processGetMachineStatus(GetMachineStatus msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, MACHINESTATUS;");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processGetDevCfg(GetDevCfg msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX,GETDEVCFG;");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processGetDevCfgEx(GetDevCfgEx msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX,GETDEVCFGEX;"); 
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processSetDevCfg(SetDevCfg msg, CAClientConnection client)
        { 
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                // Fields are joined with commas in the order written here and the command ends
                // with a semicolon; each value appears as its own ToString text.
                dI.sendCommand("iFX,SETDEVCFG," +
                    msg.Speed + "," +
                    msg.AutoStart + "," +
                    msg.Mode + "," +
                    msg.DepProcMode + "," +
                    msg.Currency + "," +
                    msg.Dpi + "," +
                    msg.Facing + "," +
                    msg.Depth + ";");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processSetDevCfgEx(SetDevCfgEx msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                // Same layout as SETDEVCFG but grouped: the shared settings first, then labelled
                // CURRENCY, CHECK, TICKET and GENERIC groups of enabled, dpi, size, facing and
                // depth, and SLIP with only its enabled flag.
                dI.sendCommand("iFX,SETDEVCFGEX," +
                    msg.Speed + "," +
                    msg.AutoStart + "," +
                    msg.Mode + "," +
                    msg.Currency + ",CURRENCY," +
                    msg.CurrencyEnabled + "," +
                    msg.CurrencyDpi + "," +
                    msg.CurrencySize + "," +
                    msg.CurrencyFacing + "," +
                    msg.CurrencyDepth + ",CHECK," +
                    msg.CheckEnabled + "," +
                    msg.CheckDpi + "," +
                    msg.CheckSize + "," +
                    msg.CheckFacing + "," +
                    msg.CheckDepth + ",TICKET," +
                    msg.TicketEnabled + "," +
                    msg.TicketDpi + "," +
                    msg.TicketSize + "," +
                    msg.TicketFacing + "," +
                    msg.TicketDepth + ",GENERIC," +
                    msg.GenericEnabled + "," +
                    msg.GenericDpi + "," +
                    msg.GenericSize + "," +
                    msg.GenericFacing + "," +
                    msg.GenericDepth + ",SLIP," + 
                    msg.SlipEnabled + ";");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processSetDoubleDetection(SetDoubleDetect msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                // The flag is sent as ON or OFF.
                dI.sendCommand("iFX,SETDOUBLESDETECTION," + (msg.DoubleDetection ? "ON" : "OFF") + ";");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processStartCountingN(StartCountingN msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                // DocCount is appended as given, so a count of 100 sends iFX,STARTCOUNTINGN,100;.
                dI.sendCommand("iFX,STARTCOUNTINGN," + msg.DocCount + ";");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processGetCounts(GetCounts msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, GETCOUNTS;");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        // the device and application lists are changed by one thread at a time
        [MethodImpl(MethodImplOptions.Synchronized)]
        void host_ClientLost(CAClientConnection client)
        {
            // Runs when a client drops; a device it had reserved becomes free again and shows up
            // in processListAvailDevices. A client without a reservation only produces the log
            // line.
            FlexLog.WriteLine("Client disconnected: " + client, FlexLog.LogLevel.DEBUG, "Data Receiver");
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.ApplicationListener = null;
                client.AssociatedDevice = null;
                FlexLog.WriteLine("Device released: " + dI.DeviceName(), FlexLog.LogLevel.DEBUG, "Data Receiver");
                deviceAppConnections.Remove(client);
            }
        }
       
        void host_ClientConnected(CAClientConnection client)
        {
            // Only logs; a client has no state in this class until it sends ConnectDev.
            FlexLog.WriteLine("Client Connected: " + client, FlexLog.LogLevel.DEBUG, "Data Receiver");
        }

        CAMessage processClientInit(ClientInit msg, CAClientConnection client)
        {
            // Answers every ClientInit with the same fixed receiver init reply.
            return new ReceiverInit(OperationMode.Response, "1.0");
        }

        CAMessage processPauseProcessing(PauseProcessing msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, PAUSEPROCESSING;");
                FlexLog.WriteLine("Pause Processing Message Sent", FlexLog.LogLevel.DEBUG, "Data Receiver");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }
        CAMessage processResumeProcessing(ResumeProcessing msg, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, RESUMEPROCESSING;");
                FlexLog.WriteLine("Resume Processing Message Sent", FlexLog.LogLevel.DEBUG, "Data Receiver");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }

        CAMessage processReadyToFeed(ReadyToFeed readyToFeed, CAClientConnection client)
        {
            if (deviceAppConnections.ContainsKey(client))
            {
                DeviceInterface dI = deviceAppConnections[client];
                dI.sendCommand("iFX, READYTOFEED;");

                FlexLog.WriteLine("ready To Feed Message Sent", FlexLog.LogLevel.DEBUG, "Data Receiver");
                return new Ack();
            }
            else
            {
                return new Nak(-1, "Client is not connected to a device");
            }
        }



        /// <summary>
        /// Clears a device's name entry and releases its reservation, telling the holding client
        /// with a DevDisconnected notice; it does not remove the device from devices, which callers
        /// do themselves. deviceNames[deviceName] throws KeyNotFoundException for a name that is
        /// not present, and that exception reaches the caller.
        /// </summary>
        private void deviceDisconnect(string deviceName)
        {
            DeviceInterface di = deviceNames[deviceName];
            // Find the device owner to send the device disconnected.
            CAControlComms.CAClientConnection conToSendTo = null;
            
            // The search compares references across the reservation map; processConnectDev lets
            // only one client hold a device, so the first match is enough. ApplicationListener on
            // the device itself is not cleared here.
            foreach (CAClientConnection conn in deviceAppConnections.Keys) {
                if(deviceAppConnections[conn] == di){
                    conToSendTo = conn;
                    break;
                }
            }
            
            
            if (conToSendTo != null)
            {
                conToSendTo.Send(new DevDisconnected(OperationMode.NOTIFY, di.DeviceName()));
                deviceAppConnections.Remove(conToSendTo);
                conToSendTo.AssociatedDevice = null;
            }
            deviceNames.Remove(deviceName);
        }

        // the device and application lists are changed by one thread at a time
        [MethodImpl(MethodImplOptions.Synchronized)]
        CAMessage host_MessageReceived(CAClientConnection client, CAMessage msg)
        {
            // Dispatches one typed client message: a non-null return is the reply to that client
            // and null sends no reply. Device commands go to the process methods. The status, log,
            // path, license and enhanced-status types are handled inline, where a REQUEST changes
            // state and broadcasts the result to every client and other operations just read it.
            switch (msg.Type)
            {
                case CAMessageType.CAiFXCommandMessage:
                    processiFXCommandMessage((CAiFXCommandMessage)msg);
                    break;
                case CAMessageType.ReadyToFeed:
                    return processReadyToFeed((ReadyToFeed)msg, client);
                case CAMessageType.PauseProcessing:
                    return processPauseProcessing((PauseProcessing)msg, client);
                case CAMessageType.ResumeProcessing:
                    return processResumeProcessing((ResumeProcessing)msg, client);
                case CAMessageType.ConnectDev:
                    return processConnectDev((ConnectDev)msg, client);
                case CAMessageType.DisconnectDev:
                    return processDisconnectDev((DisconnectDev)msg, client);
                case CAMessageType.ListAllDev:
                    return processListAllDevices((ListAllDev)msg, client);
                case CAMessageType.ListAvailDev:
                    return processListAvailDevices((ListAvailDev)msg, client);
                case CAMessageType.StartCounting:
                    return processStartCounting((StartCounting)msg, client);


                case CAMessageType.StopCounting:
                    return processStopCounting((StopCounting)msg, client);
                case CAMessageType.GetMachineStatus:
                    return processGetMachineStatus((GetMachineStatus)msg, client);

                case CAMessageType.SetDevCfg:
                    return processSetDevCfg((SetDevCfg)msg, client);
                case CAMessageType.GetDevCfg:
                    return processGetDevCfg((GetDevCfg)msg, client);
                case CAMessageType.GetCounts:
                    return processGetCounts((GetCounts)msg, client);
                case CAMessageType.ClientInit:
                    return processClientInit((ClientInit)msg, client);
                case CAMessageType.SetDevCfgEx:
                    return processSetDevCfgEx((SetDevCfgEx)msg, client);
                case CAMessageType.GetDevCfgEx:
                    return processGetDevCfgEx((GetDevCfgEx)msg, client);


                case CAMessageType.SetDoubleDetect:
                    return processSetDoubleDetection((SetDoubleDetect)msg, client);
                case CAMessageType.StartCountingN:
                    return processStartCountingN((StartCountingN)msg, client);


                case CAMessageType.CAReceiverStatusMessage:
                    // A Pause request while already paused, or Resume while running, returns null
                    // and broadcasts nothing; a real change is broadcast so every client sees it.
                    // Any other status text in a request is ignored.
                    if(((CAReceiverStatusMessage)msg).Operation == OperationMode.REQUEST){
                        if (((CAReceiverStatusMessage)msg).ServiceStatus.Equals("Pause"))
                        {
                            if (paused == true)
                            {
                                return null;
                            }
                            paused = true;
                            host.Broadcast(new CAReceiverStatusMessage(OperationMode.Broadcast, "Service Paused"));
                        }

                        if (((CAReceiverStatusMessage)msg).ServiceStatus.Equals("Resume"))
                        {
                            if (paused == false)
                            {
                                return null;
                            }                            
                            paused = false;
                            host.Broadcast(new CAReceiverStatusMessage(OperationMode.Broadcast, "Service Resumed"));
                        }
                    }
                    else {
                        // While paused a status query reports only Service Paused; otherwise it
                        // counts devices in batch and in subbatch as Get Status does and adds the
                        // license figures.
                        if (paused) {
                            return new CAReceiverStatusMessage(OperationMode.Response, "Service Paused");
                        }


                        int inBatch = 0, inSubBatch = 0;
                        DeviceInterface[] cia = devices.ToArray();
                        foreach (DeviceInterface di in cia) {
                            if (di.DeviceInBatch())
                                inBatch++;
                            if (di.DeviceInSubBatch())
                                inSubBatch++;
                        }
                        Licensing licensing = new Licensing();
                        return new CAReceiverStatusMessage(OperationMode.Response, "Service Running", devices.Count, inBatch, inSubBatch, licensing.ConnectionLimit, licensing.DemoMode, licensing.DemoDurationRemaining);

                    }
                    break;

                case CAMessageType.CALogConfigMessage:
                    // A REQUEST applies the logging settings and broadcasts them; any other
                    // operation returns the current settings as the reply.
                    if (((CALogConfigMessage)msg).Operation == OperationMode.REQUEST) {
                        CALogOut.SetLoggingFromMessage((CALogConfigMessage)msg);
                        host.Broadcast(new CALogConfigMessage(OperationMode.Broadcast, ((CALogConfigMessage)msg).ConsoleLogging, ((CALogConfigMessage)msg).FileLogging, ((CALogConfigMessage)msg).FileLoggingPath));
                    }
                    else {
                        return CALogOut.BuildLoggingMessage();
                    }
                    break;

                case CAMessageType.CAPathsMessage:

                    /* can be a broadcast, or a response.  */
                    if (((CAPathsMessage)msg).Operation == OperationMode.REQUEST)
                    {
                        /* set the path in the registry for where it is going to be stored, this will only change after a restart of the receiver*/
                        RegistryKey paths;
                        // CreateSubKey opens the key for writing and creates it when missing;
                        // every existing value is deleted first so no earlier StoragePath entry
                        // survives.
                        paths = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths");
                        string[] saKeyNames = paths.GetValueNames();

                        foreach (string keys in saKeyNames)
                        {
                            paths.DeleteValue(keys);
                        }
                        
                        
                        /* special adjustments if we decide to let the receiver do multiple paths.  */
                        if (!((CAPathsMessage)msg).Path.Equals(""))
                        {
                            // A non-empty single Path wins and is stored as StoragePath0; only an
                            // empty Path makes the Paths array be used, stored as StoragePath0,
                            // StoragePath1 and so on.
                            paths.SetValue("StoragePath0", ((CAPathsMessage)msg).Path);
                            host.Broadcast(new CAPathsMessage(OperationMode.Broadcast, ((CAPathsMessage)msg).Path));
                        }
                        else
                        {
                            int count1 = 0;
                            foreach (string path in ((CAPathsMessage)msg).Paths)
                            {
                                paths.SetValue("StoragePath" + count1, path);
                                count1++;
                            }
                            host.Broadcast(new CAPathsMessage(OperationMode.Broadcast, ((CAPathsMessage)msg).Paths));
                        }
                    }

                    /* primary focus here is to read what path the receiver is using to store data. */
                    else
                    {
                        RegistryKey paths;
                        if ((paths = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths", false)) != null)
                        {
                            string[] saKeyNames = paths.GetValueNames();
                            List<string> sPaths = new List<string>();
                            foreach (string name in saKeyNames)
                            {
                                if (name.Contains("StoragePath"))
                                {
                                    sPaths.Add((string)paths.GetValue(name));
                                }
                            }
                            // Exactly one stored path is answered in the single-path form and any
                            // other count, zero included, as an array; a missing key gives an
                            // empty response.
                            if (sPaths.Count == 1)
                            {
                                return new CAPathsMessage(OperationMode.Response, sPaths[0]);
                            }
                            else
                            {
                                return new CAPathsMessage(OperationMode.Response, sPaths.ToArray());
                            }
                        }
                        return new CAPathsMessage(OperationMode.Response);
                    }
                    break;

                case CAMessageType.CALicenseMessage:
                    if (((CALicenseMessage)msg).Operation == OperationMode.REQUEST){
                        FlexLog.WriteLine("Attempting to the license the server now!!!!", FlexLog.LogLevel.ERROR, "Data Receiver");
                        // The new license is broadcast to every client as a Response, not only
                        // returned to the sender.
                        Licensing updatedLicense = new Licensing(((CALicenseMessage)msg).LicenseKey);
                        host.Broadcast(new CALicenseMessage(OperationMode.Response, updatedLicense.ConnectionLimit, updatedLicense.DemoMode, updatedLicense.DemoDurationRemaining));
                        FlexLog.WriteLine("Server now licensed", FlexLog.LogLevel.ERROR, "Data Receiver");
                    } else {
                        Licensing l = new Licensing();
                        return new CALicenseMessage(OperationMode.Response, l.ConnectionLimit, l.DemoMode, l.DemoDurationRemaining);
                    }
                    break;

                case CAMessageType.CAReceiverEnhancedStatusMessage:
                    // Only QUERY is answered, with the same per-device text that Get Enhanced
                    // Status builds on the control channel.
                    if (((CAReceiverEnhancedStatusMessage)msg).Operation == OperationMode.QUERY)
                    {
                        StringBuilder ret = new StringBuilder();
                        DeviceInterface[] cia = devices.ToArray();

                        foreach (DeviceInterface di in cia)
                        {
                            ret.Append(di.Adaptor.GetDeviceName() + "\r");
                            ret.Append((di.Adaptor.InBatch()) ? "In Batch\r" : "Not In Batch\r");
                            ret.Append((di.Adaptor.InSubBatch()) ? "In Subbatch\r" : "Not In Subbatch\r");
                            ret.Append("Sockets:\r");
                            foreach (Socket s in di.dataSockets.ToArray())
                            {
                                ret.Append(s.RemoteEndPoint + ((s.Connected) ? ": Connected\r" : ": Not Connected\r"));
                            }
                            ret.Append("Files backlogged " + di.FilesBacklogged + "\r");
                            ret.Append("\r\r");
                        }
                        return new CAReceiverEnhancedStatusMessage(OperationMode.Response, ret.ToString());
                    }
                    break;
                    default: break;
            }
            // Reached by the branches that broadcast instead of replying and by unhandled types.
            return null;
        }


        /// <summary>
        /// Every 10 seconds it broadcasts Service Paused while paused, or otherwise the device
        /// count, the in-batch and in-subbatch counts and the license figures. It runs on a timer
        /// thread, works from a ToArray snapshot of devices and does not take the instance lock.
        /// </summary>
        private void time_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (paused)
            {
                host.Broadcast(new CAReceiverStatusMessage(OperationMode.Broadcast, "Service Paused"));
            }
            else
            {
                int inBatch = 0, inSubBatch = 0;
                DeviceInterface[] cia = devices.ToArray();
                foreach (DeviceInterface di in cia)
                {
                    if (di.DeviceInBatch())
                        inBatch++;
                    if (di.DeviceInSubBatch())
                        inSubBatch++;
                }
                Licensing licensing = new Licensing(true);
                host.Broadcast(new CAReceiverStatusMessage(OperationMode.Broadcast, "Service Running", devices.Count, inBatch, inSubBatch, licensing.ConnectionLimit, licensing.DemoMode, licensing.DemoDurationRemaining));
            }
        }
    }
}
