/*
 * A contract for data objects with change control: an activity flag, a Compute step, and lookups
 * of ancestors by type or instance. It also gives access to sibling items, their index and count,
 * and reordering by a signed delta. The sibling queries count only active items unless onlyactive
 * is false.
 */
using AlveFen.FFrx.Common;
using System.Collections.Generic;

namespace AlveFen.Common.Objects {
  public interface IDataObject: IChangeControl {
    bool IsActive { get; }
    void Compute();
    bool TryFindSomeParent<T>(out T result);
    bool ContainsSomeParent(object parent);
    T GetSomeParent<T>();
    bool TryGetSiblingReference(out AlveFen.FFrx.MetaData.MetaReference reference);
    bool TryGetSiblingReferenceAsList<T>(out IList<T> result) where T: DataObject;
    IEnumerable<DataObject> GetSiblingItems(bool onlyactive = true);
    int GetSiblingItemIndex(bool onlyactive = true);
    int GetSiblingItemsCount(bool onlyactive = true);
    bool MoveInSiblingItemList(int delta);
  }
}
