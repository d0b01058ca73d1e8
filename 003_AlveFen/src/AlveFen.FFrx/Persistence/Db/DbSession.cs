/*
 * Holds the connection, metadata and SQL provider shared by all serializers, creates one
 * DbSerializer per type on first use, and runs commands inside one connection transaction.
 * Transactions nest through a counter. Only the outermost BeginTransaction opens the transaction,
 * and only the matching outermost EndTransaction commits or rolls back and then clears the caches
 * of every serializer that joined. Public read, write and lazy-load calls route to the serializer
 * of the requested type or of the instance's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Persistence;
using AlveFen.FFrx.MetaData;

namespace AlveFen.FFrx.Persistence.Db
{
    public class DbSession
    {
        
        #region Contents
        public readonly MetaSession MetaSession;
        public readonly SqlProvider SqlProvider;
        public readonly IDbConnection Connection;
        /// <summary>
        /// One serializer per mapped type, so each type's identity set and serialized set persist
        /// across calls on this session.
        /// </summary>
        private readonly Dictionary<Type, DbSerializer> dbSerializers = new Dictionary<Type, DbSerializer>();

        public DbSession(IDbConnection connection, MetaSession metaSession, SqlProvider sqlProvider)
        {
            MetaSession = metaSession;
            Connection = connection;
            this.SqlProvider = sqlProvider;
        }

        public DbSession(IDbConnection connection, SqlProvider sqlProvider)
            : this(connection, new MetaSession(), sqlProvider) { }

        private IDbTransaction transaction;
        /// <summary>
        /// Nesting depth, where 0 means no open transaction; Serialize adds a level each time a
        /// cascade recurses.
        /// </summary>
        private int transactionCount = 0;
        /// <summary>
        /// Serializers whose serialized caches must be cleared when the outermost level ends.
        /// </summary>
        private readonly HashSet<DbSerializer> transactionSerializer = new HashSet<DbSerializer>();

        public void BeginTransaction()
        {
            BeginTransaction(null);
        }

        public void EndTransaction()
        {
            EndTransaction(false);
        }

        public void RollbackTransaction()
        {
            EndTransaction(true);
        }

        public IDbCommand CreateCommand()
        {
            var command = Connection.CreateCommand();
            // Commands join the open transaction; outside one this is null.
            command.Transaction = this.transaction;
            return command;
        }

        public IDataReader ExecuteReader(IDbCommand command)
        {
            // Without MARS support, the reader is fully buffered into a DataTable and closed.
            // Nested queries can then run on the same connection, such as loading references while
            // an outer row is still being read.
            if (this.SqlProvider.SupportMARS(this.Connection)) return command.ExecuteReader();
            using (var reader = command.ExecuteReader())
            {
                var t = new System.Data.DataTable();
                t.Load(reader);
                return new DataTableReader(t);
            }
        }


        public T Deserialize<T>(String SqlFilter)
        {
            return (T)GetDbSerializer(typeof(T)).Deserialize(SqlFilter);
        }

        public void Serialize(Object instance)
        {
            GetDbSerializer(instance.GetType()).Serialize(instance);
        }

        public void DeserializeLazyReference(object instance, MetaReference reference)
        {
            GetDbSerializer(instance.GetType()).DeserializeLazyReference(instance, reference);
        }

        public void DeserializeLazyReference(object instance, String referenceName)
        {
            var serializer = GetDbSerializer(instance.GetType());
            var reference = serializer.Entity.ReferenceByName(referenceName, MetaUsage.Database);
            serializer.DeserializeLazyReference(instance, reference);
        }

        public void DeserializeLazyColumn(object instance, MetaBaseColumn column)
        {
            GetDbSerializer(instance.GetType()).DeserializeLazyColumn(instance, column);
        }

        public void DeserializeLazyColumn(object instance, String columnName)
        {
            var serializer = GetDbSerializer(instance.GetType());
            var column = serializer.Entity.ColumnByName(columnName, MetaUsage.Database);
            serializer.DeserializeLazyColumn(instance, column);
        }
        #endregion

        #region Internal

        internal DbSerializer GetDbSerializer(Type type)
        {
            MetaSession.GetEntity(type, MetaUsage.Database);
            // The first request for a type creates its serializer, whose constructor throws for
            // entities without database usage.
            if (!dbSerializers.ContainsKey(type)) dbSerializers[type] = new DbSerializer(this, type);
            return dbSerializers[type];
        }

        internal void BeginTransaction(DbSerializer serializer)
        {
            // Only the outermost level opens a connection transaction and resets the list of
            // joined serializers.
            if (transactionCount == 0)
            {
                transaction = Connection.BeginTransaction();
                transactionSerializer.Clear();
            }
            transactionCount++;
            // The public overload passes null, so only levels opened by a serializer register it
            // for cache clearing.
            if (serializer != null)
                transactionSerializer.Add(serializer);
        }

        internal void EndTransaction(bool rollback)
        {
            transactionCount--;
            // Commit or rollback happens only when the count returns to zero; a rollback requested
            // at an inner level throws instead.
            if (transactionCount == 0)
            {
                if (!rollback)
                    transaction.Commit();
                else
                    transaction.Rollback();
                transaction = null;
                // Clearing the caches lets the same objects be serialized again in the next
                // transaction.
                foreach (var serializer in transactionSerializer)
                    serializer.ClearSerializeCache();
                transactionSerializer.Clear();
            }
            else if (rollback)
                throw new InvalidOperationException("Rollback in nested level is not possible!");
        }
        #endregion
    }
}
