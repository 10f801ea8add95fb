/*
 * Represents an acknowledgement message as XML. One constructor builds an outgoing Ack element
 * whose Operation is Response, and the other wraps a received document and reads its Operation
 * back.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class Ack : CAMessage
    {
        #region Properties
        public override CAMessageType Type
        {
            get { return CAMessageType.Ack; }
        }
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Consructor for creating ack with op=Response
        /// </summary>
        public Ack()
        {
            this.opmode = OperationMode.Response;
            this.InitializeMessage();
            XmlElement el = this.Doc.CreateElement(Type.ToString());
            // Other messages here write AckNak into this attribute, but the Ack writes None.
            el.SetAttribute("responseType", "None");
            XmlElement oper = this.Doc.CreateElement("Operation");
            oper.InnerText = opmode.ToString();
            el.AppendChild(oper);
            this.Doc.FirstChild.AppendChild(el);
        }
        public Ack(XmlDocument DocIn)
        {
            this.Doc = DocIn;
            // Takes the first Operation element anywhere in the document; the constructor throws
            // if that element is missing or has no text.
            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opnode.FirstChild.Value.ToString());
        }
        #endregion
    }
}
