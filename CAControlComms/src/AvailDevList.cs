using System;
using System.Collections.Generic;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// This message is sent from the server to the client to identify the device that the server is controlling. 
    /// The xml scheme is of type AvailDevList, but is included in the base documents namespace.
    /// </summary>
    public class AvailDevList : CAMessage {
        #region Properties
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type {
            get { return CAMessageType.AvailDevList; }
        }

        private OperationMode opmode;
        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <value>The operation mode.</value>
        public OperationMode Operation { get { return opmode; } }

        private List<string> deviceList = null;
        /// <summary>
        /// Gets the list of devices.
        /// </summary>
        /// <value>The list of devices.</value>
        public List<string> DeviceList {
            get { return deviceList; }
        }
        #endregion


        #region " Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="AvailDevList"/> class. 
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        /// <param name="op">The operation mode for this device.</param>
        /// <param name="devices">Devices for which we need to avail.</param>
        public AvailDevList(OperationMode op, List<string> devices) {
            opmode = op;
            deviceList = devices;

            InitializeMessage();
            System.Xml.XmlElement elem = Doc.CreateElement(this.Type.ToString());
            elem.SetAttribute("responseType", "AckNak");

            System.Xml.XmlElement e = Doc.CreateElement("Operation");
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            e.AppendChild(txt);
            elem.AppendChild(e);

            e = Doc.CreateElement("DeviceList");
            // The count attribute is written for readers but never read back; on receipt the
            // length comes from the child nodes. A null devices list throws here.
            e.SetAttribute("count", deviceList.Count.ToString());
            System.Xml.XmlElement nestedElement;
            foreach (string portName in deviceList) {
                nestedElement = Doc.CreateElement("Device");
                // Each device is written as its own Device element, and the order of the list is
                // kept.
                nestedElement.InnerText = portName;
                e.AppendChild(nestedElement);
            }
            elem.AppendChild(e);
            Doc.FirstChild.AppendChild(elem);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AvailDevList"/> class.
        /// This is the constructor to be called when the client/UI needs to process messages. 
        /// It uses the XmlDocument passed from the TcpServerSocket to identify this message type.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public AvailDevList(XmlDocument DocIn) {
            Doc = DocIn;
            XmlNode node = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());

            XmlNodeList list;
            list = Doc.GetElementsByTagName("DeviceList");
            // Without a DeviceList element DeviceList stays null. An empty element gives an empty
            // list, so callers have to tell null apart from empty.
            if(list.Count>0){
                node = list.Item(0);
                deviceList = new List<string>();
                if (node.HasChildNodes) {
                    foreach (System.Xml.XmlNode n in node.ChildNodes) {
                        // Every child node is taken, whatever its name; whitespace or comment
                        // nodes, if kept by the parser, would be added as entries.
                        deviceList.Add(n.InnerText);
                    }
                }
            }
        }
        #endregion
    }
}
