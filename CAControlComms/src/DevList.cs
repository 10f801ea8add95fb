/*
 * Sends or receives a list of device names with an operation mode as an XML message. The sending
 * constructor writes an element named after Type, marked with responseType "AckNak", holding
 * Operation and a DeviceList with one Device child per name. The XmlDocument constructor parses
 * Operation and rebuilds the list from DeviceList's children.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CAControlComms
{
    public class DevList : CAMessage
    {
        #region Private Variables
        private OperationMode opmode;
        private List<String> deviceList;
        #endregion

        #region Public Access Properties
        public OperationMode Operation
        {
            get { return opmode; }
        }
        public List<String> DeviceList 
        {
            get { return deviceList; }
        }
        #endregion

        public DevList(OperationMode op, List<String> devices)
        {
            opmode = op;
            // The list is kept by reference, so later changes by the caller show in DeviceList but
            // not in the XML already built; a null list throws at Count below.
            deviceList = devices;

            this.InitializeMessage();

            // at this point, the root element exists
            XmlElement DatabaseMessage = Doc.CreateElement(this.Type.ToString()); // msgtype
            DatabaseMessage.SetAttribute("responseType", "AckNak");

            XmlElement MessageField = Doc.CreateElement("Operation");
            XmlText FieldText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));
            MessageField.AppendChild(FieldText);
            DatabaseMessage.AppendChild(MessageField);

            MessageField = Doc.CreateElement("DeviceList");
            // For example, ["A","B"] gives count="2" and two Device children; the receiving
            // constructor does not read this attribute.
            MessageField.SetAttribute("count",deviceList.Count.ToString()); 

            foreach (String device in devices)
            {
                XmlElement fieldElement = Doc.CreateElement("Device");
                fieldElement.InnerText = device;
                MessageField.AppendChild(fieldElement);
            }

            DatabaseMessage.AppendChild(MessageField);

            Doc.FirstChild.AppendChild(DatabaseMessage);

        }
        public DevList(XmlDocument DocIn)
        {

            Doc = DocIn;
            XmlNode OperationField = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), OperationField.FirstChild.Value.ToString());

            // If DeviceList is absent, deviceList stays null; if it is present but empty, the
            // result is an empty list.
            XmlNodeList DeviceListMessage = Doc.GetElementsByTagName("DeviceList");
            if (DeviceListMessage.Count > 0)
            {
                OperationField = DeviceListMessage.Item(0);
                deviceList = new List<String>();
                if (OperationField.HasChildNodes)
                {
                    foreach (XmlNode child in OperationField.ChildNodes)
                    {
                        // This takes the InnerText of every child node, not only Device elements.
                        deviceList.Add(child.InnerText);
                    }
                }
            }

        }
        public override CAMessageType Type
        {
            get { return CAMessageType.DevList; }
        }
    }
}
