/*
 * Carries only an operation in a GetDevCfg element marked responseType "Response", and parses that
 * operation back from a received document.
 */
using System;
using System.Xml;

namespace CAControlComms
{
  public class GetDevCfg : CAMessage
  {
    private OperationMode opmode;

    public override CAMessageType Type
    {
      get
      {
        return CAMessageType.GetDevCfg;
      }
    }

    public OperationMode Operation
    {
      get
      {
        return opmode;
      }
    }

    public GetDevCfg(OperationMode op)
    {
      opmode = op;

      InitializeMessage();

      // Create the message
      XmlElement messageElement = Doc.CreateElement(this.Type.ToString());
      messageElement.SetAttribute("responseType", "Response");
      
      // Operation
      XmlElement operationElement = Doc.CreateElement("Operation");
      // Written as the enum member name so that the XmlDocument constructor can parse it back with
      // Enum.Parse, which throws for unknown names.
      operationElement.InnerText = opmode.ToString();
      messageElement.AppendChild(operationElement);

      Doc.FirstChild.AppendChild(messageElement);
    }

    public GetDevCfg(XmlDocument DocIn)
    {
      Doc = DocIn;

      // Operation
      XmlNode operationElement = Doc.GetElementsByTagName("Operation").Item(0);
      opmode = (OperationMode)Enum.Parse(typeof(OperationMode), operationElement.FirstChild.Value.ToString());
    }

  }
}
