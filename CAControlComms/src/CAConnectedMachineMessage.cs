/*
 * Builds and reads an XML message listing machine names under an operation mode. The outgoing
 * constructors write an Operation element and, in the list form, a MachineNames element holding
 * one Machine element per name. The incoming constructor requires Operation and collects the text
 * of every MachineNames child in document order.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using CAControlComms;

namespace CAControlComms
{
    public class CAConnectedMachineMessage : CAMessage
    {
        public OperationMode Operation { get; private set; }

        public List<String> machineNames { get; private set; }

        /// <summary>
        /// Writes no MachineNames element and leaves machineNames null on this object.
        /// </summary>
        public CAConnectedMachineMessage(OperationMode op)
        {
            this.Operation = op;
            InitializeMessage();

            XmlElement Host = Doc.CreateElement("CAConnectedMachineMessage");
            XmlElement operation = Doc.CreateElement("Operation");
            XmlText opText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));
            operation.AppendChild(opText);

            Host.AppendChild(operation);

            Doc.FirstChild.AppendChild(Host);

        }

        /// <summary>
        /// Every name becomes a Machine element under one MachineNames element.
        /// </summary>
        public CAConnectedMachineMessage(OperationMode op, List<String> machines)
        {
            this.Operation = op;
            InitializeMessage();
            // Copies the caller's list, so later changes to it affect neither machineNames nor the
            // XML. A null list throws here.
            machineNames = new List<string>(machines);

            XmlElement Host = Doc.CreateElement("CAConnectedMachineMessage");
            XmlElement operation = Doc.CreateElement("Operation");
            XmlText opText = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));
            operation.AppendChild(opText);
            Host.AppendChild(operation);

            XmlElement machineElement;
            operation = Doc.CreateElement("MachineNames");
            // Order and duplicates are kept: ["A","B","A"] gives three Machine elements in that
            // order.
            foreach (String machine in machines)
            {
                machineElement = Doc.CreateElement("Machine");
                machineElement.AppendChild(Doc.CreateTextNode(machine));
                operation.AppendChild(machineElement);
            }
            Host.AppendChild(operation);

            Doc.FirstChild.AppendChild(Host);
        }


        public CAConnectedMachineMessage(XmlDocument DocIn)
        {
            this.Doc = (XmlDocument)DocIn;
            // Created before parsing, so machineNames is an empty list, never null, when
            // MachineNames is missing or empty.
            this.machineNames = new List<string>();
            XmlNode value;
            XmlNodeList list;
            value = Doc.GetElementsByTagName("Operation").Item(0);
            this.Operation = (OperationMode)Enum.Parse(typeof(OperationMode), value.FirstChild.Value.ToString());

            list = Doc.GetElementsByTagName("MachineNames");
            if (list.Count > 0)
            {
                value = list.Item(0);
                if (value.HasChildNodes)
                {
                    // Each child node's text is taken as one name.
                    foreach (XmlNode node in value.ChildNodes)
                    {
                        // Child element names aren't checked. A child with no text contributes an
                        // empty string, because InnerText of an empty element is "".
                        machineNames.Add(node.InnerText);
                    }
                }
            }

        }

        //abstract properties defined
        public override CAMessageType Type
        {
            get
            {
                return CAMessageType.CAConnectedMachineMessage;
            }
        }
    }

}
