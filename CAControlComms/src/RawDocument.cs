/*
 * Wraps a byte payload and sequence number as a RawDocument message, but only the operation mode
 * is written into the XML. It goes under an element named after the Type value and marked
 * responseType AckNak, and the incoming constructor restores the operation alone.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class RawDocument : CAMessage
    {
        private OperationMode opmode;
        private byte[] documentData;
        uint sequenceNumber;

        public override CAMessageType Type
        {
            get { return CAMessageType.RawDocument; }
        }

        public OperationMode Operation
        {
            get { return opmode; }
        }

        public uint SequenceNumber
        {
            get { return sequenceNumber; }
        }

        public byte[] DocumentData
        {
            get { return documentData; }
        }

        /// <summary>
        /// Keeps a reference to the caller's array, not a copy, so later changes to it show through
        /// DocumentData.
        /// </summary>
        public RawDocument(OperationMode op, byte[] documentData, uint sequenceNumber)
        {
            opmode = op;
            this.documentData = documentData;
            this.sequenceNumber = sequenceNumber;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding RawDocument Element
            XmlElement RawDocElement = Doc.CreateElement(Type.ToString());
            RawDocElement.SetAttribute("responseType", "AckNak");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            // ToString gives the member name, which Enum.Parse reads back. An undefined value is
            // written as its number, which Enum.Parse also accepts.
            OpElement.InnerText = opmode.ToString();
            RawDocElement.AppendChild(OpElement);
            
            Doc.FirstChild.AppendChild(RawDocElement);
        }

        // Incoming constructor
        public RawDocument(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // setup the operation to the sender
            XmlNode NodeIn = Doc.GetElementsByTagName("Operation").Item(0);
            // Only Operation is restored: DocumentData stays null and SequenceNumber 0 on a
            // message built from a document.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), NodeIn.FirstChild.Value.ToString());
        }

            
    }
}
