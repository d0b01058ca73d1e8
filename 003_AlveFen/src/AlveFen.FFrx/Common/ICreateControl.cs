/*
 * Lets an object build itself from a meta entity, with a separate AfterCreate hook.
 */
using AlveFen.FFrx.MetaData;

namespace AlveFen.FFrx.Common
{
    public interface ICreateControl
    {
        void Create(MetaEntity entity);

        void AfterCreate();
    }
}
