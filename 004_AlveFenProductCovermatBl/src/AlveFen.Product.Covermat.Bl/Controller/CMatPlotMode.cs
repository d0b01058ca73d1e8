/*
 * Defines three plot modes, implicitly numbered 0 to 2.
 */
namespace AlveFen.Product.Covermat.Controller
{
	public enum CMatPlotMode
	{
		/// <summary>
		/// Value 0, so default-initialized modes are None.
		/// </summary>
		None,
		Move,
		InsertPolygon
	}
}
