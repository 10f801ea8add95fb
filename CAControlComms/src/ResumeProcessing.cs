/*
 * Builds and reads a ResumeProcessing message whose only content is an operation mode. It is
 * written under an element named after the Type value and marked responseType AckNak.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class ResumeProcessing : CAMessage
    {
        private OperationMode opmode;

        public override CAMessageType Type
        {
            get { return CAMessageType.ResumeProcessing; }
        }

        public OperationMode Operation
        {
            get { return opmode; }
        }

        public ResumeProcessing(OperationMode op)
        {
            opmode = op;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding ResumeProcessing Element
            XmlElement ResumeProcessingElement = Doc.CreateElement(Type.ToString());
            ResumeProcessingElement.SetAttribute("responseType", "AckNak");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            // ToString writes the member name, which the incoming constructor's Enum.Parse reads
            // back.
            OpElement.InnerText = opmode.ToString();
            ResumeProcessingElement.AppendChild(OpElement);
            
            Doc.FirstChild.AppendChild(ResumeProcessingElement);
        }

        public ResumeProcessing(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // setup the operation to the sender
            XmlNode NodeIn = Doc.GetElementsByTagName("Operation").Item(0);
            // A missing or empty Operation element fails here with a null reference, and an
            // unrecognized name makes Enum.Parse throw.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), NodeIn.FirstChild.Value.ToString());
        }


    }
}
