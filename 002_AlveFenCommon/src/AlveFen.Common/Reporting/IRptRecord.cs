/*
 * A single report row whose field values are looked up by field name.
 */
namespace AlveFen.Common.Reporting
{
	public interface IRptRecord
	{
		object GetValue(string fieldName);
	}
}
