/*
 * Reads an attribute, returning the given default when it is absent instead of GetAttribute's
 * empty string.
 */
using System.Xml;

namespace DMX2
{
    public static class XmlHelpers
    {
        public static string TryGetAttribute(XmlElement el, string name, string def)
        {
            return el.HasAttribute(name) ? el.GetAttribute(name) : def;
        }
    }
}
