/*
 * Carries a status report as XML inside the Doc that CAMessage supplies. The sending constructors
 * store the fields, call InitializeMessage, then build a CABackgroundStatusMessage element under
 * Doc.FirstChild. The XmlDocument constructor runs the other way, reading the same element names
 * back into the fields. Operation is always written, while the ServiceStatus element is written
 * only by the two-argument constructor, and the reader treats it as optional.
 */
using System;
using System.Xml;

namespace CAControlComms
{

    public class CABackgroundStatusMessage : CAMessage
    {
        private OperationMode opmode;
        private String serviceStatus;

        public OperationMode Operation
        {
            get
            {
                return opmode;
            }
        }

        public String ServiceStatus
        {
            get
            {
                // Replaces a missing status with an empty string and keeps it, so callers never
                // get null. A null status that was sent and an empty one both read back as "".
                if (serviceStatus == null)
                {
                    serviceStatus = "";
                }

                return serviceStatus;
            }
        }

        public CABackgroundStatusMessage(OperationMode op, String status)
        {
            opmode = op;
            serviceStatus = status;

            // Must come before any use of Doc, since every later step creates nodes through Doc
            // and appends to Doc.FirstChild.
            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CABackgroundStatusMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            // Writes the enum member name, which Enum.Parse in the XmlDocument constructor turns
            // back into the value.
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Service Status
            operationElement = Doc.CreateElement("ServiceStatus");
            // The element is appended even for a null status and is then empty, so the reader
            // finds no child node and leaves the field null.
            if (serviceStatus != null)
            {
                operationText = Doc.CreateTextNode(serviceStatus);
                operationElement.AppendChild(operationText);
            }
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);
        }

        public CABackgroundStatusMessage(OperationMode op)
        {
            opmode = op;

            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CABackgroundStatusMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);
        }

        public CABackgroundStatusMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            // Operation
            XmlNode opElement = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is read without a count check, unlike ServiceStatus, so a document lacking
            // it throws here. Enum.Parse is case-sensitive and throws for text that is not an
            // OperationMode member name.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opElement.FirstChild.Value.ToString());

            // Service Status
            XmlNodeList opElements = Doc.GetElementsByTagName("ServiceStatus");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    serviceStatus = opElement.FirstChild.Value.ToString();
                }
            }
            
        }


        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CABackgroudStatusMessage;
            }
        }
    }
}
