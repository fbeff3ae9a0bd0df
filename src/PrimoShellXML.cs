/*
 * Keeps print settings in an XmlDocument made of a PrimoShellSet root holding one
 * PrimoShellSettings element, and loads or saves that document as a file. PrimoShellSettings,
 * through XmlBase, exposes each setting as a property whose getter and setter find or create a
 * child element of the node it is bound to. The properties keep no fields of their own, so all
 * values live in the document tree. FromXmlFile and Clone rebind that node to the
 * PrimoShellSettings element of the newly loaded or copied tree; without the rebind, the
 * properties would keep editing the old tree. Values are stored as text, and enums are written as
 * their integer values.
 */
using System;
using System.Xml;
using System.IO;

namespace PrimoSet
{
    public class PrimoShellDocument
    {
        private XmlDocument xDoc;

        public PrimoShellSettings PShellSet;

        public string LastError; //Last error message

        public XmlDocument RootDocument
        {
            set { xDoc = value; }
            get { return xDoc; }
        }

        public PrimoShellDocument()
        {
            InitDocument();
        }

        /// <summary>
        /// PShellSet starts unbound so that FromXmlFile can bind it to the loaded tree. When the
        /// file is missing, InitDocument builds a fresh tree and replaces PShellSet with one bound
        /// to it.
        /// </summary>
        public PrimoShellDocument(string File)
        {
            PShellSet = new PrimoShellSettings(null);
            if (System.IO.File.Exists(File))
            {
                FromXmlFile(File);
            }
            else
            {
                InitDocument();
            }
        }

        // Deep cloning
        public PrimoShellDocument Clone()
        {
            // Get new, separate, document
            PrimoShellDocument xD = new PrimoShellDocument();
            // This replaces the fresh tree that the constructor built with a deep copy. PShellSet
            // must then be rebound, or it would keep pointing at the discarded tree.
            xD.RootDocument = (XmlDocument)xDoc.Clone();
            // Map data to classes
            XmlElement xRoot;
            xRoot = xD.RootDocument.DocumentElement;
            xD.PShellSet.FromXml("PrimoShellSettings", ref xRoot);
            return xD;
        }

        /// <summary>
        /// Does nothing once a document exists, so calling it again never throws away loaded or
        /// edited settings.
        /// </summary>
        private void InitDocument()
        {
            if (xDoc != null)
                return;

            //create the document and root element
            xDoc = new XmlDocument();
            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xMain = xDoc.CreateElement("PrimoShellSet");
            // DocumentElement is still null at this point, so the declaration becomes the first
            // child and the root element appended next follows it.
            xDoc.InsertBefore(xDec, xDoc.DocumentElement);
            xDoc.AppendChild(xMain);

            // "PrimoShellSettings" is the "root" node for the settings
            XmlElement xRootTask = xDoc.CreateElement("PrimoShellSettings");
            xDoc.DocumentElement.AppendChild(xRootTask);
            PShellSet = new PrimoShellSettings(xRootTask);
        }

        /// <summary>
        /// Returns 0 on success, -1 if the settings node cannot be bound, and -5 for any exception,
        /// such as a missing or malformed file.
        /// </summary>
        public int FromXmlFile(string File)
        {
            try
            {
                using (XmlTextReader xR = new XmlTextReader(File))
                {
                    // Both resolvers are set to null, so DTDs or external entities referenced by
                    // the file are not fetched during the load.
                    xR.XmlResolver = null;

                    //create the document
                    xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(xR);

                    XmlElement xRoot;
                    xRoot = xDoc.DocumentElement;
                    int iRet = PShellSet.FromXml("PrimoShellSettings", ref xRoot);
                    if (iRet != 0)
                        return iRet;

                    return 0;
                }
            }
            catch(Exception)
            {
                return -5;
            }
        }

        /// <summary>
        /// Creates the target folder first because XmlDocument.Save does not create missing
        /// directories. Exceptions from either step reach the caller, which for PrimoShellExecute
        /// means its print methods' catch blocks.
        /// </summary>
        public int ToXmlFile(string File)
        {
            if (xDoc == null)
                InitDocument();

            if (!Directory.Exists(Path.GetDirectoryName(File)))
                Directory.CreateDirectory(Path.GetDirectoryName(File));

            xDoc.Save(File);
            return 0;
        }

    }

    /// <summary>
    /// Helper class used for passing XML info in and out of class instances.
    /// </summary>
    public class XmlBase
    {
        protected XmlNode root;

        public string LastError; //Last error message

        /// <summary>
        /// root may be null until FromXml binds it. Until then, every lookup below throws and is
        /// caught, so getters return their default and setters only set LastError.
        /// </summary>
        public XmlBase(XmlNode xRoot)
        {
            root = xRoot;
        }

        // Methods to return element values
        public string GetValue(string ElementName, string Default)
        {
            // ElementName is used as an XPath relative to root, and a missing element is created
            // holding the default, so reading a setting also writes it. For example,
            // GetValue("SessionID", 0) on an empty node appends <SessionID>0</SessionID> and
            // yields 0.
            string sRetVal = Default;
            try
            {
                XmlNode xWork;
                xWork = root.SelectSingleNode(ElementName);
                if (xWork != null)
                {
                    sRetVal = xWork.InnerText;
                }
                else
                {
                    // add for later
                    xWork = root.OwnerDocument.CreateNode(XmlNodeType.Element, ElementName, "");
                    xWork.InnerText = sRetVal;
                    root.AppendChild(xWork);
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            return sRetVal;
        }
        /// <summary>
        /// The typed overloads convert the stored text outside any try block, so an element holding
        /// non-numeric text throws FormatException to the caller.
        /// </summary>
        public int GetValue(string ElementName, int Default)
        {
            string sVal = GetValue(ElementName, Default.ToString());
            return Convert.ToInt32(sVal);
        }
        public double GetValue(string ElementName, double Default)
        {
            string sVal = GetValue(ElementName, Default.ToString());
            return Convert.ToDouble(sVal);
        }
        public bool GetValue(string ElementName, bool Default)
        {
            string sVal = GetValue(ElementName, Default.ToString());
            return Convert.ToBoolean(sVal);
        }
        /// <summary>
        /// Enums round-trip as integers; for example, OpenPDFType.Native is stored as "1". A stored
        /// number with no matching member is still cast without error.
        /// </summary>
        public OpenPDFType GetValue(string ElementName, OpenPDFType Default)
        {
            string sVal = GetValue(ElementName, ((int)Default).ToString());
            return (OpenPDFType)Convert.ToInt32(sVal);
        }
        public PostConvType GetValue(string ElementName, PostConvType Default)
        {
            string sVal = GetValue(ElementName, ((int)Default).ToString());
            return (PostConvType)Convert.ToInt32(sVal);
        }
        public UpdateType GetValue(string ElementName, UpdateType Default)
        {
            string sVal = GetValue(ElementName, ((int)Default).ToString());
            return (UpdateType)Convert.ToInt32(sVal);
        }
        /// <summary>
        /// Both ToString and Convert.ToDateTime use the current culture, and the default format
        /// drops fractions of a second, so 10:00:00.750 reads back as 10:00:00.
        /// </summary>
        public DateTime GetValue(string ElementName, DateTime Default)
        {
            string sVal = GetValue(ElementName, Default.ToString());
            return Convert.ToDateTime(sVal);
        }
        // Methods to set element values
        public void SetValue(string ElementName, string Value)
        {
            // Uses the same find-or-create lookup as GetValue, overwriting the text when the
            // element already exists.
            try
            {
                XmlNode xWork;
                xWork = root.SelectSingleNode(ElementName);
                if (xWork != null)
                {
                    xWork.InnerText = Value;
                }
                else
                {
                    // add for later
                    xWork = root.OwnerDocument.CreateNode(XmlNodeType.Element, ElementName, "");
                    xWork.InnerText = Value;
                    root.AppendChild(xWork);
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
        }
        public void SetValue(string ElementName, int Value)
        {
            SetValue(ElementName, Value.ToString());
        }
        public void SetValue(string ElementName, double Value)
        {
            SetValue(ElementName, Value.ToString());
        }
        public void SetValue(string ElementName, bool Value)
        {
            SetValue(ElementName, Value.ToString());
        }
        public void SetValue(string ElementName, OpenPDFType Value)
        {
            SetValue(ElementName, ((int)Value).ToString());
        }
        public void SetValue(string ElementName, PostConvType Value)
        {
            SetValue(ElementName, ((int)Value).ToString());
        }
        public void SetValue(string ElementName, UpdateType Value)
        {
            SetValue(ElementName, ((int)Value).ToString());
        }
        public void SetValue(string ElementName, DateTime Value)
        {
            SetValue(ElementName, Value.ToString());
        }
    }


    /// <summary>
    /// Each property reads or writes a child element of root with the same name on every access.
    /// The string properties default to empty and SessionID defaults to 0.
    /// </summary>
    public class PrimoShellSettings : XmlBase, IBaseXMLSet
    {
        public PrimoShellSettings(XmlNode xRoot)
            : base(xRoot)
        { }

        public string OriginalFile
        {
            set { SetValue("OriginalFile", value); }
            get { return GetValue("OriginalFile", ""); }
        }

        public string PDFDirectory
        {
            set { SetValue("PDFDirectory", value); }
            get { return GetValue("PDFDirectory", ""); }
        }

        public string PDFFileName
        {
            set { SetValue("PDFFileName", value); }
            get { return GetValue("PDFFileName", ""); }
        }

        public string PrimoInstanceID
        {
            set { SetValue("PrimoInstanceID", value); }
            get { return GetValue("PrimoInstanceID", ""); }
        }

        public int SessionID
        {
            set { SetValue("SessionID", value); }
            get { return GetValue("SessionID", 0); }
        }

        #region IBaseXMLSet Members


        public int FromXml(string ElementName, ref XmlElement xRoot)
        {
            try
            {
                // Rebinds root to the named child of xRoot, creating and appending it when the
                // document lacks one, so later property access edits this tree.
                root = xRoot.SelectSingleNode(ElementName);
                if (root == null)
                {
                    // Add to document
                    root = xRoot.OwnerDocument.CreateNode(XmlNodeType.Element, ElementName, "");
                    xRoot.AppendChild(root);
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return -1;
            }
            return 0;
        }

        public int ToXml(XmlWriter xWrite, string ElementName)
        {
            return 0;
        }
        #endregion
    }

}
