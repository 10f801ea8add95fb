/*
 * Mirrors the start message, for stopping learn mode. It carries only an Operation, written under
 * a CAStopLearnModeMessage element when built and read back when a received document is wrapped.
 */
using System;
using System.Linq;
using System.Xml;

namespace CAControlComms
{
    public class CAStopLearnModeMessage : CAMessage
    {
        #region Properties
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        
        #endregion
        #region Constructors
        public CAStopLearnModeMessage(OperationMode op) : base()
        {
            opmode = op;
            this.InitializeMessage();
            // Build the proper XML here
            XmlElement msg, param;

            // This element name is the key CAMessageArbitrator switches on, so it must stay
            // identical to that case string.
            msg = this.Doc.CreateElement("CAStopLearnModeMessage");

            param = this.Doc.CreateElement("Operation");
            XmlText t = this.Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            param.AppendChild(t);
            msg.AppendChild(param);

            this.Doc.FirstChild.AppendChild(msg);
        }
        /// <summary>
        /// Creator from existing docment
        /// </summary>
        public CAStopLearnModeMessage(XmlDocument DocIn)
        {
            this.Doc = DocIn;

            // The first Operation element in the document is used; missing text or an unknown mode
            // name throws.
            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode),
                                                opnode.FirstChild.Value.ToString());
        }
        #endregion
        #region Type
        public override CAMessageType Type
        {
            get { return CAMessageType.CAStopLearnModeMessage; }
        }
        #endregion
    }
}
