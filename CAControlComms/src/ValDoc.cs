/*
 * Builds and reads a ValDoc message holding an operation mode and a list of sequence-number
 * strings. The outgoing constructor writes one SeqNum element per string under a SeqNumberList
 * element with a count attribute. The incoming constructor requires Operation and rebuilds the
 * list from the children of the first SeqNumberList.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using CAControlComms;

namespace CAControlComms
{
    public class ValDoc : CAMessage
    {
        private OperationMode opmode;
        private List<String> validList;

        public OperationMode Operation
        {
            get { return opmode; }
        }

        public List<String> ValidList
        {
            get { return validList; }
        }

        public ValDoc(OperationMode op, List<string> validList)
        {
            opmode = op;
            // Keeps the caller's list itself, so later edits show through ValidList but not in the
            // XML already built. A null list fails at the count attribute below.
            this.validList = validList;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding ValDoc Element
            XmlElement valElement = Doc.CreateElement(Type.ToString());
            valElement.SetAttribute("responseType", "AckNak");
            XmlElement OpElement = Doc.CreateElement("Operation");
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            OpElement.AppendChild(OpText);
            valElement.AppendChild(OpElement);
            
            // Add the list of sequence numbers
            OpElement = Doc.CreateElement("SeqNumberList");
            // For example, ["7","8","8"] gives count="3" and three SeqNum elements in that order,
            // duplicates kept.
            OpElement.SetAttribute("count", validList.Count.ToString());
            XmlElement seqElement;
            foreach (string curSeq in validList)
            {
                seqElement = Doc.CreateElement("SeqNum");
                seqElement.InnerText = curSeq;
                OpElement.AppendChild(seqElement);
            }
            valElement.AppendChild(OpElement);

            Doc.FirstChild.AppendChild(valElement);
        }

        public ValDoc(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // setup the operation to the sender
            XmlNode NodeIn = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), NodeIn.FirstChild.Value.ToString());

            // setup the returned message (if there is one)
            XmlNodeList nl;
            nl = Doc.GetElementsByTagName("SeqNumberList");
            if (nl.Count > 0)
            {
                NodeIn = nl.Item(0);
                // Created only when SeqNumberList exists, so ValidList is null when the element is
                // missing and empty when it has no children. The count attribute isn't read.
                validList = new List<string>();
                if (NodeIn.HasChildNodes)
                {
                    foreach (XmlNode node in NodeIn.ChildNodes)
                    {
                        // Each child's text is taken, whatever that element's name.
                        validList.Add(node.InnerText);
                    }
                }
            }
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.ValDoc; }
        }
    }
}
