/*
 * Reports status as XML: an operation, a status text, a device count, batch and subbatch sizes, a
 * connection limit, a demo flag and a demo duration. Four sending constructors cover growing
 * subsets of these: operation only; then status; then the three counts; then the connection and
 * demo fields. Each one calls InitializeMessage and writes exactly the elements for the fields it
 * sets. The XmlDocument constructor reads every element it finds and requires only Operation, so a
 * message from a shorter constructor parses with the missing fields at 0, false or null.
 */
using System;
using System.Xml;

namespace CAControlComms
{

    public class CAReceiverStatusMessage : CAMessage
    {
        private OperationMode opmode;
        private int devicecount;
        private int batch;
        private int subbatch;
        private int connections;
        private bool demMode;
        private int demo;
        private String serviceStatus;

        public OperationMode Operation
        {
            get
            {
                return opmode;
            }
        }

        public int DeviceCount
        {
            get
            {
                return devicecount;
            }
        }

        public int DevicesInBatch
        {
            get
            {
                return batch;
            }
        }

        public int DevicesInSubbatch
        {
            get
            {
                return subbatch;
            }
        }

        public int ConnectionLimit
        {
            get
            {
                return connections;
            }
        }

        public bool DemoMode
        {
            get
            {
                return demMode;
            }
        }

        public int DemoDuration
        {
            get
            {
                return demo;
            }
        }

        public String ServiceStatus
        {
            get
            {
                // Turns a null status into an empty string and stores it, so this getter never
                // returns null.
                if (serviceStatus == null)
                {
                    serviceStatus = "";
                }

                return serviceStatus;
            }
        }

        /// <summary>
        /// Leaves the connection limit, demo flag and demo duration at 0, false and 0, and writes
        /// no elements for them.
        /// </summary>
        public CAReceiverStatusMessage(OperationMode op, String status, int numberOfDevices, int numberInBatch, int numberInSubbatch)
        {
            opmode = op;
            serviceStatus = status;
            devicecount = numberOfDevices;
            batch = numberInBatch;
            subbatch = numberInSubbatch;

            // Fields are set before this call, but the XML is built only after it, because every
            // node comes from Doc.
            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CAReceiverStatusMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Service Status
            operationElement = Doc.CreateElement("ServiceStatus");
            // A null status still produces an empty ServiceStatus element. That element parses
            // back to a null field, which the getter then presents as "".
            if (serviceStatus != null)
            {
                operationText = Doc.CreateTextNode(serviceStatus);
                operationElement.AppendChild(operationText);
            }
            messageElement.AppendChild(operationElement);

            // Device Count
            operationElement = Doc.CreateElement("DeviceCount");
            // Counts are written with int.ToString and read with Convert.ToInt32, so 12 goes out
            // as "12" and comes back as 12.
            operationText = Doc.CreateTextNode(devicecount.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Number in batch
            operationElement = Doc.CreateElement("DevicesInBatch");
            operationText = Doc.CreateTextNode(batch.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Number in subbatch
            operationElement = Doc.CreateElement("DevicesInSubbatch");
            operationText = Doc.CreateTextNode(subbatch.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);
        }

        /// <summary>
        /// Writes the same five elements as the three-count constructor, then adds ConnectionLimit,
        /// DemoMode and DemoDuration.
        /// </summary>
        public CAReceiverStatusMessage(OperationMode op, String status, int numberOfDevices, int numberInBatch, int numberInSubbatch, int licensedConnections, bool demoMode, int demoDuration)
        {
            opmode = op;
            serviceStatus = status;
            devicecount = numberOfDevices;
            batch = numberInBatch;
            subbatch = numberInSubbatch;
            connections = licensedConnections;
            demMode = demoMode;
            demo = demoDuration;

            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CAReceiverStatusMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Service Status
            operationElement = Doc.CreateElement("ServiceStatus");
            if (serviceStatus != null)
            {
                operationText = Doc.CreateTextNode(serviceStatus);
                operationElement.AppendChild(operationText);
            }
            messageElement.AppendChild(operationElement);

            // Device Count
            operationElement = Doc.CreateElement("DeviceCount");
            operationText = Doc.CreateTextNode(devicecount.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            //Number in batch
            operationElement = Doc.CreateElement("DevicesInBatch");
            operationText = Doc.CreateTextNode(batch.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            //Number in subbatch
            operationElement = Doc.CreateElement("DevicesInSubbatch");
            operationText = Doc.CreateTextNode(subbatch.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Connection Limit
            operationElement = Doc.CreateElement("ConnectionLimit");
            operationText = Doc.CreateTextNode(connections.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Demo Mode
            operationElement = Doc.CreateElement("DemoMode");
            // bool.ToString writes "True" or "False", which Convert.ToBoolean accepts on the
            // reading side regardless of case.
            operationText = Doc.CreateTextNode(demMode.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Demo Duration
            operationElement = Doc.CreateElement("DemoDuration");
            operationText = Doc.CreateTextNode(demo.ToString());
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);


            // Appends under the container that InitializeMessage placed first in Doc.
            Doc.FirstChild.AppendChild(messageElement);
        }

        /// <summary>
        /// Status-only form: the three counts stay 0, and no count elements are written.
        /// </summary>
        public CAReceiverStatusMessage(OperationMode op, String status)
        {
            opmode = op;
            serviceStatus = status;

            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CAReceiverStatusMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            // Service Status
            operationElement = Doc.CreateElement("ServiceStatus");
            if (serviceStatus != null)
            {
                operationText = Doc.CreateTextNode(serviceStatus);
                operationElement.AppendChild(operationText);
            }
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);
        }

        /// <summary>
        /// Operation-only form: a reader of this message gets an empty ServiceStatus through the
        /// getter and zero counts.
        /// </summary>
        public CAReceiverStatusMessage(OperationMode op)
        {
            opmode = op;

            InitializeMessage();

            // Create the message
            XmlElement messageElement = Doc.CreateElement("CAReceiverStatusMessage");

            // Operation
            XmlElement operationElement = Doc.CreateElement("Operation");
            XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            operationElement.AppendChild(operationText);
            messageElement.AppendChild(operationElement);

            Doc.FirstChild.AppendChild(messageElement);
        }

        /// <summary>
        /// Each lookup searches the whole document on its own, so the order of elements in DocIn
        /// does not matter to the result.
        /// </summary>
        public CAReceiverStatusMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            // Operation
            XmlNode opElement = Doc.GetElementsByTagName("Operation").Item(0);
            // The only required element. Without it the lookup yields no node and construction
            // fails, while every later element is optional.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opElement.FirstChild.Value.ToString());

            // Service Status
            XmlNodeList opElements = Doc.GetElementsByTagName("ServiceStatus");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    // Left null when the element is empty, which the getter then presents as "".
                    serviceStatus = opElement.FirstChild.Value.ToString();
                }
            }
         
            // Number of Devices
            opElements = Doc.GetElementsByTagName("DeviceCount");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    // Convert.ToInt32 throws FormatException on text such as "ten" and
                    // OverflowException beyond the int range, which aborts the whole parse. The
                    // same applies to the later numeric fields.
                    devicecount = System.Convert.ToInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // batch
            opElements = Doc.GetElementsByTagName("DevicesInBatch");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    batch = System.Convert.ToInt32(opElement.FirstChild.Value.ToString());
                }
            }
            // subbatch
            opElements = Doc.GetElementsByTagName("DevicesInSubbatch");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    subbatch = System.Convert.ToInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // Connection Limit
            opElements = Doc.GetElementsByTagName("ConnectionLimit");
            // Present only in messages from the eight-argument constructor. Otherwise connections
            // keeps its default of 0.
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    connections = System.Convert.ToInt32(opElement.FirstChild.Value.ToString());
                }
            }

            // Demo Mode
            opElements = Doc.GetElementsByTagName("DemoMode");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    // Text other than a spelling of true or false throws FormatException.
                    demMode = System.Convert.ToBoolean(opElement.FirstChild.Value.ToString());
                }
            }

            // Demo Duration
            opElements = Doc.GetElementsByTagName("DemoDuration");
            if (opElements.Count > 0)
            {
                opElement = opElements.Item(0);

                if (opElement.HasChildNodes)
                {
                    // An element that is present but empty leaves demo at 0, the same as an absent
                    // one.
                    demo = System.Convert.ToInt32(opElement.FirstChild.Value.ToString());
                }
            }
        }


        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CAReceiverStatusMessage;
            }
        }
    }
}
