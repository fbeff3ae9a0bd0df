using System;
using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// A section of the settings document, bound to its element as ApplicationSettings is: every
    /// GetValue and SetValue reads and writes under that element.
    /// </summary>
    public class XmlSection : XmlBase, IBaseXMLSet
    {
        public XmlSection(XmlNode xRoot)
            : base(xRoot)
        {
        }

        public int FromXml(string ElementName, ref XmlElement xRoot)
        {
            try
            {
                root = xRoot.SelectSingleNode(ElementName);
                if (root == null)
                {
                    root = xRoot.OwnerDocument.CreateNode(XmlNodeType.Element, ElementName, "");
                    xRoot.AppendChild(root);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Always returns 0 without writing anything to xWrite.
        /// </summary>
        public int ToXml(XmlWriter xWrite, string ElementName)
        {
            return 0;
        }
    }
}
