using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace AlveFen.FFrx.Persistence.Db
{
    /// <summary>
    /// Helper für SelectIndex(), SelectGenericIndex()
    /// Gibt einen Enumerator über einem TDataReader zurück. 
    /// </summary>
    internal class DbQueryReader<T> : IEnumerable<T>, IEnumerable
    {
        /// <summary>
        /// This enumerator is created once and handed out by every GetEnumerator call. The rows can
        /// therefore be walked only once, and disposing the enumerator disposes the reader.
        /// </summary>
        private readonly SqlQueryEnumerator enumerator;

        /// <summary>
        /// Der Konstruktor initialisiert den privaten Iterator.
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="reader">DataReader</param>
        /// <param name="parent">Datenteil für RelationReference</param>
        public DbQueryReader(DbSession session, IDataReader reader, object parent = null)
        {
            enumerator = new SqlQueryEnumerator(session, reader, parent);
        }

        /// <summary>
        /// Nested Class:
        /// Die Klasse implementiert ein Iterator für den aktuellen DataReader. 
        /// </summary>
        private class SqlQueryEnumerator : IEnumerator<T>
        {
            private readonly DbSerializer serializer;
            private readonly IDataReader reader;
            private readonly object parent;
            private T current;

            /// <summary>
            /// Public Constructor
            /// </summary>
            /// <param name="session">Session</param>
            /// <param name="reader">DataReader</param>
            /// <param name="parent">Datenteil für RelationReference</param>
            public SqlQueryEnumerator(DbSession session, IDataReader reader, object parent)
            {
                this.parent = parent;
                this.serializer = session.GetDbSerializer(typeof(T));
                this.reader = reader;
            }

            /// <summary>
            /// Current value of iterator
            /// </summary>
            object IEnumerator.Current
            {
                get { return current; }
            }

            /// <summary>
            /// Reset
            /// </summary>
            void IEnumerator.Reset()
            {
                // A data reader only moves forward, so it cannot be rewound.
                throw new NotSupportedException("SqlQueryReader not resetable!");
            }


            /// <summary>
            /// Current value of iterator
            /// </summary>
            public T Current
            {
                get { return current; }
            }

            /// <summary>
            /// Before the first call, Current is default(T). After Read returns false, Current
            /// keeps the last row.
            /// </summary>
            public bool MoveNext()
            {
                // If next record returns true current is set 
                if (reader.Read())
                {
                    // The serializer is looked up for typeof(T), so the cast expects it to produce
                    // a T.
                    current = (T)serializer.Deserialize(reader);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Dispose
            public void Dispose()
            {
                // Dispose reader
                reader.Dispose();
            }
        }

        /// <summary>
        /// Gibt den Enumerator für den aktuellen Index zurück.
        /// Hinweis: GetEnumerator() gibt immer ein und denselben Enumerator zurück. 
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Implementung für: IEnumerable-Schnittstelle
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            return enumerator;
        }
    }
}
