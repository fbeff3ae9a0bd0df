using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// The StreamlineSet section of the settings document.
    /// </summary>
    public class StreamlineSet : XmlSection
    {
        public StreamlineSet(XmlNode xRoot)
            : base(xRoot)
        {
        }
    }
}
