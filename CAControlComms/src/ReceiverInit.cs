using System;
using System.Xml;

namespace CAControlComms {
    /// <summary>
    /// This message is sent from the server to the receiver to initiate the receiver. 
    /// </summary>
    public class ReceiverInit : CAMessage {
        #region Properties
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type {
            get {return CAMessageType.ReceiverInit ; }       
        }
        private OperationMode opmode;
        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <value>The operation mode.</value>
        public OperationMode Operation { get {return opmode;} }

        private string protocolVersion;
        /// <summary>
        /// Gets the protocol version.
        /// </summary>
        /// <value>The protocol version.</value>
        public string ProtocolVersion { get { return protocolVersion; }}
        
        #endregion

        #region " Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverInit"/> class.
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        public ReceiverInit(OperationMode mode, string version) {
            // The receiving constructor requires an Operation element holding a name of
            // OperationMode; Enum.Parse throws on an empty or unknown value.
            opmode = mode;
            protocolVersion = version;

            // InitializeMessage must run before any element is created, because Doc is used
            // straight after it and the new element is appended under Doc.FirstChild.
            InitializeMessage();
            System.Xml.XmlElement elem = Doc.CreateElement(this.Type.ToString());
            // The responseType attribute is written on outgoing messages only; the receiving
            // constructor never reads it back.
            elem.SetAttribute("responseType", "AckNak");

            System.Xml.XmlElement op = Doc.CreateElement("Operation");
            op.InnerText = opmode.ToString();
            elem.AppendChild(op);
            op = Doc.CreateElement("ProtocolVer");
            op.InnerText = protocolVersion;
            elem.AppendChild(op);
            
            Doc.FirstChild.AppendChild(elem);
        }
        


        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverInit"/> class.
        /// This is the constructor to be called when the client/UI needs to process messages. 
        /// It uses the XmlDocument passed from the TcpServerSocket to identify this message type.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public ReceiverInit(XmlDocument DocIn) {
            Doc = DocIn;
            // A missing Operation element makes Item(0) return null and the next line throw, so
            // every received ReceiverInit must carry one.
            XmlNode nodeOp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), nodeOp.FirstChild.Value.ToString());
            XmlNodeList nodes;
            nodes = Doc.GetElementsByTagName("ProtocolVer");
            
            // ProtocolVer is optional on receipt; when it is absent ProtocolVersion stays null.
            if(nodes.Count>0){
                protocolVersion = nodes.Item(0).InnerText;
            }
        }
        #endregion
    }
}
