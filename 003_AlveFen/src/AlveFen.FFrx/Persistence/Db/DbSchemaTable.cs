/*
 * Describes one table of a database schema: its columns, its key columns and the references that
 * lead from it and to it. Extension helpers look up tables, columns and references by name,
 * ignoring case. A table adds itself to its schema's table list when it is built. The column and
 * reference lists are internal and this class never fills them itself; the interface exposes them
 * read-only as IEnumerable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.Persistence.Db
{
    [Entity()]
    public class DbSchemaTable : DbSchemaObject, IDbSchemaTable
    {
        internal List<DbSchemaColumn> columns = new List<DbSchemaColumn>();
        internal List<DbSchemaReference> referencesFrom = new List<DbSchemaReference>();
        internal List<DbSchemaReference> referencesTo = new List<DbSchemaReference>();

        public DbSchemaTable(DbSchema schema, string name, string description = "")
            : base(name, description)
        {
            Schema = schema;
            // Because the table adds itself here, every table built appears in its schema's list
            // without a separate registration step.
            schema.tables.Add(this);
        }

        /// <summary>
        /// A table built from a name alone gets a new schema of its own that holds only this table.
        /// </summary>
        public DbSchemaTable(string name, string description = "")
            : this(new DbSchema(), name, description)
        {
        }

        #region IDbSchemaTable Members

        [ManyToOne]
        public IDbSchema Schema
        {
            get;
            protected set;
        }

        public IEnumerable<IDbSchemaColumn> Columns
        {
            get
            {
                return columns;
            }
        }

        public IEnumerable<IDbSchemaColumn> KeyColumns
        {
            get
            {
                // This is evaluated lazily, so columns added later appear on the next enumeration.
                return Columns.Where(c => c.InKey);
            }
        }

        public IEnumerable<IDbSchemaReference> ReferencesFrom
        {
            get
            {
                return referencesFrom;
            }
        }

        public IEnumerable<IDbSchemaReference> ReferencesTo
        {
            get
            {
                return referencesTo;
            }
        }

        #endregion
    }

    public static class _Extensions
    {
        public static IDbSchemaTable FindTable(this IDbSchema source, string tableName)
        {
            // Both names are upper-cased before comparing, so "orders" finds "ORDERS". The first
            // match wins, and null means no table matched.
            return source.Tables.FirstOrDefault(t => t.Name.ToUpper() == tableName.ToUpper());
        }

        public static IDbSchemaColumn FindColumn(this IDbSchemaTable source, string columnName)
        {
            return source.Columns.FirstOrDefault(c => c.Name.ToUpper() == columnName.ToUpper());
        }

        public static IDbSchemaColumn FindColumn(this IDbSchema source, string tableName, string columnName)
        {
            var t = FindTable(source, tableName);

            if (t != null)
            {
                return FindColumn(t, columnName);
            }

            return null;
        }

        public static IDbSchemaReference FindReference(this IDbSchema source, string masterTable, string masterColumn, string detailTable, string detailColumn)
        {
            // SingleOrDefault throws when two references match all four names, and returns null
            // when none do.
            return source.References.SingleOrDefault(r => r.MasterTable.Name.ToUpper() == masterTable.ToUpper() &&
                r.MasterColumn.Name.ToUpper() == masterColumn.ToUpper() && r.DetailTable.Name.ToUpper() == detailTable.ToUpper()
                && r.DetailColumn.Name.ToUpper() == detailColumn.ToUpper());
        }

        public static string KeyColumnsAsDelimitedString(this IDbSchemaTable source, string Delimiter = ", ")
        {
            string s = "";

            foreach (IDbSchemaColumn c in source.KeyColumns)
            {
                // Example: key columns Id and Line give "Id, Line". A table with no key columns
                // gives an empty string.
                s += ((s == "") ? "" : Delimiter) + c.Name;
            }

            return s;
        }
    }
}
