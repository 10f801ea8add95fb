/*
 * Builds and reads an impersonation message whose body holds an operation and, depending on the
 * constructor used, a required flag, user name, password, domain and type, each as the text of a
 * named child element. The four writing constructors differ only in how many of those elements
 * they emit: all five values, the first four, only the flag, or only the operation. Values passed
 * as null still produce an empty element rather than being skipped. The XmlDocument constructor
 * fills the private fields from whatever elements are present, and the getters replace any field
 * still null with a fixed default on first read.
 */
using System;
using System.Xml;

namespace CAControlComms
{
    public class CAImpersonationMessage : CAMessage
    {

        /// <summary>
        /// Set by every constructor, from the argument when writing and from the Operation element
        /// when reading.
        /// </summary>
        public OperationMode Operation
        {
            get { return opmode; }
        }

        /// <summary>
        /// Returns "False" when no value was given or received; the getter stores that default back
        /// into the field, so the object changes on first read while any XML already built stays as
        /// it was.
        /// </summary>
        public string ImpersonationRequired
        {
            get
            {
                if (required == null)
                { required = "False"; }

                return required;
            }
        }

        /// <summary>
        /// Falls back to an empty string, stored into the field on first read, when no user name
        /// was given or received.
        /// </summary>
        public string ImpersonationName
        {
            get
            {
              
                if (userName == null)
                { userName = ""; }

                return userName;
            }
        }

        public string ImpersonationPassword
        {
            get
            {
                
                if (password == null)
                {password = "";}

                return password;
            }
        }

        public string ImpersonationDomain
        {
            get
            {
               
                if (domain == null)
                    domain = "";
                return domain;
            }
        }
        /// <summary>
        /// Falls back to "9" when no type was given or received, which is the case for the five-,
        /// two- and one-argument overloads and for documents without an ImpersonationType element.
        /// </summary>
        public string ImpersonationType
        {
            get
            {
                
                if(type == null)
                    type = "9";
                return type;
            }
        }

        /// <summary>
        /// Writes Operation plus the required flag, user name, password and domain, but no
        /// ImpersonationType element, so a receiver's ImpersonationType returns "9".
        /// </summary>
        public CAImpersonationMessage(OperationMode op,
                                      string ImpersonationReq,
                                      string ImpersonationUserName,
                                      string ImpersonationPwrd,
                                      string ImpersonationDom
                                     )
        {
            
            opmode = op;
            required = ImpersonationReq;
            userName = ImpersonationUserName;
            password = ImpersonationPwrd;
            domain = ImpersonationDom;
            
            // InitializeMessage is called before any use of Doc, because the elements below are
            // created from Doc and the root is attached under Doc.FirstChild.
            InitializeMessage();
            System.Xml.XmlElement root = Doc.CreateElement("CAImpersonationMessage");
            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));

            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("ImpersonationRequired");
            // A null value still yields an empty element; the reader then finds no child nodes,
            // leaves its field null, and the getter returns the default, so null arrives as
            // "False" here and as "" for the strings.
            if (required != null)
            {
                txt = Doc.CreateTextNode(required);
                newChild.AppendChild(txt);
            }
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("ImpersonationUserName");
            if (userName != null)
            {
                txt = Doc.CreateTextNode(userName);
                newChild.AppendChild(txt);
            }
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("ImpersonationPassword");
            if (password != null)
            {
                // The password is written as element text exactly as passed.
                txt = Doc.CreateTextNode(password);
                newChild.AppendChild(txt);
            }
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("ImpersonationDomain");
            if (domain != null)
            {
                txt = Doc.CreateTextNode(domain);
                newChild.AppendChild(txt);
            }
            root.AppendChild(newChild);

            Doc.FirstChild.AppendChild(root);

        }
      /// <summary>
      /// Same as the five-argument overload plus an ImpersonationType element carrying
      /// ImpersonationSecurityType.
      /// </summary>
      public CAImpersonationMessage(OperationMode op,
                                   string ImpersonationReq,
                                   string ImpersonationUserName,
                                   string ImpersonationPwrd,
                                   string ImpersonationDom,
                                   string ImpersonationSecurityType
                                  )
      {

          opmode = op;
          required = ImpersonationReq;
          userName = ImpersonationUserName;
          password = ImpersonationPwrd;
          domain = ImpersonationDom;
          type = ImpersonationSecurityType;

          InitializeMessage();
          System.Xml.XmlElement root = Doc.CreateElement("CAImpersonationMessage");
          System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
          System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));

          newChild.AppendChild(txt);
          root.AppendChild(newChild);

          newChild = Doc.CreateElement("ImpersonationRequired");
          if (required != null)
          {
              txt = Doc.CreateTextNode(required);
              newChild.AppendChild(txt);
          }
          root.AppendChild(newChild);

          newChild = Doc.CreateElement("ImpersonationUserName");
          if (userName != null)
          {
              txt = Doc.CreateTextNode(userName);
              newChild.AppendChild(txt);
          }
          root.AppendChild(newChild);

          newChild = Doc.CreateElement("ImpersonationPassword");
          if (password != null)
          {
              txt = Doc.CreateTextNode(password);
              newChild.AppendChild(txt);
          }
          root.AppendChild(newChild);

          newChild = Doc.CreateElement("ImpersonationDomain");
          if (domain != null)
          {
              txt = Doc.CreateTextNode(domain);
              newChild.AppendChild(txt);
          }
          root.AppendChild(newChild);

          newChild = Doc.CreateElement("ImpersonationType");
          if (type != null)
          {
              txt = Doc.CreateTextNode(type);
              newChild.AppendChild(txt);
          }
          root.AppendChild(newChild);

          Doc.FirstChild.AppendChild(root);

      }

        /// <summary>
        /// Writes only Operation and ImpersonationRequired; the other getters on both sides return
        /// their defaults, "" for the strings and "9" for the type.
        /// </summary>
        public CAImpersonationMessage(OperationMode op,
                                     string ImpersonationReq
                                    )
        {

            opmode = op;
            required = ImpersonationReq;
            InitializeMessage();
            System.Xml.XmlElement root = Doc.CreateElement("CAImpersonationMessage");
            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));

            newChild.AppendChild(txt);
            root.AppendChild(newChild);

            newChild = Doc.CreateElement("ImpersonationRequired");
            if (required != null)
            {
                txt = Doc.CreateTextNode(required);
                newChild.AppendChild(txt);
            }
            root.AppendChild(newChild);
            Doc.FirstChild.AppendChild(root);

        }


        /// <summary>
        /// Writes only Operation; every other getter then returns its default, including "False"
        /// for ImpersonationRequired.
        /// </summary>
        public CAImpersonationMessage(OperationMode op)
        {

            opmode = op;
            InitializeMessage();
            System.Xml.XmlElement root = Doc.CreateElement("CAImpersonationMessage");
            System.Xml.XmlElement newChild = Doc.CreateElement("Operation");
            System.Xml.XmlText txt = Doc.CreateTextNode(Enum.GetName(typeof(OperationMode), opmode));

            newChild.AppendChild(txt);
            root.AppendChild(newChild);
            Doc.FirstChild.AppendChild(root);

        }
      
        /// <summary>
        /// Reads a received document; each value comes from the first element with its name
        /// anywhere in the document, and a missing or empty element leaves its field null.
        /// </summary>
        public CAImpersonationMessage(XmlDocument DocIn)
        {
            Doc = DocIn;
            System.Xml.XmlNode node;


            // Operation is required: a missing or empty Operation element makes the next line
            // throw, and an unknown name makes Enum.Parse throw ArgumentException.
            node = Doc.GetElementsByTagName("Operation").Item(0);
            opmode = (OperationMode)Enum.Parse(typeof(OperationMode), node.FirstChild.Value.ToString());

            XmlNodeList nodeList = Doc.GetElementsByTagName("ImpersonationRequired");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("ImpersonationRequired").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.required = node.FirstChild.Value.ToString();

                }
            }

            nodeList = Doc.GetElementsByTagName("ImpersonationUserName");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("ImpersonationUserName").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.userName = node.FirstChild.Value.ToString();

                }
            }

            nodeList = Doc.GetElementsByTagName("ImpersonationPassword");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("ImpersonationPassword").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.password = node.FirstChild.Value.ToString();

                }
            }

            nodeList = Doc.GetElementsByTagName("ImpersonationDomain");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("ImpersonationDomain").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.domain = node.FirstChild.Value.ToString();

                }
            }

            nodeList = Doc.GetElementsByTagName("ImpersonationType");

            if (nodeList.Count > 0)
            {
                node = Doc.GetElementsByTagName("ImpersonationType").Item(0);
                if (node.HasChildNodes == true)
                {
                    this.type = node.FirstChild.Value.ToString();

                }
            }


        } 

        public override CAMessageType Type
        {
            get { return CAMessageType.CAImpersonationMessage; }
        }

        /// <summary>
        /// The string fields may hold null until the matching getter substitutes its default.
        /// </summary>
        private OperationMode opmode;
        private string required;
        private string userName;
        private string password;
        private string domain;
        private string type;
    }
}
