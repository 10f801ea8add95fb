/*
 * Carries a command string and the name of the device that should receive it, together with an
 * operation mode, as an XML message. Both sending constructors add an element named after Type
 * under Doc.FirstChild. The full constructor writes Operation, Command and DeviceName children,
 * while the operation-only one writes just Operation. The XmlDocument constructor reads these
 * elements back by tag name and leaves Command and DeviceName null when their elements are absent.
 * A message built with the operation-only constructor therefore parses back with both of those
 * null.
 */
#region Using Directives
using System;
using System.Xml;
#endregion

namespace CAControlComms
{
    public class CAiFXCommandMessage : CAMessage
    {
        private OperationMode opmode;
        private string command;
        private string deviceName;

        /// <summary>
        /// Operation requested (IE Request an operation...) Response Response...
        /// </summary>
        public OperationMode Operation
        {
            get { return opmode; }
        }
        /// <summary>
        /// The command that needs to be run
        /// </summary>
        public string Command
        {
            get { return command; }
        }
        /// <summary>
        /// The name of the device the command needs to run on
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }
        }

        /// <summary>
        /// Construtor to create a command message
        /// </summary>
        /// <param name="op">Operation to perform</param>
        /// <param name="command">The command to whirr out</param>
        /// <param name="deviceName">The device which needs to receive the command</param>
        public CAiFXCommandMessage(OperationMode op, String command, String deviceName)
        {            
            this.opmode = op;
            this.command = command;
            this.deviceName = deviceName;
            // InitializeMessage must run before Doc is used here, since the message element is
            // appended to Doc.FirstChild at the end.
            this.InitializeMessage();

            // The element name comes from Type, so it is the CAiFXCommandMessage member name of
            // CAMessageType.
            XmlElement DatabaseMessage = Doc.CreateElement(this.Type.ToString());

            XmlElement MessageField = Doc.CreateElement("Operation");
            XmlText FieldText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            MessageField.AppendChild(FieldText);
            DatabaseMessage.AppendChild(MessageField);

            MessageField = Doc.CreateElement("Command");
            MessageField.InnerText = command;
            DatabaseMessage.AppendChild(MessageField);

            MessageField = Doc.CreateElement("DeviceName");
            MessageField.InnerText = deviceName;
            DatabaseMessage.AppendChild(MessageField);

            Doc.FirstChild.AppendChild(DatabaseMessage);

        }
        /// <summary>
        /// Operation-only form: command and deviceName stay null, and no Command or DeviceName
        /// elements are written.
        /// </summary>
        public CAiFXCommandMessage(OperationMode op)
        {
            this.opmode = op;
            this.InitializeMessage();

            XmlElement DatabaseMessage = Doc.CreateElement(this.Type.ToString());

            XmlElement MessageField = Doc.CreateElement("Operation");
            XmlText FieldText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            MessageField.AppendChild(FieldText);
            DatabaseMessage.AppendChild(MessageField);

            Doc.FirstChild.AppendChild(DatabaseMessage);

        }

        /// <summary>
        /// The received document is used as Doc without InitializeMessage, and the first element
        /// with each tag anywhere in it wins.
        /// </summary>
        public CAiFXCommandMessage(XmlDocument DocIn)
        {

            Doc = DocIn;
            XmlNode OperationField = Doc.GetElementsByTagName("Operation").Item(0);
            // Throws if Operation is missing or empty, or if its text is not an OperationMode
            // member name.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OperationField.FirstChild.Value.ToString());

            XmlNodeList QueryField = Doc.GetElementsByTagName("Command");
            if (QueryField.Count > 0)
            {
                command = QueryField.Item(0).InnerText;
            }

            QueryField = Doc.GetElementsByTagName("DeviceName");
            if (QueryField.Count > 0)
            {
                deviceName = QueryField.Item(0).InnerText;
            }

        }


        public override CAMessageType Type
        {
            get { return CAMessageType.CAiFXCommandMessage; }
        }
    }
}
