/*
 * Builds and reads a StartCounting message carrying one operation mode. It is written under an
 * element named after the Type value with responseType AckNak, and the incoming constructor reads
 * back only Operation.
 */
using System;
using System.Xml;
using CAControlComms;

namespace CAControlComms
{
    public class StartCounting : CAMessage
    {
        private OperationMode opmode;

        public override CAMessageType Type
        {
            get { return CAMessageType.StartCounting; }
        }

        public OperationMode Operation
        {
            get { return opmode; }
        }

        public StartCounting(OperationMode op)
        {
            opmode = op;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding StartCounting Element
            XmlElement SCElement = Doc.CreateElement(Type.ToString());
            SCElement.SetAttribute("responseType", "AckNak");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            // Enum.GetName supplies the member's name, for the incoming Enum.Parse to read back.
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode),opmode));
            OpElement.AppendChild(OpText);

            SCElement.AppendChild(OpElement);

            Doc.FirstChild.AppendChild(SCElement);
        }

        public StartCounting(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // setup the operation to the sender
            XmlNode NodeIn = Doc.GetElementsByTagName("Operation").Item(0);
            // Requires an Operation element with text. Without one this line fails with a null
            // reference, and an unknown name makes Enum.Parse throw.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), NodeIn.FirstChild.Value.ToString());
        }
    }
}
