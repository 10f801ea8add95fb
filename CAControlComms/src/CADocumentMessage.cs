/*
 * Wraps a document transfer (an operation mode, a path and a byte payload) as an XML message,
 * built either from values for sending or from a received XmlDocument. The sending constructor
 * stores the fields and then adds a CADocumentMessage element under the document's first child,
 * with Operation, Path and base64-encoded Data children. The receiving constructor reads those
 * same elements back by tag name and decodes Data back to bytes.
 */
#region Using Directives
using System;
using System.Xml;
#endregion

namespace CAControlComms
{
    public class CADocumentMessage : CAMessage
    {
        #region Private Variables

        private OperationMode opmode;
        private String path;
        private byte[] data;
        #endregion

        #region Public Access Properties
        public OperationMode Operation
        {
            get { return opmode; }
        }
        public String Path
        {
            get { return path; }
        }
        public byte[] Data
        {
            get { return data; }
        }
        #endregion


        #region Constructors

        #region CADocumentMessage - construct outgoing documents
        /// <summary>
        /// data must not be null, because data.Length is read to encode the whole array; for
        /// example, 3 bytes become 4 base64 characters.
        /// </summary>
        public CADocumentMessage(OperationMode op, String path, byte[] data)
        {
            opmode = op;
            this.path = path;
            this.data = data;

            // This runs before any element is built because Doc.FirstChild receives the finished
            // message element at the end.
            this.InitializeMessage();

            // at this point, the root element exists
            XmlElement DatabaseMessage = Doc.CreateElement("CADocumentMessage"); // msgtype

            XmlElement MessageField = Doc.CreateElement("Operation");
            XmlText FieldText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            MessageField.AppendChild(FieldText);
            DatabaseMessage.AppendChild(MessageField);

            MessageField = Doc.CreateElement("Path");
            MessageField.InnerText = path;
            DatabaseMessage.AppendChild(MessageField);

            MessageField = Doc.CreateElement("Data");
            MessageField.InnerText= Convert.ToBase64String(data, 0, data.Length);
            DatabaseMessage.AppendChild(MessageField);




            Doc.FirstChild.AppendChild(DatabaseMessage);

        }
        #endregion
        #region CADocumentMessage - construct incoming documents
        /// <summary>
        /// InitializeMessage is not called here; the received document becomes Doc as it is, and
        /// each tag lookup searches the whole document and takes the first match.
        /// </summary>
        public CADocumentMessage(XmlDocument DocIn)
        {

            Doc = DocIn;
            XmlNode OperationField = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is required: a missing element or one with no text throws, and a name that
            // is not an OperationMode member makes Enum.Parse throw.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OperationField.FirstChild.Value.ToString());

            XmlNodeList QueryField = Doc.GetElementsByTagName("Path");
            if (QueryField.Count > 0)
            {
                path = QueryField.Item(0).InnerText;
            }

            // Path and Data stay null when their elements are absent; Data text that is not valid
            // base64 throws FormatException.
            QueryField = Doc.GetElementsByTagName("Data");
            if (QueryField.Count > 0)
            {
                data = Convert.FromBase64String( QueryField.Item(0).InnerText);
            }

        }
        #endregion
        #endregion

        #region Public Access Functions

        public override CAMessageType Type
        {
            get { return CAMessageType.CADocumentMessage; }
        }
        #endregion
    }
}
