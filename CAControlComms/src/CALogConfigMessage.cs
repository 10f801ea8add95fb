/*
 * Turns logging settings to and from XML as a CALogConfigMessage. Three constructors build the
 * DOM: one with all settings, one without a logging level, and one with only the operation. The
 * XmlDocument constructor reads a received DOM back into the same fields. Every path fills private
 * fields that the read-only properties expose. The getters turn a missing path into "" and a
 * missing level into "Level0", so readers never see null from either.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class CALogConfigMessage : CAMessage
    {
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }
        private bool console;
        public bool ConsoleLogging
        {
            get { return console; }
        }
        private bool file;
        public bool FileLogging
        {
            get { return file; }
        }
        private String path;
        /// <summary>
        /// The getter writes "" back into the field the first time it finds null. After that the
        /// field itself holds "".
        /// </summary>
        public String FileLoggingPath
        {
            get
            {
                if (path == null)
                {
                    path = "";
                }
                return path;
            }
        }
        private String level;
        public String LoggingLevel
        {
            get
            {
                // A message built without a level, or parsed without a LoggingLevel text, reports
                // "Level0" here, not null.
                if (level == null)
                {
                    level = "Level0";
                }
                return level;
            }
        }

        /// <summary>
        /// Builds a message with all five settings. For example, (op, true, false, "Level2", null)
        /// gives ConsoleEnabled "True", FileLoggingEnabled "False", an empty FileLoggingPath
        /// element and LoggingLevel "Level2".
        /// </summary>
        public CALogConfigMessage(OperationMode op, bool ConsoleEnabled, bool FileLoggingEnabled, String LogLevel, String LogPath)
        {
            opmode = op;
            console = ConsoleEnabled;
            file = FileLoggingEnabled;
            path = LogPath;
            level = LogLevel;
            // This must come after the fields are set and before any element is created, because
            // Doc and Doc.FirstChild are used straight after it.
            InitializeMessage();

            //Build the message DOM
            XmlElement Root = Doc.CreateElement("CALogConfigMessage");
            //Set the operation node
            XmlElement Operation = Doc.CreateElement("Operation");
            XmlText OperText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the ConsoleEnabled node
            Operation = Doc.CreateElement("ConsoleEnabled");
            // bool.ToString writes "True" or "False", which Convert.ToBoolean in the parsing
            // constructor reads back.
            OperText = Doc.CreateTextNode(console.ToString());
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the FileLoggingEnabled node
            Operation = Doc.CreateElement("FileLoggingEnabled");
            OperText = Doc.CreateTextNode(file.ToString());
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the FileLoggingPath node
            Operation = Doc.CreateElement("FileLoggingPath");
            // A null path still produces the element, but with no text child. The parser then
            // leaves path null, and the getter reports "".
            if (path != null)
            {
                OperText = Doc.CreateTextNode(path);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);
            //Set the LoggingLevel node
            Operation = Doc.CreateElement("LoggingLevel");
            if (level != null)
            {
                OperText = Doc.CreateTextNode(level);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);

            // The message root goes under the document's first child, not directly under Doc.
            Doc.FirstChild.AppendChild(Root);
        }

        /// <summary>
        /// Emits no LoggingLevel element and leaves level null, so LoggingLevel reads "Level0" on
        /// both ends.
        /// </summary>
        public CALogConfigMessage(OperationMode op, bool ConsoleEnabled, bool FileLoggingEnabled, String LogPath)
        {
            opmode = op;
            console = ConsoleEnabled;
            file = FileLoggingEnabled;
            path = LogPath;
            InitializeMessage();

            //Build the message DOM
            XmlElement Root = Doc.CreateElement("CALogConfigMessage");
            //Set the operation node
            XmlElement Operation = Doc.CreateElement("Operation");
            XmlText OperText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the ConsoleEnabled node
            Operation = Doc.CreateElement("ConsoleEnabled");
            OperText = Doc.CreateTextNode(console.ToString());
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the FileLoggingEnabled node
            Operation = Doc.CreateElement("FileLoggingEnabled");
            OperText = Doc.CreateTextNode(file.ToString());
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the FileLoggingPath node
            Operation = Doc.CreateElement("FileLoggingPath");
            if (path != null)
            {
                OperText = Doc.CreateTextNode(path);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);

            Doc.FirstChild.AppendChild(Root);
        }

        /// <summary>
        /// Only the Operation node is written. The flags stay false, and the path and level getters
        /// fall back to "" and "Level0".
        /// </summary>
        public CALogConfigMessage(OperationMode op)
        {
            opmode = op;
            InitializeMessage();

            //Build the message DOM
            XmlElement Root = Doc.CreateElement("CALogConfigMessage");
            //Set the operation node
            XmlElement Operation = Doc.CreateElement("Operation");
            XmlText OperText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);

            Doc.FirstChild.AppendChild(Root);
        }

        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a CAMessage.
        /// </summary>
        /// <param name="DocIn">XmlDocument that you want to encapsulate as being an message of
        /// type CALogConfigMessage</param>
        public CALogConfigMessage(XmlDocument DocIn)
        {
            // The received document becomes this message's DOM as is; it is not rebuilt.
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is required. A missing element or text node throws here, as does
            // Enum.Parse on a name that is not an OperationMode member.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());

            //Get the node containting the console
            XmlNodeList ListNode = Doc.GetElementsByTagName("ConsoleEnabled");

            // The other elements are optional. When an element is absent or empty, its field keeps
            // its default: false for the flags, null for the strings.
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case; any other text
                    // throws a FormatException.
                    this.console = Convert.ToBoolean(Tmp.FirstChild.Value.ToString());
                }
            }
            //Get the node containing the file
            ListNode = Doc.GetElementsByTagName("FileLoggingEnabled");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.file = Convert.ToBoolean(Tmp.FirstChild.Value.ToString());
                }
            }
            //Get the node containing the path
            ListNode = Doc.GetElementsByTagName("FileLoggingPath");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.path = Tmp.FirstChild.Value.ToString();
                }
            }
            //Get the node containing the logging verbosity level
            ListNode = Doc.GetElementsByTagName("LoggingLevel");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.level = Tmp.FirstChild.Value.ToString();
                }
            }
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.CALogConfigMessage; }
        }
    }
}
