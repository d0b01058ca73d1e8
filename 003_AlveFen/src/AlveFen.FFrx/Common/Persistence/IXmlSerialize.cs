/*
 * Lets an object write itself into an XML element, given its serialize status.
 */
using System.Xml.Linq;

namespace AlveFen.FFrx.Common.Persistence
{
    public interface IXmlSerialize
    {
        void XmlSerialize(XElement node, SerializeStatus serializeStatus);
    }
}
