/*
 * Builds and reads a ConnectDev XML message. The operation mode goes in a child element. The
 * device identifier is carried as the devId attribute on the document's first child, not inside
 * the ConnectDev element.
 */
using System;
using System.Xml;
using CAControlComms;

namespace CAControlComms
{
    public class ConnectDev : CAMessage
    {
        private OperationMode opmode;
        private string device;



        public OperationMode Operation
        {
            get { return opmode; }
        }

        public string Device
        {
            get { return device; }
        }

        public ConnectDev(OperationMode op, String device)
        {
            opmode = op;
            this.device = device;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding ConnectDev Element
            XmlElement CDElement = Doc.CreateElement(Type.ToString());

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            // Marks the element with responseType "Response", where RawDocument, ResumeProcessing,
            // StartCounting and ValDoc use "AckNak".
            CDElement.SetAttribute("responseType", "Response");
            
            OpElement.AppendChild(OpText);

            CDElement.AppendChild(OpElement);

            ((XmlElement)Doc.FirstChild).SetAttribute("devId", device);
            Doc.FirstChild.AppendChild(CDElement);
        }

        public ConnectDev(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // setup the operation to the sender
            XmlNode NodeIn = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), NodeIn.FirstChild.Value.ToString());

            // Read back from the first child, where the outgoing constructor wrote it. If the
            // attribute is absent, GetAttribute gives an empty string, not null.
            device = ((XmlElement)Doc.FirstChild).GetAttribute("devId");
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.ConnectDev; }
        }
    }
}
