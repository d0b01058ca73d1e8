/*
 * Hook taking the serialize status, for work before XML serialization.
 */
namespace AlveFen.FFrx.Common.Persistence
{
    public interface IXmlBeforeSerialize
    {
        void XmlBeforeSerialize(SerializeStatus serializeStatus);
    }
}
