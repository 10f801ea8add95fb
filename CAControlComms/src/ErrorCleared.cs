/*
 * Builds and reads a message whose root element is named after its Type, carries a responseType
 * attribute of "AckNak" and holds a single Operation element. The reading constructor takes only
 * the operation and ignores the attribute.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class ErrorCleared : CAMessage
    {
        private OperationMode opmode;
        public override CAMessageType Type
        {
            get { return CAMessageType.ErrorCleared; }
        }

        public OperationMode Operation
        {
            get { return opmode; }
        }
        
        public ErrorCleared(OperationMode op)
        {
            opmode = op;
            InitializeMessage();
            // Type.ToString() gives the enum member name, so the root element is named
            // ErrorCleared.
            System.Xml.XmlElement root = Doc.CreateElement(Type.ToString());
            root.SetAttribute("responseType", "AckNak");

            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            newChild.InnerText = opmode.ToString();
            root.AppendChild(newChild);
            Doc.FirstChild.AppendChild(root);
        }
        public ErrorCleared(System.Xml.XmlDocument DocIn)
            : base()
        {
            Doc = DocIn;
            System.Xml.XmlNode node;


            // Operation is required; a missing or empty element makes the next line throw.
            node = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
        }
    }
}
