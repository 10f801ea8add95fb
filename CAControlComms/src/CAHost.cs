using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VELLENOCommon;

namespace CAControlComms
{
    /// <summary>
    /// Represents a host for all clients trying to communicate
    /// across the Cascade backbone.
    /// </summary>
    public class CAHost
    {
        /// <summary>
        /// Represents the port on which the host should listen
        /// for clients trying to connect.
        /// </summary>
        private int PortNumber;
        /// <summary>
        /// TD provides an asynchronous means for the host to both listen for clients
        /// trying to connect and accept a stream of data from currently connected clients.
        /// </summary>
        private Thread TDListen;
        /// <summary>
        /// List of all the clients currently connected to the host.
        /// </summary>
        private List<CAClientConnection> Clients = new List<CAClientConnection>();
        /// <summary>
        /// Listens for clients trying to connect to the host.
        /// </summary>
        private Socket listenSocket;
        /// <summary>
        /// Event for when a client sends a message to the host.
        /// </summary>
        public event CAClientMessageReceived MessageReceived;
        /// <summary>
        /// Event for when a client successfully connects to the host.
        /// </summary>
        public event CAClientConnected ClientConnected;
        /// <summary>
        /// Event for when a client connection gets lost due to the client
        /// dying and then timing out the host or some other failure mode.
        /// </summary>
        public event CAConnectedClientLost ClientLost;
        /// <summary>
        /// Control variable for when the listen thread should stop executing.
        /// </summary>
        private bool KeepSwimming = true;

        /// <summary>
        /// Constructor for CAHost.
        /// </summary>
        /// <param name="Port">Indicates the port on which the host should listen for new clients.</param>
        public CAHost(int Port)
	    {
            PortNumber = Port;
            TDListen = new Thread(new ThreadStart(HostListen));
            TDListen.Start();

            //Create a logevent subscription, because all communcation goes through the host,
            //we can guarantee that this is the place to add it.
            CALogOut.broadcaster += new CALogOut.BroadcastLog(LogMessageConstructor);
	    }


        /// <summary>
        /// Function for listening for new clients. Attempts to set listensocket to 
        /// CAHost.PortNumber and spin off new ClientConnection objects as clients
        /// connect. Also subscribes various events generated when clients connect
        /// to this host.
        /// </summary>
        private void HostListen()
        {
            while (KeepSwimming)
            {
                try
                {
                    listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, PortNumber);
                    listenSocket.Bind(ipLocal);
                    listenSocket.Listen(0);
                    while (KeepSwimming)
                    {
                        Socket newSocket = listenSocket.Accept();
                        if (KeepSwimming)
                        {
                            //Create new ClientConnection and use it to spin off a read thread for
                            //this new client.
                            CAClientConnection newGuy = new CAClientConnection(newSocket);
                            newGuy.MessageReceived += new CAClientConnectionMessageReceived(ClientMessageReceived);
                            //add subscriptions
                            newGuy.ClientLost += new CAConnectedClientLost(nc_ClientLost);
                            newGuy.startRead();
                            //finally add to client connection list
                            lock (Clients)
                                Clients.Add(newGuy);
                            //generate ClientConnected event
                            if (ClientConnected != null)
                            {
                                ClientConnected(newGuy);
                            }
                        }
                    }
                }//A catch because this thread blocks and KeepSwimming could
                //very easily be true when ShutDown() gets called, which would throw an exception.
                //So we want this thread to die quietly in that instance; any other failure is
                //logged and the listen socket closed before the next try.
                catch (Exception ex)
                {
                    lock (Clients)
                    {
                        foreach (CAClientConnection CC in Clients)
                        {
                            CC.ShutDown();
                        }
                        Clients.Clear();
                    }
                    listenSocket.Close();
                    if (KeepSwimming)
                    {
                        FlexLog.WriteLine("Listening on port " + PortNumber + " failed: " + ex.Message, FlexLog.LogLevel.Critical, "CAHost");
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Fires when any connection dies.
        /// </summary>
        void nc_ClientLost(CAClientConnection client)
        {
            if (ClientLost != null)
            {
                ClientLost(client);
            }
        }

        /// <summary>
        /// Called when a client message is received. Generates an HostMessageReceived event 
        /// and sends along the client's message for consumption elsewhere.
        /// </summary>
        private CAMessage ClientMessageReceived(CAClientConnection client, CAMessage msg)
        {
            return MessageReceived(client, msg);
        }

        /// <summary>
        /// Responsible for proper system shutdown. Initiated by the client when he
        /// wants to disconnect.
        /// </summary>
        public void ShutDown()
        {
            KeepSwimming = false;
            lock (Clients)
            {
                foreach (CAClientConnection CC in Clients)
                {
                    CC.ShutDown();
                }
                Clients.Clear();
            }
            //Also need to close the listen socket because it will contatin a deadlock on Accept().
            listenSocket.Close();
        }

        /// <summary>
        /// Using this function, send a message to all client's connected to this host.
        /// 
        /// NOTE: No exception handling for managing when something fails in the send process.
        /// </summary>
        /// <param name="msg"></param>
        public void Broadcast(CAMessage msg)
        {
            //Construct a List of guys to remove because you can't remove guys from the list you are iterating through.
            List<CAClientConnection> theDead = new List<CAClientConnection>();
            CAClientConnection[] current;
            lock (Clients)
                current = Clients.ToArray();
            foreach (CAClientConnection CC in current)
            {
                if (!CC.Alive)
                {
                    //then that guy needs to be shut down
                    CC.ShutDown();
                    theDead.Add(CC);
                }
                else
                {
                    //Do the filtering stuff because he's alive that's all we care about.
                    bool SendMessage = true;//Default behviour is to send the message.
                    if (msg.Type == CAMessageType.CALoggingMessage)
                    {
                        CALoggingMessage tmp = (CALoggingMessage)msg;
                        if (tmp.Verbosity <= CC.Verbosity)
                        {
                            SendMessage = true;
                        }
                        else
                        {
                            SendMessage = false;
                        }
                    }
                    else if (msg.Type == CAMessageType.CAErrorMessage)
                    {
                        CAErrorMessage tmp = (CAErrorMessage)msg;
                        if (tmp.ErrorLevel >= CC.EWLevel)
                        {
                            SendMessage = true;
                        }
                        else
                        {
                            SendMessage = false;
                        }
                    }
                    if (SendMessage)
                    {
                        CC.Send(msg);
                    }
                }
            }
            //Now that you can't add guys to the list and remove him in the foreach-loop
            //up above you can remove all the guys from the list.
            lock (Clients)
            {
                foreach (CAClientConnection CC in theDead)
                {
                    Clients.Remove(CC);
                }
            }
        }

        /// <summary>
        /// Constructor which interacts with the logger to translate each log event
        /// that is broadcast into a CALoggingMessage for distribution to subscribers.
        /// </summary>
        /// <param name="stuffLogged">The string to be logged.</param>
        /// <param name="level">The log verbosity level.</param>
        void LogMessageConstructor(String stuffLogged, LoggingVerbosity level)
        {
            Broadcast(new CALoggingMessage(stuffLogged, level));
        }

        
    }
}
