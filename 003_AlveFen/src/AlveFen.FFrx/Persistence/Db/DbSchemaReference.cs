/*
 * Links a master column to a detail column and, when built with columns, registers itself in the
 * reference lists of both columns' tables.
 */
using AlveFen.FFrx.Common;

namespace AlveFen.FFrx.Persistence.Db
{
	public class DbSchemaReference : DbSchemaObject, IDbSchemaReference
	{
		#region Constructors

		public DbSchemaReference() { }

		public DbSchemaReference(IDbSchemaColumn masterColumn, IDbSchemaColumn detailColumn, string name = "", string description = "")
			: base(name, description) {
			MasterColumn = masterColumn;
			DetailColumn = detailColumn;
            // The tables are read through the columns just assigned, so this must follow those
            // assignments; a null column throws here.
            if (MasterTable is DbSchemaTable) {
				((DbSchemaTable)MasterTable).referencesFrom.Add(this);
			}
			if (DetailTable is DbSchemaTable) {
				((DbSchemaTable)DetailTable).referencesTo.Add(this);
			}
		}

		#endregion

		#region IDbSchemaReference

		/// <summary>
		/// Derived on each read, so it follows the column's current table.
		/// </summary>
		public IDbSchemaTable MasterTable { get { return MasterColumn.Table; } }
		public IDbSchemaColumn MasterColumn { get; protected set; }
		public IDbSchemaTable DetailTable { get { return DetailColumn.Table; } }
		public IDbSchemaColumn DetailColumn { get; protected set; }
		
		#endregion
	}
}
