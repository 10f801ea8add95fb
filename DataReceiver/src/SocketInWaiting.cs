/*
 * Watches one newly accepted socket on its own thread until another party claims it, a control
 * message is handed off, the connection drops, or about a minute passes. Start launches a loop
 * that wakes every 100 ms and checks the socket's age, connection state and available bytes. While
 * no data is waiting, the loop asks the SeekOwner handler whether the socket now has an owner.
 * When at least four bytes are waiting, it reads a 4-byte length prefix and then the body. A body
 * beginning with "CONTROL" goes to SeekExistence, and a true result from either handler ends the
 * loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VELLENOCommon;

namespace DataReceiver
{
    public class SocketInWaiting
    {
        private Socket MySocket ;
        private Thread WaitThread ;
        /// <summary>
        /// Cleared by the loop on any exit condition or by ShutDown; the thread ends after its
        /// current pass.
        /// </summary>
        private bool bContinueReceive = true;
        /// <summary>
        /// Set only when the socket was connected at construction; the age check measures from this
        /// time.
        /// </summary>
        private DateTime Accepted;

        public bool Active
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Handlers return true to end the wait loop for this socket.
        /// </summary>
        public delegate bool SeekingExistence(SocketInWaiting which,byte[] MessageReceived);
        public delegate bool SeekingOwner(SocketInWaiting which);

        public event SeekingExistence SeekExistence;
        public event SeekingOwner SeekOwner;

        /// <summary>
        /// If the socket is not connected, no socket is stored and Accepted stays at its default.
        /// </summary>
        public SocketInWaiting(Socket NewSocket)
        {
            if( NewSocket.Connected )
            {
                MySocket = NewSocket;
                Accepted = DateTime.Now;
            }
        }

        public Socket GetSocket()
        {
            return MySocket;
        }

        public void Start()
        {            
            // If the socket is not connected, no thread starts and no handler is ever called.
            if( MySocket.Connected)
            {
                try
                {
                    WaitThread = new Thread(this.SocketWaitThread);
                    WaitThread.Start();
                }
                catch(Exception e)
                {
                    String strEndPointAddr = String.Format("SocketInWaiting : Thread Start Exception : {0}",e);
                    strEndPointAddr = strEndPointAddr + " " + ((IPEndPoint)MySocket.RemoteEndPoint).Address;
                    FlexLog.WriteLine(strEndPointAddr, FlexLog.LogLevel.Err, "SocketInWaiting");
                }
            }
        }

        private void SocketWaitThread()
        {
            IPAddress endPointAddr = ((IPEndPoint)MySocket.RemoteEndPoint).Address;
            int endPointPort = ((IPEndPoint)MySocket.RemoteEndPoint).Port;

            FlexLog.WriteLine("Socket in Waiting started for " + endPointAddr + " on port " + endPointPort, FlexLog.LogLevel.Info, "Socket In Waiting");

            while (bContinueReceive)
            {
                try
                {
                    // Only the Minutes component of the age is compared, so the loop stops once
                    // that component reaches 1.
                    TimeSpan myTimeExisted = DateTime.Now - Accepted;
                    if (myTimeExisted.Minutes >= 1)
                    {
                        bContinueReceive = false;
                    }

                    if (bContinueReceive && !MySocket.Connected)
                    {
                        bContinueReceive = false;
                        FlexLog.WriteLine("Socket in Waiting Lost  " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Info, "Socket In Waiting");
                    }
                    else if (bContinueReceive && MySocket.Available == 0)
                    {
                        FlexLog.WriteLine("Socket in Waiting has no data  " + ((IPEndPoint)MySocket.RemoteEndPoint).Address + ((IPEndPoint)MySocket.RemoteEndPoint).Port, FlexLog.LogLevel.Trace, "Socket In Waiting");
                        try
                        {
                            if (SocketOwned())
                            {
                                FlexLog.WriteLine("Socket in Waiting, owned  " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Info, "Socket In Waiting");
                                bContinueReceive = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            FlexLog.WriteLine("Socket in Waiting, SocketOwned exception " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Err, "Socket In Waiting");
                            bContinueReceive = false;
                        }
                    }
                    else if (bContinueReceive && MySocket.Available >= 4)
                    {
                        FlexLog.WriteLine("Socket In Waiting received Data at tick " + DateTime.Now.Ticks + " " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Debug, "Socket In Waiting");
                        var bBuffer = new byte[4];
                        int iMessageLength = 0;
                        MySocket.Receive(bBuffer);
                        iMessageLength = BitConverter.ToInt32(bBuffer, 0);
                        // A zero length means no body follows; nothing more is read on this pass.
                        if (iMessageLength != 0)
                        {
                            byte[] auxByteMessage = ConsumeCurrentMessage(iMessageLength);
                            FlexLog.WriteLine("Socket in Waiting received " + Encoding.UTF8.GetString(auxByteMessage) + " " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Info, "Socket In Waiting");
                            // Only payloads starting with "CONTROL" are passed to SeekExistence.
                            // Anything else is read, logged and discarded.
                            if (MessageReceived(auxByteMessage))
                            {
                                if (SeekExistence != null)
                                {
                                    if (SeekExistence(this, auxByteMessage))
                                    {
                                        this.bContinueReceive = false;
                                    }
                                
                                }
                                else
                                {
                                    FlexLog.WriteLine("SeekExistence was not wired up", FlexLog.LogLevel.Err, "Socket In Waiting");
                                    bContinueReceive = false;
                                }
                            }
                        }
                    }
                    else if (bContinueReceive)
                    {
                        FlexLog.WriteLine("Socket in Waiting No Longer Available " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Info, "Socket In Waiting");
                    }
                }
                catch (Exception e)
                {
                    FlexLog.WriteLine("Socket wait Thread " + e.Message, FlexLog.LogLevel.Err, "Socket In Waiting");
                    bContinueReceive = false;
                }
                // After a pass that ends the loop, the thread exits at once instead of sleeping.
                if (bContinueReceive)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Reads exactly MessageInLength bytes in at most 10 attempts 100 ms apart, so it gives up
        /// after about one second; it returns null on a shortfall or on an exception.
        /// </summary>
        private byte[] ConsumeCurrentMessage(int MessageInLength)
        {
            try
            {
                int TotalDataRead = 0;
                var mainRec = new MemoryStream();
                FlexLog.WriteLine("ConsumeCurrentMessage " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Trace, "Socket In Waiting");
                for (int i = 0; ((TotalDataRead < MessageInLength) && (i < 10)); i++)
                {
                    // Example: for a 100-byte message with 40 bytes already read, the chunk is at
                    // most 60, so the read never reaches past this message into the next prefix.
                    int chunkSize = Math.Min(MessageInLength - TotalDataRead,
                        Math.Max(Math.Max(MySocket.Available, MySocket.ReceiveBufferSize), 1));
                    var auxBuffer = new byte[chunkSize];
                    // only what has come is read, so a body that stops coming ends at the retry limit
                    int iReceived = MySocket.Available > 0 ? MySocket.Receive(auxBuffer) : 0;
                    mainRec.Write(auxBuffer, 0, iReceived);
                    TotalDataRead += iReceived;
                    if (TotalDataRead == MessageInLength)
                    {
                        return mainRec.ToArray();
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                FlexLog.WriteLine("Consuming Current Message " + ex.Message + " " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Err, "Socket In Waiting");
            }
            return null;
        }

        public override string ToString()
        {
            return (MySocket.RemoteEndPoint.ToString() + ":" + ((IPEndPoint)MySocket.RemoteEndPoint).Port);        
        }

        /// <summary>
        /// Asks the owner only while the socket is still idle; pending data means the socket is
        /// still being talked to, so this returns false.
        /// </summary>
        private bool SocketOwned()
        {
            if (MySocket.Available == 0)
            {
                return SeekOwner(this);
            }
            return false;
        }

        private bool MessageReceived(byte[] byMessageReceived)
        {
            try
            {
                // Needs at least 7 bytes; the first 7 are decoded as UTF-8 and compared exactly
                // with "CONTROL".
                if (byMessageReceived.Length > 6)
                {
                    string strCheck = Encoding.UTF8.GetString(byMessageReceived, 0, 7);
                    if (strCheck.Equals("CONTROL"))
                        return true;
                }                
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Message Recevied " + e.Message + " " + ((IPEndPoint)MySocket.RemoteEndPoint).Address, FlexLog.LogLevel.Err, "Socket In Waiting");
            }
            return false;
        }

        public void ShutDown()
        {
            // This only clears the flag; it neither closes the socket nor waits for the thread to
            // exit.
            FlexLog.WriteLine("Socket in waiting thread aborting", FlexLog.LogLevel.Err, "Socket In Waiting");
            bContinueReceive = false; ;
        }

    }
}
