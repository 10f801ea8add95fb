/*
 * Builds and reads a CACollectionReady XML message carrying an operation, a target machine, a
 * numeric response, a denomination and a series. The two outgoing constructors write the same five
 * elements in the same order and differ only in the response: one always writes 0, the other
 * writes the given value. The incoming constructor requires Operation and fills each other
 * property only when its element exists and has text; any property not found keeps its default.
 */
using System;
using System.Xml;
using CAControlComms;

namespace CAControlComms
{
    public class CACollectionReadyMessage : CAMessage
    {

        public OperationMode Operation { get; private set; }

        public String machineTarget { get; private set; }

        public int response { get; private set; }

        public String Denom { get; private set;}

        public int Series { get; private set; }

        /// <summary>
        /// Writes Response as 0; use the overload with a response argument when a nonzero code must
        /// be sent. Only Operation is stored on the object, so machineTarget, response, Denom and
        /// Series stay at their defaults until a receiver parses the document.
        /// </summary>
        public CACollectionReadyMessage(OperationMode op, String theTarget, string denom, int series)
        {
            this.Operation = op;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding Base Element
            XmlElement CRMElement = Doc.CreateElement("CACollectionReady");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Target Element with text child
            OpElement = Doc.CreateElement("Target");
            OpText = Doc.CreateTextNode(theTarget);
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Response Element with text child
            OpElement = Doc.CreateElement("Response");
            // 0.ToString() yields "0", which the incoming constructor parses back to response 0.
            OpText = Doc.CreateTextNode(0.ToString());
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Denom Element with text child
            OpElement = Doc.CreateElement("Denomination");
            OpText = Doc.CreateTextNode(denom);
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Series Element with text child
            OpElement = Doc.CreateElement("Series");
            // Series is written as decimal text, for example 5 becomes "5", and is read back with
            // Convert.ToInt32.
            OpText = Doc.CreateTextNode(series.ToString());
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);


            // Appended under the document's first child, the wrapper InitializeMessage prepares.
            // The element name here is CACollectionReady, not the class name.
            Doc.FirstChild.AppendChild(CRMElement);
        }

        /// <summary>
        /// Same layout as the other outgoing constructor, but the caller chooses the Response
        /// value: for example 3 is written as "3".
        /// </summary>
        public CACollectionReadyMessage(OperationMode op, String theTarget, int response, string denom, int series)
        {
            this.Operation = op;

            // Initialize the xml document for this message
            InitializeMessage();

            // Adding Base Element
            XmlElement CRMElement = Doc.CreateElement("CACollectionReady");

            // Adding Operation Element with text child
            XmlElement OpElement = Doc.CreateElement("Operation");
            XmlText OpText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Target Element with text child
            OpElement = Doc.CreateElement("Target");
            OpText = Doc.CreateTextNode(theTarget);
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Response Element with text child
            OpElement = Doc.CreateElement("Response");
            OpText = Doc.CreateTextNode(response.ToString());
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            
            // Adding Denom Element with text child
            OpElement = Doc.CreateElement("Denomination");
            OpText = Doc.CreateTextNode(denom);
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            // Adding Series Element with text child
            OpElement = Doc.CreateElement("Series");
            OpText = Doc.CreateTextNode(series.ToString());
            OpElement.AppendChild(OpText);

            CRMElement.AppendChild(OpElement);

            Doc.FirstChild.AppendChild(CRMElement);
        }


        public CACollectionReadyMessage(XmlDocument DocIn)
        {
            // saving doc.
            Doc = (XmlDocument)DocIn;

            // Getting Operation.
            XmlNode value;
            XmlNodeList list;
            value = Doc.GetElementsByTagName("Operation").Item(0);
            // A missing or empty Operation element fails here with a null reference, and an
            // unknown name makes Enum.Parse throw. Every other field is optional.
            this.Operation = (OperationMode)Enum.Parse(typeof(OperationMode), value.FirstChild.Value.ToString());

            // Getting target device.
            list = Doc.GetElementsByTagName("Target");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // Stored as machineTarget, although the element on the wire is named Target.
                    machineTarget = value.FirstChild.Value.ToString();
                }
            }

            // Getting response 
            list = Doc.GetElementsByTagName("Response");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // Text that isn't a whole decimal number within int range makes
                    // Convert.ToInt32 throw, so a malformed Response aborts the whole parse.
                    response = Convert.ToInt32(value.FirstChild.Value.ToString());
                }
            }

            // Getting denom
            list = Doc.GetElementsByTagName("Denomination");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // The element is named Denomination but fills Denom. An empty element leaves
                    // Denom null.
                    Denom = value.FirstChild.Value.ToString();
                }
            }

            // Getting Series
            list = Doc.GetElementsByTagName("Series");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // Same integer rule as Response: "2004" becomes 2004, while "2004a" throws.
                    Series = Convert.ToInt32(value.FirstChild.Value.ToString());
                }
            }
        }

        //abstract properties defined
        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CACollectionReadyMessage;
            }
        }
    }
}
