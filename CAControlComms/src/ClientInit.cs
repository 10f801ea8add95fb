/*
 * Carries an Operation and a protocol version string under a ClientInit element whose responseType
 * is AckNak. One constructor builds the message, and the other reads it from a received document.
 */
using System;
using System.Linq;
using System.Xml;

namespace CAControlComms
{
    public class ClientInit : CAMessage
    {
        #region Properties
        public override CAMessageType Type
        {
            get { return CAMessageType.ClientInit; }
        }
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        private string protocolVersion;
        public string ProtocolVersion
        {
            get { return protocolVersion; }
        }
        #endregion
        #region Constructors
        public ClientInit(OperationMode mode, string version)
        {
            opmode = mode;
            protocolVersion = version;

            this.InitializeMessage();
            // Build the proper XML here
            XmlElement el = this.Doc.CreateElement(Type.ToString());
            // The element was named with Type.ToString(), which gives ClientInit, the string the
            // arbitrator matches.
            el.SetAttribute("responseType", "AckNak");

            XmlElement oper = this.Doc.CreateElement("Operation");
            oper.InnerText = opmode.ToString();
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("ProtocolVer");
            oper.InnerText = protocolVersion;
            el.AppendChild(oper);

            this.Doc.FirstChild.AppendChild(el);
        }
        /// <summary>
        /// Creator from existing docment
        /// </summary>
        public ClientInit(XmlDocument DocIn)
        {
            this.Doc = DocIn;

            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is mandatory and is read through FirstChild.Value, so an empty Operation
            // element throws.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opnode.FirstChild.Value.ToString());

            XmlNodeList el = Doc.GetElementsByTagName("ProtocolVer");
            if (el.Count > 0)
            {
                // InnerText returns an empty string for an empty ProtocolVer element, while a
                // missing element leaves ProtocolVersion null.
                protocolVersion = el.Item(0).InnerText;
            }
        }
        #endregion       
    }
}
