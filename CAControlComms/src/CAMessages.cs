/*
 * Builds and reads the XML messages for device configuration, inserter status, document storage
 * paths, count values, collection completion, device listing and machine status, each as a
 * CAMessage subclass. Every class pairs a building constructor, which stores its arguments, calls
 * InitializeMessage, builds one message element and appends it under Doc.FirstChild, with a
 * parsing constructor that adopts a received XmlDocument as Doc and reads the values back by tag
 * name or XPath. Each parsing constructor requires an Operation element whose text names an
 * OperationMode member, while every other element is optional and leaves its field at its default
 * when absent. Values travel mostly as raw strings; only Operation and the integer counts and
 * Response are converted. Several builders name their element from Type.ToString(), so
 * CAMessageType member names and the element names that readers search for must stay in step.
 */
using System;
using System.Xml;
using System.Collections.Generic;

//******GENCONTROLLER CLASSES*******

namespace CAControlComms
{
    /// <summary>
    /// SetDevCfgEx
    /// SetDevCfgEx is sent to CAMachine at startup to set up the device
    /// operation and configure the scanning modules to read different
    /// media types.
    /// </summary>

    public class SetDevCfgEx : CAMessage
    {
        /// <summary>
        /// Besides identifying the message kind, this value's ToString() text becomes the element
        /// name in the building constructor, and the parsing constructor's XPath queries expect
        /// that element to be called SetDevCfgEx.
        /// </summary>
        public override CAMessageType Type
        {
            get { return CAMessageType.SetDevCfgEx; }
        }

        /// <summary>
        /// Every setting here is kept as the raw string that went into or came out of the XML;
        /// nothing is checked or converted, and any element missing from a parsed document leaves
        /// its field null.
        /// </summary>
        private OperationMode opmode;
        private string speed;
        private string autoStart;
        private string mode;
        private string currency;
        // Currency specific settings
        private string currencydpi;
        private string currencyfacing;
        private string currencydepth;
        private string currencyenabled;
        private string currencysize;
        // Check specific settings
        private string checkdpi;
        private string checkfacing;
        private string checkdepth;
        private string checkenabled;
        private string checksize;
        // Ticket specific settings
        private string ticketdpi;
        private string ticketfacing;
        private string ticketdepth;
        private string ticketenabled;
        private string ticketsize;
        // Generic specific settings
        private string genericdpi;
        private string genericfacing;
        private string genericdepth;
        private string genericenabled;
        private string genericsize;
        // Slip specific settings
        private string slipenabled;

        /// <summary>
        /// The OperationMode members.
        /// </summary>
        public OperationMode Operation
        {
            get { return this.opmode; }
        }

        /// <summary>
        /// Currency currently can take one of three values only:
        ///  Both, A, or B.
        /// </summary>
        public string Currency
        {
            get { return this.currency; }
        }

        /// <summary>
        /// Mode currently can take one of two values only:
        /// Normal or Virtual.  
        /// </summary>
        public string Mode
        {
            get { return this.mode; }
        }

        /// <summary>
        /// AutoStart currently can take one of two values only:
        /// True or False.
        /// </summary>
        public string AutoStart
        {
            get { return this.autoStart; }
        }

        /// <summary>
        /// Speed currently can take one of two values only:
        /// DPI200 or DPI300.
        /// </summary>
        public string Speed
        {
            get { return this.speed; }
        }

        /// <summary>
        /// The Currency, Check, Ticket and Generic groups each expose five values that map to
        /// Enabled, DPI, Facing, Depth and Size inside the matching CurrencySettings,
        /// CheckSettings, TicketSettings or GenericSettings element; Slip carries only Enabled.
        /// </summary>
        public string CurrencyDepth
        {
            get { return this.currencydepth; }
        }

        public string CurrencyFacing
        {
            get { return this.currencyfacing; }
        }

        public string CurrencySize
        {
            get { return this.currencysize; }
        }

        public string CurrencyDpi
        {
            get { return this.currencydpi; }
        }

        public string CurrencyEnabled
        {
            get { return this.currencyenabled; }
        }

        public string CheckDepth
        {
            get { return this.checkdepth; }
        }

        public string CheckFacing
        {
            get { return this.checkfacing; }
        }

        public string CheckSize
        {
            get { return this.checksize; }
        }

        public string CheckDpi
        {
            get { return this.checkdpi; }
        }

        public string CheckEnabled
        {
            get { return this.checkenabled; }
        }

        public string TicketDepth
        {
            get { return this.ticketdepth; }
        }

        public string TicketFacing
        {
            get { return this.ticketfacing; }
        }

        public string TicketSize
        {
            get { return this.ticketsize; }
        }

        public string TicketDpi
        {
            get { return this.ticketdpi; }
        }

        public string TicketEnabled
        {
            get { return this.ticketenabled; }
        }

        public string GenericDepth
        {
            get { return this.genericdepth; }
        }

        public string GenericFacing
        {
            get { return this.genericfacing; }
        }

        public string GenericSize
        {
            get { return this.genericsize; }
        }

        public string GenericDpi
        {
            get { return this.genericdpi; }
        }

        public string GenericEnabled
        {
            get { return this.genericenabled; }
        }

        public string SlipEnabled
        {
            get { return this.slipenabled; }
        }

        /// <summary>
        /// Each media group's parameters come in the order enable, dpi, size, facing, depth, with
        /// size before facing, while the XML is written as Enabled, DPI, Facing, Depth, Size; since
        /// all are strings, two swapped positional arguments still compile and put values under the
        /// wrong elements.
        /// </summary>
        public SetDevCfgEx(OperationMode op,
            string speed,
            string autoStart,
            string mode,
            string currency,
            string currencyEnable,
            string currencydpi,
            string currencysize,
            string currencyfacing,
            string currencydepth,
            string checkEnable,
            string checkdpi,
            string checksize,
            string checkfacing,
            string checkdepth,
            string ticketEnable,
            string ticketdpi,
            string ticketsize,
            string ticketfacing,
            string ticketdepth,
            string genericEnable,
            string genericdpi,
            string genericsize,
            string genericfacing,
            string genericdepth,
            string slipEnable)
        {

            this.opmode = op;
            this.speed = speed;
            this.autoStart = autoStart;
            this.mode = mode;
            this.currency = currency;
            this.currencydpi = currencydpi;
            this.currencyfacing = currencyfacing;
            this.currencydepth = currencydepth;
            this.currencyenabled = currencyEnable;
            this.currencysize = currencysize;
            this.checkdpi = checkdpi;
            this.checkfacing = checkfacing;
            this.checkdepth = checkdepth;
            this.checkenabled = checkEnable;
            this.checksize = checksize;
            this.ticketdpi = ticketdpi;
            this.ticketfacing = ticketfacing;
            this.ticketdepth = ticketdepth;
            this.ticketenabled = ticketEnable;
            this.ticketsize = ticketsize;
            this.genericdpi = genericdpi;
            this.genericfacing = genericfacing;
            this.genericdepth = genericdepth;
            this.genericenabled = genericEnable;
            this.genericsize = genericsize;
            this.slipenabled = slipEnable;

            // Everything below creates nodes through Doc and ends by appending to Doc.FirstChild,
            // so this call has to come before any of it.
            InitializeMessage();

            // Gives the root element the name SetDevCfgEx and the responseType attribute AckNak;
            // the children follow as Operation, Speed, AutoStart, Mode and Currency, then the five
            // settings sections in the order Currency, Check, Ticket, Generic, Slip.
            XmlElement settingsMessage = Doc.CreateElement(this.Type.ToString());
            settingsMessage.SetAttribute("responseType", "AckNak");
            XmlElement settingsTag = Doc.CreateElement("Operation");
            // OperationMode.ToString() writes the member name, which is the exact form Enum.Parse
            // in the parsing constructor reads back.
            settingsTag.InnerText = this.opmode.ToString();
            settingsMessage.AppendChild(settingsTag);
            // add speed setting
            settingsTag = Doc.CreateElement("Speed");
            settingsTag.InnerText = speed;
            settingsMessage.AppendChild(settingsTag);
            // add AutoStart setting
            settingsTag = Doc.CreateElement("AutoStart");
            settingsTag.InnerText = autoStart;
            settingsMessage.AppendChild(settingsTag);
            // add Mode setting
            settingsTag = Doc.CreateElement("Mode");
            settingsTag.InnerText = mode;
            settingsMessage.AppendChild(settingsTag);
            // add Currency setting
            settingsTag = Doc.CreateElement("Currency");
            settingsTag.InnerText = currency;
            settingsMessage.AppendChild(settingsTag);
            // add CurrencySettings
            XmlElement miscParamsTag = Doc.CreateElement("CurrencySettings");
            settingsMessage.AppendChild(miscParamsTag);
            // add enabled setting
            settingsTag = Doc.CreateElement("Enabled");
            settingsTag.InnerText = currencyenabled;
            miscParamsTag.AppendChild(settingsTag);
            // add dpi setting
            settingsTag = Doc.CreateElement("DPI");
            settingsTag.InnerText = currencydpi;
            miscParamsTag.AppendChild(settingsTag);
            // add facing setting
            settingsTag = Doc.CreateElement("Facing");
            settingsTag.InnerText = currencyfacing;
            miscParamsTag.AppendChild(settingsTag);
            // add depth setting
            settingsTag = Doc.CreateElement("Depth");
            settingsTag.InnerText = currencydepth;
            miscParamsTag.AppendChild(settingsTag);
            // add size setting
            settingsTag = Doc.CreateElement("Size");
            settingsTag.InnerText = currencysize;
            miscParamsTag.AppendChild(settingsTag);

            // add CheckSettings
            miscParamsTag = Doc.CreateElement("CheckSettings");
            settingsMessage.AppendChild(miscParamsTag);
            // add enabled setting
            settingsTag = Doc.CreateElement("Enabled");
            settingsTag.InnerText = checkenabled;
            miscParamsTag.AppendChild(settingsTag);
            // add dpi setting
            settingsTag = Doc.CreateElement("DPI");
            settingsTag.InnerText = checkdpi;
            miscParamsTag.AppendChild(settingsTag);
            // add facing setting
            settingsTag = Doc.CreateElement("Facing");
            settingsTag.InnerText = checkfacing;
            miscParamsTag.AppendChild(settingsTag);
            // add depth setting
            settingsTag = Doc.CreateElement("Depth");
            settingsTag.InnerText = checkdepth;
            miscParamsTag.AppendChild(settingsTag);
            // add size setting
            settingsTag = Doc.CreateElement("Size");
            settingsTag.InnerText = checksize;
            miscParamsTag.AppendChild(settingsTag);

            // add TicketSettings
            miscParamsTag = Doc.CreateElement("TicketSettings");
            settingsMessage.AppendChild(miscParamsTag);
            // add enabled setting
            settingsTag = Doc.CreateElement("Enabled");
            settingsTag.InnerText = ticketenabled;
            miscParamsTag.AppendChild(settingsTag);
            // add dpi setting
            settingsTag = Doc.CreateElement("DPI");
            settingsTag.InnerText = ticketdpi;
            miscParamsTag.AppendChild(settingsTag);
            // add facing setting
            settingsTag = Doc.CreateElement("Facing");
            settingsTag.InnerText = ticketfacing;
            miscParamsTag.AppendChild(settingsTag);
            // add depth setting
            settingsTag = Doc.CreateElement("Depth");
            settingsTag.InnerText = ticketdepth;
            miscParamsTag.AppendChild(settingsTag);
            // add size setting
            settingsTag = Doc.CreateElement("Size");
            settingsTag.InnerText = ticketsize;
            miscParamsTag.AppendChild(settingsTag);

            // add GenericSettings
            miscParamsTag = Doc.CreateElement("GenericSettings");
            settingsMessage.AppendChild(miscParamsTag);
            // add enabled setting
            settingsTag = Doc.CreateElement("Enabled");
            settingsTag.InnerText = genericenabled;
            miscParamsTag.AppendChild(settingsTag);
            // add dpi setting
            settingsTag = Doc.CreateElement("DPI");
            settingsTag.InnerText = genericdpi;
            miscParamsTag.AppendChild(settingsTag);
            // add facing setting
            settingsTag = Doc.CreateElement("Facing");
            settingsTag.InnerText = genericfacing;
            miscParamsTag.AppendChild(settingsTag);
            // add depth setting
            settingsTag = Doc.CreateElement("Depth");
            settingsTag.InnerText = genericdepth;
            miscParamsTag.AppendChild(settingsTag);
            // add size setting
            settingsTag = Doc.CreateElement("Size");
            settingsTag.InnerText = genericsize;
            miscParamsTag.AppendChild(settingsTag);

            // add SlipSettings
            miscParamsTag = Doc.CreateElement("SlipSettings");
            settingsMessage.AppendChild(miscParamsTag);
            // add enabled setting
            settingsTag = Doc.CreateElement("Enabled");
            settingsTag.InnerText = slipenabled;
            miscParamsTag.AppendChild(settingsTag);

            // The message is attached as one finished subtree, so Doc only gains it once all
            // sections are in place.
            Doc.FirstChild.AppendChild(settingsMessage);
        }

        /// <summary>
        /// Assigns the received document itself to Doc, so this object and the caller share one
        /// XmlDocument rather than each holding a copy.
        /// </summary>
        public SetDevCfgEx(XmlDocument DocIn)
        {
            Doc = DocIn;

            // Operation is required: GetElementsByTagName searches the whole document and Item(0)
            // yields null when nothing matches, so a missing or empty Operation element throws
            // NullReferenceException, and text that names no OperationMode member makes the
            // case-sensitive Enum.Parse throw ArgumentException.
            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
            // Top-level settings are found by tag name anywhere in the document and the first
            // match wins; names are compared whole, so Currency does not match CurrencySettings.
            // An empty element gives an empty string, while a missing one leaves the field null.
            XmlNodeList nodes = Doc.GetElementsByTagName("Speed");
            if (nodes.Count > 0)
            {
                speed = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("AutoStart");
            if (nodes.Count > 0)
            {
                autoStart = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("Mode");
            if (nodes.Count > 0)
            {
                mode = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("Currency");
            if (nodes.Count > 0)
            {
                currency = nodes.Item(0).InnerText;
            }
            //
            // CURRENCY
            //
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CurrencySettings/DPI");
            if (nodes.Count > 0)
            {
                this.currencydpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CurrencySettings/Facing");
            if (nodes.Count > 0)
            {
                this.currencyfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CurrencySettings/Depth");
            if (nodes.Count > 0)
            {
                this.currencydepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CurrencySettings/Enabled");
            if (nodes.Count > 0)
            {
                this.currencyenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CurrencySettings/Size");
            if (nodes.Count > 0)
            {
                this.currencysize = nodes.Item(0).InnerText;
            }
            //
            // CHECK
            //
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CheckSettings/DPI");
            if (nodes.Count > 0)
            {
                this.checkdpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CheckSettings/Facing");
            if (nodes.Count > 0)
            {
                this.checkfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CheckSettings/Depth");
            if (nodes.Count > 0)
            {
                this.checkdepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CheckSettings/Enabled");
            if (nodes.Count > 0)
            {
                this.checkenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/CheckSettings/Size");
            if (nodes.Count > 0)
            {
                this.checksize = nodes.Item(0).InnerText;
            }
            //
            // TICKET
            //
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/TicketSettings/DPI");
            if (nodes.Count > 0)
            {
                this.ticketdpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/TicketSettings/Facing");
            if (nodes.Count > 0)
            {
                this.ticketfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/TicketSettings/Depth");
            if (nodes.Count > 0)
            {
                this.ticketdepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/TicketSettings/Enabled");
            if (nodes.Count > 0)
            {
                this.ticketenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/TicketSettings/Size");
            if (nodes.Count > 0)
            {
                this.ticketsize = nodes.Item(0).InnerText;
            }
            //
            // GENERIC
            //
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/GenericSettings/DPI");
            if (nodes.Count > 0)
            {
                this.genericdpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/GenericSettings/Facing");
            if (nodes.Count > 0)
            {
                this.genericfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/GenericSettings/Depth");
            if (nodes.Count > 0)
            {
                this.genericdepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/GenericSettings/Enabled");
            if (nodes.Count > 0)
            {
                this.genericenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/GenericSettings/Size");
            if (nodes.Count > 0)
            {
                this.genericsize = nodes.Item(0).InnerText;
            }
            //
            // SLIP
            //
            nodes = Doc.SelectNodes("/CAMessage/SetDevCfgEx/SlipSettings/Enabled");
            if (nodes.Count > 0)
            {
                this.slipenabled = nodes.Item(0).InnerText;
            }
        }
    }

    /// <summary>
    /// CAInserterStatusMessage
    /// Used to report status between the server and client,
    /// client uses it to report status to the server, whereas 
    /// the server uses it to report its status to the client.
    /// </summary>
    public class CAInserterStatusMessage : CAMessage
    {
        /// <summary>
        /// opmode is set by every constructor; the other fields are filled only by the constructors
        /// that take them, so the one- and two-argument builders leave both counts at 0 and the
        /// one-argument builder leaves serviceStatus null.
        /// </summary>
        private OperationMode opmode;
        private string serviceStatus;
        private int devicecount;
        private int foldercount;

        /// <summary>
        /// The OperationMode members.
        /// </summary>
        public OperationMode Operation
        {
            get { return this.opmode; }
        }


        /// <summary>
        /// Service status
        /// </summary>
        public string ServiceStatus
        {
            // A null status is replaced by an empty string on first read and kept, so callers
            // never get null, but they also cannot tell an absent status from an empty one.
            get
            {
                if (serviceStatus == null)
                {
                    serviceStatus = "";
                }
                return serviceStatus;
            }
        }

        /// <summary>
        /// Device Count
        /// </summary>
        public int DeviceCount
        {
            get { return this.devicecount; }
        }

        /// <summary>
        /// Device Folder Count
        /// </summary>
        public int DeviceFolderCount
        {
            get { return this.foldercount; }
        }

        /// <summary>
        /// Writes Operation, ServiceStatus, DeviceCount and DeviceFolderCount, in that order, under
        /// a root element named CAInserterStatusMessage; the counts are written with ToString, so
        /// devices 3 and folders 12 become the texts "3" and "12".
        /// </summary>
        public CAInserterStatusMessage(OperationMode op,
                                       string status,
                                       int devices,
                                       int folders)
        {
            this.opmode = op;
            this.serviceStatus = status;
            this.devicecount = devices;
            this.foldercount = folders;

            // 
            // commonly used
            InitializeMessage();


            XmlElement insertermessageMain = Doc.CreateElement("CAInserterStatusMessage");
            XmlElement insertermessageTag = Doc.CreateElement("Operation");
            // Enum.GetName returns the member name for a defined value and null for an integer
            // cast to OperationMode that names no member.
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), opmode));
            insertermessageTag.AppendChild(innerText);
            insertermessageMain.AppendChild(insertermessageTag);

            insertermessageTag = Doc.CreateElement("ServiceStatus");
            // A null status still produces an empty ServiceStatus element; when read back it has
            // no child node, so the parsed field stays null and the getter reports an empty
            // string.
            if (serviceStatus != null)
            {
                innerText = Doc.CreateTextNode(serviceStatus);
                insertermessageTag.AppendChild(innerText);
            }
            insertermessageMain.AppendChild(insertermessageTag);

            insertermessageTag = Doc.CreateElement("DeviceCount");
            innerText = Doc.CreateTextNode(devicecount.ToString());
            insertermessageTag.AppendChild(innerText);
            insertermessageMain.AppendChild(insertermessageTag);

            insertermessageTag = Doc.CreateElement("DeviceFolderCount");
            innerText = Doc.CreateTextNode(foldercount.ToString());
            insertermessageTag.AppendChild(innerText);
            insertermessageMain.AppendChild(insertermessageTag);

            Doc.FirstChild.AppendChild(insertermessageMain);
        }

        /// <summary>
        /// Writes only Operation and ServiceStatus; with no count elements sent, a parsed copy
        /// reports 0 for both counts.
        /// </summary>
        public CAInserterStatusMessage(OperationMode op,
                                       string status)
        {
            this.opmode = op;
            this.serviceStatus = status;

            // 
            // commonly used
            InitializeMessage();

            XmlElement insertermessageMain = Doc.CreateElement("CAInserterStatusMessage");
            XmlElement insertermessageTag = Doc.CreateElement("Operation");
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), opmode));
            insertermessageTag.AppendChild(innerText);
            insertermessageMain.AppendChild(insertermessageTag);
            insertermessageTag = Doc.CreateElement("ServiceStatus");
            if (serviceStatus != null)
            {
                innerText = Doc.CreateTextNode(serviceStatus);
                insertermessageTag.AppendChild(innerText);
            }
            insertermessageMain.AppendChild(insertermessageTag);

            Doc.FirstChild.AppendChild(insertermessageMain);
        }


        /// <summary>
        /// Writes only Operation, so a parsed copy has an empty ServiceStatus and zero counts.
        /// </summary>
        public CAInserterStatusMessage(OperationMode op)
        {
            this.opmode = op;


            // 
            // commonly used
            InitializeMessage();

            XmlElement insertermessageMain = Doc.CreateElement("CAInserterStatusMessage");
            XmlElement insertermessageTag = Doc.CreateElement("Operation");
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), opmode));
            insertermessageTag.AppendChild(innerText);
            insertermessageMain.AppendChild(insertermessageTag);

            Doc.FirstChild.AppendChild(insertermessageMain);
        }

        /// <summary>
        /// Reads Operation under the same rule as the other message classes: it must exist, have
        /// text, and name an OperationMode member, or construction throws.
        /// </summary>
        public CAInserterStatusMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
            // Each optional value is taken from the first child's Value, which for a text-only
            // element is its text; an element with no children leaves the field at its default of
            // null or 0.
            XmlNodeList nodes = Doc.GetElementsByTagName("ServiceStatus");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    serviceStatus = node.FirstChild.Value.ToString();
                }
            }
            nodes = Doc.GetElementsByTagName("DeviceCount");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    // Convert.ToInt32 parses with the current culture: "12" gives 12, while "12.5"
                    // or "abc" throw FormatException and a number beyond the int range throws
                    // OverflowException.
                    devicecount = Convert.ToInt32(node.FirstChild.Value.ToString());
                }
            }
            nodes = Doc.GetElementsByTagName("DeviceFolderCount");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    foldercount = Convert.ToInt32(node.FirstChild.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Unlike some other classes here, the builders write the literal element name
        /// CAInserterStatusMessage rather than Type.ToString(), so the two names are kept equal by
        /// hand.
        /// </summary>
        public override CAMessageType Type
        {
            get { return CAMessageType.CAInserterStatusMessage; }
        }

    }

    /// <summary>
    /// CADocStorageMessage
    /// Used to commuicate the storage paths and reference paths
    /// used by the imaging software.
    /// </summary>
    public class CADocStorageMessage : CAMessage
    {
        /// <summary>
        /// Both paths are stored exactly as passed or read, with no check that they exist or are
        /// well formed.
        /// </summary>
        private string docStorage;
        private string docReference;
        private OperationMode opmode;


        /// <summary>
        /// Document storage
        /// </summary>
        public string DocStoragePath
        {
            // As with ServiceStatus, null becomes an empty string on first read and stays that
            // way, so a missing path and an empty path look the same to callers.
            get
            {
                if (docStorage == null)
                {
                    docStorage = "";
                }
                return docStorage;
            }
        }

        /// <summary>
        /// Document reference
        /// </summary>
        public string DocReferencePath
        {
            get
            {
                if (docReference == null)
                {
                    docReference = "";
                }
                return docReference;
            }
        }

        /// <summary>
        /// The OperationMode members.
        /// </summary>
        public OperationMode Operation
        {
            get { return this.opmode; }
        }


        /// <summary>
        /// Writes Operation, DocStoragePath and DocReferencePath under a root element named
        /// CADocStorageMessage; a null path still gets its element, only empty.
        /// </summary>
        public CADocStorageMessage(OperationMode op,
                                   string StoragePath,
                                   string ReferencePath)
        {
            this.opmode = op;
            this.docStorage = StoragePath;
            this.docReference = ReferencePath;

            InitializeMessage();

            XmlElement docstoragemessageMain = Doc.CreateElement("CADocStorageMessage");
            XmlElement docstoragemessageTag = Doc.CreateElement("Operation");
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), opmode));
            docstoragemessageTag.AppendChild(innerText);
            docstoragemessageMain.AppendChild(docstoragemessageTag);

            docstoragemessageTag = Doc.CreateElement("DocStoragePath");
            if (docStorage != null)
            {
                innerText = Doc.CreateTextNode(docStorage);
                docstoragemessageTag.AppendChild(innerText);
            }
            docstoragemessageMain.AppendChild(docstoragemessageTag);

            docstoragemessageTag = Doc.CreateElement("DocReferencePath");
            if (docReference != null)
            {
                innerText = Doc.CreateTextNode(docReference);
                docstoragemessageTag.AppendChild(innerText);
            }
            docstoragemessageMain.AppendChild(docstoragemessageTag);

            Doc.FirstChild.AppendChild(docstoragemessageMain);
        }


        /// <summary>
        /// Writes only Operation; a parsed copy leaves both paths null, which the getters report as
        /// empty strings.
        /// </summary>
        public CADocStorageMessage(OperationMode op)
        {
            this.opmode = op;

            InitializeMessage();

            XmlElement docstoragemessageMain = Doc.CreateElement("CADocStorageMessage");
            XmlElement docstoragemessageTag = Doc.CreateElement("Operation");
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), opmode));
            docstoragemessageTag.AppendChild(innerText);
            docstoragemessageMain.AppendChild(docstoragemessageTag);

            Doc.FirstChild.AppendChild(docstoragemessageMain);
        }


        /// <summary>
        /// Operation is required as in the other parsing constructors; the two path elements are
        /// optional and only read when they have a child node.
        /// </summary>
        public CADocStorageMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
            XmlNodeList nodes = Doc.GetElementsByTagName("DocStoragePath");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    // The path comes from the first child's Value, so for an element holding plain
                    // text this is the full path string.
                    docStorage = node.FirstChild.Value.ToString();
                }
            }
            nodes = Doc.GetElementsByTagName("DocReferencePath");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    docReference = node.FirstChild.Value.ToString();
                }
            }
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.CADocStorageMessage; }
        }
    }

    /// <summary>
    /// CountValues
    /// CountValues message is sent from CAMachine to CAControlInserter
    /// with the important counting data.
    /// </summary>
    public class CountValues : CAMessage
    {
        /// <summary>
        /// The fields and the XML use different names: batchID is written to and read from
        /// BatchTotal, and subBatchID from SubBatchTotal.
        /// </summary>
        private OperationMode opmode;
        private string batchID;
        private string subBatchID;
        private string checkCount;
        /// <summary>
        /// denominations and counts are parallel lists in which entry i of one belongs to entry i
        /// of the other; they start empty so the parsing constructor can Add to them, and the
        /// building constructor replaces both with the caller's lists.
        /// </summary>
        private List<string> denominations = new List<string>();
        private List<string> counts = new List<string>();

        public override CAMessageType Type
        {
            get { return CAMessageType.CountValues; }
        }

        public OperationMode Operation
        {
            get { return this.opmode; }
        }

        public string CheckCount
        {
            get { return this.checkCount; }
        }

        public string BatchID
        {
            get { return this.batchID; }
        }

        public string SubBatchID
        {
            get { return this.subBatchID; }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it alter this object's
        /// state and Equals results but not the XML that was already built.
        /// </summary>
        public List<string> Denominations
        {
            get { return this.denominations; }
        }

        public List<string> Counts
        {
            get { return this.counts; }
        }

        /// <summary>
        /// Builds an element named from Type with responseType AckNak, holding Operation,
        /// BatchTotal, SubBatchTotal, CheckCount and a DenominationCounts element with one Count
        /// child per denomination.
        /// </summary>
        public CountValues(OperationMode op,
            string batchID,
            string subBatchID,
            string checkCount,
            List<string> denominations,
            List<string> counts)
        {
            this.opmode = op;
            this.batchID = batchID;
            this.subBatchID = subBatchID;
            this.checkCount = checkCount;
            // Only references to the caller's lists are stored, so later changes the caller makes
            // to them show through Denominations and Counts; a null denominations list throws at
            // the loop below.
            this.denominations = denominations;
            this.counts = counts;
            InitializeMessage();

            XmlElement modeMessage = Doc.CreateElement(this.Type.ToString());
            modeMessage.SetAttribute("responseType", "AckNak");
            XmlElement modeTag = Doc.CreateElement("Operation");
            modeTag.InnerText = this.opmode.ToString();
            modeMessage.AppendChild(modeTag);
            modeTag = Doc.CreateElement("BatchTotal");
            modeTag.InnerText = batchID;
            modeMessage.AppendChild(modeTag);
            modeTag = Doc.CreateElement("SubBatchTotal");
            modeTag.InnerText = subBatchID;
            modeMessage.AppendChild(modeTag);
            modeTag = Doc.CreateElement("CheckCount");
            modeTag.InnerText = checkCount;
            modeMessage.AppendChild(modeTag);
            modeTag = Doc.CreateElement("DenominationCounts");
            // The loop is driven by denominations.Count, so counts must be at least as long or
            // counts[i] throws ArgumentOutOfRangeException, and any extra counts are dropped. With
            // denominations "1","5" and counts "10","3", this writes Count elements with denom 1
            // and text 10, then denom 5 and text 3.
            for (int i = 0; i < denominations.Count; i++)
            {
                XmlElement val = Doc.CreateElement("Count");
                val.SetAttribute("denom", denominations[i]);
                val.InnerText = counts[i];
                modeTag.AppendChild(val);
            }
            modeMessage.AppendChild(modeTag);
            Doc.FirstChild.AppendChild(modeMessage);
        }

        /// <summary>
        /// Operation is required as elsewhere; BatchTotal, SubBatchTotal and CheckCount are
        /// optional and become the element's InnerText when present.
        /// </summary>
        public CountValues(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
            XmlNodeList nodes = Doc.GetElementsByTagName("BatchTotal");
            if (nodes.Count > 0)
            {
                batchID = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("SubBatchTotal");
            if (nodes.Count > 0)
            {
                subBatchID = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("CheckCount");
            if (nodes.Count > 0)
            {
                checkCount = nodes.Item(0).InnerText;
            }
            // Only the first DenominationCounts element is used. Every child must be an element
            // carrying a denom attribute, otherwise Attributes or its indexer gives null and the
            // read throws NullReferenceException; each child adds one entry to both lists, keeping
            // them the same length and in document order.
            nodes = Doc.GetElementsByTagName("DenominationCounts");
            if (nodes.Count > 0)
            {
                XmlNodeList temp = nodes.Item(0).ChildNodes;
                foreach (XmlNode n in temp)
                {
                    denominations.Add(n.Attributes["denom"].InnerText);
                    counts.Add(n.InnerText);
                }
            }
        }

        /// <summary>
        /// Two messages are equal when both lists match entry by entry and BatchID, SubBatchID and
        /// CheckCount match as strings; Operation is not compared, and the type check also accepts
        /// a subclass of CountValues.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is CountValues))
            {
                return false;
            }
            CountValues cv = (CountValues)(obj);
            bool countsMatch = compareLists(Counts, cv.Counts);
            bool denomsMatch = compareLists(Denominations, cv.Denominations);

            return countsMatch
                && denomsMatch
                && BatchID == cv.BatchID
                && SubBatchID == cv.SubBatchID
                && CheckCount == cv.CheckCount;
        }

        /// <summary>
        /// The comparison is ordinal and order-sensitive: "1","5" against "1","5" is true, but
        /// against "5","1" it is false; a null list on either side throws when its Count is read.
        /// </summary>
        private bool compareLists(List<string> list1, List<string> list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }
            for (int i = 0; i < list1.Count; i++)
            {
                if (list1[i] != list2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// CollectionFinished
    /// CollectionFinished message is sent to inform of the end of
    /// collection of data for batch.
    /// </summary>
    public class CACollectionFinishedMessage : CAMessage
    {
        /// <summary>
        /// These properties can only be set inside the class, through BuildMessage in the building
        /// constructors or directly in the parsing constructor.
        /// </summary>
        public OperationMode Operation { get; private set; }
        public string Machine { get; private set; }
        public int Response { get; private set; }


        /// <summary>
        /// Shared by both building constructors. It sets Operation, Machine and Response and writes
        /// them in that order.
        /// </summary>
        private void BuildMessage(OperationMode op,
            string machine,
            int resp)
        {
            Operation = op;
            Machine = machine;
            Response = resp;

            // The nodes below are created through Doc and appended to Doc.FirstChild, so this call
            // has to come first.
            InitializeMessage();

            XmlElement cafinishedmessageMain = Doc.CreateElement("CACollectionFinishedMessage");
            XmlElement cafinishedmessageTag = Doc.CreateElement("Operation");
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), Operation));
            cafinishedmessageTag.AppendChild(innerText);
            cafinishedmessageMain.AppendChild(cafinishedmessageTag);

            cafinishedmessageTag = Doc.CreateElement("Machine");
            // The machine text goes in unchanged, and a Machine element is written even when it is
            // empty.
            innerText = Doc.CreateTextNode(machine);
            cafinishedmessageTag.AppendChild(innerText);
            cafinishedmessageMain.AppendChild(cafinishedmessageTag);

            cafinishedmessageTag = Doc.CreateElement("Response");
            // Response is written in decimal through ToString, so -1 becomes "-1" and is read back
            // by Convert.ToInt32.
            innerText = Doc.CreateTextNode(resp.ToString());
            cafinishedmessageTag.AppendChild(innerText);
            cafinishedmessageMain.AppendChild(cafinishedmessageTag);

            Doc.FirstChild.AppendChild(cafinishedmessageMain);
            }

        public CACollectionFinishedMessage(OperationMode op,
            string machine,
            int resp)
        {
            BuildMessage(op, machine, resp);
        }

        /// <summary>
        /// Sends Response 0, the same value a parsed message ends up with when it has no Response
        /// element, so a reader cannot tell a missing response from a zero one.
        /// </summary>
        public CACollectionFinishedMessage(OperationMode op,
            string machine)
        {
            BuildMessage(op, machine, 0);
        }

        /// <summary>
        /// Operation is required as in the other classes; Machine and Response are optional and
        /// keep null and 0 when their elements are missing or empty.
        /// </summary>
        public CACollectionFinishedMessage(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            Operation = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
            XmlNodeList nodes = Doc.GetElementsByTagName("Machine");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    Machine = node.FirstChild.Value.ToString();
                }
            }

            nodes = Doc.GetElementsByTagName("Response");
            if (nodes.Count > 0)
            {
                XmlNode node = nodes.Item(0);
                if (node.HasChildNodes)
                {
                    // Non-numeric text throws FormatException and a number outside the int range
                    // throws OverflowException, so construction fails rather than leaving Response
                    // at 0.
                    Response = Convert.ToInt32(node.FirstChild.Value.ToString());
                }
            }
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.CACollectionFinishedMessage; }
        }
    }

    /// <summary>
    /// ListAllDev
    /// Used to request a list of all of the devices attached to the inserter.
    /// </summary>
    public class ListAllDev : CAMessage
    {
        private OperationMode opmode;
        private List<string> deviceList;

        /// <summary>
        /// The OperationMode members.
        /// </summary>
        public OperationMode Operation
        {
            get { return this.opmode; }
        }

        /// <summary>
        /// The list of all detected devices on the device.
        /// </summary>
        public List<string> DeviceList
        {
            get { return this.deviceList; }
        }

        /// <summary>
        /// Writes only Operation, and unlike the AckNak messages here sets responseType to
        /// Response.
        /// </summary>
        public ListAllDev(OperationMode op)
        {
            this.opmode = op;

            InitializeMessage();

            XmlElement deviceMessage = Doc.CreateElement(this.Type.ToString());
            deviceMessage.SetAttribute("responseType", "Response");
            XmlElement settingsTag = Doc.CreateElement("Operation");
            XmlText innerText = Doc.CreateTextNode(
                Enum.GetName(typeof(OperationMode), opmode));
            settingsTag.AppendChild(innerText);
            deviceMessage.AppendChild(settingsTag);

            Doc.FirstChild.AppendChild(deviceMessage);
        }

        /// <summary>
        /// Reads Operation only, under the same rule as elsewhere: the element must exist and its
        /// text must name an OperationMode member.
        /// </summary>
        public ListAllDev(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.ListAllDev; }
        }
    }

    /// <summary>
    /// MachineStatus
    /// MachineStatus message is sent to report the status of CAMachine.
    /// </summary>
    public class MachineStatus : CAMessage
    {
        /// <summary>
        /// The machine state, error and sensor values are plain strings, passed through without
        /// checks in both directions.
        /// </summary>
        private OperationMode opmode;
        private string machineState;
        private string currentError;
        private string sensorStatus;
        public override CAMessageType Type
        {
            get { return CAMessageType.MachineStatus; }
        }

        public OperationMode Operation
        {
            get { return this.opmode; }
        }

        public string SensorStatus
        {
            get { return this.sensorStatus; }
        }

        public string CurrentError
        {
            get { return this.currentError; }
        }

        public string MachineState
        {
            get { return this.machineState; }
        }

        /// <summary>
        /// Writes Operation, MachineState, CurrentError and SensorStatus in that order under an
        /// element named from Type, with responseType AckNak.
        /// </summary>
        public MachineStatus(OperationMode op,
            string state,
            string error,
            string sensor)
        {
            this.opmode = op;
            this.machineState = state;
            this.currentError = error;
            this.sensorStatus = sensor;
            InitializeMessage();
            XmlElement mStatus = Doc.CreateElement(this.Type.ToString());
            mStatus.SetAttribute("responseType", "AckNak");
            XmlElement mStatusTag = Doc.CreateElement("Operation");
            mStatusTag.InnerText = this.opmode.ToString();
            mStatus.AppendChild(mStatusTag);
            mStatusTag = Doc.CreateElement("MachineState");
            mStatusTag.InnerText = machineState;
            mStatus.AppendChild(mStatusTag);
            mStatusTag = Doc.CreateElement("CurrentError");
            mStatusTag.InnerText = currentError;
            mStatus.AppendChild(mStatusTag);
            mStatusTag = Doc.CreateElement("SensorStatus");
            mStatusTag.InnerText = sensorStatus;
            mStatus.AppendChild(mStatusTag);
            Doc.FirstChild.AppendChild(mStatus);
        }

        /// <summary>
        /// Operation is required; each of the three status elements is optional, giving an empty
        /// string when present but empty and leaving the field null when missing.
        /// </summary>
        public MachineStatus(XmlDocument DocIn)
        {
            Doc = DocIn;

            XmlNode opItem = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opItem.FirstChild.Value.ToString());
            XmlNodeList nodes = Doc.GetElementsByTagName("MachineState");
            if (nodes.Count > 0)
            {
                machineState = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("CurrentError");
            if (nodes.Count > 0)
            {
                currentError = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("SensorStatus");
            if (nodes.Count > 0)
            {
                sensorStatus = nodes.Item(0).InnerText;
            }
        }
    }
}
