using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// A settings section bound to one element of the settings document.
    /// </summary>
    public interface IBaseXMLSet
    {
        int FromXml(string ElementName, ref XmlElement xRoot);
        int ToXml(XmlWriter xWrite, string ElementName);
    }
}
