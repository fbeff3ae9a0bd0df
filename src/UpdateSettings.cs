using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// The UpdateSettings section of the settings document.
    /// </summary>
    public class UpdateSettings : XmlSection
    {
        public UpdateSettings(XmlNode xRoot)
            : base(xRoot)
        {
        }
    }
}
