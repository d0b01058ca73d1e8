/*
 * Delegate for handlers receiving ADO.NET RowUpdatedEventArgs, which describe a row's completed
 * update.
 */
using System.Data.Common;

namespace AlveFen.Common.Persistence.Db
{
	public delegate void PhpDataRowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);
}
