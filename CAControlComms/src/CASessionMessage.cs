using System;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// Represents Session information between client and server..
    /// </summary>
    public class CASessionMessage : CAMessage {
        #region " Property fields"
        public LoggingVerbosity log;
        public StatusNotification Stat;
        public EWNotification Notif;
        #endregion

        #region " Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="CASessionMessage"/> class.
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        /// <param name="L">The verbosity level for logging</param>
        /// <param name="S">The overall status of the device</param>
        /// <param name="N">The level of warning messages for the device</param>
        public CASessionMessage(LoggingVerbosity L, StatusNotification S, EWNotification N) {
            log = L;
            Stat = S;
            Notif = N;

            InitializeMessage();
            System.Xml.XmlElement Evtmsg;
            Evtmsg = Doc.CreateElement("CASessionMessage");
            System.Xml.XmlElement logElem;
            logElem = Doc.CreateElement("LoggingVerbosity");
            // Enum.GetName returns null for a value that is not defined in the enum, which gives
            // an empty text node; the receiving constructor then fails on FirstChild.
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(LoggingVerbosity), log));
            logElem.AppendChild(txt);
            Evtmsg.AppendChild(logElem);
            
            System.Xml.XmlElement errStatus;
            
            errStatus = Doc.CreateElement("StatusNotification");
            txt = Doc.CreateTextNode(System.Enum.GetName(typeof(StatusNotification), Stat));
            errStatus.AppendChild(txt);
            Evtmsg.AppendChild(errStatus);

            errStatus = Doc.CreateElement("EWNotification");
            txt = Doc.CreateTextNode(System.Enum.GetName(typeof(EWNotification), Notif));
            errStatus.AppendChild(txt);
            Evtmsg.AppendChild(errStatus);

            Doc.FirstChild.AppendChild(Evtmsg);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CASessionMessage"/> class.
        /// This is the constructor to be called (CACC.exe) when the client/UI needs to process messages. 
        /// It uses the XmlDocument passed from the TcpServerSocket to identify this message type.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public CASessionMessage(XmlDocument DocIn) {
            Doc = DocIn;
            XmlNode node;
            // All three elements are required on receipt. A missing element, or one with no text,
            // throws NullReferenceException, and a name the enum does not define throws from
            // Enum.Parse.
            node = Doc.GetElementsByTagName("LoggingVerbosity").Item(0);
            log = (LoggingVerbosity)Enum.Parse(typeof(LoggingVerbosity), node.FirstChild.Value.ToString());

            node = Doc.GetElementsByTagName("StatusNotification").Item(0);
            Stat = (StatusNotification)Enum.Parse(typeof(StatusNotification), node.FirstChild.Value.ToString());

            node = Doc.GetElementsByTagName("EWNotification").Item(0);
            Notif = (EWNotification)Enum.Parse(typeof(EWNotification), node.FirstChild.Value.ToString());

        }
        #endregion

        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type {
            get { return CAMessageType.CASessionMessage; }
        }
    }
}
