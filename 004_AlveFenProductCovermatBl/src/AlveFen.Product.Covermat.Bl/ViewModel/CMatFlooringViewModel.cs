/*
 * Keeps a flooring view model's list of flooring partitions and their selection in step with
 * partition updates, ordered by position. On creation it registers injections that look up
 * materials from "Materials" and derive chain-root and selection values.
 */
using System;
using AlveFen.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel
{
  public class CMatFlooringViewModel : CMatCoveringViewModel, IMvcObserver<CMatFlooringPartition>
  {
    // Observe: CMatFlooringPartition
    void IMvcObserver<CMatFlooringPartition>.Update(
      CMatFlooringPartition observable,
      MvcObservableStatus status,
      object details)
    {
      // Updates from partitions of any other flooring are dropped.
      if (observable.ParentFlooring == Observable)
      {
        // The comparison subtracts positions, so position 2 sorts before 5 (2 - 5 = -3).
        UpdateWithSelection(
          "FlooringPartitions",
          "SelectedFlooringPartitions",
          observable,
          status,
          details,
          new Comparison<dynamic>((x, y) => x.Position - y.Position));
      }
    }

    // Override: MvcViewModel
    protected override void OnCreate()
    {
      base.OnCreate();
      RegisterReferenceInjection("Material", "Materials", true);
      RegisterReferenceInjection(
        "FlooringPartitions.Material",
        "Materials",
        true);
      RegisterReferenceInjection(
        "SelectedFlooringPartitions.Material",
        "Materials",
        true);
      // Partitions in a length chain show the root's shift and increment, and this flag is true
      // only for the root itself.
      RegisterValueInjection(
        "FlooringPartitions.IsLengthChainedRoot",
        (dynamic p, dynamic v) => p.Observable == p.Observable.LengthChainedRoot,
        null);
      RegisterValueInjection(
        "FlooringPartitions.LengthShift",
        (dynamic p, dynamic v) => p.Observable.LengthChainedRoot.LengthShift,
        null);
      RegisterValueInjection(
        "FlooringPartitions.LengthShiftIncrement",
        (dynamic p, dynamic v) => p.Observable.LengthChainedRoot.LengthShiftIncrement,
        null);
      RegisterSingleSelectInjection(
        "SelectedFlooringPartition",
        "SelectedFlooringPartitions");
      // This is true whenever the single selection is non-null.
      RegisterValueInjection(
        "IsSelectedFlooringPartition",
        (dynamic p, dynamic v) => p.SelectedFlooringPartition != null,
        null);
    }
  }
}
