using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlveFen.FFrx.Persistence.Db
{
    public class SQLLiteProvider : SqlProvider
    {
        public readonly int Version;

        public SQLLiteProvider(int version)
        {
            Version = version;
        }

        /// <summary>
        /// Takes the text before the first dash of sqlite_version(), or all of it if there is no
        /// dash. A null result becomes an empty string, which the Version constructor rejects with
        /// an exception.
        /// </summary>
        public static Version DetectVersion(IDbConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "select sqlite_version()";
                var result = cmd.ExecuteScalar()?.ToString() ?? string.Empty;
                var dash = result.IndexOf('-');
                return new Version(dash >= 0 ? result.Substring(0, dash) : result);
            }
        }

        /// <summary>
        /// Runs a trivial query; any exception, including a closed or broken connection, yields
        /// false instead of propagating.
        /// </summary>
        public override bool Ping(IDbConnection connection)
        {
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "select 1";
                    command.ExecuteScalar();
                    return true; 
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Always false, so callers get no multiple active result sets on one SQLite connection.
        /// </summary>
        public override bool SupportMARS(IDbConnection connection)
        {
            return false;
        }

        /// <summary>
        /// Date and DateTime defaults are written as zero-filled text literals; ConvertDbValue
        /// recognises the same strings and maps them back to null.
        /// </summary>
        public override string FormatDefaultValueForSql(XtDataType dataType, bool encased)
        {
            switch (dataType)
            {
                case XtDataType.Date:
                    return FormatValueForSql(XtDataType.VarChar, "0000-00-00", false, encased);
                case XtDataType.DateTime:
                    return FormatValueForSql(XtDataType.VarChar, "0000-00-00 00:00:00", false, encased);
                default:
                    return base.FormatDefaultValueForSql(dataType, encased);
            }
        }

        public override string FormatValueForSql(XtDataType dataType, object value, bool nullable, bool encased)
        {
            // Null and the type's default value skip the date formatting and fall to the base
            // class, so only real dates are rendered as text.
            if (value != null && !Object.Equals(value, XtConvert.GetDefaultValue(dataType)))
            {
                switch (dataType)
                {
                    case XtDataType.Date:
                        var vdate = Convert.ToDateTime(value);
                        // A date such as 5 March 2024 becomes the VarChar literal 2024-03-05,
                        // which sorts correctly as text.
                        return FormatValueForSql(XtDataType.VarChar, vdate.ToString("yyyy-MM-dd"), false, encased);
                    case XtDataType.DateTime:
                        var vdatetime = Convert.ToDateTime(value);
                        return FormatValueForSql(XtDataType.VarChar, vdatetime.ToString("yyyy-MM-dd HH:mm:ss"), false, encased);
                }
            }
            return base.FormatValueForSql(dataType, value, nullable, encased);
        }

        public override object ConvertDbValue(XtDataType dataType, object value)
        {
            if (dataType == XtDataType.Date || dataType == XtDataType.DateTime)
            {
                // Only these two exact strings are treated as empty; any other stored text goes on
                // to the base conversion.
                if (Object.Equals("0000-00-00", value) || Object.Equals(value, "0000-00-00 00:00:00"))
                {
                    return null;
                }
            }
            return base.ConvertDbValue(dataType, value);
        }

        public override IDbSchema ImportSchema(DbSession session, IEnumerable<string> tables = null)
        {
            var schema = new DbSchema();

            // importing tables & columns

            using (var command = session.CreateCommand())
            {
                var filterTables = "";

                // When a table list is given, names are uppercased and single quotes doubled, then
                // matched against upper(t.name) in an IN list.
                if (tables != null)
                {
                    filterTables = $"and upper(t.name) in ('{String.Join("', '", tables.Select(tbl => tbl.ToUpper().Replace("'", "''")))}')";
                }

                // asize takes the text after the first parenthesis and casts it to integer:
                // varchar(50) gives 50, decimal(10,2) gives 10, and a type with no parenthesis
                // gives 0. aprecision is always 0 here, and auto_generated is set for every column
                // of a table whose create statement contains autoincrement.
                command.CommandText = $@"select t.name table_name, '' table_comment
                   , c.name column_name, '' column_comment
                   , trim(case when instr(c.type, '(') > 0 then substr(c.type, 1, instr(c.type, '(') - 1) else c.type end) data_type, c.type column_type
                   , cast(substr(c.type, instr(c.type, '(') + 1) as integer) asize
                   , 0 aprecision
                   , case c.""notnull"" when 0 then 1 else 0 end nullable
                   , case when c.pk > 0 then 1 else 0 end inkey
                   , c.dflt_value adefault
                   , case when t.sql like '%autoincrement%' then 1 else 0 end auto_generated

                   from sqlite_master t, pragma_table_info(t.name) c

                   where t.type = 'table' and t.name not like 'sqlite_%' {filterTables}

                   order by t.name, c.cid";

                using (var reader = session.ExecuteReader(command))
                {
                    DbSchemaTable table = null;

                    while (reader.Read())
                    {
                        // Rows are ordered by table name, so a new table object is started only
                        // when the name changes from the previous row.
                        if (table == null || table.Name != Convert.ToString(reader["table_name"]))
                        {
                            table = new DbSchemaTable(schema, Convert.ToString(reader["table_name"]), Convert.ToString(reader["table_comment"]));
                        }

                        var ddlType = Convert.ToString(reader["data_type"]);
                        var ddlTypeInfo = Convert.ToString(reader["column_type"]);
                        var size = Convert.ToInt64(reader["asize"]);
                        // Clamps before Convert.ToInt32 so a huge declared size cannot overflow.
                        if (size > Int32.MaxValue)
                        {
                            size = Int32.MaxValue;
                        }
                        var size2 = Convert.ToInt32(size);
                        var precision = Convert.ToByte(reader["aprecision"]);

                        switch (ddlType.ToLower())
                        {
                            case "tinyint":
                            case "mediumint":
                            case "smallint":
                            case "int":
                            case "integer":
                            case "bigint":
                            case "serial":
                            case "decimal":
                            case "float":
                            case "double":
                                // For numeric types the leading number is a precision, not a
                                // length: decimal(10,2) ends with size 0 and precision 10, and
                                // values over 255 are capped to fit in a byte.
                                var newPrecision = size2;
                                if (size2 > 255)
                                {
                                    newPrecision = 255;
                                }
                                size2 = precision;
                                precision = Convert.ToByte(newPrecision);
                                break;
                        }


                        var datatype = ConvertDdlType(ddlType, ddlTypeInfo, ref size2, ref precision);

                        var val = reader["adefault"];
                        // Turns the raw default text into a value of the mapped type, so a zero
                        // date default becomes null.
                        TryConvertDbValue(datatype, ref val);

                        new DbSchemaColumn(table, Convert.ToString(reader["column_name"]), Convert.ToString(reader["column_comment"]),
                            datatype, size2, precision, Convert.ToBoolean(reader["inkey"]),
                            Convert.ToBoolean(reader["inkey"]) && Convert.ToBoolean(reader["auto_generated"]),
                            Convert.ToBoolean(reader["nullable"]), val);
                    }
                }

                // importing references

                command.CommandText = $@"select 'fk_' || t.name || '_' || f.""from"" name
                   , f.""table"" mastertable, f.""to"" mastercolumn
                   , t.name detailtable, f.""from"" detailcolumn

                   from sqlite_master t, pragma_foreign_key_list(t.name) f

                   where t.type = 'table'";

                // This query covers all tables, but FindColumn drops references whose columns were
                // not imported, so a table filter also limits the references.
                using (var reader = session.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Names are trimmed before lookup. The generated name joins fk_, the
                        // detail table and the detail column, for example fk_orders_customer_id.
                        var mastercol = schema.FindColumn(Convert.ToString(reader["mastertable"]).TrimEnd(),
                            Convert.ToString(reader["mastercolumn"]).TrimEnd());
                        var detailcol = schema.FindColumn(Convert.ToString(reader["detailtable"]).TrimEnd(),
                            Convert.ToString(reader["detailcolumn"]).TrimEnd());

                        if (mastercol != null && detailcol != null)
                        {
                            new DbSchemaReference(mastercol, detailcol,
                                Convert.ToString(reader["name"]).TrimEnd(), "");
                        }
                    }
                }
            }

            return schema;
        }

        public override string GetDdlFieldOptions(IDbSchemaColumn column)
        {
            return column.AutoGenerated ? "primary key autoincrement" : column.Nullable ? "null" : "not null";
        }

        public override string GetDdlCreateSequence(IDbSchemaColumn column)
        {
            return ""; // autoincrement is part of the column definition, see GetDdlFieldOptions
        }

        public override string GetDdlDropSequence(IDbSchemaColumn column)
        {
            return ""; 
        }

        /// <summary>
        /// An empty name falls back to the name built by GetDdlForeignKeyName.
        /// </summary>
        public override string GetDdlDropForeignKey(IDbSchemaReference reference, string name = "")
        {
            if (name == "")
            {
                name = GetDdlForeignKeyName(reference);
            }
            return $"alter table {reference.DetailTable.Name} drop foreign key {name}";
        }

        public override string GetDmlInsertWithAutoGeneratedResult(string dmlInsert, string tableName, string keyName)
        {
            // Appends a select of last_insert_rowid() aliased to keyName, so the command returns
            // the new row id under the key column's name.
            return $"{dmlInsert}; select last_insert_rowid() {keyName};"; 
        }

        public override string GetSQLSelectRange(string sqlSelect, int? offset, int? count)
        {
            // With neither offset nor count the statement is returned unchanged.
            if (!offset.HasValue && !count.HasValue)
            {
                return sqlSelect;
            }

            string body = sqlSelect;

            // SQLite accepts OFFSET only after LIMIT, so a missing count becomes a very large
            // limit.
            var ret = $" limit {count ?? 9999999999}";

            // An offset of 0 or below adds no clause: offset 20 with count 10 gives limit 10
            // offset 20, while offset 0 with count 10 gives only limit 10.
            if (offset.HasValue && offset > 0)
            {
                ret += $" offset {offset}";
            }

            return body + ret;
        }

        /// <summary>
        /// Accepts any database type and version range.
        /// </summary>
        protected override bool IsApplicable(string dbType, Version minVersion, Version maxVersion, string[] args)
        {
            return true;
        }

        /// <summary>
        /// Matches the lowercase base type name without its size suffix; any unlisted name,
        /// including an empty declared type, maps to Binary.
        /// </summary>
        protected override XtDataType ConvertDdlType(string ddltype, string ddltypeinfo, ref int size, ref Byte precision)
        {
            switch (ddltype.ToLower())
            {
                case "bit":
                case "binary":
                case "varbinary":
                case "blob":
                case "longblob":
                case "set":
                    return XtDataType.Binary;
                case "varchar":
                case "text":
                case "tinytext":
                case "mediumtext":
                case "longtext":
                case "enum":
                    // Text types report size -1, whatever length was declared.
                    size = -1;
                    return XtDataType.VarChar;
                case "char":
                    // Only char(1) becomes Char; any other length, including 0 when no size was
                    // declared, becomes VarChar.
                    if (size == 1)
                    {
                        return XtDataType.Char;
                    }
                    else
                    {
                        return XtDataType.VarChar;
                    }
                    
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
                    return XtDataType.Long;
                case "decimal":
                case "float":
                case "double":
                    return XtDataType.Double;
                case "date":
                    return XtDataType.Date;
                case "datetime":
                // timestamp and time are read as DateTime, so a time-only column also maps to a
                // full date and time.
                case "timestamp":
                case "time":
                    return XtDataType.DateTime;
                default:
                    return XtDataType.Binary;
            }
        }
    }
}
