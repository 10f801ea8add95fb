/*
 * Carries collection density figures as one XML message: an operation, a machine, an ID, and the
 * NormalizedLeft, NormalizedRight, MagSum, DocLen1 and DocLen2 values. The sending constructor
 * takes every figure as a string and writes it verbatim as element text, so no number is checked
 * on the way out. Text becomes uint values only in the XmlDocument constructor. Both sides share
 * the element names. When reading, only Operation is required, and every other element is optional
 * and leaves its property at its default when absent or empty.
 */
using System;
using System.Xml;

namespace CAControlComms
{

    public class CACollectionDensityMessage : CAMessage
    {

        public OperationMode Operation
        {
            get;
            private set;
        }

        public String Machine
        {
            get;
            private set;
        }

        public uint Id
        {
            get;
            private set;
        }

        public uint NormalizedLeft
        {
            get;
            private set;
        }

        public uint NormalizedRight
        {
            get;
            private set;
        }

        public uint MagSum
        {
            get;
            private set;
        }

        public uint DocLen1
        {
            get;
            private set;
        }

        public uint DocLen2
        {
            get;
            private set;
        }

        public CACollectionDensityMessage(OperationMode op, string newId, string machine, string newNormalLeft, string newNormalRight, string newMagSum, string newLen1, string newLen2)
        {
            // Only Operation is stored on the object. The remaining arguments go only into the
            // XML, so on an instance built this way Machine stays null and Id and the numeric
            // properties stay 0.
            Operation = op;
            // Sets up Doc before any node is created from it.
            InitializeMessage();

            XmlElement messageElement = Doc.CreateElement("CACollectionDensityMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), op));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Machine
            operationElement = Doc.CreateElement("Machine");
            operationText = Doc.CreateTextNode(machine);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Serial ID
            operationElement = Doc.CreateElement("ID");
            // The ID text is written as given. Reading it later goes through Convert.ToUInt32, so
            // a value such as "A12" builds fine here but makes the XmlDocument constructor throw.
            operationText = Doc.CreateTextNode(newId);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Normalized Left
            operationElement = Doc.CreateElement("NormalizedLeft");
            operationText = Doc.CreateTextNode(newNormalLeft);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Normalized Right
            operationElement = Doc.CreateElement("NormalizedRight");
            operationText = Doc.CreateTextNode(newNormalRight);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // MagSum
            operationElement = Doc.CreateElement("MagSum");
            operationText = Doc.CreateTextNode(newMagSum);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Doc Len1
            operationElement = Doc.CreateElement("DocLen1");
            operationText = Doc.CreateTextNode(newLen1);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Doc Len2
            operationElement = Doc.CreateElement("DocLen2");
            operationText = Doc.CreateTextNode(newLen2);
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Attaching under Doc.FirstChild relies on InitializeMessage having left the container
            // element as the document's first child.
            Doc.FirstChild.AppendChild(messageElement);
        }

        public CACollectionDensityMessage (XmlDocument DocIn)
        {
            Doc = DocIn;

            // Operation
            XmlNode opElement = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation has no count check, so a document without it throws here rather than
            // defaulting.
            Operation = (OperationMode)Enum.Parse(typeof(OperationMode), opElement.FirstChild.Value.ToString());

            // Machine
            XmlNodeList opElements = Doc.GetElementsByTagName("Machine");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    // Machine stays null when the element is missing or empty, because only a
                    // present child node is read.
                    Machine = opElement.FirstChild.Value.ToString();
                }
            }

            // Serial ID
            opElements = Doc.GetElementsByTagName("ID");
            // GetElementsByTagName searches the whole document, so Item(0) is the first ID element
            // in document order, wherever it sits.
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    // Convert.ToUInt32 throws FormatException for non-numeric text and
                    // OverflowException outside 0 to 4294967295, so "-1" or "4294967296" aborts
                    // construction. The same holds for each numeric field below.
                    Id = System.Convert.ToUInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // Normalized Left
            opElements = Doc.GetElementsByTagName("NormalizedLeft");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    NormalizedLeft = System.Convert.ToUInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // Normalized Right
            opElements = Doc.GetElementsByTagName("NormalizedRight");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    NormalizedRight = System.Convert.ToUInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // MagSum
            opElements = Doc.GetElementsByTagName("MagSum");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    MagSum = System.Convert.ToUInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // Doc Len1
            opElements = Doc.GetElementsByTagName("DocLen1");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    DocLen1 = System.Convert.ToUInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // Doc Len2
            opElements = Doc.GetElementsByTagName("DocLen2");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    DocLen2 = System.Convert.ToUInt32(opElement.FirstChild.Value.ToString());
                }
            }
        }

        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CACollectionDensityMessage;
            }
        }
    }
}
