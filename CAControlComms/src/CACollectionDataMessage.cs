/*
 * Builds and reads one XML message that carries a block of collected bytes together with an
 * operation mode, a data type, an ID and a machine name. The outgoing constructor writes each
 * field as a text element under a CACollectionDataMessage element and Base64-encodes the bytes.
 * The incoming constructor takes a parsed document, requires Operation, and fills each other
 * property only when its element exists and has text.
 */
using System;
using System.Xml;
using CAControlComms;

namespace CAControlComms
{
    public class CACollectionDataMessage : CAMessage
    {

        public OperationMode Operation { get; private set; }

        public LearnDataType DataType { get; private set; }

        public byte[] Data { get; private set; }

        public uint ID { get; private set; }

        public string Machine { get; private set; }

        /// <summary>
        /// Only Operation is stored on the object: type, id, machine and data go into the XML
        /// alone, so the other properties stay at their defaults until a receiver parses the
        /// document. InitializeMessage must run before any Doc.CreateElement call, because the
        /// elements are created from Doc and appended to it.
        /// </summary>
        public CACollectionDataMessage(OperationMode op, LearnDataType type, string id, string machine, byte[] data)
        {
            this.Operation = op;

            // Initialize the xml document for this message
            InitializeMessage();

            #region CACollectionDataMessage Message

            /*<CAMessage>
             *  <CACollectionDataMessage>    
             *      <Operation>Collect</Operation>
             *      <Type>MAGNETIC</Type>
             *      <ID>1234</ID>
             *      <Machine>AA21310</Machine>
             *      <Data>Bytes to Base64 string</Data>           
             *  </CACollectionDataMessage>
             *</CAMessage>
             *
            */

            XmlElement Host = Doc.CreateElement("CACollectionDataMessage");

            // Adding Operation Element with text child
            XmlElement operation = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));
            operation.AppendChild(operationText);
            Host.AppendChild(operation);

            // Adding DataType Element with text child
            operation = Doc.CreateElement("Type");
            operationText = Doc.CreateTextNode(Enum.GetName(typeof(LearnDataType), type));
            operation.AppendChild(operationText);
            Host.AppendChild(operation);

            // Adding ID Element
            operation = Doc.CreateElement("ID");
            operationText = Doc.CreateTextNode(id);
            operation.AppendChild(operationText);
            Host.AppendChild(operation);

            // Adding Machine Element
            operation = Doc.CreateElement("Machine");
            operationText = Doc.CreateTextNode(machine);
            operation.AppendChild(operationText);
            Host.AppendChild(operation);

            // Adding Data Element
            operation = Doc.CreateElement("Data");
            // Base64 keeps arbitrary bytes legal as XML text and grows them by a third: three
            // bytes become four characters.
            operationText = Doc.CreateTextNode(Convert.ToBase64String(data));
            operation.AppendChild(operationText);
            Host.AppendChild(operation);


            // The finished element goes under the document's first child, the CAMessage wrapper
            // shown in the sample above.
            Doc.FirstChild.AppendChild(Host);

            #endregion CACollectionDataMessage Message

        }

        public CACollectionDataMessage(XmlDocument DocIn)
        {
            // Setup the Document
            Doc = (XmlDocument)DocIn;

            // Setup the Operation
            XmlNode value;
            XmlNodeList list;
            value = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is required. A missing or empty element fails here with a null reference,
            // and Enum.Parse throws on a name that isn't an OperationMode member.
            this.Operation = (OperationMode)Enum.Parse(typeof(OperationMode), value.FirstChild.Value.ToString());

            // Setup the DataType
            list = Doc.GetElementsByTagName("Type");
            // GetElementsByTagName searches the whole document, so the first Type element anywhere
            // is used. A missing or empty one leaves DataType at its default.
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    DataType = (LearnDataType)Enum.Parse(typeof(LearnDataType), value.FirstChild.Value.ToString());
                }
            }

            // Setup the ID
            list = Doc.GetElementsByTagName("ID");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // The ID was written as free text, so anything that isn't an unsigned decimal
                    // number, such as "12a" or "-1", makes Convert.ToUInt32 throw here and aborts
                    // the parse.
                    ID = Convert.ToUInt32(value.FirstChild.Value.ToString());
                }
            }

            // Setup the Data
            list = Doc.GetElementsByTagName("Data");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // Reverses the Base64 encoding. A missing or empty Data element leaves Data
                    // null rather than an empty array.
                    Data = Convert.FromBase64String(value.FirstChild.Value.ToString());
                }
            }

            // Setup the Machne
            list = Doc.GetElementsByTagName("Machine");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    Machine = value.FirstChild.Value;
                }
            }

        }

        //abstract properties defined
        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CACollectionDataMessage;
            }
        }
    }
}
