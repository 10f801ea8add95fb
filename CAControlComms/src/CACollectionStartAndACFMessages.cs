/*
 * Two message types build and read the XML bodies exchanged with the Host for a Host retrieved
 * diagnostic collection: the first carries an operation, a target and an integer response, and the
 * second carries an operation, a machine, an id and a fixed set of numeric readings. Each type has
 * writing constructors that call InitializeMessage, create one root element named after the class,
 * append one child element per value and attach that root under Doc.FirstChild. A second
 * constructor wraps a received XmlDocument and looks each value up by tag name, so the element
 * names used when writing and reading must match exactly, while their order does not matter. The
 * ACF writer takes every value as text from ACFDataStr, and the reader converts the same elements
 * into the unsigned integers of ACFData.
 */
using System;
using System.Xml;
namespace CAControlComms
{
    /// <summary>
    /// This is used by the files that get sent to the Host for a Host retrieved diagnostic collection.
    /// </summary>
    public class CACollectionStartMessage : CAMessage
    {
      
        /// <summary>
        /// Builds an outgoing message whose Response element is always written as "0". Only
        /// Operation is set on this object; machineTarget and response keep their defaults of null
        /// and 0, because these values go only into the XML.
        /// </summary>
        public CACollectionStartMessage(OperationMode op, string theTarget)
        {
            // Operation is assigned before the XML is built because the Operation element's text
            // is taken from this property.
            Operation = op;
            // InitializeMessage is called before any use of Doc, because every element below is
            // created from Doc and the root is finally attached under Doc.FirstChild, which must
            // exist by then.
            InitializeMessage();
            System.Xml.XmlElement root = Doc.CreateElement("CACollectionStartMessage");
            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            // Enum.GetName gives the member name, which is the text the reading constructor later
            // hands to Enum.Parse; for a value that is not a defined OperationMode member it
            // returns null.
            System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));

            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("Target");
            txt = Doc.CreateTextNode(theTarget);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);


            newChild = Doc.CreateElement("Response");
            // (0).ToString() yields "0", so the reading constructor parses a response of 0 from
            // every message built by this overload.
            txt = Doc.CreateTextNode((0).ToString());
            newChild.AppendChild(txt);
            root.AppendChild(newChild);
            // The root is attached last; elements made by Doc.CreateElement are not part of the
            // document until appended, so nothing is visible under Doc.FirstChild before this
            // line.
            Doc.FirstChild.AppendChild(root);
        }
        /// <summary>
        /// Same layout as the two-argument overload, but Response carries the caller's value; as
        /// there, machineTarget and response on this object stay at their defaults.
        /// </summary>
        public CACollectionStartMessage(OperationMode op, string theTarget, int response)
        {
            Operation = op;
            InitializeMessage();
            System.Xml.XmlElement root = Doc.CreateElement("CACollectionStartMessage");
            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));

            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("Target");
            txt = Doc.CreateTextNode(theTarget);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("Response");
            // response.ToString() gives decimal text, e.g. 3 becomes "3", which the reading
            // constructor turns back into 3 with Convert.ToInt32.
            txt = Doc.CreateTextNode(response.ToString());
            newChild.AppendChild(txt);
            root.AppendChild(newChild);
            Doc.FirstChild.AppendChild(root);
        }
        /// <summary>
        /// Reads a received document. GetElementsByTagName searches the whole document in document
        /// order, so each value comes from the first element with that name anywhere in it, not
        /// only from under a CACollectionStartMessage root.
        /// </summary>
        public CACollectionStartMessage(System.Xml.XmlDocument DocIn)
        {
            Doc = DocIn;
            System.Xml.XmlNode node;
            

            // Operation is the one required element: Item(0) returns null when no such element
            // exists, and the next line then throws NullReferenceException; an Operation element
            // with no text fails the same way on FirstChild.
            node = Doc.GetElementsByTagName("Operation").Item(0);
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not an OperationMode member.
            Operation = (OperationMode)Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());

            XmlNodeList nodeList = Doc.GetElementsByTagName("Target");

            // Target and Response are optional: a missing element or one with no child nodes
            // leaves machineTarget null and response 0.
            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("Target").Item(0);
                if (node.HasChildNodes == true)
                {
                    // Only the first child's value is taken; for an element holding a single text
                    // node that is the whole target string.
                    this.machineTarget = node.FirstChild.Value.ToString();
                }
            }

            nodeList = Doc.GetElementsByTagName("Response");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("Response").Item(0);
                if (node.HasChildNodes == true)
                {
                    // Convert.ToInt32 throws FormatException for non-numeric text and
                    // OverflowException for values outside the int range, so one bad Response
                    // aborts the constructor.
                    this.response = Convert.ToInt32(node.FirstChild.Value.ToString());
                }
            }
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.CACollectionStartMessage; }
        }
        /// <summary>
        /// Set by every constructor, from the argument when writing and from the Operation element
        /// when reading.
        /// </summary>
        public OperationMode Operation { get; private set; }
        /// <summary>
        /// Filled only by the XmlDocument constructor, from the first Target element's text.
        /// </summary>
        public string machineTarget { get; private set; }
        /// <summary>
        /// Filled only by the XmlDocument constructor; stays 0 when no Response text is present.
        /// </summary>
        public int response { get; private set; }

    }
    /// <summary>
    /// This is used by the files that get sent to the Host for a Host retrieved diagnostic collection.
    /// </summary>
    public class CACollectionACFMessage : CAMessage
    {
        /// <summary>
        /// Parsed form of the readings, filled by the XmlDocument constructor; each field stays 0
        /// when its element is absent or empty.
        /// </summary>
        public class ACFData
        {
            public ACFData()
            {
                // Exactly four zone entries are created up front so the reader can assign
                // Data.MagZone[0] through Data.MagZone[3] directly; without them those assignments
                // would throw NullReferenceException.
                MagZone = new MagZoneData[4];
                for (int i = 0; i < 4; ++i)
                {
                    MagZone[i] = new MagZoneData();
                }
            }

            public uint leftRUV { get; set; }
            public uint leftRFL { get; set; }

            public uint leftTUV { get; set; }

            public uint rightRUV { get; set; }
            public uint rightRLF { get; set; }

            public uint rightTUV { get; set; }

            public uint topIrDiff { get; set; }
            public uint bottomIrDiff { get; set; }

            /// <summary>
            /// Written to and read from the lowercase element "bitmap"; XML names are
            /// case-sensitive, so that spelling has to be kept on both sides.
            /// </summary>
            public uint bitMap { get; set; }

            public uint leftZMag { get; set; }
            public uint rightZMag { get; set; }

            /// <summary>
            /// The setter is public; replacing the array with one of fewer than four entries, or
            /// with null entries, makes the reader's fixed indexes 0 to 3 throw.
            /// </summary>
            public MagZoneData[] MagZone
            {
                get; set;
            }
        }
        /// <summary>
        /// Four readings of one zone group; MagZone[2].thirdZone, for example, is read from the
        /// element MagZone2ThirdZone.
        /// </summary>
        public class MagZoneData
        {
            public uint firstZone
            {
                get;
                set;
            }

            public uint secondZone
            {
                get;
                set;
            }

            public uint thirdZone
            {
                get;
                set;
            }

            public uint fourthZone
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Text form of the readings, used as input by the writing constructor; each string is
        /// written unchanged as element text and is read back with Convert.ToUInt32, so it
        /// round-trips only when it is unsigned integer text such as "4095".
        /// </summary>
        public class ACFDataStr
        {
            public ACFDataStr()
            {
                // As in ACFData, four entries are preallocated; the writer reads MagZones[0] to
                // MagZones[3] and would throw on a shorter array or a null entry.
                MagZones = new MagZoneDataStr[4];
                for (int i = 0; i < 4; ++i)
                {
                    MagZones[i] = new MagZoneDataStr();
                }
            }
            public string leftRUV { get; set; }
            public string leftRFL { get; set; }
            public string leftTUV { get; set; }
            public string rightRUV { get; set; }
            public string rightRLF { get; set; }
            public string rightTUV { get; set; }
            public string topIrDiff { get; set; }
            public string bottomIrDiff { get; set; }

            public string bitMap { get; set; }

            public string leftZMag { get; set; }
            public string rightZMag { get; set; }

            public MagZoneDataStr[] MagZones
            {
                get;
                set;
            }
        }

        /// <summary>
        /// String counterpart of MagZoneData; each value goes into an element named from its array
        /// index and position, e.g. MagZones[1].fourthZone becomes MagZone1FourthZone.
        /// </summary>
        public class MagZoneDataStr
        {
            public string firstZone
            {
                get;
                set;
            }

            public string secondZone
            {
                get;
                set;
            }

            public string thirdZone
            {
                get;
                set;
            }

            public string fourthZone
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Builds an outgoing ACF message from text values. Only Operation is set on this object;
        /// Machine, Id and Data stay null, 0 and null, because the values go only into the XML.
        /// </summary>
        public CACollectionACFMessage(OperationMode op, string newId, string machine, ACFDataStr acf)
        {
            Operation = op;
            InitializeMessage();
            System.Xml.XmlElement root = Doc.CreateElement("CACollectionACFMessage");
            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), Operation));

            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            // The machine text is written as given and read back unchanged as a string.
            newChild = Doc.CreateElement("Machine");
            txt = Doc.CreateTextNode(machine);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);


            // The id is written as given but read back with Convert.ToUInt32, so it round-trips
            // only when it is numeric text within the uint range, e.g. "1024".
            newChild = Doc.CreateElement("ID");
            txt = Doc.CreateTextNode(newId);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            // The eleven readings are written in alphabetical order of their element names; the
            // reader finds them by name, so this order carries no meaning.
            newChild = Doc.CreateElement("bitmap");
            txt = Doc.CreateTextNode(acf.bitMap);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("bottomIrDiff");
            txt = Doc.CreateTextNode(acf.bottomIrDiff);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("leftRFL");
            txt = Doc.CreateTextNode(acf.leftRFL);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("leftRUV");
            txt = Doc.CreateTextNode(acf.leftRUV);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("leftTUV");
            txt = Doc.CreateTextNode(acf.leftTUV);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("leftZMag");
            txt = Doc.CreateTextNode(acf.leftZMag);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("rightRLF");
            txt = Doc.CreateTextNode(acf.rightRLF);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("rightRUV");
            txt = Doc.CreateTextNode(acf.rightRUV);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("rightTUV");
            txt = Doc.CreateTextNode(acf.rightTUV);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("rightZMag");
            txt = Doc.CreateTextNode(acf.rightZMag);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("topIrDiff");
            txt = Doc.CreateTextNode(acf.topIrDiff);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            #region align zones

            // The sixteen zone values follow, four per group, named
            // MagZone{index}{First|Second|Third|Fourth}Zone; the reader uses the same sixteen
            // names.
            newChild = Doc.CreateElement("MagZone0FirstZone");
            txt = Doc.CreateTextNode(acf.MagZones[0].firstZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone0SecondZone");
            txt = Doc.CreateTextNode(acf.MagZones[0].secondZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone0ThirdZone");
            txt = Doc.CreateTextNode(acf.MagZones[0].thirdZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone0FourthZone");
            txt = Doc.CreateTextNode(acf.MagZones[0].fourthZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone1FirstZone");
            txt = Doc.CreateTextNode(acf.MagZones[1].firstZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone1SecondZone");
            txt = Doc.CreateTextNode(acf.MagZones[1].secondZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone1ThirdZone");
            txt = Doc.CreateTextNode(acf.MagZones[1].thirdZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone1FourthZone");
            txt = Doc.CreateTextNode(acf.MagZones[1].fourthZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone2FirstZone");
            txt = Doc.CreateTextNode(acf.MagZones[2].firstZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone2SecondZone");
            txt = Doc.CreateTextNode(acf.MagZones[2].secondZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone2ThirdZone");
            txt = Doc.CreateTextNode(acf.MagZones[2].thirdZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone2FourthZone");
            txt = Doc.CreateTextNode(acf.MagZones[2].fourthZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone3FirstZone");
            txt = Doc.CreateTextNode(acf.MagZones[3].firstZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone3SecondZone");
            txt = Doc.CreateTextNode(acf.MagZones[3].secondZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone3ThirdZone");
            txt = Doc.CreateTextNode(acf.MagZones[3].thirdZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("MagZone3FourthZone");
            txt = Doc.CreateTextNode(acf.MagZones[3].fourthZone);
            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            #endregion align zones

            // Attaching the root last places all thirty children (operation, machine, id, eleven
            // readings and sixteen zone values) under Doc.FirstChild in one step.
            Doc.FirstChild.AppendChild(root);

        }
        /// <summary>
        /// Reads a received ACF message into Machine, Id and Data. Each value comes from the first
        /// element with its tag name anywhere in the document, and any missing or empty optional
        /// element leaves the matching value at its default of null or 0.
        /// </summary>
        public CACollectionACFMessage(System.Xml.XmlDocument DocIn)
        {
            Doc = DocIn;
            System.Xml.XmlNode node;
            // Data is created before anything is read so every reading has a default of 0 and the
            // four MagZone entries exist for the zone assignments further down.
            Data = new ACFData();

            // Operation is the only required element: if it is missing or empty the next line
            // throws, and a name that is not an OperationMode member makes Enum.Parse throw
            // ArgumentException.
            node = Doc.GetElementsByTagName("Operation").Item(0);
            Operation = (OperationMode)Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());


            // Each optional element is fetched twice by name, once to count and once to take
            // Item(0); both calls return the same first match.
            XmlNodeList nodeList = Doc.GetElementsByTagName("Machine");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("Machine").Item(0);
                if (node.HasChildNodes == true)
                {
                    Machine = node.FirstChild.Value.ToString();
                }
            }

            nodeList = Doc.GetElementsByTagName("ID");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("ID").Item(0);
                if (node.HasChildNodes == true)
                {
                    // Convert.ToUInt32 throws FormatException for non-numeric text and
                    // OverflowException for negative values or values above 4294967295.
                    this.Id = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }



            nodeList = Doc.GetElementsByTagName("bitmap");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("bitmap").Item(0);
                if (node.HasChildNodes == true)
                {
                    // Readings parse the same way as the id; a single bad value throws out of the
                    // constructor, so no message object is produced.
                    this.Data.bitMap = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("bottomIrDiff");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("bottomIrDiff").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.bottomIrDiff = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("leftRFL");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("leftRFL").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.leftRFL = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("leftRUV");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("leftRUV").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.leftRUV = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("leftTUV");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("leftTUV").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.leftTUV = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("leftZMag");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("leftZMag").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.leftZMag = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("rightRLF");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("rightRLF").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.rightRLF = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("rightRUV");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("rightRUV").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.rightRUV = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("rightTUV");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("rightTUV").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.rightTUV = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("rightZMag");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("rightZMag").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.rightZMag = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("topIrDiff");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("topIrDiff").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.topIrDiff = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            #region align zones

            // Zone values are read from the sixteen names the writer uses, MagZone0FirstZone
            // through MagZone3FourthZone, into Data.MagZone[0] to Data.MagZone[3].
            nodeList = Doc.GetElementsByTagName("MagZone0FirstZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone0FirstZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    // For example, an element whose text is "12" sets Data.MagZone[0].firstZone to
                    // 12.
                    this.Data.MagZone[0].firstZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone0SecondZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone0SecondZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[0].secondZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone0ThirdZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone0ThirdZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[0].thirdZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone0FourthZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone0FourthZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[0].fourthZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone1FirstZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone1FirstZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[1].firstZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone1SecondZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone1SecondZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[1].secondZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone1ThirdZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone1ThirdZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[1].thirdZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone1FourthZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone1FourthZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[1].fourthZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone2FirstZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone2FirstZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[2].firstZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone2SecondZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone2SecondZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[2].secondZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone2ThirdZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone2ThirdZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[2].thirdZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone2FourthZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone2FourthZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[2].fourthZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone3FirstZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone3FirstZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[3].firstZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone3SecondZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone3SecondZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[3].secondZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone3ThirdZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone3ThirdZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[3].thirdZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }

            nodeList = Doc.GetElementsByTagName("MagZone3FourthZone");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("MagZone3FourthZone").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.Data.MagZone[3].fourthZone = Convert.ToUInt32(node.FirstChild.Value.ToString());
                }
            }
            #endregion align zones
        }

        public override CAMessageType Type
        {
            get { return CAMessageType.CACollectionACFMessage; }
        }
        /// <summary>
        /// Set by both constructors, from the argument when writing and from the Operation element
        /// when reading.
        /// </summary>
        public OperationMode Operation { get; private set; }
        public string Machine { get; private set; }
        public UInt32 Id { get; private set; }

        /// <summary>
        /// Null on objects built by the writing constructor and non-null on those read from XML.
        /// </summary>
        public ACFData Data { get; private set; }
    }
}
