/*
 * Maps .NET types to XtDataType and back, gives default sizes and precisions, and converts values
 * between types and invariant-culture text. CastValue turns null or DBNull into null or a default,
 * passes through values of the right type, parses strings with DeserializeValue, converts integers
 * to enums, produces strings with SerializeValue and falls back to Convert.ChangeType.
 * SerializeValue and DeserializeValue share formats for dates (round-trip "o"), byte arrays
 * (Base64) and booleans, so text written by one is read back by the other.
 */
using System;
using System.Globalization;

namespace AlveFen
{
    /// <summary>
    /// Umwandlungen zwischen .NET-Typen, <see cref="XtDataType"/> und Text (kulturunabhängig)
    /// </summary>
    public static class XtConvert
    {
        public static XtDataType GetXtDataType(this Type type)
        {
            // Nullable types map like their underlying type, so int? gives Int32.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Every enum maps to Int32, whatever its underlying type.
            if (type.IsEnum) return XtDataType.Int32;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: return XtDataType.String;
                case TypeCode.Char: return XtDataType.Char;
                case TypeCode.Boolean: return XtDataType.Boolean;
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                // Types up to 16 bits widen into Int32.
                case TypeCode.Int32: return XtDataType.Int32;
                case TypeCode.UInt32:
                case TypeCode.Int64:
                // UInt32 needs 64 bits to hold its full range.
                case TypeCode.UInt64: return XtDataType.Int64;
                case TypeCode.Single:
                // Single widens to Double.
                case TypeCode.Double: return XtDataType.Double;
                case TypeCode.Decimal: return XtDataType.Decimal;
                case TypeCode.DateTime: return XtDataType.DateTime;
            }
            // byte[] has TypeCode.Object, so it is checked after the switch; other types such as
            // Guid give Unknown.
            return type == typeof(byte[]) ? XtDataType.Blob : XtDataType.Unknown;
        }

        public static Type GetDefaultType(this XtDataType dataType)
        {
            switch (dataType)
            {
                case XtDataType.String: return typeof(string);
                case XtDataType.Char: return typeof(char);
                case XtDataType.Int32: return typeof(int);
                case XtDataType.Int64: return typeof(long);
                case XtDataType.Double: return typeof(double);
                case XtDataType.Decimal: return typeof(decimal);
                case XtDataType.Boolean: return typeof(bool);
                case XtDataType.DateTime: return typeof(DateTime);
                case XtDataType.Blob: return typeof(byte[]);
                // Unknown and any other value fall back to object.
                default: return typeof(object);
            }
        }

        public static int GetDefaultSize(this XtDataType dataType)
        {
            switch (dataType)
            {
                case XtDataType.String: return 255;
                case XtDataType.Char: return 1;
                case XtDataType.Decimal: return 18;
                // 0 for types without a size.
                default: return 0;
            }
        }

        public static byte GetDefaultPrecision(this Type type)
        {
            // Gives 4 for decimal and decimal?, since GetXtDataType unwraps nullables; 0
            // otherwise.
            return (byte)(GetXtDataType(type) == XtDataType.Decimal ? 4 : 0);
        }

        public static bool IsNullable(this Type type)
        {
            // Reference types and Nullable<T> count as nullable: string gives true, int false,
            // int? true.
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        }

        /// <summary>
        /// Basistyp oder null, falls es keinen (außer object) gibt
        /// </summary>
        public static Type GetBaseType(this Type type)
        {
            var result = type.BaseType;
            // Also null when the type has no base type at all, as for object.
            return result == typeof(object) ? null : result;
        }

        public static object CastValue(this Type type, object value, bool nullable)
        {
            // For a value type with nullable false this creates the default instance, e.g. 0 for
            // int.
            if (value == null || value is DBNull)
                return nullable || !type.IsValueType ? null : Activator.CreateInstance(type);
            if (type.IsInstanceOfType(value))
                return value;
            // Conversions below target the underlying type of a nullable.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // Strings are always parsed, including for enum targets.
            if (value is string text)
                return DeserializeValue(text, target, nullable);
            // Integral values become enum members by number, e.g. 2 becomes the member with value
            // 2.
            if (target.IsEnum)
                return Enum.ToObject(target, value);
            // A string target gets invariant text, e.g. 1.5 becomes "1.5".
            if (target == typeof(string))
                return SerializeValue(value);
            // Covers numeric conversions such as long 5 to int.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static object CastValue(XtDataType dataType, object value, bool nullable)
        {
            // Uses the default .NET type, so Int32 converts to int.
            return CastValue(dataType.GetDefaultType(), value, nullable);
        }

        public static T CastValue<T>(this object value, bool nullable)
        {
            // Example: "42".CastValue<int>(false) parses to 42.
            return (T)CastValue(typeof(T), value, nullable);
        }

        public static string SerializeValue(object value)
        {
            switch (value)
            {
                // Empty text is read back by DeserializeValue as null or default for non-string
                // types.
                case null: return "";
                // The "o" format keeps the DateTime kind, which DeserializeValue restores with
                // RoundtripKind.
                case DateTime dateTime: return dateTime.ToString("o", CultureInfo.InvariantCulture);
                case byte[] bytes: return System.Convert.ToBase64String(bytes);
                // Lowercase, unlike bool.ToString, which gives "True".
                case bool boolean: return boolean ? "true" : "false";
                // Numbers, TimeSpan and Guid are written in invariant form; enums are written by
                // name, which Enum.Parse accepts.
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static object DeserializeValue(string text, Type type, bool nullable)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // Empty text means null or default for every target but string, where it stays empty.
            if (string.IsNullOrEmpty(text) && target != typeof(string))
                return nullable || !type.IsValueType ? null : Activator.CreateInstance(type);
            // An object target keeps the text unchanged.
            if (target == typeof(string) || target == typeof(object))
                return text;
            if (target.IsEnum)
                return Enum.Parse(target, text);
            if (target == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (target == typeof(byte[]))
                return System.Convert.FromBase64String(text);
            if (target == typeof(Guid))
                return Guid.Parse(text);
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (target == typeof(Version))
                return Version.Parse(text);
            // The remaining types, such as double, bool or char, go through Convert.ChangeType
            // with the invariant culture, so "1.5" becomes 1.5 regardless of the current culture.
            return System.Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }
    }
}
