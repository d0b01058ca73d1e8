/*
 * Delegate for handlers receiving ADO.NET RowUpdatingEventArgs, which describe a row's pending
 * update.
 */
using System.Data.Common;

namespace AlveFen.Common.Persistence.Db
{
	public delegate void PhpDataRowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);
}
