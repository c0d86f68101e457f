// Replacement for Boo.Lang.Runtime.RuntimeServices: the dynamic conversions and operators of the Boo runtime, doing the real work.
using System;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang.Runtime {
	public static class RuntimeServices {
		/// <summary>Converts value to toType where a conversion exists; null and values already of that type pass as they are.</summary>
		public static object Coerce(object value, Type toType) {
			if (value == null || toType.IsInstanceOfType(value)) return value;
			if (toType.IsPrimitive && value is IConvertible && IsNumeric(value))
				return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
			MethodInfo op = FindConversion(toType, value.GetType(), toType) ?? FindConversion(value.GetType(), value.GetType(), toType);
			if (op != null) return op.Invoke(null, new object[] { value });
			return value;
		}

		private static MethodInfo FindConversion(Type owner, Type from, Type to) {
			foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
				if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && to.IsAssignableFrom(m.ReturnType)
					&& m.GetParameters()[0].ParameterType.IsAssignableFrom(from)) return m;
			}
			return null;
		}

		private static bool IsNumeric(object value) {
			switch (Type.GetTypeCode(value.GetType())) {
				case TypeCode.Boolean: case TypeCode.Char: case TypeCode.SByte: case TypeCode.Byte:
				case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: case TypeCode.UInt32:
				case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Single: case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
			}
			return false;
		}

		/// <summary>Boo's ==: numbers compare by value whatever their types, anything else by Equals.</summary>
		public static bool EqualityOperator(object lhs, object rhs) {
			if (lhs == null) return rhs == null || rhs.Equals(null);
			if (rhs == null) return lhs.Equals(null);
			if (IsNumeric(lhs) && IsNumeric(rhs) && !(lhs is bool) && !(rhs is bool)) {
				if (lhs is double || lhs is float || rhs is double || rhs is float || lhs is decimal || rhs is decimal)
					return Convert.ToDouble(lhs, CultureInfo.InvariantCulture) == Convert.ToDouble(rhs, CultureInfo.InvariantCulture);
				return Convert.ToInt64(lhs, CultureInfo.InvariantCulture) == Convert.ToInt64(rhs, CultureInfo.InvariantCulture);
			}
			return lhs.Equals(rhs);
		}

		public static bool op_Member(string value, string[] items) {
			return System.Array.IndexOf(items, value) >= 0;
		}

		public static bool op_Member(int value, int[] items) {
			return System.Array.IndexOf(items, value) >= 0;
		}

		/// <summary>Boo's truth: null, false, zero and the empty string are false.</summary>
		public static bool ToBool(object value) {
			if (value == null) return false;
			if (value is bool) return (bool) value;
			if (value is string) return ((string) value).Length > 0;
			if (IsNumeric(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			return true;
		}

		private static IConvertible Numeric(object value) {
			if (value == null || !IsNumeric(value)) throw new InvalidCastException("Cannot unbox " + (value == null ? "null" : value.GetType().ToString()));
			return (IConvertible) value;
		}

		public static bool UnboxBoolean(object value) {
			return Numeric(value).ToBoolean(CultureInfo.InvariantCulture);
		}

		public static int UnboxInt32(object value) {
			return Numeric(value).ToInt32(CultureInfo.InvariantCulture);
		}

		public static long UnboxInt64(object value) {
			return Numeric(value).ToInt64(CultureInfo.InvariantCulture);
		}

		public static float UnboxSingle(object value) {
			return Numeric(value).ToSingle(CultureInfo.InvariantCulture);
		}

		/// <summary>Joins two arrays into a new array of elementType.</summary>
		public static System.Array AddArrays(Type elementType, System.Array lhs, System.Array rhs) {
			System.Array result = System.Array.CreateInstance(elementType, lhs.Length + rhs.Length);
			System.Array.Copy(lhs, 0, result, 0, lhs.Length);
			System.Array.Copy(rhs, 0, result, lhs.Length, rhs.Length);
			return result;
		}
	}
}
