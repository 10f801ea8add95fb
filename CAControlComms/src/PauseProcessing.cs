/*
 * Asks for processing to pause and carries nothing but an Operation value. It is written under a
 * PauseProcessing element marked responseType AckNak, and the document constructor reads the
 * Operation back.
 */
using System;
using System.Linq;
using System.Xml;

namespace CAControlComms
{
    public class PauseProcessing : CAMessage
    {
        #region Properties
        public override CAMessageType Type
        {
            get { return CAMessageType.PauseProcessing; }
        }
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        #endregion
        #region Constructors
        public PauseProcessing(OperationMode op)
        {
            opmode = op;
            this.InitializeMessage();
            // Build the proper XML here
            XmlElement el = this.Doc.CreateElement(Type.ToString());
            // The element name came from Type.ToString(), which gives PauseProcessing, the string
            // CAMessageArbitrator dispatches on.
            el.SetAttribute("responseType", "AckNak");
            XmlElement oper = this.Doc.CreateElement("Operation");
            oper.InnerText = opmode.ToString();
            el.AppendChild(oper);
            this.Doc.FirstChild.AppendChild(el);
        }
        /// <summary>
        /// Creator from existing docment
        /// </summary>
        public PauseProcessing(XmlDocument DocIn)
        {
            this.Doc = DocIn;

            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            // Parsing throws if Operation is absent, empty or not an OperationMode name.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opnode.FirstChild.Value.ToString());
        }
        #endregion
    }
}
