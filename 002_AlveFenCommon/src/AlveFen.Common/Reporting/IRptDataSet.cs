/*
 * Report data source that exposes one current record, moves forward with ReadRecord, and can open
 * nested datasets by name.
 */
namespace AlveFen.Common.Reporting
{
	public interface IRptDataSet
	{
		IRptRecord CurrentRecord { get; }

		IRptDataSet CascadeDataSet(string datasetName);

		bool ReadRecord();
	}
}
