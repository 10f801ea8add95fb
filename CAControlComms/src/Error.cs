/*
 * Represents an error reply holding an operation mode and a code string as an XML message. The
 * sending constructor writes an element named after Type, marked with responseType "AckNak", with
 * Operation and Code children under Doc.FirstChild. The XmlDocument constructor reads them back.
 */
#region Using Directives
using System;
using System.Linq;
using System.Xml;
#endregion

namespace CAControlComms
{
    public class Error : CAMessage
    {
        #region Private Variables
        private OperationMode opmode;
        private String code;
        #endregion

        #region Public Access Properties
        public override CAMessageType Type
        {
            get { return CAMessageType.Error; }
        }
        public OperationMode Operation
        {
            get { return opmode; }
        }
        public String Code
        {
            get { return code; }
        }
        #endregion

        #region Constructors
        #region Error - construct a message to send
        public Error(OperationMode op, String code)
        {
            opmode = op;
            this.code = code;

            this.InitializeMessage();

            XmlElement DatabaseMessage = Doc.CreateElement(this.Type.ToString());
            DatabaseMessage.SetAttribute("responseType", "AckNak");

            XmlElement MessageField = Doc.CreateElement("Operation");
            // ToString gives the member name, which the receiving constructor passes back through
            // Enum.Parse.
            MessageField.InnerText = opmode.ToString();
            DatabaseMessage.AppendChild(MessageField);

            MessageField = Doc.CreateElement("Code");
            MessageField.InnerText = code;
            DatabaseMessage.AppendChild(MessageField);

            Doc.FirstChild.AppendChild(DatabaseMessage);

        }
        #endregion
        #region Error - construct one from an incoming message
        /// <summary>
        /// Throws if Operation is missing, empty or not an OperationMode name; Code stays null when
        /// absent.
        /// </summary>
        public Error(XmlDocument DocIn)
        {
            Doc = DocIn;
            XmlNode OperationField = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OperationField.FirstChild.Value.ToString());

            XmlNodeList QueryField = Doc.GetElementsByTagName("Code");
            if (QueryField.Count > 0)
            {
                code = QueryField.Item(0).InnerText;
            }

        }
        #endregion
        #endregion

    }
}
