/*
 * Receives parsed report expressions by giving default property names by index, assigning
 * expressions to named properties and creating child targets for nested properties.
 */
using AlveFen.FFrx.Text;

namespace AlveFen.Common.Reporting
{
	public interface IRptExpressionTarget
	{
		bool GetDefaultProperty(int index, out string propertyName);
		void AssignProperty(string propertyName, IExpression expression);
		IRptExpressionTarget CreateChildTarget(string propertyName);
	}
}
