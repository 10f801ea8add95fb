/*
 * Carries a service-monitor status report as a CAMonitorStatusMessage: an operation plus five
 * status strings for service, memory, database, disk space and processor. Three constructors build
 * the XML DOM with all five statuses, with the service status only, or with the operation only.
 * The XmlDocument constructor reads a received DOM back into the same private fields. Each string
 * getter replaces a null field with "", so callers never receive null whichever constructor was
 * used.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class CAMonitorStatusMessage : CAMessage
    {
        private OperationMode opmode;
        public OperationMode Operation
        {
            get {return opmode;}
        }
        private String serviceStatus;
        public String ServiceStatus
        {
            get 
            { 
                // Stores "" into the field on first read when it is null. The same pattern is
                // repeated in each status getter below.
                if(serviceStatus == null) 
                { 
                    serviceStatus = "";
                } 
                return serviceStatus; 
            }
        }
        private String memory;
        public String Memory
        {
            get
            {
                if (memory == null)
                {
                    memory = "";
                }
                return memory;
            }
        }
        private String database;
        public String Database
        {
            get
            {
                if (database == null)
                {
                    database = "";
                }
                return database;
            }
        }
        private String diskSpace;
        public String DiskSpace
        {
            get
            {
                if (diskSpace == null)
                {
                    diskSpace = "";
                }
                return diskSpace;
            }
        }
        private String processor;
        /// <summary>
        /// The property is spelled Proccessor, while both the field and the XML element use
        /// Processor.
        /// </summary>
        public String Proccessor
        {
            get
            {
                if (processor == null)
                {
                    processor = "";
                }
                return processor;
            }
        }

        /// <summary>
        /// Builds the full report. Each status becomes a child element in a fixed order:
        /// ServiceStatus, Memory, Database, DiskSpace, Processor. A null status writes an empty
        /// element.
        /// </summary>
        public CAMonitorStatusMessage(OperationMode op, String status, String memoryStatus, string databaseStatus, string diskSpaceStatus, string processorStatus)
        {
            opmode = op;
            serviceStatus = status;
            memory = memoryStatus;
            database = databaseStatus;
            diskSpace = diskSpaceStatus;
            processor = processorStatus;
            // Runs after the fields are assigned and before any element is created, because the
            // following lines need Doc and its first child to exist.
            InitializeMessage();

            //Build the message DOM
            XmlElement Root = Doc.CreateElement("CAMonitorStatusMessage");
            //Set the operation node
            XmlElement Operation = Doc.CreateElement("Operation");
            XmlText OperText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the ServiceStatus node
            Operation = Doc.CreateElement("ServiceStatus");
            // With no text child, the parsing side skips this element through HasChildNodes, and
            // the getter then returns "".
            if (serviceStatus != null)
            {
                OperText = Doc.CreateTextNode(serviceStatus);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);
            //Set the Memory node
            Operation = Doc.CreateElement("Memory");
            if (memory != null)
            {
                OperText = Doc.CreateTextNode(memory);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);
            //Set the Database node
            Operation = Doc.CreateElement("Database");
            if (database != null)
            {
                OperText = Doc.CreateTextNode(database);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);
            //Set the DiskSpace node
            Operation = Doc.CreateElement("DiskSpace");
            if (diskSpace != null)
            {
                OperText = Doc.CreateTextNode(diskSpace);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);
            //Set the Processor node
            Operation = Doc.CreateElement("Processor");
            if (processor != null)
            {
                OperText = Doc.CreateTextNode(processor);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);

            // The finished root is appended under the document's first child.
            Doc.FirstChild.AppendChild(Root);
        }

        /// <summary>
        /// Writes only Operation and ServiceStatus. On the receiving side, Memory, Database,
        /// DiskSpace and Proccessor all read as "".
        /// </summary>
        public CAMonitorStatusMessage(OperationMode op, String status)
        {
            opmode = op;
            serviceStatus = status;
            InitializeMessage();

            //Build the message DOM
            XmlElement Root = Doc.CreateElement("CAMonitorStatusMessage");
            //Set the operation node
            XmlElement Operation = Doc.CreateElement("Operation");
            XmlText OperText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            Operation.AppendChild(OperText);
            Root.AppendChild(Operation);
            //Set the ServiceStatus node
            Operation = Doc.CreateElement("ServiceStatus");
            if (serviceStatus != null)
            {
                OperText = Doc.CreateTextNode(serviceStatus);
                Operation.AppendChild(OperText);
            }
            Root.AppendChild(Operation);

            Doc.FirstChild.AppendChild(Root);
        }

        /// <summary>
        /// Carries only the operation; all five status getters return "".
        /// </summary>
        public CAMonitorStatusMessage(OperationMode op)
        {
            opmode = op;
            InitializeMessage();

            //Build the message DOM
            XmlElement Root = Doc.CreateElement("CAMonitorStatusMessage");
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
        /// type CAMonitorStatusMessage</param>
        public CAMonitorStatusMessage(XmlDocument DocIn)
        {
            // The parsed message keeps the incoming document as its own DOM.
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation must exist and have text, or this line throws. An unknown enum name also
            // throws from Enum.Parse.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());

            //Get the node containting the serviceStatus
            XmlNodeList ListNode = Doc.GetElementsByTagName("ServiceStatus");

            // Each status after Operation is optional. An absent or empty element leaves the field
            // null, which the getter turns into "".
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.serviceStatus = Tmp.FirstChild.Value.ToString();
                }
            }

            // GetElementsByTagName searches the whole document, so the first element named Memory
            // anywhere in it is the one used.
            ListNode = Doc.GetElementsByTagName("Memory");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.memory = Tmp.FirstChild.Value.ToString();
                }
            }
            ListNode = Doc.GetElementsByTagName("Database");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.database = Tmp.FirstChild.Value.ToString();
                }
            }
            ListNode = Doc.GetElementsByTagName("DiskSpace");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.diskSpace = Tmp.FirstChild.Value.ToString();
                }
            }
            // The Processor element fills the field behind the Proccessor property.
            ListNode = Doc.GetElementsByTagName("Processor");
            if (ListNode.Count > 0)
            {
                Tmp = ListNode.Item(0);
                if (Tmp.HasChildNodes)
                {
                    this.processor = Tmp.FirstChild.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the fixed message type CAMonitorStatusMessage.
        /// </summary>
        public override CAMessageType Type
        {
            get { return CAMessageType.CAMonitorStatusMessage; }
        }
    }//End class CAMonitorStatusMessage
}//End namespace CAControlComms
