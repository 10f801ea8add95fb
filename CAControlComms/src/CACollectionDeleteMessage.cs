using System;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// Carries an operation, a machine name and an integer response code as XML; the XmlDocument
    /// constructor reads back the elements BuildMessage writes.
    /// </summary>
    public class CACollectionDeleteMessage : CAMessage
    {
        public OperationMode Operation
        {
            get;
            private set;
        }

        public string Machine
        {
            get;
            private set;
        }

        public int Response
        {
            get;
            private set;
        }

        public override CAMessageType Type
        {
            get {return CAMessageType.CACollectionDeleteMessage;}
        }

        void BuildMessage(OperationMode op, string machine, int resp)
        {
            // Operation is set first because the Operation element is written from this property,
            // not from op.
            this.Operation = op;
            InitializeMessage();

            //Create message type node
            XmlElement Root = Doc.CreateElement("CACollectionDeleteMessage");
            //Set the operation node
            XmlElement Operation = Doc.CreateElement("Operation");
            // The enum's name is written, not its number, so Enum.Parse on the receiving side can
            // match it.
            XmlText OperText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), this.Operation));
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);

            Operation = Doc.CreateElement("Machine");
            OperText = Doc.CreateTextNode(machine);
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);

            Operation = Doc.CreateElement("Response");
            OperText = Doc.CreateTextNode(resp.ToString());
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);

            // The receiver finds elements by tag name anywhere in the document, so the element
            // names matter, not where Root is attached.
            Doc.FirstChild.AppendChild(Root);
        }
        /// <summary>
        /// Constructor for machine delete message with a response
        /// </summary>
        /// <param name="op">Operation Type</param>
        /// <param name="machine">Name of Machine</param>
        /// <param name="resp">Integer Response Code</param>
        public CACollectionDeleteMessage(OperationMode op, String machine, Int32 resp)
        {
            BuildMessage(op, machine, resp);
        }
        /// <summary>
        /// Constructor for machine delete message without a response
        /// </summary>
        /// <param name="op">Operation Type</param>
        /// <param name="machine">Name of Machine</param>
        public CACollectionDeleteMessage(OperationMode op, String machine)
        {
            // With no response, 0 is written, the same value Response keeps when the element is
            // missing on receipt.
            BuildMessage(op, machine, 0);
        }

        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a CAMessage.
        /// </summary>
        /// <param name="DocIn">Endpoint XmlDocument to set</param>
        public CACollectionDeleteMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is required: a missing or empty element throws NullReferenceException, and
            // text Enum.Parse cannot match throws ArgumentException.
            Operation = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());

            //Get the node containting the machine name
            XmlNodeList ListNode = Doc.GetElementsByTagName("Machine");

            // Machine and Response are optional; if either is absent or empty, Machine stays null
            // and Response stays 0.
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.Machine = Tmp.FirstChild.Value.ToString();
                }
            }

            ListNode = Doc.GetElementsByTagName("Response");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    // Non-numeric text throws FormatException; a value outside the Int32 range
                    // throws OverflowException.
                    this.Response = Convert.ToInt32(Tmp.FirstChild.Value.ToString());
                }
            }
        }
    }
}
