/*
 * Defines XML messages that are exchanged as documents: each concrete class can either build an
 * XmlDocument from typed values or wrap a received XmlDocument and read those values back.
 * Building always starts with InitializeMessage, which creates a root CAMessage element with
 * devId="UNKNOWN", and the class then appends one child element named after its message kind, with
 * one sub-element per value. Reading skips InitializeMessage, keeps the passed document as Doc,
 * and finds each value by tag name, taking the first match anywhere in the document. Message
 * serializes whichever document is held, and Type lets a receiver tell the classes apart.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace CAControlComms
{
	/// <summary>
	/// Communication Class for the LCS version of K.I.S.S
	/// </summary>
	public abstract class CAMessage
	{
		#region Data
		/// <summary>
		/// Holds the message document; derived constructors either create it through
		/// InitializeMessage or assign a caller's document. The members that read it need it set
		/// first.
		/// </summary>
		protected XmlDocument Doc;
		protected XmlAttribute machineId;
		protected string messageText;
		/// <summary>
		/// In-memory store for AddProperty and GetProperty only; nothing added here is written into
		/// Doc, so it does not appear in Message.
		/// </summary>
		NameValueCollection nvc = new NameValueCollection();
		#endregion

		#region Public Functions
		/// <summary>
		/// Changes the DeviceName property (needed since HardwareRequests are Async)
		/// </summary>
		/// <param name="deviceName">The devices name.</param>
		public void setDeviceName(string deviceName) 
		{
			((XmlElement)Doc.FirstChild).SetAttribute("devId", deviceName);
		}

		/// <summary>
		/// Returns null until a constructor has set Doc. For a built CountingStopped it gives text
		/// shaped like &lt;CAMessage devId="UNKNOWN"&gt;&lt;CountingStopped
		/// responseType="AckNak"&gt;&lt;Operation&gt;name&lt;/Operation&gt;&lt;/CountingStopped&gt;&lt;/CAMessage&gt;.
		/// </summary>
		public string Message
		{ get { return Doc==null?null:Doc.InnerXml.ToString();}}

		/// <summary>
		/// Base behaviour keeps duplicates: adding "a"="1" and then "a"="2" makes GetProperty("a")
		/// return "1,2", because NameValueCollection joins the values of a repeated key with
		/// commas.
		/// </summary>
		public virtual void AddProperty(string name, string value) 
		{
			nvc.Add(name,value);
		}

		/// <summary>
		/// Returns null for a name that was never added.
		/// </summary>
		public virtual string GetProperty(string name)
		{ return nvc[name]; }

		/// <summary>
		/// Replaces any existing document, so calling it again after a derived constructor has run
		/// drops that constructor's content. The root is appended first, which is why later code
		/// can reach it as Doc.FirstChild.
		/// </summary>
		public virtual void InitializeMessage() 
		{
			Doc = new XmlDocument();
			XmlElement Rt = Doc.CreateElement("CAMessage");
			Rt.SetAttribute("devId", "UNKNOWN");
			Doc.AppendChild(Rt);
		}
		#endregion

		/// <summary>
		/// Each derived class returns its own fixed value. Several constructors use its ToString()
		/// as the element name, so the element name equals the CAMessageType member name.
		/// </summary>
		public abstract CAMessageType Type{get;}
	}

	/// <summary>
	/// Carries an operation, a machine name and an integer response. Unlike most classes here, it
	/// adds no responseType attribute.
	/// </summary>
	public class CACollectionProcessMessage: CAMessage
	{
		/// <summary>
		/// Gets the Operation.
		/// </summary>
		public OperationMode Operation { get; private set; }

		/// <summary>
		/// Gets the Machine.
		/// </summary>
		public string Machine { get; private set; }

		/// <summary>
		/// Gets the Response.
		/// </summary>
		public int Response { get; private set; }

		/// <summary>
		/// Sets the properties before building so that the Operation text is taken from the stored
		/// value. The child element is attached under the root last, after all three sub-elements
		/// are filled.
		/// </summary>
		private void BuildMessage(OperationMode op, string machine, int resp)
		{
			Operation = op;
			Machine = machine;
			Response = resp;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CACollectionProcessMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			// Enum.GetName yields null for a value that OperationMode does not define, so such a
			// value leaves the Operation element without usable text.
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), Operation)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Machine");
			txt = Doc.CreateTextNode(machine);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Response");
			txt = Doc.CreateTextNode(resp.ToString());
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public CACollectionProcessMessage(OperationMode op, string machine, int resp)
		{
			BuildMessage(op, machine, resp);
		}

		/// <summary>
		/// Uses 1 as the response when none is given.
		/// </summary>
		public CACollectionProcessMessage(OperationMode op, string machine)
		{
			BuildMessage(op, machine, 1);
		}

		/// <summary>
		/// Wraps a received document without rebuilding it. A missing or empty Operation element
		/// makes the lookup return null and the constructor throw, and text that is not an
		/// OperationMode name makes Enum.Parse throw.
		/// </summary>
		public CACollectionProcessMessage(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			Operation = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			XmlNodeList n = Doc.GetElementsByTagName("Machine");
			// Machine stays null when the element is missing or empty.
			if (n.Count > 0)
			{
				node = n[0];
				if (node.HasChildNodes) 
				{ Machine = node.FirstChild.Value.ToString(); }
			}
			n = Doc.GetElementsByTagName("Response");
			// Response stays 0 when the element is missing or empty; non-numeric text makes
			// Convert.ToInt32 throw a FormatException.
			if (n.Count > 0)
			{
				node = n[0];
				if (node.HasChildNodes) 
				{ Response = Convert.ToInt32(node.FirstChild.Value.ToString()); }
			}
		}

		public override CAMessageType Type
		{ get { return CAMessageType.CACollectionProcessMessage;} }
	}

	/// <summary>
	/// Holds only an operation and marks the reply kind as AckNak. StopCounting, GetCounts,
	/// GetDevCfgEx and ListAvailDev build and parse the same one-element shape and differ only in
	/// element name and responseType.
	/// </summary>
	public class CountingStopped: CAMessage
	{
		#region Data
		private OperationMode opmode;
		#endregion
		
		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.CountingStopped; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		#endregion

		#region Constructors
		public CountingStopped(OperationMode op)
		{
			opmode = op;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			// ToString writes the member name for a defined value. For an undefined value it
			// writes the number, which Enum.Parse in the reading constructor also accepts.
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		/// <summary>
		/// Reads only Operation; a missing Operation element makes the constructor throw.
		/// </summary>
		public CountingStopped(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
		}
		#endregion
	}

	/// <summary>
	/// Adds a pocket number, which is kept as a string and not converted.
	/// </summary>
	public class PocketCancelled: CAMessage
	{
		#region Data
		private OperationMode opmode;
		private string pocketNumber;
		#endregion

		#region Properties
		public override CAMessageType Type
		{ get{ return CAMessageType.PocketCancelled; }}
		
		public OperationMode Operation
		{ get{ return opmode; } }

		public string PocketNumber
		{ get{ return pocketNumber; } }
		#endregion

		#region Constructors
		public PocketCancelled(OperationMode op, string pocketNumber)
		{
			opmode = op;
			this.pocketNumber = pocketNumber;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("PocketNumber");
			ele.InnerText = pocketNumber;
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public PocketCancelled(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			XmlNodeList n = Doc.GetElementsByTagName("PocketNumber");
			// A missing PocketNumber element leaves pocketNumber null.
			if (n.Count > 0)
			{ pocketNumber = n.Item(0).InnerText; }
		}
		#endregion
	}

	public class StopCounting: CAMessage
	{
		#region Data
		private OperationMode opmode;
		#endregion
		
		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.StopCounting; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		#endregion

		#region Constructors
		public StopCounting(OperationMode op)
		{
			opmode = op;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public StopCounting(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
		}
		#endregion
	}

	public class GetCounts: CAMessage
	{
		#region Data
		private OperationMode opmode;
		#endregion
		
		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.GetCounts; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		#endregion

		#region Constructors
		public GetCounts(OperationMode op)
		{
			opmode = op;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			// Uses Enum.GetName, unlike the sibling classes that use ToString. The two agree for
			// defined values, but only ToString produces text for an undefined one.
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public GetCounts(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
		}
		#endregion
	}

	public class GetDevCfgEx: CAMessage
	{
		#region Data
		private OperationMode opmode;
		#endregion

		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.GetDevCfgEx; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		#endregion

		#region Constructors
		public GetDevCfgEx(OperationMode op)
		{
			opmode = op;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			// Marks this request as expecting a Response reply rather than an AckNak.
			Rt.SetAttribute("responseType", "Response");
			XmlElement ele = Doc.CreateElement("Operation");
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public GetDevCfgEx(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
		}
		#endregion
	}

	/// <summary>
	/// Carries an operation plus the number of documents to count, written as decimal text.
	/// </summary>
	public class StartCountingN: CAMessage
	{
		#region Data
		private OperationMode opmode;
		private int docCount;
		#endregion
		
		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.StartCountingN; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		
		public int DocCount
		{ get { return this.docCount;} }
		#endregion

		#region Constructors
		public StartCountingN(OperationMode op, int docCount)
		{
			opmode = op;
			this.docCount = docCount;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("DocCount");
			ele.InnerText = docCount.ToString();
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public StartCountingN(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			XmlNodeList n = Doc.GetElementsByTagName("DocCount");
			// docCount stays 0 when the element is absent; text that is not an int makes int.Parse
			// throw.
			if (n.Count > 0)
			{ docCount = int.Parse(n.Item(0).InnerText); }
		}
		#endregion
	}

	/// <summary>
	/// Requests a Response reply. Its Type override comes last in the class, but the constructor
	/// can still use it because the override is in place before any constructor body runs.
	/// </summary>
	public class ListAvailDev: CAMessage
	{
		#region Data
		OperationMode opmode;
		#endregion

		#region Properties
		public OperationMode Operation
		{ get{return opmode;}}
		#endregion

		#region Constructors
		public ListAvailDev(OperationMode op)
		{
			opmode = op;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "Response");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public ListAvailDev(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
		}
		#endregion

		public override CAMessageType Type
		{ get { return CAMessageType.ListAvailDev;}}
	}

	/// <summary>
	/// Describes one processed document: operation, currency, denomination, type, sequence number,
	/// serial, pocket and optional front and back images. Images travel as Base64 text inside the
	/// XML.
	/// </summary>
	public class Document: CAMessage
	{
		#region Data
		private OperationMode opmode;
		private string currency;
		private string denomination;
		private string docType;
		private string serial;
		private uint sequenceNumber;
		private int pocketNumber;
		private byte[] frontImage;
		private byte[] backImage;
		#endregion
		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.Document; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		
		public string Serial
		{ get { return serial;}}
		
		public uint SequenceNumber
		{ get { return sequenceNumber;}}
		
		public string DocType
		{ get { return docType;}}
		
		public string Denomination
		{ get { return denomination;}}
		
		public string Currency
		{ get { return currency;}}
		
		public byte[] BackImage
		{ get{ return backImage;} }
		
		public byte[] FrontImage
		{ get{ return frontImage;} }
		
		public int PocketNumber
		{ get{ return pocketNumber;} }
		#endregion
	

		#region Constructors
		/// <summary>
		/// The image arrays are stored by reference, not copied. A null image is left out of the
		/// XML completely rather than written as an empty element.
		/// </summary>
		public Document(OperationMode op, string currency, string denomination, 
			string docType, uint sequenceNumber, string serial, 
			byte[] frontImage, byte[] backImage, int pocketNumber)
		{
			opmode = op;
			this.currency = currency;
			this.denomination = denomination;
			this.docType = docType;
			this.sequenceNumber = sequenceNumber;
			this.serial = serial;
			this.pocketNumber = pocketNumber;
			this.frontImage = frontImage;
			this.backImage = backImage;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Currency");
			ele.InnerText = currency;
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Denomination");
			ele.InnerText = denomination;
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("DocType");
			ele.InnerText = docType;
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("SequenceNumber");
			ele.InnerText = sequenceNumber.ToString();
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Serial");
			ele.InnerText = serial;
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("PocketNumber");
			ele.InnerText = pocketNumber.ToString();
			Rt.AppendChild(ele);
			if (frontImage != null)
			{
				ele = Doc.CreateElement("FrontImage");
				// Base64 turns every 3 bytes into 4 characters; for example the bytes {1, 2, 3}
				// become "AQID".
				ele.InnerText = Convert.ToBase64String(frontImage, 0, frontImage.Length);
				Rt.AppendChild(ele);
			}
			if (backImage != null)
			{
				ele = Doc.CreateElement("BackImage");
				ele.InnerText = Convert.ToBase64String(backImage, 0, backImage.Length);
				Rt.AppendChild(ele);
			}
			Doc.FirstChild.AppendChild(Rt);
		}

		/// <summary>
		/// Each field except Operation is optional. A missing element leaves its default value:
		/// null for strings and images, 0 for numbers.
		/// </summary>
		public Document(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			XmlNodeList n = Doc.GetElementsByTagName("Currency");
			if (n.Count > 0)
			{ currency = n.Item(0).InnerText; }
			n = Doc.GetElementsByTagName("Denomination");
			if (n.Count > 0)
			{ denomination = n.Item(0).InnerText; }
			n = Doc.GetElementsByTagName("DocType");
			if (n.Count > 0)
			{ docType = n.Item(0).InnerText; }
			n = Doc.GetElementsByTagName("SequenceNumber");
			// Convert.ToUInt32 throws on negative text or on values above 4294967295, for example
			// 4294967296.
			if (n.Count > 0)
			{ sequenceNumber = Convert.ToUInt32(n.Item(0).InnerText); }
			n = Doc.GetElementsByTagName("Serial");
			if (n.Count > 0)
			{ serial = n.Item(0).InnerText; }
			n = Doc.GetElementsByTagName("FrontImage");
			// An absent FrontImage element keeps frontImage null, which matches a sender that
			// passed no image.
			if (n.Count > 0)
			{ frontImage = Convert.FromBase64String(n.Item(0).InnerText);}
			n = Doc.GetElementsByTagName("BackImage");
			if (n.Count > 0)
			{ backImage = Convert.FromBase64String(n.Item(0).InnerText);}
			n = Doc.GetElementsByTagName("PocketNumber");
			if (n.Count > 0)
			{ pocketNumber = int.Parse(n.Item(0).InnerText);}
		}
		#endregion
	}

	/// <summary>
	/// Turns double-document detection on or off. The flag travels as the word On or Off in a
	/// Detection element.
	/// </summary>
	public class SetDoubleDetect: CAMessage
	{
		#region Data
		private OperationMode opmode;
		private bool doubleDetection;
		#endregion
		
		#region Properties
		public override CAMessageType Type
		{ get { return CAMessageType.SetDoubleDetect; }}
		
		public OperationMode Operation
		{ get { return opmode;} }
		
		public bool DoubleDetection
		{ get { return doubleDetection;} }
		#endregion

		#region Constructors
		public SetDoubleDetect(OperationMode op, bool doubleDetection)
		{
			opmode = op;
			this.doubleDetection = doubleDetection;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement(Type.ToString());
			Rt.SetAttribute("responseType", "AckNak");
			XmlElement ele = Doc.CreateElement("Operation");
			ele.InnerText = opmode.ToString();
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Detection");
			ele.InnerText = doubleDetection? "On":"Off";
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public SetDoubleDetect(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			XmlNodeList n = Doc.GetElementsByTagName("Detection");
			if (n.Count > 0)
			{ doubleDetection = (n.Item(0).InnerText.ToLower() == "on"); }
		}
		#endregion
	}

	/// <summary>
	/// Carries an operation, a parameter type and an optional set of named features. Each feature
	/// is written as a child element of Features, named after its key.
	/// </summary>
	public class CAParameterMessage: CAMessage
	{
		#region Data
		private OperationMode opmode;
		private ParameterType paramtype;
		/// <summary>
		/// Separate from the base class's private collection; the overrides of AddProperty and
		/// GetProperty below use this one.
		/// </summary>
		NameValueCollection nvc;
		#endregion

		#region Properties
		public OperationMode Operation
		{ get { return this.opmode;} }
		
		public ParameterType ParameterType
		{ get { return paramtype;}}
		
		public NameValueCollection Parameters
		{ get {
				  // Returns a new empty collection without storing it, so adding to the returned
				  // object has no effect while nvc is null.
				  if (nvc == null) return new NameValueCollection(); 
				  return nvc;
			  } }
		#endregion

		#region Constructors
		public CAParameterMessage(OperationMode op, ParameterType param, NameValueCollection attributes)
		{
			opmode = op;
			paramtype = param;
			// Keeps the caller's collection itself, so later changes the caller makes show up in
			// Parameters but not in the XML already built.
			nvc = attributes;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CAParameterMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Parameter");
			txt = Doc.CreateTextNode(
				Enum.GetName(typeof(ParameterType), paramtype)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			// The Features element is written even when attributes is null, in which case it stays
			// empty.
			XmlElement etl = Doc.CreateElement("Features");
			Rt.AppendChild(etl);
			if (nvc != null)
			{
				foreach (string key in nvc.AllKeys)
				{
					// Each key becomes an element name, so a key that is not a valid XML name
					// makes CreateElement throw. A key added more than once yields one element
					// whose text is the comma-joined values.
					ele = Doc.CreateElement(key);
					txt = Doc.CreateTextNode(nvc.Get(key));
					ele.AppendChild(txt);
					etl.AppendChild(ele);
				}
			}
			Doc.FirstChild.AppendChild(Rt);
		}

		/// <summary>
		/// Writes no Features element; AddProperty creates it on first use.
		/// </summary>
		public CAParameterMessage(OperationMode op, ParameterType param)
		{
			opmode = op;
			paramtype = param;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CAParameterMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Parameter");
			txt = Doc.CreateTextNode(
				Enum.GetName(typeof(ParameterType), paramtype)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public CAParameterMessage(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			node = Doc.GetElementsByTagName("Parameter")[0];
			paramtype = (ParameterType) Enum.Parse(typeof(ParameterType), node.FirstChild.Value.ToString());
			// With no Features element, nl still holds the empty Features list, so the loop below
			// runs zero times and nvc stays null.
			XmlNodeList nl = Doc.GetElementsByTagName("Features");
			if (nl.Count > 0)
			{
				node = nl[0];
				nl = node.ChildNodes;
				if (nvc == null)
					nvc = new NameValueCollection();
			}
			for (int i=0;i<nl.Count;i++)
			{
				XmlNode nn = nl.Item(i);
				// Expects every feature element to have a text child, since a feature element with
				// no text makes FirstChild.Value throw. Element names become keys in document
				// order.
				nvc.Add(nn.Name, nn.FirstChild.Value.ToString());
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Updates both the collection and the XML so that Parameters and Message stay in step.
		/// </summary>
		public override void AddProperty(string FeatureName, string Value)
		{
			if (nvc == null) nvc = new NameValueCollection();
			nvc.Add(FeatureName, Value);
			// The XmlNodeList indexer returns null for an index that is out of range, and that
			// null is what signals a missing Features element.
			XmlNode nl = Doc.GetElementsByTagName("Features")[0];
			if (nl == null)
			{
				nl = Doc.CreateElement("Features");
				// Attaches the new Features element to the CAParameterMessage element, not to the
				// root.
				Doc.GetElementsByTagName("CAParameterMessage")[0].AppendChild(nl);
			}
			XmlElement ele = Doc.CreateElement(FeatureName);
			XmlText txt = Doc.CreateTextNode(Value); 
			ele.AppendChild(txt);
			nl.AppendChild(ele);
		}

		public override string GetProperty(string FeatureName)
		{
			// The catch turns the NullReferenceException from a null nvc into a null result. A key
			// that is missing also gives null, because Get returns null for it.
			try
			{ return nvc.Get(FeatureName); } 
			catch
			{ return null; }
		}
		#endregion

		public override CAMessageType Type
		{ get { return CAMessageType.CAParameterMessage;} }
	}

	/// <summary>
	/// Carries database connection details in one of three shapes, data source and catalog, server
	/// and database, or a single information string, or only an operation. The reading constructor
	/// accepts any of these shapes.
	/// </summary>
	public class CADatabaseMessage: CAMessage
	{
		#region Data
		private OperationMode opmode;
		private string srvr;
		private string db;
		private string source;
		private string initCatalog;
		private bool security;
		private string uid;
		private string pwd;
		private string dbInfo;
		#endregion

		#region Properties
		public OperationMode Operation
		{ get { return opmode;} }
		
		/// <summary>
		/// This getter and the other string getters below store "" in place of null on first read,
		/// so none of them ever returns null.
		/// </summary>
		public string Server
		{ get { if (srvr==null) srvr="";return srvr;} }

		public string Database
		{ get { if (db==null) db="";return db;} }

		public string DataSource
		{ get { if (source==null) source="";return source;} }

		public string InitialCatalog
		{ get { if (initCatalog==null) initCatalog="";return initCatalog;} }

		public bool IntegratedSecurity
		{ get { return security;}}
		
		public string UserId
		{ get { if (uid==null) uid="";return uid;} }

		public string Password
		{ get { if (pwd==null) pwd="";return pwd;} }

		public string DataBaseInformation
		{ get { if (dbInfo==null) dbInfo="";return dbInfo;} }
		#endregion

		#region Constructors
		/// <summary>
		/// A null string argument still produces its element, left empty. A reader then sees an
		/// element with no child nodes and leaves the matching field null.
		/// </summary>
		public CADatabaseMessage(OperationMode op, string DataSource, string InitialCatalog, bool IntegratedSecurity, string UserID, string Password)
		{
			opmode = op;
			source = DataSource;
			initCatalog = InitialCatalog;
			security = IntegratedSecurity;
			uid = UserID;
			pwd = Password;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CADatabaseMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("DataSource");
			if (source != null)
			{
				txt = Doc.CreateTextNode(source);
				ele.AppendChild(txt);
			}
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("InitialCatalog");
			if (initCatalog != null)
			{
				txt = Doc.CreateTextNode(initCatalog);
				ele.AppendChild(txt);
			}
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("IntegratedSecurity");
			// Writes "True" or "False", which is the form Convert.ToBoolean reads back.
			txt = Doc.CreateTextNode(security.ToString());
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("UserID");
			if (uid != null)
			{
				txt = Doc.CreateTextNode(uid);
				ele.AppendChild(txt);
			}
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Password");
			if (pwd != null)
			{
				txt = Doc.CreateTextNode(pwd);
				ele.AppendChild(txt);
			}
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		/// <summary>
		/// Emits Server and Database instead of DataSource, InitialCatalog and IntegratedSecurity.
		/// IntegratedSecurity therefore reads back as false.
		/// </summary>
		public CADatabaseMessage(OperationMode op, string server, string database, string userid, string password)
		{
			opmode = op;
			srvr = server;
			db = database;
			uid = userid;
			pwd = password;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CADatabaseMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Server");
			if (srvr != null)
			{ txt = Doc.CreateTextNode(srvr);
				ele.AppendChild(txt); }
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Database");
			if (db != null)
			{ txt = Doc.CreateTextNode(db);
				ele.AppendChild(txt); }
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("UserID");
			if (uid != null)
			{ txt = Doc.CreateTextNode(uid);
				ele.AppendChild(txt); }
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("Password");
			if (pwd != null)
			{ txt = Doc.CreateTextNode(pwd);
				ele.AppendChild(txt); }
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		/// <summary>
		/// Emits only the Operation and DatabaseInformation elements.
		/// </summary>
		public CADatabaseMessage(OperationMode op, string dbInformation)
		{
			opmode = op;
			dbInfo = dbInformation;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CADatabaseMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			ele = Doc.CreateElement("DatabaseInformation");
			if (dbInfo != null)
			{ txt = Doc.CreateTextNode(dbInfo);
				ele.AppendChild(txt); }
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		public CADatabaseMessage(OperationMode op)
		{
			opmode = op;
			InitializeMessage();
			XmlElement Rt = Doc.CreateElement("CADatabaseMessage");
			XmlElement ele = Doc.CreateElement("Operation");
			XmlText txt = Doc.CreateTextNode(
				Enum.GetName(typeof(OperationMode), opmode)
				);
			ele.AppendChild(txt);
			Rt.AppendChild(ele);
			Doc.FirstChild.AppendChild(Rt);
		}

		/// <summary>
		/// Tries every element that any of the building constructors might write. Each one is
		/// optional, and a missing or empty element leaves its field null, or false for
		/// IntegratedSecurity.
		/// </summary>
		public CADatabaseMessage(XmlDocument DocIn)
		{
			Doc = DocIn;
			XmlNode node = Doc.GetElementsByTagName("Operation")[0];
			opmode = (OperationMode) Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());
			XmlNodeList nl = Doc.GetElementsByTagName("DatabaseInformation");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ dbInfo = node.FirstChild.Value.ToString(); }
			}
			nl = Doc.GetElementsByTagName("DataSource");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ source = node.FirstChild.Value.ToString(); }
			}
			nl = Doc.GetElementsByTagName("InitialCatalog");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ initCatalog = node.FirstChild.Value.ToString(); }
			}
			nl = Doc.GetElementsByTagName("IntegratedSecurity");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ security = Convert.ToBoolean(node.FirstChild.Value.ToString()); }
			}
			nl = Doc.GetElementsByTagName("Server");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ srvr = node.FirstChild.Value.ToString(); }
			}
			// Tag matching is exact, so this lookup does not match the DatabaseInformation
			// element.
			nl = Doc.GetElementsByTagName("Database");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ db = node.FirstChild.Value.ToString(); }
			}
			nl = Doc.GetElementsByTagName("UserID");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ uid = node.FirstChild.Value.ToString(); }
			}
			nl = Doc.GetElementsByTagName("Password");
			if (nl.Count > 0)
			{
				node = nl[0];
				if (node.HasChildNodes) 
				{ pwd = node.FirstChild.Value.ToString(); }
			}
		}
		#endregion

		public override CAMessageType Type
		{ get { return CAMessageType.CADatabaseMessage;} }
	}
}
