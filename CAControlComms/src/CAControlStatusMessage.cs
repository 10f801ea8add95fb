using System;
using System.Collections.Specialized;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// This message indicates the status of the device identified with the EWStatus property.  Only CEDM(EAX) devices 
    /// support the ability to retrieve status information; but support for these messages is mandatory. 
    /// The xml scheme is of type CAControlStatusMessage, but is included in the base documents namespace.
    /// </summary>
    public class CAControlStatusMessage : CAMessage {
        #region " Class methods"
        /// <summary>
        /// Adds a property.
        /// </summary>
        /// <param name="FeatureName">Name of the feature.</param>
        /// <param name="Value">The value.</param>
        public override void AddProperty(string FeatureName, string Value) {
            // nvc stays null when the constructor was given null features, so it is created here
            // on first use.
            if (nvc == null) {
                nvc = new NameValueCollection();
            }
            nvc.Add(FeatureName, Value);

            // This needs the Features element that both constructors always create; without it
            // node would be null and AppendChild would throw.
            XmlNode node = Doc.GetElementsByTagName("Features").Item(0);
            // The feature name becomes an element name, so it has to be a valid XML name or
            // CreateElement throws. A repeated name adds a second element, and nvc then joins its
            // values with commas.
            System.Xml.XmlElement elem = Doc.CreateElement(FeatureName);
            XmlText txt = Doc.CreateTextNode(Value);
            elem.AppendChild(txt);
            node.AppendChild(elem);
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="FeatureName">Name of the feature.</param>
        /// <returns></returns>
        public override string GetProperty(string FeatureName) {
            try {
                // Before any feature exists nvc can be null; the resulting NullReferenceException
                // is caught here and turned into null. A name that is not present also returns
                // null.
                return nvc.Get(FeatureName);
            }
            catch {
                return null;
            }
        }
        #endregion
        private NameValueCollection nvc;

        private ControlStatus ewn;
        private ResponseMode rm;

        /// <summary>
        /// Gets the option.
        /// </summary>
        /// <value>The option.</value>
        public ControlStatus Option { get { return ewn; } }
        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <value>The response.</value>
        public ResponseMode Response { get { return rm; } }


        #region " Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="CAControlStatusMessage"/> class.
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        /// <param name="E">Identifies if Control info is required, or is Continuous.</param>
        /// <param name="R">Identifies if message is in response to a request or was sent as part of a periodic status update.</param>
        /// <param name="Features">The features supported on this device</param>
        public CAControlStatusMessage(ControlStatus E, ResponseMode R, NameValueCollection Features) {
            ewn = E;
            // The caller's collection is stored, not copied, so later AddProperty calls also
            // change the caller's object.
            nvc = Features;
            rm = R;

            InitializeMessage();
            System.Xml.XmlElement statusinfo;
            statusinfo = Doc.CreateElement("CAControlStatusMessage");

            System.Xml.XmlElement errChild;
            errChild = Doc.CreateElement("ControlStatus");
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(ControlStatus), ewn));
            errChild.AppendChild(txt);
            statusinfo.AppendChild(errChild);

            errChild = Doc.CreateElement("ResponseMode");
            txt = Doc.CreateTextNode(System.Enum.GetName(typeof(ResponseMode), rm));
            errChild.AppendChild(txt);
            statusinfo.AppendChild(errChild);

            System.Xml.XmlElement features;
            features = Doc.CreateElement("Features");
            statusinfo.AppendChild(features);
            if (nvc != null) {
                System.Xml.XmlElement featureElem;
                string[] fKeys = nvc.AllKeys;
                foreach (string FeatureName in fKeys) {
                    featureElem = Doc.CreateElement(FeatureName);
                    // Get returns a key's values joined with commas, so a key added twice becomes
                    // a single element, for example "a,b".
                    txt = Doc.CreateTextNode(nvc.Get(FeatureName));
                    featureElem.AppendChild(txt);
                    features.AppendChild(featureElem);
                }
            }

            Doc.FirstChild.AppendChild(statusinfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CAControlStatusMessage"/> class.
        /// This is the constructor to be called when the client/UI needs to process messages. 
        /// It uses the XmlDocument passed from the TcpServerSocket to identify this message type.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public CAControlStatusMessage(XmlDocument DocIn) {
            Doc = DocIn;
            XmlNode node = Doc.GetElementsByTagName("ControlStatus").Item(0);
            ewn = (ControlStatus)Enum.Parse(typeof(ControlStatus), node.FirstChild.Value.ToString());

            node = Doc.GetElementsByTagName("ResponseMode").Item(0);
            rm = (ResponseMode)Enum.Parse(typeof(ResponseMode), node.FirstChild.Value.ToString());

            // Features is required on receipt; without it node2 is null and the next line throws.
            XmlNode node2 = Doc.GetElementsByTagName("Features").Item(0);
            XmlNodeList indFeatures = node2.ChildNodes;

            // The field is always null at this point in a constructor, so this check always
            // creates a new collection.
            if (nvc == null) {
                nvc = new NameValueCollection();
            }

            for (int i = 0; i < indFeatures.Count; i++) {
                XmlNode featureElem = indFeatures.Item(i);
                // Every feature element must have text. An empty element has no FirstChild, and
                // the line throws.
                nvc.Add(featureElem.Name, featureElem.FirstChild.Value.ToString());
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type {
            get { return CAMessageType.CAControlStatusMessage; }
        }
        #endregion
    }
}
