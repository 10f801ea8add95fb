/*
 * Defines the delegate signatures, enums and XML-backed message classes for CAControlComms
 * traffic. Each message class has two constructors. One takes field values, calls
 * InitializeMessage, and appends a type-named element to the first child of Doc. The other wraps a
 * received XmlDocument and reads the same child elements back into fields. The enum names are the
 * text put on the wire, so renaming a member changes the XML that is written and accepted.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    #region Delegates
    //Client Side
    public delegate CAMessage CAHostMessageReceived(CAMessage msg);
    public delegate bool CAHostLost();
    public delegate CAMessage CAHostConnected();
    //End Client Side

    //Server Side
    public delegate CAMessage CAClientConnectionMessageReceived(CAClientConnection client, CAMessage msg);
    public delegate void CAConnectedClientLost(CAClientConnection client);
    public delegate void CAClientConnected(CAClientConnection Client);
    public delegate CAMessage CAClientMessageReceived(CAClientConnection client, CAMessage msg);
    //End Server Side
    #endregion

    #region Exposed ENUMS
    public enum LearnDataType
    {
        DENSITY = 0,
        ACF = 1,
        IMAGE = 2,
        MAG = 3
    }

    public enum ControlStatus
    {
        Control = 0,
        Status = 1
    }

    public enum EWNotification
    {
        None = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>
    /// Members are written with ToString() and read with Enum.Parse, so the wire carries the member
    /// name, for example "Perform", and not the number.
    /// </summary>
    public enum OperationMode
    {
        SetParameter = 0,
        GetParameter = 1,
        Response = 2,
        Broadcast = 3,
        Perform = 4,
        // Names other senders put on the wire; each is a mode of its own.
        Client = 5,
        Synchronous = 6,
        Deposit = 7,
        REQUEST = 8,
        QUERY = 9,
        NOTIFY = 10,
        LEARN = 11,
        READY = 12,
        READY_TO_PROCESS = 13
    }

    public enum LoggingVerbosity
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5
    }

    public enum ResponseMode
    {
        None = 0,
        Return = 1,
        Broadcast = 2
    }

    public enum StatusNotification
    {
        None = 0,
        OnRequest = 1,
        All = 2
    }

    public enum ParameterType
    {
        Logging = 0,
        Database = 1,
        Impersonation = 2,
        Paths = 3
    }


    /// <summary>
    /// Each message class names its root element with Type.ToString(), so these member names are
    /// the element names in the XML.
    /// </summary>
    public enum CAMessageType
    {
        CASessionMessage = 0,
        CALoggingMessage = 1,
        CAErrorMessage = 2,
        CAControlStatusMessage = 3,
        CAImpersonationMessage = 4,
        CAParameterMessage = 5,
        CALicenseMessage = 6,
        CADocStorageMessage = 7,
        CADatabaseMessage = 8,
        CAPathsMessage = 9,
        CABackgroudStatusMessage = 10,
        CAInserterStatusMessage = 11,
        CAReceiverStatusMessage = 12,
        CAReceiverEnhancedStatusMessage = 13,
        CAMonitorStatusMessage = 14,
        CAMonitoringMessage = 15,
        CALogConfigMessage = 16,
        CACollectionReadyMessage = 17,
        CACollectionFinishedMessage = 18,
        CAStartLearnModeMessage = 19,
        CAStopLearnModeMessage = 20,
        CACollectionDataMessage = 21,
        CACollectionStartMessage = 22,
        CACollectionDeleteMessage = 23,
        CACollectionDensityMessage = 24,
        CACollectionACFMessage = 25,
        CAConnectedMachineMessage = 26,
        CACollectionProcessMessage = 27,
        DevList = 28,
        ListAllDev = 29,
        ConnectDev = 30,
        DevConnected = 31,
        CADocumentMessage = 32,
        CAiFXCommandMessage = 33,
        DisconnectDev = 34,
        ListAvailDev = 35,
        AvailDevList = 36, 
        StartCounting = 37,
        StopCounting = 38,
        MachineStatus = 39,
        GetMachineStatus = 40, 
        SetDevCfg = 41,
        GetDevCfg = 42,
        DevCfg = 43,
        CountValues = 44,
        Ack = 45,
        Nak = 46,
        ValDoc = 47,
        StartBatch = 48,
        EndBatch = 49,
        StartSub = 50,
        EndSub = 51,
        CountingStopped = 52,
        CountingStarted = 53,
        GetCounts = 54,
        ClientInit = 55,
        Document = 56,
        RawDocument = 57,
        ReceiverInit = 58,
        DevDisconnected = 59,
        Error = 60, 
        ErrorCleared = 61,
        PocketCancelled = 62,
        PauseProcessing = 63,
        ResumeProcessing = 64,
        SetDevCfgEx = 65,
        GetDevCfgEx = 66,
        DevCfgEx = 67,
        SetDoubleDetect = 68,
        StartCountingN = 69,
        ReadyToFeedStatus = 70,
        ReadyToFeed = 71
    }
    #endregion


    #region Message Encapsulation Classes
    /// <summary>
    /// Message naming a batch and a sub-batch, stamped with responseType="AckNak".
    /// </summary>
    public class StartSub : CAMessage
    {
        private OperationMode opmode;
        
        private string batchNumber;
        private string subBatchNumber;
        
        public override CAMessageType Type { get { return CAMessageType.StartSub; } }
        public OperationMode Operation { get { return opmode; } }
        public string SubBatchNumber {get{return subBatchNumber;}}
        public string BatchNumber
        {
            get { return batchNumber; }
        }

        /// <summary>
        /// Builds the XML in a fixed order: Operation, BatchNumber, SubBatchNumber. For (Perform,
        /// "B1", "S1") it appends &lt;StartSub
        /// responseType="AckNak"&gt;&lt;Operation&gt;Perform&lt;/Operation&gt;&lt;BatchNumber&gt;B1&lt;/BatchNumber&gt;&lt;SubBatchNumber&gt;S1&lt;/SubBatchNumber&gt;&lt;/StartSub&gt;.
        /// </summary>
        public StartSub(OperationMode mode, string batchNum, string subBatchNum)
        {
            opmode = mode;
            batchNumber = batchNum;
            subBatchNumber = subBatchNum;
            

            // Must run before any CreateElement call, because the element is appended to
            // Doc.FirstChild, which must already exist.
            InitializeMessage();
            XmlElement TypeE = Doc.CreateElement(Type.ToString());
            TypeE.SetAttribute("responseType", "AckNak");

            XmlElement OpE = Doc.CreateElement("Operation");
            OpE.InnerText = opmode.ToString();
            TypeE.AppendChild(OpE);

            OpE = Doc.CreateElement("BatchNumber");
            OpE.InnerText = batchNumber;
            TypeE.AppendChild(OpE);

            OpE = Doc.CreateElement("SubBatchNumber");
            OpE.InnerText = subBatchNumber;
            TypeE.AppendChild(OpE);
            Doc.FirstChild.AppendChild(TypeE);
        }

        
        /// <summary>
        /// Takes the received document as-is. GetElementsByTagName searches the whole tree, so the
        /// first matching element anywhere in it is used.
        /// </summary>
        public StartSub(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode OpN = Doc.GetElementsByTagName("Operation").Item(0);
            // Operation is required. If the element is missing or empty, a null is dereferenced
            // and the constructor throws. Text that names no member makes Enum.Parse throw, and
            // the match is case-sensitive.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OpN.FirstChild.Value.ToString());

            XmlNodeList OpL = Doc.GetElementsByTagName("BatchNumber");

            // Both number elements are optional. When one is absent, its field stays null and no
            // error is raised.
            if (OpL.Count > 0)
            {
                batchNumber = OpL.Item(0).InnerText;
            }

            OpL = Doc.GetElementsByTagName("SubBatchNumber");

            if (OpL.Count > 0)
            {
                subBatchNumber = OpL.Item(0).InnerText;
            }
        }
        
       
    }


    /// <summary>
    /// Reports two status values as raw strings, with no parsing into bool or number.
    /// </summary>
    public class ReadyToFeedStatus : CAMessage
    {
        private OperationMode opmode;
        private string inError;
        private string documentsPresent;

        public override CAMessageType Type { get { return CAMessageType.ReadyToFeedStatus; } }
        public OperationMode Operation { get { return opmode; } }
        public string InError { get { return inError; } }
        public string DocumentsPresent{get{return documentsPresent;}}

        /// <summary>
        /// The parameters come in the order documentsPresent, inError, but the elements are written
        /// InError first. Callers must pass the values by position in the parameter order.
        /// </summary>
        public ReadyToFeedStatus(OperationMode op,string documentsPresent, string inError)
        {
            opmode = op;
            this.inError = inError;
            this.documentsPresent = documentsPresent;

            InitializeMessage();
            XmlElement TypeE = Doc.CreateElement(Type.ToString());
            // Uses the same AckNak marker as the other messages in this file.
            TypeE.SetAttribute("responseType", "AckNak");

            XmlElement OpE = Doc.CreateElement("Operation");
            OpE.InnerText = opmode.ToString();
            TypeE.AppendChild(OpE);

            OpE = Doc.CreateElement("InError");
            OpE.InnerText = inError;
            TypeE.AppendChild(OpE);

            OpE = Doc.CreateElement("DocumentsPresent");
            OpE.InnerText = documentsPresent;
            TypeE.AppendChild(OpE);

            Doc.FirstChild.AppendChild(TypeE);
        }


        /// <summary>
        /// Reads the elements by name, so it does not depend on the order in which they were
        /// written.
        /// </summary>
        public ReadyToFeedStatus(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode OpN = Doc.GetElementsByTagName("Operation").Item(0);
            // Same required-Operation rule as StartSub: a missing or empty element, or text that
            // names no member, throws.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OpN.FirstChild.Value.ToString());
        
            XmlNodeList OpL = Doc.GetElementsByTagName("InError");

            // Each status element is optional. A missing one leaves its property null, which is
            // different from an empty string.
            if(OpL.Count>0)
            {
                inError = OpL.Item(0).InnerText;
            }

            OpL = Doc.GetElementsByTagName("DocumentsPresent");

            if(OpL.Count>0)
            {
                documentsPresent = OpL.Item(0).InnerText;
            }

        }

    }

    /// <summary>
    /// Carries only an Operation value, so the element name itself is the signal.
    /// </summary>
    public class ReadyToFeed : CAMessage
    {
        private OperationMode opmode;

        
        public override CAMessageType Type { get { return CAMessageType.ReadyToFeed; } }
        public OperationMode Operation { get { return opmode; } }

        /// <summary>
        /// The result is just &lt;ReadyToFeed
        /// responseType="AckNak"&gt;&lt;Operation&gt;…&lt;/Operation&gt;&lt;/ReadyToFeed&gt; under
        /// Doc's first child.
        /// </summary>
        public ReadyToFeed(OperationMode op)
        {
            opmode = op;
        

            InitializeMessage();
            XmlElement TypeE = Doc.CreateElement(Type.ToString());
            TypeE.SetAttribute("responseType", "AckNak");

            XmlElement OpE = Doc.CreateElement("Operation");
            OpE.InnerText = opmode.ToString();
            TypeE.AppendChild(OpE);

            Doc.FirstChild.AppendChild(TypeE);
        }


        /// <summary>
        /// Only Operation is read; any other content in DocIn stays in Doc and is not checked.
        /// </summary>
        public ReadyToFeed(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode OpN = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OpN.FirstChild.Value.ToString());
        
        

        }  
    }


    #endregion
}
