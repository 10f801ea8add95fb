/*
 * Carries licensing data as XML under a CALicenseMessage element. Three build constructors each
 * write an Operation plus one of the following: a Base64 license key, a connection limit with demo
 * settings, or nothing more. The parse constructor wraps a received document and reads back
 * whichever of these elements it finds. Fields whose elements are missing or empty keep their
 * defaults of null, 0 or false.
 */
using System;
using System.Linq;
using System.Xml;


namespace CAControlComms
{
    public class CALicenseMessage : CAMessage
    {
        #region Properties
        private OperationMode opmode;
        public OperationMode Operation
        {
            get { return opmode; }
        }

        /// <summary>
        /// Raw key bytes, carried on the wire as Base64 text; for example, the bytes {1, 2, 3}
        /// appear as AQID.
        /// </summary>
        private byte[] key;
        public byte[] LicenseKey
        {
            get { return key; }
        }

        private int connectionLimit;
        public int ConnectionLimit
        {
            get { return connectionLimit; }
        }

        private bool demoMode;
        public bool DemoMode
        {
            get { return demoMode; }
        }

        private int demoDuration;
        public int DemoDuration
        {
            get { return demoDuration; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the key variant; the other license fields stay at 0 and false.
        /// </summary>
        public CALicenseMessage(OperationMode op, byte[] Licensekey) : base()
        {
            opmode = op;
            key = Licensekey;
            this.InitializeMessage();
            // Build the proper XML here
            XmlElement msg, param; 

            msg = this.Doc.CreateElement("CALicenseMessage");
            
            param = this.Doc.CreateElement("Operation");
            XmlText t = this.Doc.CreateTextNode(Enum.GetName(typeof (OperationMode), opmode));
            param.AppendChild(t);
            msg.AppendChild(param);

            param = this.Doc.CreateElement("LicenseKey");
            // A null key still writes an empty LicenseKey element, and the parse constructor reads
            // it back as a null key because the element has no child nodes.
            if (key != null)
            {
                t = this.Doc.CreateTextNode(System.Convert.ToBase64String(key));
                param.AppendChild(t);
            }
            msg.AppendChild(param);

            this.Doc.FirstChild.AppendChild(msg);
        }

        /// <summary>
        /// Builds the limits variant without a LicenseKey element, so a parsed copy has a null key.
        /// </summary>
        public CALicenseMessage(OperationMode op, int Connections, bool Demo, int Duration)
            : base()
        {
            opmode = op;
            connectionLimit = Connections;
            demoMode = Demo;
            demoDuration = Duration;

            this.InitializeMessage();
            // Build the proper XML here
            XmlElement msg, param;

            msg = this.Doc.CreateElement("CALicenseMessage");

            param = this.Doc.CreateElement("Operation");
            XmlText t = this.Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            param.AppendChild(t);
            msg.AppendChild(param);

            param = this.Doc.CreateElement("ConnectionLimit");
            t = this.Doc.CreateTextNode(connectionLimit.ToString());
            param.AppendChild(t);
            msg.AppendChild(param);
            
            param = this.Doc.CreateElement("DemoMode");
            // bool.ToString writes True or False, which Convert.ToBoolean accepts when the message
            // is parsed.
            t = this.Doc.CreateTextNode(demoMode.ToString());
            param.AppendChild(t);
            msg.AppendChild(param);

            param = this.Doc.CreateElement("DemoDuration");
            t = this.Doc.CreateTextNode(demoDuration.ToString());
            param.AppendChild(t);
            msg.AppendChild(param);
            
            this.Doc.FirstChild.AppendChild(msg);
        }

        /// <summary>
        /// Writes only the Operation element, so every other property stays at its default on both
        /// ends.
        /// </summary>
        public CALicenseMessage(OperationMode op)
            : base()
        {
            opmode = op;
            this.InitializeMessage();
            // Build the proper XML here
            XmlElement msg, param;

            msg = this.Doc.CreateElement("CALicenseMessage");

            param = this.Doc.CreateElement("Operation");
            XmlText t = this.Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            param.AppendChild(t);
            msg.AppendChild(param);
            this.Doc.FirstChild.AppendChild(msg);
        }
        /// <summary>
        /// Creator from existing docment
        /// </summary>
        public CALicenseMessage(XmlDocument DocIn)
        {
            this.Doc = DocIn;
               
            // Operation is required: the constructor throws on a document without it, or on one
            // whose value is not an OperationMode member name.
            XmlNode opnode = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode),
                                                opnode.FirstChild.Value.ToString());
            // Each optional element is looked up by name anywhere in the document. Only the first
            // match is used, and a missing or childless element leaves its field untouched.
            XmlNodeList params_ = Doc.GetElementsByTagName("LicenseKey");
            if (params_.Count > 0)
            {
                XmlNode param = params_.Item(0);
                if (param.HasChildNodes)
                {
                    // Text that is not valid Base64 throws FormatException.
                    this.key = System.Convert.FromBase64String(param.FirstChild.Value.ToString());
                }
            }

            params_ = Doc.GetElementsByTagName("ConnectionLimit");
            if (params_.Count > 0)
            {
                XmlNode param = params_.Item(0);
                if (param.HasChildNodes)
                {
                    // Convert.ToInt32 throws on non-numeric text or on values beyond the int
                    // range.
                    this.connectionLimit = System.Convert.ToInt32(param.FirstChild.Value.ToString());
                }
            }
            
            params_ = Doc.GetElementsByTagName("DemoMode");
            if (params_.Count > 0)
            {
                XmlNode param = params_.Item(0);
                if (param.HasChildNodes)
                {
                    this.demoMode = System.Convert.ToBoolean(param.FirstChild.Value.ToString());
                }
            }
            
            params_ = Doc.GetElementsByTagName("DemoDuration");
            if (params_.Count > 0)
            {
                XmlNode param = params_.Item(0);
                if (param.HasChildNodes)
                {
                    this.demoDuration = System.Convert.ToInt32(param.FirstChild.Value.ToString());
                }
            }
        }
        #endregion
        #region Type
        public override CAMessageType Type
        {
            get { return CAMessageType.CALicenseMessage; }
        }
        #endregion
    }
}
