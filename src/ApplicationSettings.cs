/*
 * Keeps application settings in one XML element. Each property reads and writes a named value
 * through the inherited GetValue and SetValue helpers, and passes a fallback such as the user's
 * Documents folder. FromXml binds the section: it finds the named child of a given element, adds
 * an empty one when none exists, and keeps it in the inherited root field. Failures come back as
 * -1 with the message in LastError, not as an exception. The public fields at the top are plain
 * object state that the property accessors never touch.
 */
using System;
using System.Xml;
using Microsoft.Win32;

namespace PrimoSet
{
    public class ApplicationSettings : XmlBase, IBaseXMLSet
    {
        /// <summary>
        /// Plain fields, unlike the properties below: nothing in this class sends them through
        /// GetValue or SetValue.
        /// </summary>
        public string ConversionLogPath;
        public bool EntMode;
        public string InputPostscript;
        public string OutputFileName;
        public bool SaveMode;

        public ApplicationSettings(XmlNode xRoot)
            : base(xRoot)
        {
            EntMode = false;
        }

        public bool AppendFile
        {
            get { return GetValue("AppendFile", false);}
            set { SetValue("AppendFile", value);}
        }

        public string ConfigDirectory
        {
            // The fallback is a Config folder under the user's roaming application-data folder,
            // built by plain string concatenation with a backslash separator.
            get { return GetValue("ConfigDirectory", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PrimoPDF\Config"); }
            set { SetValue("ConfigDirectory", value); }
        }

        public string CurrentConfig
        {
            // The fallback names an .ini file, so this value is a file name and not a path.
            get { return GetValue("CurrentConfig", "_Default.ini"); }
            set { SetValue("CurrentConfig", value); }
        }

        public bool DispFileExist
        {
            get { return GetValue("DispFileExist", true); }
            set { SetValue("DispFileExist", value); }
        }

        public bool DispInvalidCharacterPrompt
        {
            //getter used for loading old config with this element missing
            get { return GetValue("DispInvalidCharacterPrompt", true); }
            set { SetValue("DispInvalidCharacterPrompt", value); }
        }

        public bool GenConversionLog
        {
            get { return GetValue("GenConversionLog", false); }
            set { SetValue("GenConversionLog", value); }
        }

        public string InstallationID
        {
            // The default is a fresh GUID, which the first read stores in the section, so later
            // reads and saves keep the same ID.
            get { return GetValue("InstallationID", Guid.NewGuid().ToString()); }
            set { SetValue("InstallationID", value); }
        }

        public string LastOptionCtrl
        {
            get { return GetValue("LastOptionCtrl", ""); }
            set { SetValue("LastOptionCtrl", value); }
        }

        public OpenPDFType OpenPDF
        {
            get { return GetValue("OpenPDF", OpenPDFType.DefaultViewer); }
            set { SetValue("OpenPDF", value); }
        }

        public string OutputPath
        {
            // SpecialFolder.Personal resolves to the current user's Documents folder.
            get { return GetValue("OutputPath", Environment.GetFolderPath(Environment.SpecialFolder.Personal)); }
            set { SetValue("OutputPath", value); }
        }

        public string PostCustomPath
        {
            get { return GetValue("PostCustomPath", ""); }
            set { SetValue("PostCustomPath", value); }
        }

        public PostConvType PostProcess
        {
            get { return GetValue("PostProcess", PostConvType.OpenPDF); }
            set { SetValue("PostProcess", value); }
        }

        public bool PromptWhenNoViewer
        {
            //getter used for loading old config with this element missing
            get { return GetValue("PromptWhenNoViewer", true); }
            set { SetValue("PromptWhenNoViewer", value); }
        }

        public string RestartInputPostScript
        {
            get { return GetValue("RestartInputPostScript", ""); }
            set { SetValue("RestartInputPostScript", value); }
        }

        public bool SavePS
        {
            get { return GetValue("SavePS", false); }
            set { SetValue("SavePS", value); }
        }

        public int FromXml(string ElementName, ref XmlElement xRoot)
        {
            try
            {
                // ElementName is used as an XPath expression relative to xRoot, so a plain name
                // matches a direct child element only.
                root = xRoot.SelectSingleNode(ElementName);
                if (root == null)
                {
                    // The new element has an empty namespace and no content, and is appended so
                    // later lookups under xRoot find it.
                    root = xRoot.OwnerDocument.CreateNode(XmlNodeType.Element, ElementName, "");
                    xRoot.AppendChild(root);
                }
                return 0;
            }
            catch (Exception ex)
            {
                // A malformed XPath in ElementName is one input that ends here and returns -1.
                LastError = ex.Message;
                return -1;
            }
        }

        public int ToXml(XmlWriter xWrite, string ElementName)
        {
            return 0;
        }
    }
}
