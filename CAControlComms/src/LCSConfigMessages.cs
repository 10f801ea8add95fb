using System;
using System.Xml;

namespace CAControlComms
{
    public class DevCfg : CAMessage
    {
        public override CAMessageType Type
        {
            get { return CAMessageType.DevCfg; }
        }

        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }

        private string version;
        public string Version
        {
            get { return version; }
        }

        private string depth;
        public string Depth
        {
            get { return depth; }
        }

        private string facing;
        public string Facing
        {
            get { return facing; }
        }

        private string dpi;
        public string Dpi
        {
            get { return dpi; }
        }

        private string currency;
        public string Currency
        {
            get { return currency; }
        }

        private string depProcMode;
        public string DepProcMode
        {
            get { return depProcMode; }
        }

        private string mode;
        public string Mode
        {
            get { return mode; }
        }

        private string autoStart;
        public string AutoStart
        {
            get { return autoStart; }
        }

        private string speed;
        public string Speed
        {
            get { return speed; }
        }	

        public DevCfg(OperationMode op, string version, string speed, string autoStart, string mode,
            string depProcMode, string currency, string dpi, string facing, string depth)
        {
            this.opmode = op;
            this.speed = speed;
            this.autoStart = autoStart;
            this.mode = mode;
            this.depProcMode = depProcMode;
            this.currency = currency;
            this.dpi = dpi;
            this.facing = facing;
            this.depth = depth;
            this.version = version;

            InitializeMessage();

            //Create device config Element
            XmlElement MsgElement = Doc.CreateElement(this.Type.ToString());
            MsgElement.SetAttribute("responseType", "AckNak");

            //Create operation node
            XmlElement element = Doc.CreateElement("Operation");
            element.InnerText = opmode.ToString();	
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("Version");
            element.InnerText = version;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("Speed");
            element.InnerText = speed;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("AutoStart");
            element.InnerText = autoStart;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("Mode");
            element.InnerText = mode;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("DepProcMode");
            element.InnerText = depProcMode;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("Currency");
            element.InnerText = currency;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("DPI");
            element.InnerText = dpi;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("Facing");
            element.InnerText = facing;
            MsgElement.AppendChild(element);

            element = Doc.CreateElement("Depth");
            element.InnerText = depth;
            MsgElement.AppendChild(element);
               
            Doc.FirstChild.AppendChild(MsgElement);
        }
        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a LCSMessage.
        /// </summary>
        /// <param name="DocIn">XmlDocument that you want to encapsulate as being an message of
        /// type DevCfg</param>
        public DevCfg(XmlDocument DocIn)
        {
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());

            XmlNodeList ListNode = Doc.GetElementsByTagName("Speed");
            if (ListNode.Count > 0)
            {
                //We have a speed, so set it.
                speed = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("Version");
            if (ListNode.Count > 0)
            {
                //We have a version, so set it.
                version = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("AutoStart");
            if (ListNode.Count > 0)
            {
                //We have an auto start setting, so set it.
                autoStart = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("Mode");
            if (ListNode.Count > 0)
            {
                //We have a mode, so set it.
                mode = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("DepProcMode");
            if (ListNode.Count > 0)
            {
                //We have a deposit processing mode, so set it.
                depProcMode = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("Currency");
            if (ListNode.Count > 0)
            {
                //We have a currency, so set it.
                currency = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("DPI");
            if (ListNode.Count > 0)
            {
                //We have a DPI, so set it.
                dpi = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("Facing");
            if (ListNode.Count > 0)
            {
                //We have a facing, so set it.
                facing = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("Depth");
            if (ListNode.Count > 0)
            {
                //We have a depth, so set it.
                depth = ListNode.Item(0).InnerText;
            }
        }
    }

    public class StartBatch : CAMessage
    {
        public override CAMessageType Type
        {
            get { return CAMessageType.StartBatch; }
        }

        private OperationMode opmode;
        /// <summary>
        /// Reads the operation mode.
        /// </summary>
        public OperationMode Operation
        {
            get { return opmode; }
        }

        /// <summary>
        /// Batch Number associated with the batch that was started.
        /// </summary>
        private string batchNumber;

        /// <summary>
        /// Reads the batch number.
        /// </summary>
        public string BatchNumber
        {
            get { return batchNumber; }
        }	

        /// <summary>
        /// Constructor for start batch message.
        /// </summary>
        /// <param name="mode">OperationMode enumeration.</param>
        /// <param name="batchNum">Batch number of the started batch.</param>
        public StartBatch(OperationMode mode, string batchNum)
        {
            this.opmode = mode;
            this.batchNumber = batchNum;

            InitializeMessage();

            //Create start batch Element
            XmlElement MsgElement = Doc.CreateElement(this.Type.ToString());
            MsgElement.SetAttribute("responseType", "AckNak");

            //Create operation node
            XmlElement element = Doc.CreateElement("Operation");
            element.InnerText = opmode.ToString();
            MsgElement.AppendChild(element);

            //Create batch node
            element = Doc.CreateElement("BatchNumber");
            element.InnerText = batchNumber;
            MsgElement.AppendChild(element);
               
            Doc.FirstChild.AppendChild(MsgElement);
        }
        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a LCSMessage.
        /// </summary>
        /// <param name="DocIn">XmlDocument that you want to encapsulate as being an message of
        /// type StartBatch</param>
        public StartBatch(XmlDocument DocIn)
        {
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());

            //Get the node containting the batch number
            XmlNodeList ListNode = Doc.GetElementsByTagName("BatchNumber");
            if (ListNode.Count > 0)
            {
                batchNumber = ListNode.Item(0).InnerText;
            }
        }
    }	

    public class DisconnectDev : CAMessage
    {
        private OperationMode opmode;
        /// <summary>
        /// Retrieves the operation mode.
        /// </summary>
        public OperationMode Operation
        {
            get { return opmode; }
        }

        private string device;
        /// <summary>
        /// Retrieves the name of the device.
        /// </summary>
        public string Device
        {
            get { return device; }
        }	

        public DisconnectDev(OperationMode op, string device)
        {
            this.opmode = op;
            this.device = device;

            InitializeMessage();

            //Create disconnect device Element
            XmlElement MsgElement = Doc.CreateElement(this.Type.ToString());

            XmlElement element = Doc.CreateElement("Operation");
            XmlText text = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            MsgElement.SetAttribute("responseType", "AckNak");
            element.AppendChild(text);

            //Now append to client element
            MsgElement.AppendChild(element);

            //Setting the attribute here because it is required for a DisconnectDev request
            ((XmlElement)Doc.FirstChild).SetAttribute("devId", this.device);

            //Append to the xmldoc
            Doc.FirstChild.AppendChild(MsgElement);
        }
        public DisconnectDev(OperationMode op)
        {
            this.opmode = op;
            InitializeMessage();

            //Create disconnect device Element
            XmlElement MsgElement = Doc.CreateElement(this.Type.ToString());
            MsgElement.SetAttribute("responseType", "AckNak");

            XmlElement element = Doc.CreateElement("Operation");
            XmlText text = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            element.AppendChild(text);

            //Now append to client element
            MsgElement.AppendChild(element);

            //Setting the attribute here because it is required for a DisconnectDev request
            ((XmlElement)Doc.FirstChild).SetAttribute("devId", this.device);

            //Append to the xmldoc
            Doc.FirstChild.AppendChild(MsgElement);
        }
        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a LCSMessage.
        /// </summary>
        /// <param name="DocIn">Endpoint XmlDocument to set</param>
        public DisconnectDev(XmlDocument DocIn)
        {
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());
            device = ((XmlElement)Doc.FirstChild).GetAttribute("devId");
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.DisconnectDev; }
        }
    }

    public class Nak : CAMessage
    {
        public override CAMessageType Type
        {
            get { return CAMessageType.Nak; }
        }

        private OperationMode opmode = OperationMode.Response;
        /// <summary>
        /// Retrieves the operation mode.
        /// </summary>
        public OperationMode Operation
        {
            get { return opmode; }
        }

        private string reason;
        /// <summary>
        /// Retrieves the reason for the Nak.
        /// </summary>
        public string Reason
        {
            get { return reason; }
        }	

        private string code;
        /// <summary>
        /// Retrieves the code for the Nak.
        /// </summary>
        public string Code
        {
            get { return code; }
        }

        /// <summary>
        /// Constructor for Nak message.
        /// </summary>
        /// <param name="code">code for the Nak.</param>
        /// <param name="reason">reason for the Nak.</param>
        public Nak(int code, string reason)
        {
            this.code = code.ToString();
            this.reason = reason;

            InitializeMessage();

            //Create Nak Element
            XmlElement MsgElement = Doc.CreateElement(this.Type.ToString());
            MsgElement.SetAttribute("responseType", "None");

            //Create operation node
            XmlElement element = Doc.CreateElement("Operation");
            element.InnerText = opmode.ToString();
            MsgElement.AppendChild(element);

            //Create code node
            element = Doc.CreateElement("Code");
            element.InnerText = code.ToString();	
            MsgElement.AppendChild(element);

            //Create reason node
            element = Doc.CreateElement("Reason");
            element.InnerText = reason;
            MsgElement.AppendChild(element);
               
            Doc.FirstChild.AppendChild(MsgElement);
        }
        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a LCSMessage.
        /// </summary>
        /// <param name="DocIn">XmlDocument that you want to encapsulate as being an message of
        /// type Nak</param>
        public Nak(XmlDocument DocIn)
        {
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());

            XmlNodeList ListNode = Doc.GetElementsByTagName("Code");
            if (ListNode.Count > 0)
            {
                code = ListNode.Item(0).InnerText;
            }
            ListNode = Doc.GetElementsByTagName("Reason");
            if (ListNode.Count > 0)
            {
                reason = ListNode.Item(0).InnerText;
            }
        }
    }	

    public class DevDisconnected : CAMessage
    {
        private OperationMode opmode;
        /// <summary>
        /// Retrieves the operation mode.
        /// </summary>
        public OperationMode Operation
        {
            get { return opmode; }
        }

        private string device;
        /// <summary>
        /// Retrieves the name of the device.
        /// </summary>
        public string Device
        {
            get { return device; }
        }	

        public DevDisconnected(OperationMode op, string device)
        {
            this.opmode = op;
            this.device = device;

            InitializeMessage();

            //Create device disconnected Element
            XmlElement MsgElement = Doc.CreateElement(this.Type.ToString());

            XmlElement element = Doc.CreateElement("Operation");
            XmlText text = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            MsgElement.SetAttribute("responseType", "AckNak");
            element.AppendChild(text);

            //Now append to client element
            MsgElement.AppendChild(element);

            //Setting the attribute here because it is required for a DisconnectDev request
            ((XmlElement)Doc.FirstChild).SetAttribute("devId", this.device);

            //Append to the xmldoc
            Doc.FirstChild.AppendChild(MsgElement);
        }
        /// <summary>
        /// Constructor invoked by the Host, used to convert XML into a LCSMessage.
        /// </summary>
        /// <param name="DocIn">Endpoint XmlDocument to set</param>
        public DevDisconnected(XmlDocument DocIn)
        {
            Doc = DocIn;

            //Pick up Operation
            XmlNode Tmp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), Tmp.FirstChild.Value.ToString());
            device = ((XmlElement)Doc.FirstChild).GetAttribute("devId");
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.DevDisconnected; }
        }
    }
}
