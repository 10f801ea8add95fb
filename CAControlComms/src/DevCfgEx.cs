/*
 * Carries a device configuration message as XML. One constructor takes the operation mode and
 * every setting as a string and builds the message element under the document's first child; the
 * other reads the same values back out of a received XmlDocument. Settings come in currency,
 * check, ticket and generic blocks, each with Enabled, DPI, Facing, Depth and Size, plus a slip
 * block that holds only Enabled. All values stay as raw strings; only the Enabled properties turn
 * text into a bool, and they do it when read.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// This message is sent from the client/UI to the server to configure a device. 
    /// The xml scheme is of type DevCfgEx, but is included in the base documents namespace.
    /// </summary>
    public class DevCfgEx : CAMessage{
        #region Properties
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type {
            // The enum name of this value is also the element name the builder creates, and the
            // reader's XPath queries spell DevCfgEx literally, so renaming the enum member breaks
            // reading a message built by this class.
            get {return CAMessageType.DevCfgEx ; }       
        }
        /// <summary>
        /// Set by both constructors; the reader requires an Operation element and cannot leave this
        /// unset.
        /// </summary>
        private OperationMode opmode;
        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <value>The operation mode.</value>
        public OperationMode Operation {get {return opmode;}}
       
        /// <summary>
        /// The general settings below are kept as plain text with no validation; after reading,
        /// each is null only when its element was absent.
        /// </summary>
        private string speed;

        private string autoStart;
        private string mode;
        private string currency;
        private string version;
        
        /// <summary>
        /// The currency block's fields; each of the other blocks repeats this same set of five.
        /// </summary>
        private string currencydpi;
        private string currencyfacing;
        private string currencydepth;
        private string currencyenabled;
        private string currencysize;

        private string checkdpi;
        private string checkfacing;
        private string checkdepth;
        private string checkenabled;
        private string checksize;

        private string ticketdpi;
        private string ticketfacing;
        private string ticketdepth;
        private string ticketenabled;
        private string ticketsize;

        private string genericdpi;
        private string genericfacing;
        private string genericdepth;
        private string genericenabled;
        private string genericsize;

        /// <summary>
        /// The slip block has only an enabled flag; there are no DPI, facing, depth or size values
        /// for it.
        /// </summary>
        private string slipenabled;
        
        /// <summary>
        /// These getters return the stored text unchanged, so any parsing of numbers or options
        /// falls to the caller.
        /// </summary>
        public string Version { get { return version; } }
        public string Currency { get { return currency; } }
        public string Mode { get { return mode; } }
        public string AutoStart { get { return autoStart; } }
        public string Speed { get { return speed; } }
        
        // Currency
        public string CurrencyDepth { get { return currencydepth; } }
        public string CurrencyFacing { get { return currencyfacing; } }
        public string CurrencySize { get { return currencysize; } }
        public string CurrencyDpi { get { return currencydpi; } }
        public bool CurrencyEnabled {
            get {
                // Only the exact, case-sensitive text "ON" counts as enabled; a missing element
                // counts as not enabled.
                if ( !"ON".Equals(currencyenabled)) {
                    return false;
                }
                return true;
            }
        }

        // Document-Check
        public string CheckDepth { get { return checkdepth; } }
        public string CheckFacing { get { return checkfacing; } }
        public string CheckSize { get { return checksize; } }
        public string CheckDpi { get { return checkdpi; } }
        public bool CheckEnabled {
            get {
                // Same rule as CurrencyEnabled: only "ON" counts.
                if ( !"ON".Equals(checkenabled)) {
                    return false;
                }
                return true;
            }
        }

        // Ticket
        public string TicketDepth { get { return ticketdepth; } }
        public string TicketFacing { get { return ticketfacing; } }
        public string TicketSize { get { return ticketsize; } }
        public string TicketDpi { get { return ticketdpi; } }
        public bool TicketEnabled {
            get {
                // Same rule as CurrencyEnabled: only "ON" counts.
                if ( !"ON".Equals(ticketenabled)) {
                    return false;
                }
                return true;
            }
        }

        // Generic
        public string GenericDepth { get { return genericdepth; } }
        public string GenericFacing { get { return genericfacing; } }
        public string GenericSize { get { return genericsize; } }
        public string GenericDpi { get { return genericdpi; } }
        public bool GenericEnabled {
            get {
                // Same rule as CurrencyEnabled: only "ON" counts.
                if ( !"ON".Equals(genericenabled)) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads slipenabled, which the builder fills from the last constructor argument and the
        /// reader fills from SlipSettings/Enabled.
        /// </summary>
        public bool SlipEnabled {
            get {
                // Same rule as CurrencyEnabled: only "ON" counts.
                if ( !"ON".Equals(slipenabled) ) {
                    return false;
                }
                return true;
            }
        }
        
        #endregion

        #region " Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="DevCfgEx"/> class.
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        public DevCfgEx(OperationMode op, string version, string speed, string autoStart, string mode, string currency,
                        string currencyEnable,    string currencydpi,    string currencysize,    string currencyfacing,    string currencydepth,
                        string checkEnable,       string checkdpi,       string checksize,       string checkfacing,       string checkdepth,
                        string ticketEnable,      string ticketdpi,      string ticketsize,      string ticketfacing,      string ticketdepth,
                        string genericEnable,     string genericdpi,     string genericsize,     string genericfacing,     string genericdepth,
                        string slipEnable)
        {
            // The this. prefix is required throughout because most parameters share their field's
            // exact name; without it each line would assign a parameter to itself and leave the
            // field null.
            this.opmode = op;
            this.speed = speed;
            this.autoStart = autoStart;
            this.mode = mode;
            this.currency = currency;

            this.currencydpi = currencydpi;
            this.currencyfacing = currencyfacing;
            this.currencydepth = currencydepth;
            // The parameter is named currencyEnable while the field is currencyenabled, so the
            // prefix is not needed here, but the pairing must be kept when renaming.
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

            this.slipenabled=slipEnable;

            this.version = version;

            // Called before any element is created, since every following step goes through Doc.
            InitializeMessage();
            // The message element takes its name from Type and marks that an AckNak response is
            // expected.
            System.Xml.XmlElement elem = Doc.CreateElement(this.Type.ToString());
            elem.SetAttribute("responseType", "AckNak");

            System.Xml.XmlElement entry = Doc.CreateElement("Operation");
            // The enum name written here is what the reader hands to Enum.Parse, so both sides
            // must agree on member names, including their case.
            entry.InnerText = opmode.ToString();
            elem.AppendChild(entry);
            
            entry = Doc.CreateElement("Version");
            // A value written as an empty string is read back as an empty string, not null; on
            // reading, only a missing element leaves the field null.
            entry.InnerText = version;
            elem.AppendChild(entry);
            
            entry = Doc.CreateElement("Speed");
            entry.InnerText = speed;
            elem.AppendChild(entry);

            entry = Doc.CreateElement("AutoStart");
            entry.InnerText = autoStart;
            elem.AppendChild(entry);
            
            entry = Doc.CreateElement("Mode");
            entry.InnerText = mode;
            elem.AppendChild(entry);
            
            entry = Doc.CreateElement("Currency");
            entry.InnerText = currency;
            elem.AppendChild(entry);

            // One variable is reused for every settings block. Children are written in the order
            // Enabled, DPI, Facing, Depth, Size, but the reader looks them up by name, so the
            // order is not relied on.
            System.Xml.XmlElement currencySettings = Doc.CreateElement("CurrencySettings");
            elem.AppendChild(currencySettings);
            
            entry = Doc.CreateElement("Enabled");
            // This text is what the CurrencyEnabled property later compares with "ON", so a sender
            // must write exactly that, in upper case, for the block to count as enabled.
            entry.InnerText = currencyenabled;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("DPI");
            entry.InnerText = currencydpi;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Facing");
            entry.InnerText = currencyfacing;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Depth");
            entry.InnerText = currencydepth;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Size");
            entry.InnerText = currencysize;
            currencySettings.AppendChild(entry);

            // Same five children as the currency block, now under CheckSettings.
            currencySettings = Doc.CreateElement("CheckSettings");
            elem.AppendChild(currencySettings);
            
            entry = Doc.CreateElement("Enabled");
            entry.InnerText = checkenabled;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("DPI");
            entry.InnerText = checkdpi;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Facing");
            entry.InnerText = checkfacing;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Depth");
            entry.InnerText = checkdepth;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Size");
            entry.InnerText = checksize;
            currencySettings.AppendChild(entry);

            // Same five children, now under TicketSettings.
            currencySettings = Doc.CreateElement("TicketSettings");
            elem.AppendChild(currencySettings);
            
            entry = Doc.CreateElement("Enabled");
            entry.InnerText = ticketenabled;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("DPI");
            entry.InnerText = ticketdpi;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Facing");
            entry.InnerText = ticketfacing;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Depth");
            entry.InnerText = ticketdepth;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Size");
            entry.InnerText = ticketsize;
            currencySettings.AppendChild(entry);

            // Same five children, now under GenericSettings.
            currencySettings = Doc.CreateElement("GenericSettings");
            elem.AppendChild(currencySettings);
            
            entry = Doc.CreateElement("Enabled");
            entry.InnerText = genericenabled;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("DPI");
            entry.InnerText = genericdpi;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Facing");
            entry.InnerText = genericfacing;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Depth");
            entry.InnerText = genericdepth;
            currencySettings.AppendChild(entry);

            entry = Doc.CreateElement("Size");
            entry.InnerText = genericsize;
            currencySettings.AppendChild(entry);

            // The slip block is the only one with a single child.
            currencySettings = Doc.CreateElement("SlipSettings");
            elem.AppendChild(currencySettings);
            
            entry = Doc.CreateElement("Enabled");
            entry.InnerText = slipenabled;
            currencySettings.AppendChild(entry);
            
            // The element is attached only after it is complete; the reader's absolute XPath paths
            // match only if the node it is attached to is the CAMessage root.
            Doc.FirstChild.AppendChild(elem);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DevCfgEx"/> class.
        /// This is the constructor to be called when the client/UI needs to process messages. 
        /// It uses the XmlDocument passed from the TcpServerSocket to identify this message type.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public DevCfgEx(XmlDocument DocIn) {
            // The incoming document becomes this message's Doc, so later changes to either object
            // show in the other.
            Doc = DocIn;
            // Operation is mandatory: if no such element exists, Item(0) returns null and the next
            // line throws a NullReferenceException; an empty Operation element also throws there
            // because FirstChild is null.
            XmlNode nodeOp = Doc.GetElementsByTagName("Operation").Item(0);
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
            // OperationMode does not define.
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), nodeOp.FirstChild.Value.ToString());
            XmlNodeList nodes;

            // The general settings are found by tag name, which searches the whole document at any
            // depth and takes the first match in document order; a missing element simply leaves
            // the field null.
            nodes = Doc.GetElementsByTagName("Speed");
            if (nodes.Count > 0) {
                speed = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("Version");
            if (nodes.Count > 0) {
                version = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("AutoStart");
            if (nodes.Count > 0) {
                autoStart = nodes.Item(0).InnerText;
            }
            nodes = Doc.GetElementsByTagName("Mode");
            if (nodes.Count > 0) {
                mode = nodes.Item(0).InnerText;
            }
            // Tag-name matching is exact, so this finds only an element named Currency and never
            // CurrencySettings.
            nodes = Doc.GetElementsByTagName("Currency");
            if (nodes.Count > 0) {
                currency = nodes.Item(0).InnerText;
            }
            // The block settings use absolute XPath because every block reuses the names Enabled,
            // DPI, Facing, Depth and Size; a plain tag-name search for DPI would always return the
            // currency block's value. These paths match only when CAMessage is the root and
            // DevCfgEx sits directly beneath it; otherwise every block setting stays null.
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CurrencySettings/DPI");
            if (nodes.Count > 0) {
                currencydpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CurrencySettings/Facing");
            if (nodes.Count > 0) {
                currencyfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CurrencySettings/Depth");
            if (nodes.Count > 0) {
                currencydepth = nodes.Item(0).InnerText;
            }
            // The text is stored as received; turning it into a bool is left to CurrencyEnabled,
            // so for example "on" or "1" read back as not enabled.
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CurrencySettings/Enabled");
            if (nodes.Count > 0) {
                currencyenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CurrencySettings/Size");
            if (nodes.Count > 0) {
                currencysize = nodes.Item(0).InnerText;
            }
            // Same pattern for the check block; a message that has no CheckSettings leaves all
            // five check fields null.
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CheckSettings/DPI");
            if (nodes.Count > 0) {
                checkdpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CheckSettings/Facing");
            if (nodes.Count > 0) {
                checkfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CheckSettings/Depth");
            if (nodes.Count > 0) {
                checkdepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CheckSettings/Enabled");
            if (nodes.Count > 0) {
                checkenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/CheckSettings/Size");
            if (nodes.Count > 0) {
                checksize = nodes.Item(0).InnerText;
            }
            // Same pattern for the ticket block.
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/TicketSettings/DPI");
            if (nodes.Count > 0) {
                ticketdpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/TicketSettings/Facing");
            if (nodes.Count > 0) {
                ticketfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/TicketSettings/Depth");
            if (nodes.Count > 0) {
                ticketdepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/TicketSettings/Enabled");
            if (nodes.Count > 0) {
                ticketenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/TicketSettings/Size");
            if (nodes.Count > 0) {
                ticketsize = nodes.Item(0).InnerText;
            }
            // Same pattern for the generic block.
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/GenericSettings/DPI");
            if (nodes.Count > 0) {
                genericdpi = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/GenericSettings/Facing");
            if (nodes.Count > 0) {
                genericfacing = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/GenericSettings/Depth");
            if (nodes.Count > 0) {
                genericdepth = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/GenericSettings/Enabled");
            if (nodes.Count > 0) {
                genericenabled = nodes.Item(0).InnerText;
            }
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/GenericSettings/Size");
            if (nodes.Count > 0) {
                genericsize = nodes.Item(0).InnerText;
            }
            // Only Enabled is read for the slip block, matching what the builder writes.
            nodes = Doc.SelectNodes("/CAMessage/DevCfgEx/SlipSettings/Enabled");
            if (nodes.Count > 0) {
                slipenabled = nodes.Item(0).InnerText;
            }
        }
        #endregion
    }
}
