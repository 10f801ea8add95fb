/*
 * Carries an operation with batch and subbatch numbers held as strings. It builds an EndSub
 * element marked responseType "AckNak" and reads the three values back from a document.
 */
using System;
using System.Xml;

namespace CAControlComms
{
  public class EndSub : CAMessage
  {
    private OperationMode opmode;
    private String batchNumber;
    private String subBatchNumber;

    public override CAMessageType Type
    {
      get
      {
        return CAMessageType.EndSub;
      }
    }

    public OperationMode Operation
    {
      get
      {
        return opmode;
      }
    }

    public String SubBatchNumber
    {
      get
      {
        return subBatchNumber;
      }
    }

    public String BatchNumber
    {
      get
      {
        return batchNumber;
      }
    }

    public EndSub(OperationMode mode, String batchNum, String subBatchNum)
    {
      opmode = mode;
      batchNumber = batchNum;
      subBatchNumber = subBatchNum;
      InitializeMessage();

      // Create the message
      XmlElement messageElement = Doc.CreateElement(this.Type.ToString());
      messageElement.SetAttribute("responseType", "AckNak");

      // Operation
      XmlElement operationElement = Doc.CreateElement("Operation");
      operationElement.InnerText = opmode.ToString();
      messageElement.AppendChild(operationElement);

      // Batch Number
      operationElement = Doc.CreateElement("BatchNumber");
      // InnerText sets the element's text. The numbers are kept as strings and never parsed.
      operationElement.InnerText = batchNumber;
      messageElement.AppendChild(operationElement);

      // Subbatch Number
      operationElement = Doc.CreateElement("SubBatchNumber");
      operationElement.InnerText = subBatchNumber;
      messageElement.AppendChild(operationElement);

      Doc.FirstChild.AppendChild(messageElement);
    }

    public EndSub(XmlDocument DocIn)
    {
      Doc = DocIn;

      // Operation is required, while the two numbers below are optional.
      XmlNode operationElement = Doc.GetElementsByTagName("Operation").Item(0);
      opmode = (OperationMode)Enum.Parse(typeof(OperationMode), operationElement.FirstChild.Value.ToString());

      XmlNodeList numElements = Doc.GetElementsByTagName("BatchNumber");
      if (numElements.Count > 0)
      {
        // InnerText yields "" for an empty element. So, unlike the HasChildNodes checks in other
        // messages, an empty BatchNumber gives "", and only a missing one leaves the field null.
        batchNumber = numElements.Item(0).InnerText;
      }

      numElements = Doc.GetElementsByTagName("SubBatchNumber");
      if (numElements.Count > 0)
      {
        subBatchNumber = numElements.Item(0).InnerText;
      }
    }
  }
}
