using System;

namespace AlveFen.FFrx.Common
{
    /// <summary>
    /// Attribute, die den Access-Type des Values bestimmt (Object, Integer, DateTime, ...)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ValueAccessTypeAttribute : Attribute
    {
        /// <summary>
        /// Set only by the constructor; derived classes inherit the attribute unless they declare
        /// their own.
        /// </summary>
        public readonly Type ValueType;

        public ValueAccessTypeAttribute(Type valueType)
        {
            ValueType = valueType;
        }
    }
}
