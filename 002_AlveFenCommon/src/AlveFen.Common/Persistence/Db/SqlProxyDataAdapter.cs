/*
 * Implements a data adapter that reads and saves DataSet rows through SqlProxyCommand objects
 * built on one connection, table name and SqlProvider. For reading, GetCount and FillRange wrap
 * the configured select text in a count query or in a provider-made range query, then fall back to
 * the standard Fill. For saving, the base Update pipeline calls OnRowUpdating for each changed
 * row. Unless an explicit command is set, it builds per-row SQL from the table's columns and
 * primary key and binds every column's current value as a parameter. OnRowUpdated then accepts the
 * row's changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using AlveFen.FFrx.Persistence.Db;

namespace AlveFen.Common.Persistence.Db
{
	/// <summary>
	/// Re-declaring IDbDataAdapter makes interface calls on that type reach the command properties
	/// declared here, which hide the base ones with new.
	/// </summary>
	public class SqlProxyDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter
	{
		public delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs value);
		public delegate void RowUpdatedEventHandler(object sender, RowUpdatedEventArgs value);

		public event RowUpdatingEventHandler RowUpdating;
		public event RowUpdatedEventHandler RowUpdated;

		public SqlProxyDataAdapter()
		{
		}

		/// <summary>
		/// A select command is created only for a non-empty commandText; it uses TableName as it is
		/// at this point, which is null until the property is set.
		/// </summary>
		public SqlProxyDataAdapter(IDbConnection connection, SqlProvider sqlProvider, string commandText = null)
		{
			Connection = connection;
			SqlProvider = sqlProvider;
			if (!string.IsNullOrEmpty(commandText))
			{
				SelectCommand = new SqlProxyCommand(new SqlProxyContext(TableName, Connection, SqlProvider)) { CommandText = commandText };
			}
		}

		#region public interface
		public IDbConnection Connection { get; }
		public SqlProvider SqlProvider { get; }
		public string TableName { get; set; }
		public new IDbCommand SelectCommand { get; set; }
		public new IDbCommand InsertCommand { get; set; }
		public new IDbCommand UpdateCommand { get; set; }
		public new IDbCommand DeleteCommand { get; set; }

		/// <summary>
		/// Runs "select count(*) from (&lt;select text&gt;) as t"; with no SelectCommand the using
		/// holds null and the result is 0.
		/// </summary>
		public int GetCount()
		{
			using (IDbCommand countCommand = CreateCountCommand())
			{
				return (countCommand?.ExecuteScalar() ?? 0).CastValue<int>(false);
			}
		}

		/// <summary>
		/// Swaps a range-limited command into SelectCommand for one Fill and restores the caller's
		/// command in finally, even when Fill throws.
		/// </summary>
		public int FillRange(DataSet dataSet, int? offset, int? count)
		{
			IDbCommand selectCommand = SelectCommand;
			try
			{
				SelectCommand = CreateFillCommand(offset, count);
				return Fill(dataSet);
			}
			finally
			{
				// With offset and count both 0 the fill command is the caller's own command, so it
				// is neither disposed nor replaced.
				if (SelectCommand != selectCommand)
				{
					SelectCommand?.Dispose();
					SelectCommand = selectCommand;
				}
			}
		}
		#endregion

		#region DbDataAdapter overrides
		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new RowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new RowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>
		/// Subscribers run before the command is chosen, so any Command they assign here is
		/// overwritten, except when an update row is skipped.
		/// </summary>
		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			RowUpdating?.Invoke(this, value);
			switch (value.StatementType)
			{
				case StatementType.Select:
					value.Command = SelectCommand ?? CreateRowCommand(value.Row, GetSqlSelect(value.Row));
					break;
				case StatementType.Insert:
					value.Command = InsertCommand ?? CreateRowCommand(value.Row, GetSqlInsert(value.Row));
					break;
				case StatementType.Update:
					// With no UpdateCommand and no changed column, the SET list would be empty;
					// the row is accepted locally and the database is not called.
					if (UpdateCommand == null && GetModifiedColumns(value.Row).Length == 0)
					{
						// nothing to set: the row is saved as it is
						value.Row.AcceptChanges();
						value.Status = UpdateStatus.SkipCurrentRow;
						break;
					}
					value.Command = UpdateCommand ?? CreateRowCommand(value.Row, GetSqlUpdate(value.Row));
					break;
				case StatementType.Delete:
					value.Command = DeleteCommand ?? CreateRowCommand(value.Row, GetSqlDelete(value.Row));
					break;
			}
		}

		/// <summary>
		/// Rows are accepted unless an error occurred, so a failed row keeps its pending changes
		/// and can be sent again.
		/// </summary>
		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			RowUpdated?.Invoke(this, value);
			if (value.Status != UpdateStatus.ErrorsOccurred)
			{
				value.Row.AcceptChanges();
			}
		}
		#endregion

		private IDbCommand CreateCountCommand()
		{
			if (SelectCommand == null)
			{
				return null;
			}
			return new SqlProxyCommand(new SqlProxyContext(TableName, Connection, SqlProvider)) { CommandText = "select count(*) from (" + SelectCommand.CommandText + ") as t" };
		}

		/// <summary>
		/// Returns null when there is no select text, or when a range is asked for and no
		/// SqlProvider exists to write the range SQL.
		/// </summary>
		private IDbCommand CreateFillCommand(int? offset, int? count)
		{
			if (SelectCommand == null)
			{
				return null;
			}
			if (offset == 0 && count == 0)
			{
				return SelectCommand;
			}
			if (SqlProvider == null)
			{
				return null;
			}
			return new SqlProxyCommand(new SqlProxyContext(TableName, Connection, SqlProvider)) { CommandText = SqlProvider.GetSQLSelectRange(SelectCommand.CommandText, offset, count) };
		}

		/// <summary>
		/// Returns null without a connection or table name. Otherwise it binds one parameter per
		/// table column, holding that column's current value.
		/// </summary>
		private IDbCommand CreateRowCommand(DataRow row, string sql)
		{
			if (Connection == null || string.IsNullOrEmpty(TableName))
			{
				return null;
			}
			SqlProxyCommand command = new SqlProxyCommand(new SqlProxyContext(TableName, Connection, SqlProvider, new SqlProxyRowProvider(row)));
			command.CommandText = sql;
			foreach (DataColumn column in row.Table.Columns)
			{
				IDbDataParameter parameter = command.CreateParameter(column);
				parameter.Value = row[column];
				command.Parameters.Add(parameter);
			}
			return command;
		}

		#region Sql generator
		/// <summary>
		/// Compares the original and current value of each column with object.Equals, so a column
		/// set back to its first value does not count as modified.
		/// </summary>
		private DataColumn[] GetModifiedColumns(DataRow row)
		{
			List<DataColumn> dataColumns = new List<DataColumn>();
			foreach (DataColumn dataColumn in row.Table.Columns)
			{
				if (!Equals(row[dataColumn, DataRowVersion.Original], row[dataColumn, DataRowVersion.Current]))
				{
					dataColumns.Add(dataColumn);
				}
			}
			return dataColumns.ToArray();
		}

		/// <summary>
		/// Joins each primary key column as "name = ~name~" with " and "; for key Id, Name this
		/// gives "Id = ~Id~ and Name = ~Name~".
		/// </summary>
		private string GetSqlFilter(DataRow row, DataColumn[] keyColumns)
		{
			if (keyColumns.Length == 0)
			{
				throw new ArgumentException("key columns missing", nameof(keyColumns));
			}
			string filter = string.Empty;
			foreach (DataColumn keyColumn in row.Table.PrimaryKey)
			{
				filter += (!string.IsNullOrEmpty(filter) ? " and " : string.Empty) + keyColumn.ColumnName + " = ~" + keyColumn.ColumnName + "~";
			}
			return filter;
		}

		private string GetSqlSelect(DataRow row, string tableName, DataColumn[] columns, DataColumn[] keyColumns)
		{
			string colNames = string.Empty;
			foreach (DataColumn column in columns)
			{
				colNames += (!string.IsNullOrEmpty(colNames) ? ", " : string.Empty) + column.ColumnName;
			}
			return "select " + colNames + " from " + tableName + " where " + GetSqlFilter(row, keyColumns);
		}

		private string GetSqlSelect(DataRow row)
		{
			return GetSqlSelect(row, TableName, row.Table.Columns.Cast<DataColumn>().ToArray(), row.Table.PrimaryKey);
		}

		private string GetSqlInsert(DataRow row, string tableName, DataColumn[] columns, DataColumn[] keyColumns)
		{
			DataColumn keyColumn = keyColumns.SingleOrEverDefault();
			bool autoGenerated = keyColumn != null && keyColumn.AutoIncrement && row[keyColumn].ValueIsNull();
			string colNames = string.Empty;
			string colValues = string.Empty;
			foreach (DataColumn column in columns)
			{
				if (!(keyColumn == column && autoGenerated))
				{
					colNames += (!string.IsNullOrEmpty(colNames) ? ", " : string.Empty) + column.ColumnName;
					colValues += (!string.IsNullOrEmpty(colValues) ? ", " : string.Empty) + "@" + column.ColumnName;
				}
			}
			string sql = "insert into " + tableName + " (" + colNames + ") values (" + colValues + ")";
			if (autoGenerated && SqlProvider != null)
			{
				sql = SqlProvider.GetDmlInsertWithAutoGeneratedResult(sql, tableName, keyColumn.ColumnName);
			}
			return sql;
		}

		private string GetSqlInsert(DataRow row)
		{
			return GetSqlInsert(row, TableName, row.Table.Columns.Cast<DataColumn>().ToArray(), row.Table.PrimaryKey);
		}

		private string GetSqlUpdate(DataRow row, string tableName, DataColumn[] columns, DataColumn[] keyColumns)
		{
			string sets = string.Empty;
			foreach (DataColumn column in columns)
			{
				sets += (!string.IsNullOrEmpty(sets) ? ", " : string.Empty) + column.ColumnName + " = @" + column.ColumnName;
			}
			return "update " + tableName + " set " + sets + " where " + GetSqlFilter(row, keyColumns);
		}

		private string GetSqlUpdate(DataRow row)
		{
			return GetSqlUpdate(row, TableName, GetModifiedColumns(row), row.Table.PrimaryKey);
		}

		private string GetSqlDelete(DataRow row, string tableName, DataColumn[] keyColumns)
		{
			return "delete from " + tableName + " where " + GetSqlFilter(row, keyColumns);
		}

		private string GetSqlDelete(DataRow row)
		{
			return GetSqlDelete(row, TableName, row.Table.PrimaryKey);
		}
		#endregion
	}
}
