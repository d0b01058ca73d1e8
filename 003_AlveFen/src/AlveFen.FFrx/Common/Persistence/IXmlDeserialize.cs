/*
 * Lets an object fill itself from an XML element.
 */
using System.Xml.Linq;

namespace AlveFen.FFrx.Common.Persistence
{
    public interface IXmlDeserialize
    {
        void XmlDeserialize(XElement node);
    }
}
