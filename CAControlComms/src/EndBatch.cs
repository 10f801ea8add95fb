/*
 * Carries an Operation and a batch number under an EndBatch element marked responseType AckNak.
 * The first constructor builds the XML from those two values, and the second wraps a received
 * document and reads them back.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class EndBatch : CAMessage
    {
        #region Properties
        public override CAMessageType Type
        {
            get { return CAMessageType.EndBatch; }
        }
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        private string batchNumber;
        public string BatchNumber
        {
            get { return batchNumber; }
        }
        #endregion
        #region Constructors
        public EndBatch(OperationMode mode, string batchNum)
        {
            opmode = mode;
            batchNumber = batchNum;
            this.InitializeMessage();
            // Type.ToString() yields EndBatch, the case string CAMessageArbitrator uses to rebuild
            // this message.
            XmlElement el = this.Doc.CreateElement(Type.ToString());
            el.SetAttribute("responseType", "AckNak");
            XmlElement oper = this.Doc.CreateElement("Operation");
            oper.InnerText = opmode.ToString();
            el.AppendChild(oper);
            oper = this.Doc.CreateElement("BatchNumber");
            // The batch number is written as plain text, with no format check.
            oper.InnerText = batchNumber;
            el.AppendChild(oper);
            this.Doc.FirstChild.AppendChild(el);
        }
        public EndBatch(XmlDocument DocIn)
        {
            this.Doc = DocIn;
            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opnode.FirstChild.Value.ToString());
            XmlNodeList list = Doc.GetElementsByTagName("BatchNumber");
            if (list.Count > 0)
            {
                // BatchNumber is optional on receipt: an absent element leaves it null, and an
                // empty one gives an empty string through InnerText.
                batchNumber = list.Item(0).InnerText;
            }
        }
        #endregion
    }
}
