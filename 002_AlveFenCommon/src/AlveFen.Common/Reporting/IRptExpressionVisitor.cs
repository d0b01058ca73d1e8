/*
 * Maps report element names to types, then creates the expression targets used at each element's
 * start and end.
 */
using System;

namespace AlveFen.Common.Reporting
{
	internal interface IRptExpressionVisitor
	{
		IRptExpressionTarget CreateElementEndTarget(Type elementType);
		IRptExpressionTarget CreateElementTarget(Type elementType);
		Type GetElementType(string name);
	}
}
