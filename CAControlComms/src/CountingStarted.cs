/*
 * Builds and parses a message that carries only an operation. The element takes its name from
 * Type, and the constructor marks it with a responseType attribute of "AckNak".
 */
using System;
using System.Xml;

namespace CAControlComms
{
  public class CountingStarted : CAMessage
  {
    private OperationMode opmode;

    public override CAMessageType Type
    {
      get
      {
        return CAMessageType.CountingStarted;
      }
    }

    public OperationMode Operation
    {
      get
      {
        return opmode;
      }
    }

    public CountingStarted(OperationMode op)
    {
      opmode = op;

      InitializeMessage();

      // Create the message
      XmlElement messageElement = Doc.CreateElement(this.Type.ToString());
      messageElement.SetAttribute("responseType", "AckNak");

      // Operation
      XmlElement operationElement = Doc.CreateElement("Operation");
      // opmode.ToString() gives the member name that Enum.Parse reads back in the XmlDocument
      // constructor.
      operationElement.InnerText = opmode.ToString();
      messageElement.AppendChild(operationElement);

      Doc.FirstChild.AppendChild(messageElement);
    }

    public CountingStarted(XmlDocument DocIn)
    {
      Doc = DocIn;

      // Operation
      XmlNode operationElement = Doc.GetElementsByTagName("Operation").Item(0);
      // Enum.Parse throws for text that is not an OperationMode name.
      opmode = (OperationMode)Enum.Parse(typeof(OperationMode), operationElement.FirstChild.Value.ToString());

    }
  }
}
