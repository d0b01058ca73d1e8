/*
 * Finds the element type of a sequence type by looking for a closed IEnumerable<T> that the type
 * implements. Arrays are checked first, then each generic argument, then each interface
 * recursively, then the base type chain. GetElementType falls back to the input type when no such
 * interface is found, so a scalar type maps to itself.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace AlveFen.FFrx.Persistence.Db
{
    internal partial class DbQueryExpression : ExpressionVisitor
    {
        private static class TypeHelper
        {
            public static Type FindIEnumerable(Type seqType)
            {
                // String is excluded so that a text value is not treated as a sequence of char.
                if (seqType == null || seqType == typeof(string))
                    return null;
                if (seqType.IsArray)
                    return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
                if (seqType.IsGenericType)
                {
                    // Each generic argument is tried as T; for example, List<int> yields
                    // IEnumerable<int> from its argument int.
                    foreach (Type arg in seqType.GetGenericArguments())
                    {
                        Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                        if (ienum.IsAssignableFrom(seqType))
                        {
                            return ienum;
                        }
                    }
                }
                Type[] ifaces = seqType.GetInterfaces();
                if (ifaces != null && ifaces.Length > 0)
                {
                    foreach (Type iface in ifaces)
                    {
                        Type ienum = FindIEnumerable(iface);
                        if (ienum != null) return ienum;
                    }
                }
                // Object is skipped because the walk up the base types ends there.
                if (seqType.BaseType != null && seqType.BaseType != typeof(object))
                {
                    return FindIEnumerable(seqType.BaseType);
                }
                return null;
            }

            public static Type GetElementType(Type seqType)
            {
                Type ienum = FindIEnumerable(seqType);
                if (ienum == null) return seqType;
                // For example, int[] resolves to IEnumerable<int>, which returns int, while a
                // plain class with no IEnumerable<T> returns itself.
                return ienum.GetGenericArguments()[0];
            }

            public static Type GetReflectedType(MemberInfo memberInfo)
            {
                return memberInfo.ReflectedType;
            }
        }
    }
}
