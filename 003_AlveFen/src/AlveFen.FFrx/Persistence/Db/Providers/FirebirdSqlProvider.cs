/*
 * Firebird dialect of SqlProvider, selected when IsApplicable sees the db type "firebird". It
 * supplies a connectivity ping and maps booleans to a one-character parameter and a char(1)
 * column. It imports tables, columns, primary keys and foreign keys from the rdb$ system tables.
 * It also emits inserts with gen_id and returning, row ranges with first and skip, and string
 * functions that convert zero-based C# indexes to Firebird's one-based positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace AlveFen.FFrx.Persistence.Db
{
    /// <summary>
    /// SqlProvider for FirebirdClient
    /// </summary>
    public class FirebirdSqlProvider : SqlProvider
    {
        public FirebirdSqlProvider()
        {
        }

        public override bool Ping(IDbConnection connection)
        {
            try
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    // RDB$DATABASE has exactly one row, making this a minimal round trip.
                    cmd.CommandText = "select 1 from RDB$DATABASE";
                    cmd.ExecuteScalar();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public override void FormatParameter(IDbDataParameter parameter, XtDataType dataType, int size, byte precision)
        {
            // Wichtig bei "select ?", ohne diese Anpassung schon mal einen Fehler geworfen!
            if (dataType == XtDataType.XtBool)
            {
                // Booleans travel as a one-character string, matching the char(1) column type used
                // in GetDdlDataType.
                parameter.DbType = DbType.StringFixedLength;
                parameter.Size = 1;
            }
            else
            {
                base.FormatParameter(parameter, dataType, size, precision);
            }
        }

        public override IDbSchema ImportSchema(DbSession session, IEnumerable<string> tables = null)
        {
            DbSchema result = new DbSchema();

            using (IDbCommand cmd = session.CreateCommand())
            {
                // An empty filter imports every user table.
                string filt = "";
                if (tables != null)
                {
                    // Names are upper-cased and embedded quotes doubled; for example, Orders and
                    // a'b give and upper(trim(r.rdb$relation_name)) in ('ORDERS', 'A''B').
                    filt = "and upper(trim(r.rdb$relation_name)) in ('" + string.Join("', '", tables.Select(tbl => tbl.ToUpper().Replace("'", "''"))) + "')";
                }

                // System flag 0 and relation type 0 keep only user tables. Rows are ordered by
                // table and field position, which the loop below relies on.
                cmd.CommandText = string.Format(@"select trim(r.rdb$relation_name) table_name
                    , trim(f.rdb$field_name) column_name
                    , trim(tp.rdb$type_name) datatype
                    , fd.rdb$field_length asize
                    , coalesce(fd.rdb$field_precision, 0) aprecision
                    , coalesce(( select 1 from rdb$relation_constraints rc
                                inner join rdb$index_segments ris
                                  on ris.rdb$index_name = rc.rdb$index_name
                              where rc.rdb$relation_name = r.rdb$relation_name
                                and rc.rdb$constraint_type = 'PRIMARY KEY'
                                and ris.rdb$field_name = f.rdb$field_name
                      ), 0) inkey
                    , coalesce(f.rdb$null_flag, 0) notnull
                   from rdb$relations r
                    inner join rdb$relation_fields f
                     on r.rdb$relation_name = f.rdb$relation_name
                    inner join rdb$fields fd
                     on f.rdb$field_source = fd.rdb$field_name
                    inner join rdb$types tp
                     on fd.rdb$field_type = tp.rdb$type and tp.rdb$field_name = 'RDB$FIELD_TYPE'
                   where r.rdb$system_flag = 0 and r.rdb$relation_type = 0 {0}
                   order by r.rdb$relation_name, f.rdb$field_position", filt);

                using (IDataReader reader = session.ExecuteReader(cmd))
                {
                    DbSchemaTable table = null;
                    while (reader.Read())
                    {
                        // Relies on the ordering: a new schema table starts each time the table
                        // name changes from the previous row.
                        if (table == null || table.Name != Convert.ToString(reader["table_name"]))
                        {
                            table = new DbSchemaTable(result, Convert.ToString(reader["table_name"]));
                        }

                        string ddltype = Convert.ToString(reader["datatype"]);
                        string ddltypeinfo = "";
                        long longSize = Convert.ToInt64(reader["asize"]);
                        // Clamped before narrowing, because Convert.ToInt32 throws
                        // OverflowException above int.MaxValue.
                        if (longSize > int.MaxValue) longSize = int.MaxValue;
                        int size = Convert.ToInt32(longSize);
                        byte precision = Convert.ToByte(reader["aprecision"]);
                        // No extra type info is read from Firebird, so ddltypeinfo is always empty
                        // here.
                        XtDataType datatype = ConvertDdlType(ddltype, ddltypeinfo, ref size, ref precision);

                        new DbSchemaColumn(table,
                            Convert.ToString(reader["column_name"]),
                            "",
                            datatype,
                            size,
                            precision,
                            Convert.ToBoolean(reader["inkey"]),
                            Convert.ToBoolean(reader["inkey"]),
                            Convert.ToByte(reader["notnull"]) == 0,
                            null
                            );
                    }
                }

                // Reads foreign keys. For a single-segment key, detailfield is the field name;
                // otherwise it is the segment count.
                cmd.CommandText = string.Format(@"select rel.rdb$constraint_name name
                    , co1.rdb$relation_name detailTable

                    , case idx.rdb$segment_count
                      when 1 then fl1.rdb$field_name
                      else idx.rdb$segment_count
                      end detailfield

                    , co2.rdb$relation_name mastertable
                    , fl2.rdb$field_name masterfield

                   from rdb$ref_constraints rel
                   join rdb$relation_constraints co1
                    on rel.rdb$constraint_name = co1.rdb$constraint_name
                   join rdb$indices idx
                    on rel.rdb$constraint_name = idx.rdb$index_name
                   join rdb$relation_constraints co2
                    on rel.rdb$const_name_UQ = co2.rdb$constraint_name
                   join rdb$index_segments fl1
                    on rel.rdb$constraint_name = fl1.rdb$index_name
                   join rdb$index_segments fl2
                    on idx.rdb$foreign_key = fl2.rdb$index_name

                   order by rel.rdb$constraint_name", filt);

                using (IDataReader reader = session.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        // TrimEnd is needed because these names are not trimmed in the SQL and
                        // Firebird pads them.
                        IDbSchemaColumn mc = result.FindColumn(Convert.ToString(reader["mastertable"]).TrimEnd(), Convert.ToString(reader["masterfield"]).TrimEnd());
                        IDbSchemaColumn dc = result.FindColumn(Convert.ToString(reader["detailtable"]).TrimEnd(), Convert.ToString(reader["detailfield"]).TrimEnd());
                        // References whose master or detail column was not imported, for example
                        // because its table was filtered out, are skipped.
                        if (mc != null && dc != null)
                        {
                            new DbSchemaReference(mc, dc, Convert.ToString(reader["name"]).TrimEnd());
                        }
                    }
                }
            }

            return result;
        }

        public override string GetDdlDataType(IDbSchemaColumn column)
        {
            switch (column.XtDataType)
            {
                case XtDataType.XtBool:
                    return "char(1)";
                case XtDataType.XtDateTime:
                    return "timestamp";
            }
            return base.GetDdlDataType(column);
        }

        public override string GetDdlFieldOptions(IDbSchemaColumn column)
        {
            // Nullable columns get no option text.
            if (column.Nullable)
            {
                return "";
            }
            else
            {
                return "not null";
            }
        }

        public override string GetDdlAlterField(IDbSchemaColumn column)
        {
            // Produces alter table <table> alter <field definition>.
            return "alter table " + column.Table.Name + " alter " + GetDdlFieldDef(column);
        }

        public override string GetDdlForeignKeyName(IDbSchemaReference reference)
        {
            string ret = base.GetDdlForeignKeyName(reference);
            // Names longer than 30 characters are cut to their first 30.
            if (ret.Length > 30)
            {
                return ret.Substring(0, 30);
            }
            return ret;
        }

        public override string GetDmlInsertWithAutoGeneratedResult(string dmlInsert, string tableName, string keyName)
        {
            // Firebird returns the generated key through the returning clause.
            return dmlInsert + " returning " + keyName;
        }

        public override string GetDmlInsert(IEnumerable<AlveFen.FFrx.MetaData.MetaBaseColumn> columns, AlveFen.FFrx.MetaData.MetaBaseColumn autoGenerateColumn = null)
        {
            string autoGenerateSQL = "";

            if (autoGenerateColumn != null)
            {
                // gen_id advances the column's sequence by 1 and yields the new value for the
                // insert.
                autoGenerateSQL = @"gen_id(" + GetDdlSequenceName(autoGenerateColumn) + ", 1)";
            }

            string sqlInsert = FormatDmlInsert(columns, autoGenerateColumn, autoGenerateSQL);

            if (autoGenerateColumn != null)
            {
                // The generated value is read back through the returning clause.
                sqlInsert += " returning " + MapColumnName(autoGenerateColumn, false);
            }

            return sqlInsert;
        }

        public override string GetSQLSelectRange(string sqlSelect, int? offset, int? count)
        {
            // With neither offset nor count the statement is returned unchanged.
            if (!offset.HasValue && !count.HasValue) return sqlSelect;

            // For example, offset 20 and count 10 give select first 10 skip 20 * from (<sql>) t;
            // an offset of 0 omits skip.
            return "select" +
               (count == null ? "" : string.Format(" first {0}", count))
               + (offset.HasValue && offset > 0 ? string.Format(" skip {0}", offset) : "")
               + " * from ("
               + sqlSelect
               + ") t";
        }

        public override string GetSqlStringConcat()
        {
            return "||";
        }

        public override string GetSqlSubstring(object arg, object argIndex, object argLength = null)
        {
            if (argLength != null)
            {
                // Adds 1 to turn the zero-based C# index into a one-based position, so
                // Substring(2, 3) becomes substring(x from 2 + 1 for 3).
                return string.Format("substring({0} from {1} + 1 for {2})", arg, argIndex, argLength);
            }
            else
            {
                return string.Format("substring({0} from {1} + 1)", arg, argIndex);
            }
        }

        public override string GetSqlStringIndex(object arg, object argFind, object argIndex = null, object argLength = null)
        {
            if (argIndex == null)
            {
                argIndex = 0;
            }

            if (argLength == null)
            {
                // position is one-based and returns 0 when the text is not found, so subtracting 1
                // gives C#'s -1. For example, "abc".IndexOf("b") gives position('b', 'abc', 0 + 1)
                // - 1 = 1.
                return string.Format("position({0}, {1}, {2} + 1) - 1", argFind, arg, argIndex);
            }
            else
            {
                throw new NotSupportedException("Argument 'Length' not supported!");
            }
        }

        protected override bool IsApplicable(string dbType, System.Version minVersion, System.Version maxVersion, string[] args)
        {
            // Matches the db type case-insensitively; the version bounds and extra args are not
            // checked.
            return dbType.ToLower() == "firebird";
        }

        protected override XtDataType ConvertDdlType(string ddltype, string ddltypeinfo, ref int size, ref byte precision)
        {
            switch (ddltype.ToUpper())
            {
                case "BLOB":
                case "BLOB_ID":
                case "QUAD":
                    return XtDataType.XtBlob;

                case "VARYING":
                case "TEXT":
                    return XtDataType.XtString;

                case "CSTRING":
                    // A CSTRING of size 1 maps to a single char; any other size maps to a string.
                    if (size == 1) return XtDataType.XtChar;
                    return XtDataType.XtString;

                case "INT64":
                case "SHORT":
                case "LONG":
                    return XtDataType.XtInt64;

                case "FLOAT":
                case "DOUBLE":
                    return XtDataType.XtDecimal;

                case "DATE":
                    return XtDataType.XtDate;

                case "TIMESTAMP":
                case "TIME":
                    return XtDataType.XtDateTime;

                // Type names not listed above fall back to blob.
                default:
                    return XtDataType.XtBlob;
            }
        }


    }
}
