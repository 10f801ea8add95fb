/*
 * Carries a device configuration as nine values: an Operation plus eight settings kept as plain
 * strings, with no parsing or range checks. The building constructor writes each value as a child
 * element of a SetDevCfg element marked responseType AckNak, in a fixed order. The document
 * constructor finds each element by tag name, so the order in received XML does not matter.
 * Settings whose elements are missing stay null.
 */
using System;
using System.Linq;
using System.Xml;

namespace CAControlComms
{
    public class SetDevCfg : CAMessage
    {
        #region Properties
        public override CAMessageType Type
        {
            get { return CAMessageType.SetDevCfg; }
        }
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        private string depth;
        public string Depth
        {
            get { return depth; }
        }
        private string facing;
        public string Facing
        {
            get { return facing; }
        }
        private string dpi;
        public string Dpi
        {
            get { return dpi; }
        }
        private string currency;
        public string Currency
        {
            get { return currency; }
        }
        private string depProcMode;
        public string DepProcMode
        {
            get { return depProcMode; }
        }
        private string mode;
        public string Mode
        {
            get { return mode; }
        }
        private string autoStart;
        public string AutoStart
        {
            get { return autoStart; }
        }
        private string speed;
        public string Speed
        {
            get { return speed; }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The parameters share the field names, which is why every assignment below goes through
        /// this.
        /// </summary>
        public SetDevCfg(OperationMode op, string speed, string autoStart, string mode, string depProcMode,
                         string currency, string dpi, string facing, string depth)
        {
            this.opmode = op;
            this.speed = speed;
            this.autoStart = autoStart;
            this.mode = mode;
            this.depProcMode = depProcMode;
            this.currency = currency;
            this.dpi = dpi;
            this.facing = facing;
            this.depth = depth;

            this.InitializeMessage();
            // Build the proper XML here
            XmlElement el = this.Doc.CreateElement(Type.ToString());
            // Type.ToString() named the element SetDevCfg, the string the arbitrator matches when
            // this message is received.
            el.SetAttribute("responseType", "AckNak");

            // Elements are written in the same order as the constructor parameters: Operation,
            // Speed, AutoStart, Mode, DepProcMode, Currency, DPI, Facing, Depth.
            XmlElement oper = this.Doc.CreateElement("Operation");
            oper.InnerText = opmode.ToString();
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("Speed");
            oper.InnerText = speed;
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("AutoStart");
            oper.InnerText = autoStart;
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("Mode");
            oper.InnerText = mode;
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("DepProcMode");
            oper.InnerText = depProcMode;
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("Currency");
            oper.InnerText = currency;
            el.AppendChild(oper);

            // The tag is DPI in upper case, and tag lookup is case-sensitive, so the parse side
            // must also ask for DPI.
            oper = this.Doc.CreateElement("DPI");
            oper.InnerText = dpi;
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("Facing");
            oper.InnerText = facing;
            el.AppendChild(oper);

            oper = this.Doc.CreateElement("Depth");
            oper.InnerText = depth;
            el.AppendChild(oper);

            // The element goes under the document's first node, the same node CAMessageArbitrator
            // looks beneath when dispatching.
            Doc.FirstChild.AppendChild(el);
        }
        /// <summary>
        /// Creator from existing docment
        /// </summary>
        public SetDevCfg(XmlDocument DocIn)
        {
            this.Doc = DocIn;

            // Operation is the one required element; a missing or empty one, or an unknown mode
            // name, throws.
            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)
                     Enum.Parse(typeof(OperationMode), opnode.FirstChild.Value.ToString());

            // Each lookup takes the first element with that exact name anywhere in the document;
            // an empty element gives an empty string through InnerText.
            XmlNodeList el = Doc.GetElementsByTagName("Speed");
            if (el.Count > 0)
            {
                speed = el.Item(0).InnerText;
            }
            el = Doc.GetElementsByTagName("AutoStart");
            if (el.Count > 0)
            {
                autoStart = el.Item(0).InnerText;
            }
            // Matching is on the whole name, so this Mode lookup does not pick up DepProcMode.
            el = Doc.GetElementsByTagName("Mode");
            if (el.Count > 0)
            {
                mode = el.Item(0).InnerText;
            }
            el = Doc.GetElementsByTagName("DepProcMode");
            if (el.Count > 0)
            {
                depProcMode = el.Item(0).InnerText;
            }

            el = Doc.GetElementsByTagName("Currency");
            if (el.Count > 0)
            {
                currency = el.Item(0).InnerText;
            }
            el = Doc.GetElementsByTagName("DPI");
            if (el.Count > 0)
            {
                dpi = el.Item(0).InnerText;
            }
            el = Doc.GetElementsByTagName("Facing");
            if (el.Count > 0)
            {
                facing = el.Item(0).InnerText;
            }
            el = Doc.GetElementsByTagName("Depth");
            if (el.Count > 0)
            {
                depth = el.Item(0).InnerText;
            }
        }
        #endregion
    }
}
