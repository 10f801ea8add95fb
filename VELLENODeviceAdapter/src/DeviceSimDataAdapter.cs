using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using CAControlComms;
namespace VELLENODeviceAdapter
{
    /// <summary>
    /// Summary description for DeviceSimDataAdapter.
    /// </summary>
    class DeviceSimDataAdapter : DeviceDataAdapter
    {

        #region Constructor
        public DeviceSimDataAdapter()
            : base()
        {
        }
        #endregion Constructor

        #region Public Events
        public override event WriteDataEvent WriteDataToDisk;
        public override event ApplicationMessage ApplicationMessageEvent;
        public override event BatchStartHandler BatchStartEvent;
        public override event DeleteDataEvent DeleteDataFromDisk;

        #endregion Public Events


        #region Public Functions

        #region Handle Messages

        /// <summary>
        /// Both IsThisDeviceType overloads return false, so this adapter never claims a file or
        /// device packet.
        /// </summary>
        public override bool IsThisDeviceType(string sFilePath)
        {
            // like VELLENO RIP, this device always returns false.
            return false;
        }
        public override bool IsThisDeviceType(byte[] byDeviceInfoPacket)
        {
            return false;
        }
        public override bool LoadFile(string sFilePath)
        {
            return false;
        }

        /// <summary>
        /// Returns null rather than a reply, so callers must handle a null response.
        /// </summary>
        public override Byte[] ProcessMessage(Byte[] messageBytesIn)
        {
            return null;
        }

        public override void SetBaseIPAddress(System.Net.IPAddress IPAddressIn)
        {
        }

        /// <summary>
        /// Never reports being in a batch or sub-batch, so batch state checks always see this
        /// adapter as idle.
        /// </summary>
        public override bool InBatch()
        {
            return false;
        }

        public override bool InSubBatch()
        {
            return false;
        }

        public override bool PerformRecovery()
        {
            return false;
        }

        /// <summary>
        /// Finalizes a file after having its parse context removed. This should
        /// never fail.
        /// 
        /// This returns true so events will continue to process when plugins are
        /// done removing the file.
        /// </summary>
        /// <param name="sFilePath">File path to the finished file (XXXX.Z.BIN)</param>
        public override bool FinalizeFile(string sFilePath)
        {
            // Returns true so event processing continues once plugins have finished removing the
            // file.
            return true;
        }

        #endregion Handle Messages


        #endregion Public Functions

        #region Socket Functions

        /// <summary>
        /// A zero header length with a zero message length means no socket framing is defined here.
        /// </summary>
        public override int GetSocketMessageHeaderLength()
        {
            return 0;
        }
        public override int GetMessageLengthFromSocketHeader(Byte[] btSocketHeader)
        {
            return 0;
        }
        /// <summary>
        /// Ping and image acknowledgement both return null, so no bytes are produced for sending.
        /// </summary>
        public override Byte[] SocketMsgPing()
        {
            return null;
        }
        public override Byte[] GetImageAck()
        {
            return null;
        }


        public override bool WriteShutDownInfo()
        {
            // this device has no shut down info
            return false;
        }
        #endregion Socket Functions





    }





}
