/*
 * Adapts the shared SqlProvider behaviour to SQL Server. It covers connection checks, Bool
 * parameter and column typing, literal SQL fragments for identity retrieval, paging and string
 * functions, and mapping of catalog type names to XtDataType. ImportSchema reuses one command for
 * two catalog queries. It reads tables and columns first, then foreign keys, and resolves each
 * foreign key against columns already added by the first pass, so the order of the two passes
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlveFen.FFrx.Persistence.Db
{
	/// <summary>
	/// Represents MS SQL Server database provider.
	/// </summary>
	public class MSSqlProvider : SqlProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MSSqlProvider"/> class.
		/// </summary>
		public MSSqlProvider()
		{
		}

		/// <summary>
		/// Returns <c>true</c> if connected to a valid database.
		/// Otherwise return <c>false</c>.
		/// </summary>
		/// <param name="connection">Database connection.</param>
		/// <returns></returns>
		public override bool Ping(IDbConnection connection)
		{
			// Any exception, whether from creating or executing the command, is swallowed and
			// reported as false.
			try
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "select 1";
					command.ExecuteScalar();
					return true;
				}
			}
			catch { return false; }
		}

		public override void FormatParameter(IDbDataParameter parameter, XtDataType dataType, int size, byte precision)
		{
			// Bool parameters are bound as a one-character fixed-length string rather than through
			// the base mapping; every other type is delegated.
			if (dataType == XtDataType.Bool)
			{
				parameter.DbType = DbType.StringFixedLength;
				parameter.Size = 1;
				return;
			}
			base.FormatParameter(parameter, dataType, size, precision);
		}

		/// <summary>
		/// Imports database schema.
		/// </summary>
		/// <param name="session">Database session.</param>
		/// <param name="tables">List of names of tables to import. If <c>NULL</c>, imports all tables.</param>
		/// <returns></returns>
		public override IDbSchema ImportSchema(DbSession session, IEnumerable<string> tables = null)
		{
			var schema = new DbSchema();
			using (var command = session.CreateCommand())
			{
				// With tables given, names are upper-cased and single quotes doubled before being
				// joined into an in-list, e.g. ["a", "O'b"] gives where upper(t.name) in ('A',
				// 'O''B'); null leaves the query unfiltered.
				var whereTables = "";
				if (tables != null)
					whereTables = "where upper(t.name) in ('" + string.Join("', '", tables.Select(tbl => tbl.ToUpper().Replace("'", "''"))) + "')";

				// inkey is 1 when the column appears in a primary-key index. Ordering by table
				// name then column_id keeps each table's rows contiguous, which the grouping loop
				// below relies on.
				command.CommandText = @"select t.name table_name, c.name column_name, tp.name datatype
                   , c.max_length size, c.precision
                   , case when exists (select 1 from sys.indexes i
                      inner join sys.index_columns ic
                       on i.object_id = ic.object_id and i.index_id = ic.index_id
                      where i.is_primary_key = 1 and ic.object_id = c.object_id and ic.column_id = c.column_id) then 1 else 0 end inkey
                   , c.is_identity auto_generated, c.is_nullable nullable
                   from sys.tables t
                    inner join sys.columns c
                     on t.object_id = c.object_id
                    inner join sys.types tp
                     on c.user_type_id = tp.user_type_id
                   {0}
                   order by t.name, c.column_id".FormatWith(whereTables);

				using (var reader = session.ExecuteReader(command))
				{
					DbSchemaTable table = null;

					while (reader.Read())
					{
						// Because rows arrive grouped by table, a new DbSchemaTable, attached to
						// schema, is started only when the table name changes.
						if (table == null || table.Name != Convert.ToString(reader["table_name"]))
							table = new DbSchemaTable(schema, Convert.ToString(reader["table_name"]), "");

						var datatype = Convert.ToString(reader["datatype"]);
						string datatypeinfo = "";

						// sqlserver limits size to Int32.MaxValue for large blobs (max) in this type
						long size = Convert.ToInt64(reader["size"]);
						// The clamp keeps the following Convert.ToInt32 from overflowing.
						if (size > int.MaxValue)
							size = int.MaxValue;

						int asize = Convert.ToInt32(size);
						byte precision = Convert.ToByte(reader["precision"]);

						// No extra type info is read from this catalog, so datatypeinfo stays
						// empty; size and precision are passed by ref so the mapping can adjust
						// them.
						XtDataType dataType = ConvertDdlType(datatype, datatypeinfo, ref asize, ref precision);

						// SQL Server columns are imported without a comment or a default value.
						new DbSchemaColumn(table, Convert.ToString(reader["column_name"]), "", dataType, asize, precision,
							Convert.ToBoolean(reader["inkey"]), Convert.ToBoolean(reader["auto_generated"]), Convert.ToBoolean(reader["nullable"]), null);
					}
				}

				// The referenced table and column become the master side and the referencing
				// (parent) table and column become the detail side.
				command.CommandText = @"select convert(sysname, object_name(f.object_id)) name
                   , convert(sysname, o1.name) mastertable
                   , convert(sysname, c1.name) mastercolumn
                   , convert(sysname, o2.name) detailtable
                   , convert(sysname, c2.name) detailcolumn
                   from sys.foreign_keys f
                    inner join sys.foreign_key_columns k
                     on (k.constraint_object_id = f.object_id)
                    inner join sys.indexes i
                     on (f.referenced_object_id = i.object_id
                     and f.key_index_id = i.index_id)
                    inner join sys.objects o1
                     on o1.object_id = f.referenced_object_id
                    inner join sys.objects o2
                     on o2.object_id = f.parent_object_id
                    inner join sys.columns c1
                     on c1.object_id = f.referenced_object_id
                     and c1.column_id = k.referenced_column_id
                    inner join sys.columns c2
                     on c2.object_id = f.parent_object_id
                     and c2.column_id = k.parent_column_id".FormatWith(whereTables);

				using (var reader = session.ExecuteReader(command))
				{
					while (reader.Read())
					{
						var master = schema.FindColumn(Convert.ToString(reader["mastertable"]).TrimEnd(), Convert.ToString(reader["mastercolumn"]).TrimEnd());
						var detail = schema.FindColumn(Convert.ToString(reader["detailtable"]).TrimEnd(), Convert.ToString(reader["detailcolumn"]).TrimEnd());

						// A foreign key is kept only when both of its columns were imported, so
						// keys touching tables excluded by the filter are dropped.
						if (master != null && detail != null)
							new DbSchemaReference(master, detail, Convert.ToString(reader["name"]).TrimEnd(), "");
					}
				}
			}

			return schema;
		}

		#region DDL

		public override string GetDdlDataType(IDbSchemaColumn column)
		{
			switch (column.XtDataType)
			{
				case XtDataType.Bool:
					// Bool columns are declared as bit; every other type uses the base DDL type.
					return "bit";
				default:
					return base.GetDdlDataType(column);
			}
		}

		public override string GetDdlFieldOptions(IDbSchemaColumn column)
		{
			return column.Nullable ? "null" : "not null";
		}

		public override string GetDdlCreateSequence(IDbSchemaColumn column)
		{
			// No sequence statement is produced for SQL Server.
			return "";
		}

		public override string GetDdlDropSequence(IDbSchemaColumn column)
		{
			return "";
		}

		#endregion

		#region DML

		public override string GetDmlInsertWithAutoGeneratedResult(string dmlInsert, string tableName, string keyName)
		{
			// Appends scope_identity() aliased with the key name, e.g. keyName "Id" gives "...
			// select scope_identity() Id".
			return dmlInsert + " select scope_identity() {0}".FormatWith(keyName);
		}

		public override string GetSQLSelectRange(string sqlSelect, int? offset, int? count)
		{
			if (!offset.HasValue && !count.HasValue)
				return sqlSelect;

			// A missing offset becomes 0 because SQL Server needs the offset clause before fetch,
			// e.g. offset null, count 10 gives " offset 0 rows fetch next 10 rows only". The
			// select must already contain an order by for this syntax.
			return sqlSelect + " offset {0} rows".FormatWith(offset ?? 0) + (count.HasValue ? " fetch next {0} rows only".FormatWith(count) : "");
		}

		public string GetSqlRemove(object arg, object argIndex, object argLength = null)
			=> "stuff({0}, {1} + 1, {2}, '')".FormatWith(arg, argIndex, argLength ?? GetSqlStringLength(arg));

		public override string GetSqlStringLength(object arg)
		{
			return string.Format("len({0})", arg);
		}

		public override string GetSqlStringTrim(object arg)
		{
			return string.Format("ltrim(rtrim({0}))", arg);
		}

		#endregion

		protected override bool IsApplicable(string dbType, Version minVersion, Version maxVersion, string[] args)
		{
			// Matches "mssql" case-insensitively; version bounds and extra arguments are ignored.
			return dbType.ToLower() == "mssql";
		}

		protected override XtDataType ConvertDdlType(string ddltype, string ddltypeinfo, ref int size, ref byte precision)
		{
			switch (ddltype.ToLower())
			{
				case "binary":
				case "varbinary":
				case "geography":
				case "geometry":
				case "hierarchyid":
				case "image":
				case "timestamp":
					return XtDataType.Blob;
				case "varchar":
				case "text":
				case "nvarchar":
				case "ntext":
				case "sysname":
				case "sql_variant":
				case "xml":
				case "uniqueidentifier":
					return XtDataType.Text;
				case "char":
				case "nchar":
					// Only a one-character char or nchar maps to Char; longer ones map to Text.
					if (size == 1)
						return XtDataType.Char;
					else
						return XtDataType.Text;
				case "bit":
					return XtDataType.Bool;
				case "numeric":
					// numeric maps to Decimal when precision is above zero and to Integer
					// otherwise.
					return (precision > 0) ? XtDataType.Decimal : XtDataType.Integer;
				case "int":
				case "bigint":
				case "smallint":
				case "tinyint":
					return XtDataType.Integer;
				case "float":
				case "real":
				case "decimal":
				case "money":
				case "smallmoney":
					return XtDataType.Decimal;
				case "date":
					return XtDataType.Date;
				case "datetime":
				case "datetime2":
				case "datetimeoffset":
				case "smalldatetime":
				case "time":
					return XtDataType.DateTime;
				default:
					// Unrecognised type names fall back to Blob.
					return XtDataType.Blob;
			}
		}
	}
}
