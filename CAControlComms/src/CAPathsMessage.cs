using System;
using System.Xml;

namespace CAControlComms
{
    /// <summary>
    /// This message is used to tell the server where in the filesystem there files are to be stored or retrieved when
    /// performing image operations.  Currently this message is not required of clients; the CAControlServer will use the old
    /// methodology for determining the file or archive path.  This is provided for future direction.  The xml scheme is of
    /// type CAPathsMessage, but is included in the base documents namespace.
    /// </summary>
    public class CAPathsMessage : CAMessage {
        #region " Properties"
        private string path;
        private string[] paths;
        private OperationMode opmode;

        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <value>The operation mode.</value>
        public OperationMode Operation { get { return opmode;} }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path {
            get {
                // A null path is replaced by "" and cached on first read, so the getter never
                // returns null.
                if (path == null) {
                    path = "";
                }
                return path;
            }
        }

        /// <summary>
        /// Gets the paths.
        /// </summary>
        /// <value>The paths.</value>
        public string[] Paths {
            get {
                // When no list was given, this falls back to a single-element array holding Path.
                // After the first read the cached array is returned, even if it contains "".
                if (paths == null) {
                    paths = new string[1];
                    paths[0] = Path;
                }
                return paths;
            }
        }
        #endregion

        #region " Constructors "
        /// <summary>
        /// Initializes a new instance of the <see cref="CAPathsMessage"/> class.
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        /// <param name="op">The Operation mode for which these paths are applicable.</param>
        /// <param name="CAPath">The CA path.</param>
        public CAPathsMessage(OperationMode op, string CAPath) {
            opmode = op;
            path = CAPath;
            
            InitializeMessage();
            System.Xml.XmlElement pathmsg;
            pathmsg = Doc.CreateElement("CAPathsMessage");

            System.Xml.XmlElement errChild;
            errChild = Doc.CreateElement("Operation");
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            errChild.AppendChild(txt);
            pathmsg.AppendChild(errChild);

            errChild = Doc.CreateElement("Path");
            if (path != null) {
                txt = Doc.CreateTextNode(path);
                errChild.AppendChild(txt);
            }
            pathmsg.AppendChild(errChild);
            Doc.FirstChild.AppendChild(pathmsg);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CAPathsMessage"/> class. 
        /// This is the constructor to be called when managed/helper code is used.
        /// </summary>
        /// <param name="op">The Operation mode for which these paths are applicable.</param>
        /// <param name="CAPaths">The CA paths.</param>
        public CAPathsMessage(OperationMode op, string[] CAPaths) {
            opmode = op;
            paths = CAPaths;

            InitializeMessage();
            System.Xml.XmlElement pathmsg;
            pathmsg = Doc.CreateElement("CAPathsMessage");

            System.Xml.XmlElement errChild;
            errChild = Doc.CreateElement("Operation");
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            errChild.AppendChild(txt);
            pathmsg.AppendChild(errChild);

            System.Xml.XmlElement pathsElem = Doc.CreateElement("Paths");
            pathmsg.AppendChild(pathsElem);
            if (paths != null) {
                // Null entries are skipped and i counts only what is written, so the names stay
                // gap-free. For example {"a", null, "b"} gives Paths0=a and Paths1=b.
                int i = 0;
                foreach (string s in paths) {
                    if (s != null) {
                        // The index is part of the element name rather than an attribute; on
                        // receipt the names are ignored and only document order counts.
                        errChild = Doc.CreateElement("Paths" + i);
                        txt = Doc.CreateTextNode(s);
                        errChild.AppendChild(txt);
                        pathsElem.AppendChild(errChild);
                        i++;
                    }
                }
            }
            Doc.FirstChild.AppendChild(pathmsg);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CAPathsMessage"/> class.
        /// </summary>
        /// <param name="op">The Operation mode for which these paths are applicable.</param>
        public CAPathsMessage(OperationMode op) {
            // This message has neither Path nor Paths, so when it is read back both fall back
            // through their getters to "" and to {""}.
            opmode = op;

            InitializeMessage();
            System.Xml.XmlElement pathmsg;
            pathmsg = Doc.CreateElement("CAPathsMessage");

            System.Xml.XmlElement errChild;
            errChild = Doc.CreateElement("Operation");
            XmlText txt = Doc.CreateTextNode(System.Enum.GetName(typeof(OperationMode), opmode));
            errChild.AppendChild(txt);
            pathmsg.AppendChild(errChild);
            Doc.FirstChild.AppendChild(pathmsg);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CAPathsMessage"/> class.
        /// </summary>
        /// <param name="DocIn">The doc in.</param>
        public CAPathsMessage(XmlDocument DocIn) {
            Doc = DocIn;

            XmlNode nodeOp = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), nodeOp.FirstChild.Value.ToString());

            XmlNodeList list;
            // GetElementsByTagName matches names exactly, so "Path" does not pick up the "Paths"
            // or "PathsN" elements.
            list = Doc.GetElementsByTagName("Path");
            if(list.Count>0){
                XmlNode node;
                node = list.Item(0);
                if (node.HasChildNodes) {
                    path = node.FirstChild.Value.ToString();
                }
            }

            list = Doc.GetElementsByTagName("Paths");
            if (list.Count > 0) {
                XmlNode pathsNode = list.Item(0);
                // An empty child of Paths is read back as an empty path.
                list = pathsNode.ChildNodes;
                if (list.Count > 0) {
                    paths = new string[list.Count];
                    for (int i = 0; i < paths.Length; i++) {
                        pathsNode = list.Item(i);
                        paths[i]  = pathsNode.InnerText;
                    }
                }
            }
        }
        #endregion

        #region " Class methods"
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The message type.</value>
        public override CAMessageType Type{
            get { return CAMessageType.CAPathsMessage; }
        } 
        #endregion
    }
}
