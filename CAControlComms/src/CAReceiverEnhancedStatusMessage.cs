/*
 * Builds and reads an XML message pairing an operation mode with an optional status text. One
 * outgoing constructor writes Operation and an EnhancedStatus element; the other writes Operation
 * alone. The incoming constructor requires Operation and reads the status only when an
 * EnhancedStatus element with text is present.
 */
using System;
using System.Xml;
using CAControlComms;

namespace CAControlComms
{
    public class CAReceiverEnhancedStatusMessage : CAMessage
    {
        private OperationMode opmode;
        private String enhancedStatus;

        public OperationMode Operation
        {
            get { return opmode; }
        }

        public String EnhancedStatus
        {
            get
            {
                // Null becomes "" on first read, so callers never see null, whether the status was
                // omitted, passed as null or sent empty.
                if (enhancedStatus == null)
                    enhancedStatus = "";
                return enhancedStatus;
            }
        }

        public CAReceiverEnhancedStatusMessage(OperationMode op, String status)
        {
            opmode = op;
            enhancedStatus = status;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding CAReceiverEnhancedStatusMessage Element
            XmlElement statMsgElement = Doc.CreateElement("CAReceiverEnhancedStatusMessage");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            OpElement.AppendChild(OpText);

            statMsgElement.AppendChild(OpElement);

            // add Enhanced Status
            OpElement = Doc.CreateElement("EnhancedStatus");
            // A null status still writes the EnhancedStatus element, just with no text. A receiver
            // then finds no child node, and its EnhancedStatus reads as "".
            if (enhancedStatus != null)
            {
                OpText = Doc.CreateTextNode(enhancedStatus);
                OpElement.AppendChild(OpText);
            }
            statMsgElement.AppendChild(OpElement);

            Doc.FirstChild.AppendChild(statMsgElement);
        }

        /// <summary>
        /// Omits the EnhancedStatus element. Both this object's getter and a receiver's then return
        /// "".
        /// </summary>
        public CAReceiverEnhancedStatusMessage(OperationMode op)
        {
            opmode = op;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding CAReceiverEnhancedStatusMessage Element
            XmlElement statMsgElement = Doc.CreateElement("CAReceiverEnhancedStatusMessage");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            OpElement.AppendChild(OpText);

            statMsgElement.AppendChild(OpElement);

            Doc.FirstChild.AppendChild(statMsgElement);
        }

        public CAReceiverEnhancedStatusMessage(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // setup the operation to the sender
            XmlNode NodeIn = Doc.GetElementsByTagName("Operation").Item(0);
            // A missing or empty Operation element fails here with a null reference, and
            // Enum.Parse throws on an unknown name.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), NodeIn.FirstChild.Value.ToString());

            // setup the returned message (if there is one)
            XmlNodeList nl;
            nl = Doc.GetElementsByTagName("EnhancedStatus");
            if (nl.Count > 0)
            {
                NodeIn = nl.Item(0);
                // An empty element such as <EnhancedStatus/> has no child nodes, so enhancedStatus
                // stays null until the getter replaces it.
                if (NodeIn.HasChildNodes)
                {
                    enhancedStatus = NodeIn.FirstChild.Value.ToString();
                }
            }
        }

        //abstract properties defined
        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CAReceiverEnhancedStatusMessage;
            }
        }


    }
}
