/*
 * Holds an object's serialize status and moves it between insert, update, delete, undelete, merge
 * and cleared states.
 */
namespace AlveFen.FFrx.Common.Persistence
{
    public interface ISerializeStatusControl
    {
        SerializeStatus SerializeStatus { get; }
        void Insert();
        void Update();
        void Delete();
        void UnDelete();
        void Merge();
        void ClearSerializeStatus();
    }
}
