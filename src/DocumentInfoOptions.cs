/*
 * Keeps the PDF's title, author, subject and keywords as string values under this section's
 * element of the settings document. Each property reads and writes its own key through the base
 * class, and a fresh settings object reports an empty string for each.
 */
using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// The document information written into each PDF.
    /// </summary>
    public class DocumentInfoOptions : XmlSection
    {
        public DocumentInfoOptions(XmlNode xRoot)
            : base(xRoot)
        {
        }

        public string DocAuthor
        {
            get { return GetValue("DocAuthor", ""); }
            set { SetValue("DocAuthor", value); }
        }

        public string DocKeywords
        {
            get { return GetValue("DocKeywords", ""); }
            set { SetValue("DocKeywords", value); }
        }

        public string DocSubject
        {
            get { return GetValue("DocSubject", ""); }
            set { SetValue("DocSubject", value); }
        }

        public string DocTitle
        {
            get { return GetValue("DocTitle", ""); }
            set { SetValue("DocTitle", value); }
        }
    }
}
