/*
 * Carries an operation and a device identifier. The identifier is placed not in the body but as a
 * devId attribute on the container element Doc.FirstChild. The body element is named from Type and
 * marked responseType "None".
 */
using System;
using System.Xml;

namespace CAControlComms
{
  public class DevConnected : CAMessage
  {
    private OperationMode opmode;
    private String device;

    public OperationMode Operation
    {
      get
      {
        return opmode;
      }
    }

    public String Device
    {
      get
      {
        return device;
      }
    }

    public DevConnected(OperationMode op, String device)
    {
      opmode = op;
      this.device = device;
      InitializeMessage();

      // Create the message
      XmlElement messageElement = Doc.CreateElement(this.Type.ToString());

      // Operation
      XmlElement operationElement = Doc.CreateElement("Operation");
      XmlText operationText = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
      // responseType goes on the body element, whereas devId is set on the container, and the
      // XmlDocument constructor reads it back from there.
      messageElement.SetAttribute("responseType", "None");
      operationElement.AppendChild(operationText);
      messageElement.AppendChild(operationElement);
      ((XmlElement)Doc.FirstChild).SetAttribute("devId", device);


      Doc.FirstChild.AppendChild(messageElement);
    }

    public DevConnected(XmlDocument DocIn)
    {
      Doc = DocIn;

      // Operation
      XmlNode opElement = Doc.GetElementsByTagName("Operation").Item(0);
      opmode = (OperationMode)Enum.Parse(typeof(OperationMode), opElement.FirstChild.Value.ToString());
      // GetAttribute returns an empty string when devId is absent, so Device is "" rather than
      // null in that case.
      device = ((XmlElement)Doc.FirstChild).GetAttribute("devId");
    }

    public override CAMessageType Type
    {
      get
      {
        return CAMessageType.DevConnected;
      }
    }
  }
}
