/*
 * Adapts the shared SqlProvider behaviour to MySQL and MariaDB, with behaviour depending on the
 * server version, the server flavour and an optional schema name. DetectVersion reads these from
 * the server, and the results are passed to the constructor and later checked in IsApplicable.
 * Literal formatting doubles backslashes in text and writes dates as text. Zero dates serve as
 * defaults and are read back as null. ImportSchema uses information_schema on version 5.0 and
 * later and falls back to SHOW statements on older servers; both build a DbSchema of tables,
 * columns and foreign keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlveFen.FFrx.MetaData;

namespace AlveFen.FFrx.Persistence.Db
{
	/// <summary>
	/// Represents MySql database provider.
	/// </summary>
	public class MySqlProvider : SqlProvider
	{
		/// <summary>
		/// Selects the schema-import path and bounds the version check in IsApplicable.
		/// </summary>
		public readonly Version Version;
		/// <summary>
		/// Its enum name is compared with the requested database type in IsApplicable.
		/// </summary>
		public readonly MySqlType Type;

		/// <summary>
		/// Empty means the connection's current schema; otherwise it prefixes table names and
		/// scopes schema import.
		/// </summary>
		public readonly string Schema;

		public MySqlProvider(Version version, MySqlType type, string schema = "")
		{
			Version = version;
			Type = type;
			Schema = schema;
		}

		public static Version DetectVersion(IDbConnection connection, out MySqlType type)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "select version()";
				// version() output is split on '-', e.g. "10.6.12-MariaDB-log" gives ["10.6.12",
				// "MariaDB", "log"].
				var str = (command.ExecuteScalar()?.ToString() ?? string.Empty).Split('-');

				// One part means MySql; a second part equal to "mariadb" (case-insensitive) means
				// MariaDb; any other second part means Unknown.
				type = str.Length > 1 ? str[1].ToLower() == "mariadb" ? MySqlType.MariaDb : MySqlType.Unknown : MySqlType.MySql;

				if (str.Length > 0 && Version.TryParse(str[0], out var v))
					return v;

				type = MySqlType.Unknown;
				return new Version(0, 0, 0, 0);
			}
		}

		/// <summary>
		/// With Schema "shop" every mapped table name becomes "shop." followed by the base name.
		/// </summary>
		public override string MapTableName(MetaEntity entity) => (Schema != "" ? Schema + "." : "") + base.MapTableName(entity);

		public override bool SupportMARS(IDbConnection connection)
		{
			// Multiple active result sets are always reported as unsupported for this provider.
			return false;
		}

		/// <summary>
		/// Returns <c>true</c> if connected to a valid database.
		/// Otherwise return <c>false</c>.
		/// </summary>
		/// <param name="connection">Database connection.</param>
		/// <returns></returns>
		public override bool Ping(IDbConnection connection)
		{
			try
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "select 1 from dual";
					command.ExecuteScalar();
					return true;
				}
			}
			catch { return false; }
		}

		public override string EncaseValueForSql(XtDataType dataType, string value)
		{
			// The base encasing runs first, then backslashes in text-like values are doubled
			// because MySQL string literals treat backslash as an escape, e.g. a\b becomes a\\b.
			value = base.EncaseValueForSql(dataType, value);
			switch (dataType)
			{
				case XtDataType.Text:
				case XtDataType.Char:
				case XtDataType.Xml:
					value = value.Replace("\\", "\\\\");
					break;
			}
			return value;
		}

		/// <summary>
		/// Date and DateTime defaults are MySQL zero dates written as text literals; ConvertDbValue
		/// turns these back into null when reading.
		/// </summary>
		public override string FormatDefaultValueForSql(XtDataType dataType, bool encased)
		{
			switch (dataType)
			{
				case XtDataType.Date:
					return FormatValueForSql(XtDataType.Text, "0000-00-00", false, encased);
				case XtDataType.DateTime:
					return FormatValueForSql(XtDataType.Text, "0000-00-00 00:00:00", false, encased);
				default:
					return base.FormatDefaultValueForSql(dataType, encased);
			}
		}

		/// <summary>
		/// Converts value to DML literal by data type.
		/// </summary>
		/// <param name="dataType">Constant's data type.</param>
		/// <param name="value">Value.</param>
		/// <param name="nullable">True if value is nullable, otherwise - false.</param>
		/// <param name="encased">Encase text in quotes.</param>
		/// <returns></returns>
		public override string FormatValueForSql(XtDataType dataType, object value, bool nullable, bool encased)
		{
			// A null value, or one equal to the type's default, goes straight to the base; other
			// dates are rendered as yyyy-MM-dd or yyyy-MM-dd HH:mm:ss text.
			if (!(value == null || Equals(value, XtConvert.GetDefaultValue(dataType))))
				switch (dataType)
				{
					case XtDataType.Date:
						var dt1 = Convert.ToDateTime(value);
						return FormatValueForSql(XtDataType.Text, dt1.ToString("yyyy-MM-dd"), false, encased);
					case XtDataType.DateTime:
						var dt2 = Convert.ToDateTime(value);
						return FormatValueForSql(XtDataType.Text, dt2.ToString("yyyy-MM-dd HH:mm:ss"), false, encased);
				}

			return base.FormatValueForSql(dataType, value, nullable, encased);
		}

		public override object ConvertDbValue(XtDataType dataType, object value)
		{
			switch (dataType)
			{
				case XtDataType.Date:
				case XtDataType.DateTime:
					// Only the zero-date strings are mapped to null; any other value, including a
					// DateTime object, goes to the base conversion.
					if (Equals("0000-00-00", value) || Equals(value, "0000-00-00 00:00:00")) // MySql cannot handle date default value
						return null;
					break;
			}
			return base.ConvertDbValue(dataType, value);
		}

		#region IDbProvider

		/// <summary>
		/// Imports database schema.
		/// </summary>
		/// <param name="session">Database session.</param>
		/// <param name="tables">List of names of tables to import. If <c>NULL</c>, imports all tables.</param>
		/// <returns></returns>
		public override IDbSchema ImportSchema(DbSession session, IEnumerable<string> tables = null)
		{
			// Servers below 5.0 take the SHOW-based import path.
			if (Version < new Version(5, 0))
				return ImportSchema_V4(session, tables);

			var schema = new DbSchema();
			using (var command = session.CreateCommand())
			{
				// The table filter begins with "and" so it can follow the schema condition. The
				// schema condition is schema() unless an explicit Schema is set, in which case it
				// is a quoted, escaped literal.
				var whereTables = "";
				var whereSchema = "schema()";
				if (tables != null)
					whereTables += "and upper(t.table_name) in ('" + string.Join("', '", tables.Select(tbl => EscapeLiteral(tbl.ToUpper()))) + "')";
				if (Schema != "")
					whereSchema = "'" + EscapeLiteral(Schema) + "'";

				// asize takes the character length, falling back to numeric scale; aprecision
				// takes numeric precision. auto_generated reflects the table's auto_increment
				// counter rather than a column property.
				command.CommandText = @"select distinct t.table_name, t.table_comment
                   , c.column_name, c.column_comment
                   , c.data_type, c.column_type
                   , coalesce(c.character_maximum_length, c.numeric_scale, 0) asize
                   , coalesce(c.numeric_precision, 0) aprecision
                   , case c.is_nullable when 'YES' then 1 else 0 end nullable
                   , case c.column_key when 'PRI' then 1 else 0 end inkey
                   , c.column_default adefault
                   , coalesce(t.auto_increment, 0) auto_generated
                   , c.ordinal_position

                   from information_schema.tables t
                    inner join information_schema.columns c
                     on t.table_name = c.table_name
                     and t.table_schema = c.table_schema

                   where t.table_schema = {1} {0}

                   order by t.table_name, c.ordinal_position".FormatWith(whereTables, whereSchema);

				using (var reader = session.ExecuteReader(command))
				{
					DbSchemaTable table = null;

					while (reader.Read())
					{
						// Rows come ordered by table and ordinal position, so a new table is
						// started only when the name changes.
						if (table == null || table.Name != Convert.ToString(reader["table_name"]))
							table = new DbSchemaTable(schema, Convert.ToString(reader["table_name"]), Convert.ToString(reader["table_comment"]));

						var type = Convert.ToString(reader["data_type"]);
						var ddltypeinfo = Convert.ToString(reader["column_type"]);

						// mysql limits size to Int32.MaxValue for large blobs (longblob, longtext) in this type
						long size = Convert.ToInt64(reader["asize"]);
						if (size > int.MaxValue)
							size = int.MaxValue;

						var asize = Convert.ToInt32(size);
						var aprecision = Convert.ToByte(reader["aprecision"]);

						// For numeric types the two values are swapped so size holds precision and
						// precision holds scale, e.g. decimal(10,2) reads asize 2, aprecision 10
						// and ends with asize 10, aprecision 2. The 255 cap keeps Convert.ToByte
						// from overflowing.
						switch (type.ToLower())
						{
							case "tinyint":
							case "smallint":
							case "mediumint":
							case "int":
							case "integer":
							case "bigint":
							case "serial":
							case "decimal":
							case "float":
							case "double":
								if (asize > 255) asize = 255;
								int x = aprecision;
								aprecision = Convert.ToByte(asize);
								asize = x;
								break;
						}

						// The text types reset size to -1 inside ConvertDdlType.
						XtDataType dataType = ConvertDdlType(type, ddltypeinfo, ref asize, ref aprecision);
						object defvalue = reader["adefault"];
						// The raw column default is converted toward the column's data type before
						// it is stored.
						TryConvertDbValue(dataType, ref defvalue);

						new DbSchemaColumn(table, Convert.ToString(reader["column_name"]), Convert.ToString(reader["column_comment"]), dataType, asize, aprecision,
							Convert.ToBoolean(reader["inkey"]), Convert.ToBoolean(reader["inkey"]) && Convert.ToBoolean(reader["auto_generated"]), Convert.ToBoolean(reader["nullable"]), defvalue);
					}
				}

				// This foreign-key query is scoped by schema only; keys whose columns were not
				// imported are dropped by the null check below.
				command.CommandText = @"select cu.constraint_name name
                   , cu.referenced_table_name mastertable, referenced_column_name mastercolumn
                   , cu.table_name detailtable, cu.column_name detailcolumn

                   from information_schema.referential_constraints rc
                    inner join  information_schema.key_column_usage cu
                      on rc.constraint_name = cu.constraint_name

                   where rc.constraint_schema = {0}".FormatWith(whereSchema);

				using (var reader = session.ExecuteReader(command))
				{

					while (reader.Read())
					{
						var master = schema.FindColumn(Convert.ToString(reader["mastertable"]).TrimEnd(), Convert.ToString(reader["mastercolumn"]).TrimEnd());
						var detail = schema.FindColumn(Convert.ToString(reader["detailtable"]).TrimEnd(), Convert.ToString(reader["detailcolumn"]).TrimEnd());

						if (master != null && detail != null)
							new DbSchemaReference(master, detail, Convert.ToString(reader["name"]).TrimEnd(), "");
					}
				}
			}
			return schema;
		}

		/// <summary>
		/// Doubles backslashes and single quotes, e.g. O'B\ becomes O''B\\.
		/// </summary>
		static string EscapeLiteral(string value) => value.Replace("\\", "\\\\").Replace("'", "''");

		#endregion IDbProvider

		#region DDL

		public override string GetDdlFieldOptions(IDbSchemaColumn column)
		{
			return column.Nullable ? "null" : "not null";
		}

		public override string GetDdlCreateSequence(IDbSchemaColumn column)
		{
			// MySQL has no separate sequences, so auto-increment is added by redefining the column
			// with its DDL type.
			return "alter table " + column.Table.Name + " modify " + column.Name + " " + GetDdlDataType(column) + " auto_increment";
		}

		public override string GetDdlDropSequence(IDbSchemaColumn column)
		{
			return "";
		}

		public override string GetDdlDropForeignKey(IDbSchemaReference reference, string name = "")
		{
			// An empty name is replaced by the name derived from the reference.
			if (name == "")
				name = GetDdlForeignKeyName(reference);

			return "alter table " + reference.DetailTable.Name + " drop foreign key " + name;
		}

		#endregion

		#region DML

		public override string GetDmlInsertWithAutoGeneratedResult(string dmlInsert, string tableName, string keyName)
		{
			// Appends last_insert_id() aliased with the key name as a second statement.
			return dmlInsert + "; select last_insert_id() {0};".FormatWith(keyName);
		}

		public override string GetSQLSelectRange(string sqlSelect, int? offset, int? count)
		{
			if (!offset.HasValue && !count.HasValue)
				return sqlSelect;

			// MySQL's limit clause needs a count, so a very large count stands in when only an
			// offset is given, e.g. offset 20, count null gives " limit 9999999999 offset 20". A
			// zero or missing offset is omitted.
			return sqlSelect + " limit {0}".FormatWith(count ?? 9999999999L)
				+ (offset.HasValue && offset > 0 ? " offset {0}".FormatWith(offset) : "");
		}
		#endregion

		protected override bool IsApplicable(string dbType, Version minVersion, Version maxVersion, string[] args)
		{
			// The requested type is compared case-insensitively with the enum name, e.g. "mariadb"
			// matches MariaDb, and the version must lie within the inclusive range.
			return dbType.ToLower() == Type.ToString().ToLower() && Version >= minVersion && Version <= maxVersion;
		}

		protected override XtDataType ConvertDdlType(string ddltype, string ddltypeinfo, ref int size, ref byte precision)
		{
			switch (ddltype.ToLower())
			{
				case "binary":
				case "varbinary":
				// bit columns are mapped to Blob, not Bool; only bool and boolean map to Bool.
				case "bit":
				case "blob":
				case "longblob":
				case "set":
					return XtDataType.Blob;
				case "varchar":
				case "text":
				case "tinytext":
				case "mediumtext":
				case "longtext":
				case "enum":
					// Text-like types drop their length by setting size to -1.
					size = -1;
					return XtDataType.Text;
				case "char":
					if (size == 1)
						return XtDataType.Char;
					else
						return XtDataType.Text;
				case "bool":
				case "boolean":
					return XtDataType.Bool;
				case "smallint":
				case "tinyint":
				case "mediumint":
				case "int":
				case "integer":
				case "bigint":
				case "serial":
					return XtDataType.Integer;
				case "decimal":
				case "float":
				case "double":
					return XtDataType.Decimal;
				case "date":
					return XtDataType.Date;
				case "datetime":
				case "timestamp":
				case "time":
					return XtDataType.DateTime;
				default:
					return XtDataType.Blob;
			}
		}

		/// <summary>
		/// Collects table names from SHOW TABLES, skipping duplicates and names not in the filter
		/// (compared case-insensitively), then reads each table's columns with SHOW FULL COLUMNS.
		/// Foreign keys are not imported on this path.
		/// </summary>
		DbSchema ImportSchema_V4(DbSession session, IEnumerable<string> tables = null)
		{
			var schema = new DbSchema();

			var tableList = new List<string>();
			using (var command = session.CreateCommand())
			{
				command.CommandText = "show tables";
				using (var reader = command.ExecuteReader())
					while (reader.Read())
					{
						var tableName = reader.GetString(0);
						if (!tableList.Contains(tableName))
							if (tables == null || tables.Any(tbl => tbl.ToUpper() == tableName.ToUpper()))
								tableList.Add(tableName);
					}
			}

			foreach (var tableName in tableList)
			{
				var table = new DbSchemaTable(schema, tableName, "");
				using (var command = session.CreateCommand())
				{
					command.CommandText = "show full columns from " + table;
					using (var reader = command.ExecuteReader())
						while (reader.Read())
						{
							// Splitting on parentheses into at most three parts parses the type
							// text, e.g. "decimal(10,2) unsigned" gives tname decimal, size 10,
							// precision 2 and ddltypeinfo " unsigned"; "int" gives size -1.
							var split = Convert.ToString(reader["Type"]).Split(new[] { '(', ')' }, 3, StringSplitOptions.RemoveEmptyEntries);

							if (split.Length == 0)
								throw new FormatException("Invalid type");

							var tname = split[0];
							var ddltypeinfo = split.Length >= 3 ? split[2] : string.Empty;
							var size = -1;
							byte precision = 0;

							if (split.Length >= 2)
							{
								var size_precision = split[1].Split(',');

								// A size that does not parse falls back to -1 and a precision that
								// does not parse falls back to 0.
								if (size_precision.Length >= 1)
									if (!int.TryParse(size_precision[0], out size))
										size = -1;

								if (size_precision.Length == 2)
									if (!byte.TryParse(size_precision[1], out precision))
										precision = 0;
							}
							XtDataType dataType = ConvertDdlType(tname, ddltypeinfo, ref size, ref precision);

							object defvalue = reader["Default"];
							TryConvertDbValue(dataType, ref defvalue);

							// Key, auto-increment and nullability come from the Key, Extra and
							// Null text columns, compared in upper case.
							new DbSchemaColumn(table, Convert.ToString(reader["Field"]), Convert.ToString(reader["Comment"]), dataType, size, precision,
								Convert.ToString(reader["Key"]).ToUpper() == "PRI", Convert.ToString(reader["Extra"]).ToUpper() == "AUTO_INCREMENT",
								Convert.ToString(reader["Null"]).ToUpper() == "YES", defvalue);
						}
				}
			}
			return schema;
		}
	}
}
