/*
 * Maps objects of one entity type to and from database rows, using the entity's metadata and the
 * session's SQL provider and commands. Reads go through DeserializeInternal. It reuses instances
 * already known by key, hands the row to a subtype serializer chosen by discriminator value, fills
 * the columns, and then loads references eagerly or registers lazy callbacks that later call
 * DeserializeLazyColumn or DeserializeLazyReference. Writes go through Serialize, which picks
 * insert, update or delete, runs the hooks and cascades into referenced objects through the
 * serializers of their types. Each Serialize call opens one session transaction level, and the
 * session clears the set of already serialized objects when the outermost level ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Persistence;
using AlveFen.FFrx.Common.Persistence.Extension;
using System.Data;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Collections;
namespace AlveFen.FFrx.Persistence.Db
{
    internal class DbSerializer
    {
        #region Contents

        /// <summary>
        /// Shared with every serializer of the session; it supplies commands, readers, the SQL
        /// provider and the serializers of other types.
        /// </summary>
        public readonly DbSession Session;
        private readonly Type type;
        /// <summary>
        /// Instances already written in the current transaction. A second Serialize of the same
        /// object, for example one reached again through a cyclic reference, returns at once. The
        /// set is emptied by ClearSerializeCache when the session ends its outermost transaction.
        /// </summary>
        private readonly HashSet<object> serialized = new HashSet<object>();
        /// <summary>
        /// Known instances indexed by the entity's key column values, so rows with the same key
        /// deserialize to the same object. Serialize keeps it in step by adding after Insert and
        /// removing after Delete.
        /// </summary>
        private readonly IdentitySet<object> identities;

        /// <summary>
        /// Only entities marked for database usage can be mapped, and the identity set needs their
        /// key columns at construction.
        /// </summary>
        public DbSerializer(DbSession session, Type type)
        {
            Session = session;
            this.type = type;
            if (!this.Entity.SupportUsage(MetaUsage.Database))
                throw new ArgumentException("Entity without 'MetaUsage.Database'");
            this.identities = new IdentitySet<object>(this.Entity.KeyColumns(MetaUsage.Database));
        }

        public MetaEntity Entity
        {
            // Looked up from the meta session on every access rather than stored in a field.
            get { return Session.MetaSession.GetEntity(type, MetaUsage.Database); }
        }

        public IEnumerable<MetaBaseColumn> ColumnsForDeserialize
        {
            get
            {
                // Select list for full reads. Lazy columns are left out and loaded later through
                // the callbacks registered on their values.
                return Entity.MasterColumns(MetaUsage.Database)
                    .Where(c => c.FindAttribute(typeof(DbLazyAttribute)) == null);
            }
        }

        public object Deserialize(IDataRecord record)
        {
            return DeserializeInternal(record, true);
        }

        /// <summary>
        /// Loads the single row matching sqlFilter. Zero rows or more than one row both throw; the
        /// check for a second row runs only after the instance has been built.
        /// </summary>
        public object Deserialize(String sqlFilter)
        {
            using (var cmd = Session.CreateCommand())
            {
                cmd.CommandText = Session.SqlProvider.GetSQLSelect(ColumnsForDeserialize, sqlFilter);
                using (var record = Session.ExecuteReader(cmd))
                {
                    if (!record.Read()) throw new InvalidOperationException("Row not found!");
                    var result = DeserializeInternal(record, true);
                    if (record.Read()) throw new InvalidOperationException("Multiple Rows!");
                    return result;
                }
            }
        }

        /// <summary>
        /// Fetches one DbLazy column of an already loaded instance, selecting just that column from
        /// the row found by the instance's key values.
        /// </summary>
        public void DeserializeLazyColumn(object instance, MetaBaseColumn column)
        {
            if (column.FindAttribute(typeof(DbLazyAttribute)) == null)
                throw new InvalidOperationException("Column is not definied as DbLazy!");
            using (var command = Session.CreateCommand())
            {
                var filter = CreateSQLInstanceFilter(instance, command);
                command.CommandText = Session.SqlProvider.GetSQLSelect(new MetaBaseColumn[] { column }.Select(o => column), filter);
                using (var record = Session.ExecuteReader(command))
                {
                    if (!record.Read()) throw new InvalidOperationException("Row not found!");
                    DeserializeColumn(record, instance, column);
                    if (record.Read()) throw new InvalidOperationException("Multiple Rows!");
                }
            }
        }

        /// <summary>
        /// Loads a lazy reference. Only the reference's join columns are selected for the
        /// instance's row, and DeserializeReference reads their values from that record to build
        /// the query for the referenced rows.
        /// </summary>
        public void DeserializeLazyReference(object instance, MetaReference reference)
        {
            if (GetDbReadCascade(reference) != DbReadCascade.Lazy)
                throw new InvalidOperationException("Reference have no Lazy DbReadCascade-Definition!");
            using (var command = Session.CreateCommand())
            {
                var filter = CreateSQLInstanceFilter(instance, command);
                command.CommandText = Session.SqlProvider.GetSQLSelect(Entity.Columns(MetaUsage.Database).Where(c => this.IsJoinColumnForReference(c, reference)), filter);
                using (var record = Session.ExecuteReader(command))
                {
                    if (!record.Read()) throw new InvalidOperationException("Row not found!");
                    DeserializeReference(record, instance, reference);
                    if (record.Read()) throw new InvalidOperationException("Multiple Rows!");
                }
            }
        }

        public void Serialize(object instance, SerializeStatus serializeStatus = SerializeStatus.None)
        {
            // An instance of a subtype is handed to the serializer of its runtime type, so that
            // type's own entity metadata, columns and key are used.
            if (!this.type.Equals(instance.GetType()))
            {
                Session.GetDbSerializer(instance.GetType()).Serialize(instance, serializeStatus);
                return;
            }

            // Returning here, before BeginTransaction, keeps repeated or cyclic visits from
            // writing the same object twice.
            if (serialized.Contains(instance)) return;
            serialized.Add(instance);
            Session.BeginTransaction(this);
            try
            {
                // A status passed in by a cascading caller wins; None lets the instance decide for
                // itself.
                if (serializeStatus == SerializeStatus.None)
                    serializeStatus = GetSerializeStatus(instance);

                (instance as IDbBeforeSerialize)?.DbBeforeSerialize(serializeStatus);
                foreach (var component in Entity.ComponentInstances(instance, MetaUsage.Database)) (component.Instance as IDbBeforeSerialize)?.DbBeforeSerialize(serializeStatus);


                // On delete, referenced objects are processed before this row is removed. For
                // every other status they follow after the row is written, so a key generated by
                // Insert is already set on the instance.
                if (serializeStatus == SerializeStatus.Delete)
                    SerializeReferences(instance, serializeStatus);

                switch (serializeStatus)
                {
                    case SerializeStatus.Insert:
                        Insert(instance);
                        identities.Add(instance);
                        break;
                    case SerializeStatus.Update:
                        Update(instance);
                        break;
                    case SerializeStatus.Merge:
                        Merge(instance);
                        break;
                    case SerializeStatus.Delete:
                        Delete(instance);
                        identities.Remove(instance);
                        break;
                }

                if (serializeStatus != SerializeStatus.Delete)
                    SerializeReferences(instance, serializeStatus);

                (instance as IDbSerialize)?.DbSerialize(serializeStatus);
                foreach (var component in Entity.ComponentInstances(instance, MetaUsage.Database)) (component.Instance as IDbSerialize)?.DbSerialize(serializeStatus);

                // Reached only when the row, the references and the hooks all succeeded; the
                // EndTransaction in finally runs either way.
                if (instance is ISerializeStatusControl state) 
                    state.ClearSerializeStatus();
            }
            finally { Session.EndTransaction(); }
        }
        #endregion

        #region Methode(n)
        /// <summary>
        /// Called by the session when its outermost transaction ends.
        /// </summary>
        internal void ClearSerializeCache()
        {
            serialized.Clear();
        }

        private void DeserializeColumn(IDataRecord record, object instance, MetaBaseColumn column)
        {
            // The record is indexed by the provider's mapped column name, not by the meta name.
            var value = record[Session.SqlProvider.MapColumnName(column, false)];
            column.SetValue(instance, value, true);
            // The loaded value is logged as the baseline for change tracking.
            if (instance is ISerializeChangeLog log) log.SetChangeLogValue(column.Name, value);
        }

        private void DeserializeColumns(IDataRecord record, object instance)
        {
            var columns = Entity.Columns(MetaUsage.Database);
            foreach (var column in columns)
            {
                // Non-lazy columns are copied only where CanWrite allows. Lazy columns are not in
                // the select list and instead get a callback on their current value.
                var simple = column.FindAttribute(typeof(DbLazyAttribute)) == null;
                if (simple)
                {
                    if (column.CanWrite(instance, true))
                        DeserializeColumn(record, instance, column);
                }
                else RegisterLazyLoading(column, instance);
            }
        }

        /// <summary>
        /// Passing false for references skips reference loading. Passing true for discriminated
        /// marks that subtype dispatch has already happened, which stops the recursive call from
        /// dispatching again. afterHaveInstance receives the instance, found or new, before its
        /// columns are read.
        /// </summary>
        private object DeserializeInternal(IDataRecord record, bool references, bool discriminated = false, Action<object> afterHaveInstance = null)
        {
            
            // A record whose key values match a known instance returns that instance as it is,
            // without reading the other columns again.
            if (this.identities.TryGetInstance(c => record[Session.SqlProvider.MapColumnName(c, false)], out var result))
            {
                afterHaveInstance?.Invoke(result);
                return result;
            }
            
            if (!discriminated)
            {
                var column = Entity.DiscriminatorColumn(MetaUsage.Database);
                if (column != null)
                {
                    // Each discriminator entity's value is read statically, with a null instance,
                    // and compared with the record's cast value. For example, a subtype whose
                    // discriminator is 2 matches a row holding 2, and that subtype's serializer
                    // deserializes the row.
                    foreach (var entity in Entity.DiscriminatorEntities(MetaUsage.Database))
                    {
                        column = entity.DiscriminatorColumn(MetaUsage.Database);
                        if (column.GetValue(null, true).Equals(column.CastValue(record[column.Name])))
                            return Session.GetDbSerializer(entity.DeclaringType).DeserializeInternal(record, references, true, afterHaveInstance);
                    }
                    // No subtype matched the stored value.
                    throw new InvalidOperationException(String.Format("Unknown Discriminator-Value '{0}'!", record[column.Name]));
                }
            }
            
            result = Entity.CreateInstance(null);
            // Invoked before the columns are filled, so a parent receives the child before the
            // child's own references are loaded.
            afterHaveInstance?.Invoke(result);
            Entity.InitInstance(result, MetaUsage.Database);
            var change = result as IChangeControl;
            // Column and reference loading runs inside a change bracket, which is ended in finally
            // even if loading throws.
            change?.BeginChange(MetaUsage.Database);
            try
            {
                DeserializeColumns(record, result);
                // The instance is registered after the columns give it its key but before
                // references load. A reference leading back to this row therefore finds this
                // instance instead of recursing.
                this.identities.Add(result);
                if (references) DeserializeReferences(record, result);
                (result as IDbDeserialize)?.DbDeserialize(record);
                foreach (var component in Entity.ComponentInstances(result, MetaUsage.Database)) (component.Instance as IDbDeserialize)?.DbDeserialize(record);
            }
            finally { change?.EndChange(); }

            return result;
        }

        private string CreateSQLInstanceFilter(object instance, IDbCommand command)
        {
            // Each key column becomes a parameter holding the instance's current value, and the
            // provider's filter refers to those parameters. An entity without key columns produces
            // an empty filter, which throws.
            var keyColumns = Entity.KeyColumns(MetaUsage.Database);
            foreach (var column in keyColumns)
            {
                var param = Session.SqlProvider.CreateAndFormatParameter(command, column);
                param.Value = column.GetValueOrNull(instance);
                command.Parameters.Add(param);
            }
            var result = Session.SqlProvider.GetSQLFilter(keyColumns, false);
            if (result == "") throw new InvalidOperationException("SQL-Filter required, to filter Instance!");
            return result;
        }

        private DbReadCascade GetDbReadCascade(MetaReference reference)
        {
            // An explicit cascade on the reference wins, and Default is resolved below. For
            // example, no attribute, no DbLazy and one join column give Eager; no join columns
            // give None.
            var cascade = (reference.FindAttribute(typeof(DbCascadeAttribute)) as DbCascadeAttribute)?.ReadCascade ?? DbReadCascade.Default;
            if (cascade == DbReadCascade.Default)
            {
                if (reference.FindAttribute(typeof(DbLazyAttribute)) != null)
                    return DbReadCascade.Lazy;
                if (reference.JoinColumns(MetaUsage.Database).FirstOrDefault() != null)
                    return DbReadCascade.Eager;
                return DbReadCascade.None;
            }
            return cascade;
        }

        private void RegisterLazyLoading(MetaObject metaObject, object instance)
        {
            var value = metaObject.GetValue(instance, true);
            // Only a current value implementing IDbLazy can hold a callback; otherwise nothing is
            // registered.
            if (value != null && value is IDbLazy)
            {
                ((IDbLazy)value).RegisterDbLazy(new LazyLoadingCallback(this, metaObject, instance).Callback);
            }
        }
        
        /// <summary>
        /// Binds serializer, member and owning instance so a lazy value can load itself later. A
        /// reference loads through DeserializeLazyReference and a column through
        /// DeserializeLazyColumn.
        /// </summary>
        private class LazyLoadingCallback
        {
            private readonly DbSerializer serializer;
            private readonly MetaObject metaObject;
            private readonly object instance;
            public LazyLoadingCallback(DbSerializer serializer, MetaObject metaObject, object instance)
            {
                this.serializer = serializer;
                this.metaObject = metaObject;
                this.instance = instance;
            }
            public void Callback()
            {
                if (metaObject is MetaReference reference) serializer.DeserializeLazyReference(instance, reference);
                else if (metaObject is MetaBaseColumn column) serializer.DeserializeLazyColumn(instance, column);
            }
        } 

        private String CreateSQLReferenceFilter(IDataRecord record, MetaReference reference, IDbCommand command)
        {
            // Parameters are created for the referenced entity's columns but take their values
            // from this record's join columns. For example, a join column holding 7 yields a
            // filter on the referenced column with parameter value 7.
            var columns = reference.JoinColumns(MetaUsage.Database);
            foreach (var column in columns)
            {
                var param = Session.SqlProvider.CreateAndFormatParameter(command, column.ReferenceColumn);
                param.Value = record[Session.SqlProvider.MapColumnName(column, false)];
                command.Parameters.Add(param);
            }
            var result = Session.SqlProvider.GetSQLFilter(columns.Select(c => c.ReferenceColumn), false).Trim();
            if (result == "") throw new InvalidOperationException("SQL-Filter required, to deserialize References!");
            return result;
        }

        private void DeserializeReference(IDataRecord record, object instance, MetaReference reference)
        {
            // The target must accept instances and still be empty, because each matching row is
            // appended to it.
            if (!reference.CanAddReferenceInstance(instance)) throw new InvalidOperationException("Cannot assign Reference-Instance!");
            if (reference.GetReferenceInstances(instance).Cast<Object>().Any()) throw new InvalidOperationException("Still contains References!");

            using (var command = Session.CreateCommand())
            {
                command.CommandText = Session.SqlProvider.GetSQLSelect(reference.ReferenceEntity.MasterColumns(MetaUsage.Database), CreateSQLReferenceFilter(record, reference, command));
                using (var refrecord = Session.ExecuteReader(command))
                {
                    var serializer = Session.GetDbSerializer(reference.ReferenceType);
                    // Each referenced row, new or already known by key, is attached to the owner
                    // through the callback, with -1 passed as the position to
                    // AddReferenceInstance.
                    while (refrecord.Read())
                        serializer.DeserializeInternal(refrecord, true, false, 
                            o => reference.AddReferenceInstance(instance, o, -1));

                    // The change log baseline for a reference is its compare string after all rows
                    // are attached.
                    if (instance is ISerializeChangeLog log)
                        log.SetChangeLogValue(reference.Name, reference.GetReferencesCompareString(instance));
                }
            }
        }

        private void DeserializeReferences(IDataRecord record, object instance)
        {
            // Eager references load now, but only if the instance can take them. Lazy ones get a
            // callback, and None is skipped.
            foreach (var reference in Entity.References(MetaUsage.Database))
            {
                switch (GetDbReadCascade(reference))
                {
                    case DbReadCascade.Eager:
                        if (reference.CanAddReferenceInstance(instance))
                            DeserializeReference(record, instance, reference);
                        break;
                    case DbReadCascade.Lazy:
                        RegisterLazyLoading(reference, instance);
                        break;
                }
            }
        }

        private bool IsJoinColumnForReference(MetaBaseColumn column, MetaReference reference)
        {
            // Matches by name; SingleOrDefault throws if two join columns share that name.
            return reference.JoinColumns(MetaUsage.Database).SingleOrDefault(c => c.Name == column.Name) != null;
        }

        private void Insert(object instance)
        {
            // Non-nullable columns are always written. A nullable column is written only when its
            // value differs from its default, so nullable columns holding their default are left
            // out of the statement.
            var columns = Entity.Columns(MetaUsage.Database).Where(c => !c.Nullable || !c.IsDefaultValue(instance));
            var identity = Entity.KeyColumn(MetaUsage.Database);
            if (!identity.AutoGenerated) identity = null;
            using (var command = Session.CreateCommand())
            {
                command.CommandText = Session.SqlProvider.GetDmlInsert(columns, identity);
                foreach (var column in columns)
                {
                    var param = Session.SqlProvider.CreateAndFormatParameter(command, column);
                    param.Value = column.GetValueOrNull(instance);
                    command.Parameters.Add(param);
                }
                var value = command.ExecuteScalar();
                if (identity != null) identity.SetValue(instance, value, true);
            }
        }

        private void Update(object instance)
        {
            // Only columns whose value changed are set. The filter has already added parameters
            // for the key columns, so FindParameter reuses those instead of adding a second
            // parameter for a changed key column.
            var columns = Entity.Columns(MetaUsage.Database).Where(c => instance.IsValueChanged(c, true));
            using (var command = Session.CreateCommand())
            {
                var filter = CreateSQLInstanceFilter(instance, command);
                command.CommandText = Session.SqlProvider.GetDmlUpdate(columns, filter);
                foreach (var column in columns)
                {
                    var param = Session.SqlProvider.FindParameter(command, column);
                    if (param == null)
                    {
                        param = Session.SqlProvider.CreateAndFormatParameter(command, column);
                        param.Value = column.GetValueOrNull(instance);
                        command.Parameters.Add(param);
                    }
                }
                // Exactly one row must match the key; zero or several throw.
                if (command.ExecuteNonQuery() != 1) throw new InvalidOperationException("Affected Rowcount <> 1");
            }
        }

        private void Merge(object instance)
        {
            throw new NotImplementedException("Merge not implemented!");
        }

        private void Delete(object instance)
        {
            using (var command = Session.CreateCommand())
            {
                var filter = CreateSQLInstanceFilter(instance, command);
                command.CommandText = Session.SqlProvider.GetDmlDelete(this.Entity, filter);
                // Exactly one row must be deleted; zero or several throw.
                if (command.ExecuteNonQuery() != 1) throw new InvalidOperationException("Affected Rowcount <> 1!");
            }
        }

        private SerializeStatus GetSerializeStatus(object instance)
        {
            return instance.GetSerializeStatus
              (Entity.KeyColumn(MetaUsage.Database), Entity.Columns(MetaUsage.Database), SerializeStatus.Merge);
        }

        private DbSaveCascade GetDbSaveCascade(MetaReference reference)
        {
            // An unset cascade resolves to SaveOrDelete for composite references and to Save
            // otherwise.
            var cascade = (reference.FindAttribute(typeof(DbCascadeAttribute)) as DbCascadeAttribute)?.SaveCascade ?? DbSaveCascade.Default;
            if (cascade == DbSaveCascade.Default)
            {
                if (reference.Composite) return DbSaveCascade.SaveOrDelete;
                return DbSaveCascade.Save;
            }
            return cascade;
        }

        private void SerializeReferences(object instance, SerializeStatus serializeStatus)
        {
            foreach (var reference in Entity.References(MetaUsage.Database))
            {
                var cascade = GetDbSaveCascade(reference);
                // None skips the reference for every status.
                if (cascade == DbSaveCascade.None) continue;

                var serializer = Session.GetDbSerializer(reference.ReferenceType);
                var status = SerializeStatus.None;
                // On delete, a Delete flag deletes the referenced objects. Without it but with
                // Save, they are serialized with status None and decide their own status; with
                // neither flag they are skipped. For any other status, referenced objects always
                // get None.
                if (serializeStatus == SerializeStatus.Delete)
                {
                    if ((cascade & DbSaveCascade.Delete) > 0) status = SerializeStatus.Delete;
                    else if ((cascade & DbSaveCascade.Save) == 0) continue;
                }


                foreach (var item in reference.GetReferenceInstances(instance))
                    serializer.Serialize(item, status);
                // The change log is refreshed with the reference's compare string after its
                // objects were written.
                if (instance is ISerializeChangeLog log)
                    log.SetChangeLogValue(reference.Name, reference.GetReferencesCompareString(instance));
            }
        }



        #endregion
    }
}
