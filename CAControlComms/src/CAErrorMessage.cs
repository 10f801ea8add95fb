using System;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// This message indicates an error has occurred either between client and server, or between server and device.  
    /// Some message types may test for errors and not return an error, instead returning a status navMessage with 
    /// an appropriate warning level.  The xml scheme is of type CAErrorMessage, but is included in the base documents namespace.
    /// </summary>
    public class CAErrorMessage : CAMessage{
        #region  " Properties "
        private string mes;
        private EWNotification ewn;

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get { return mes; } }
        /// <summary>
        /// Gets the importance level of the error.
        /// </summary>
        /// <value>The error level.</value>
        public EWNotification ErrorLevel { get { return ewn; } }
        
        #endregion
        
        #region  " Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="CAErrorMessage"/> class.
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        /// <param name="M">The message to be displayed.</param>
        /// <param name="E">The error level of the message.</param>
        public CAErrorMessage(string M, EWNotification E) {
            mes = M;
            ewn = E;
            InitializeMessage();
            System.Xml.XmlElement errmsg;
            errmsg = Doc.CreateElement("CAErrorMessage");

            System.Xml.XmlElement errChild;
            errChild = Doc.CreateElement("EWNotification");
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(EWNotification), ewn));
            errChild.AppendChild(txt);
            errmsg.AppendChild(errChild);

            errChild = Doc.CreateElement("Message");
            // A null message gives an empty Message element. The receiving side sees that it has
            // no child nodes and leaves Message as null, so null survives the round trip.
            if (mes != null) {
                txt = Doc.CreateTextNode(mes);
                errChild.AppendChild(txt);
            }
            errmsg.AppendChild(errChild);
            Doc.FirstChild.AppendChild(errmsg);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CAErrorMessage"/> class.
        /// This is the constructor to be called when the client/UI needs to process messages. 
        /// It uses the XmlDocument passed from the TcpServerSocket to identify this message type.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public CAErrorMessage(XmlDocument DocIn) {
            Doc = DocIn;

            System.Xml.XmlNode node;
            System.Xml.XmlNodeList list;
            // Message is optional on receipt, but EWNotification below is required and throws when
            // it is missing or unknown.
            list = Doc.GetElementsByTagName("Message");
            if (list.Count > 0) {
                node = list.Item(0);
                if (node.HasChildNodes) {
                    mes = node.FirstChild.Value.ToString();
                }
            }

            node = Doc.GetElementsByTagName("EWNotification").Item(0);
            ewn = (EWNotification)Enum.Parse(typeof(EWNotification), node.FirstChild.Value.ToString());
        }
        #endregion

        #region " Class methods"
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type{
            get { return CAMessageType.CAErrorMessage; }
        } 
        #endregion
    }
}
