/*
 * Packs four groups of name/value readings into one XML message, namely Memory, DiskSpace,
 * Database and Processor, plus an operation. The full constructor turns each NameValueCollection
 * into a group element whose children are named by the collection keys and hold their values. The
 * one-argument constructor sends the operation alone. The XmlDocument constructor walks each
 * group's child elements back into new collections, using the element name as key and its text as
 * value. The public getters cover absent groups by handing out an empty collection instead of
 * null.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace CAControlComms
{
    public class CAMonitoringMessage : CAMessage
    {
        private OperationMode opmode;
        private NameValueCollection memory;
        private NameValueCollection diskSpace;
        private NameValueCollection database;
        private NameValueCollection processor;

        public OperationMode Operation
        {
            get
            {
                return opmode;
            }
        }

        public NameValueCollection Memory
        {
            get
            {
                if (memory == null)
                {
                    // The new collection is not stored, so each call while the field is null
                    // yields a separate empty instance and anything added to it is not kept. The
                    // other three getters behave the same way.
                    return new NameValueCollection();
                }
                else
                {
                    return memory;
                }
            }
        }

        public NameValueCollection DiskSpace
        {
            get
            {
                if (diskSpace == null)
                {
                    return new NameValueCollection();
                }
                else
                {
                    return diskSpace;
                }
            }
        }

        public NameValueCollection Database
        {
            get
            {
                if (database == null)
                {
                    return new NameValueCollection();
                }
                else
                {
                    return database;
                }
            }
        }

        public NameValueCollection Processor
        {
            get
            {
                if (processor == null)
                {
                    return new NameValueCollection();
                }
                else
                {
                    return processor;
                }
            }
        }

        public CAMonitoringMessage(OperationMode op, NameValueCollection MemoryMonitoring, NameValueCollection DiskSpaceMonitoring, NameValueCollection DatabaseMonitoring, NameValueCollection ProcessorMonitoring)
        {
            opmode = op;
            memory = MemoryMonitoring;
            diskSpace = DiskSpaceMonitoring;
            database = DatabaseMonitoring;
            processor = ProcessorMonitoring;

            // Doc must exist before the group elements are created below.
            InitializeMessage();

            XmlElement messageElement = Doc.CreateElement("CAMonitoringMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Memory
            XmlElement memoryElement = Doc.CreateElement("Memory");
            // The group element is appended even when the collection is null. The reader therefore
            // always finds it and builds an empty collection rather than leaving the field null.
            messageElement.AppendChild(memoryElement);
            if (memory != null)
            {
                foreach (String key in memory.AllKeys)
                {
                    // Each key becomes an element name, so keys must be valid XML names.
                    // CreateElement throws XmlException for one such as "free space" or "1st".
                    operationElement = Doc.CreateElement(key);
                    // Get joins several values stored under one key with commas. For example,
                    // Add("C","10") then Add("C","20") produces a single C element with the text
                    // "10,20".
                    operationText = Doc.CreateTextNode(memory.Get(key));
                    operationElement.AppendChild(operationText);
                    memoryElement.AppendChild(operationElement);
                }
            }

            // Disk Space
            memoryElement = Doc.CreateElement("DiskSpace");
            messageElement.AppendChild(memoryElement);
            if (diskSpace != null)
            {
                foreach (String key in diskSpace.AllKeys)
                {
                    operationElement = Doc.CreateElement(key);
                    operationText = Doc.CreateTextNode(diskSpace.Get(key));
                    operationElement.AppendChild(operationText);
                    memoryElement.AppendChild(operationElement);
                }
            }

            // Database
            memoryElement = Doc.CreateElement("Database");
            messageElement.AppendChild(memoryElement);
            if (database != null)
            {
                foreach (String key in database.AllKeys)
                {
                    operationElement = Doc.CreateElement(key);
                    operationText = Doc.CreateTextNode(database.Get(key));
                    operationElement.AppendChild(operationText);
                    memoryElement.AppendChild(operationElement);
                }
            }

            //Processor
            memoryElement = Doc.CreateElement("Processor");
            messageElement.AppendChild(memoryElement);
            if (processor != null)
            {
                foreach (String key in processor.AllKeys)
                {
                    operationElement = Doc.CreateElement(key);
                    operationText = Doc.CreateTextNode(processor.Get(key));
                    operationElement.AppendChild(operationText);
                    memoryElement.AppendChild(operationElement);
                }
            }

            Doc.FirstChild.AppendChild(messageElement);
        }

        /// <summary>
        /// Sends only the operation and writes no group elements. A reader therefore leaves all
        /// four fields null, and the getters return empty collections.
        /// </summary>
        public CAMonitoringMessage(OperationMode op)
        {
            opmode = op;

            InitializeMessage();

            XmlElement messageElement = Doc.CreateElement("CAMonitoringMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);
       }

        public CAMonitoringMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            // Operation
            XmlNode opElement = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is required here, since no count check precedes the access.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opElement.FirstChild.Value.ToString());

            // Memory
            XmlNodeList memElements = Doc.GetElementsByTagName("Memory");
            if (memElements.Count > 0)
            {
                opElement = memElements.Item(0);
                // From here memElements holds the group's children rather than the search result.
                // If no Memory element exists, it stays the empty search result and the loop below
                // does nothing.
                memElements = opElement.ChildNodes;
		if (memory == null) {
		  memory = new NameValueCollection();
		}
            }
            for (int i = 0; i < memElements.Count; i++)
            {
                XmlNode member;

                member = memElements.Item(i);
                // Each child's name becomes the key and the text of its first child node the
                // value, so every child element must carry text. Repeated names add further values
                // under the same key.
                memory.Add(member.Name, member.FirstChild.Value.ToString());
            }

            // Disk Space
            memElements = Doc.GetElementsByTagName("DiskSpace");
            if (memElements.Count > 0)
            {
                opElement = memElements.Item(0);
                memElements = opElement.ChildNodes;
		if (diskSpace == null) {
		  diskSpace = new NameValueCollection();
		}
            }

            // Same pattern as Memory: the loop runs over DiskSpace children only when that element
            // was found, and the collection was created just above.
            for (int i = 0; i < memElements.Count; i++)
            {
                XmlNode member;

                member = memElements.Item(i);
                diskSpace.Add(member.Name, member.FirstChild.Value.ToString());
            }

            // Database
            memElements = Doc.GetElementsByTagName("Database");
            if (memElements.Count > 0)
            {
                opElement = memElements.Item(0);
                memElements = opElement.ChildNodes;
		if (database == null) {
		  database = new NameValueCollection();
		}
            }

            for (int i = 0; i < memElements.Count; i++)
            {
                XmlNode member;

                member = memElements.Item(i);
                database.Add(member.Name, member.FirstChild.Value.ToString());
            }

            // Processor
            memElements = Doc.GetElementsByTagName("Processor");
            if (memElements.Count > 0)
            {
                opElement = memElements.Item(0);
                memElements = opElement.ChildNodes;
		if (processor == null) {
		  processor = new NameValueCollection();
		}
            }

            for (int i = 0; i < memElements.Count; i++)
            {
                XmlNode member;

                member = memElements.Item(i);
                processor.Add(member.Name, member.FirstChild.Value.ToString());
            }

        }

        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CAMonitoringMessage;
            }
        }
    }

}
