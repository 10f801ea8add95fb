/*
 * Wraps a log text and its verbosity level as an XML message. The first constructor builds a
 * CALoggingMessage element holding LoggingVerbosity and Message under Doc.FirstChild. The
 * XmlDocument constructor reads the two back, with the text optional and the level required.
 */
using System;
using System.Xml;

namespace CAControlComms
{

    public class CALoggingMessage : CAMessage
    {
        private String mes;
        private LoggingVerbosity logV;

        public String Message
        {
            get
            {
                return mes;
            }
        }

        public LoggingVerbosity Verbosity
        {
            get
            {
                return logV;
            }
        }

	public CALoggingMessage(String M, LoggingVerbosity L)
	{
            mes = M;
            logV = L;
            
            // Builds Doc first, because the element creation below depends on it.
            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CALoggingMessage");

            // LoggingVerbosity
            XmlElement operationElement = Doc.CreateElement("LoggingVerbosity");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(LoggingVerbosity), logV));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Message
            operationElement = Doc.CreateElement("Message");
            // A null text still yields an empty Message element. That element reads back as a null
            // Message property, because there is no child node to read.
            if (mes != null)
            {
                operationText = Doc.CreateTextNode(mes);
                operationElement.AppendChild(operationText);
            }
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);	}

        public CALoggingMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            // Message
            XmlNodeList opElements = Doc.GetElementsByTagName("Message");
            if (opElements.Count > 0)
            {
                XmlNode opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    mes = opElement.FirstChild.Value.ToString();
                }
            }

            // LoggingVerbosity
            XmlNode opElement2 = Doc.GetElementsByTagName("LoggingVerbosity").Item(0);
            // This is read after the text and with no presence check. A document without
            // LoggingVerbosity, or with a name Enum.Parse does not recognise, throws.
            logV = (LoggingVerbosity)Enum.Parse(typeof(LoggingVerbosity), opElement2.FirstChild.Value.ToString());            
        }


        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CALoggingMessage;
            }
        }
    }
}
