// Replacement for the rest of UnityScript.Lang: the runtime helpers that converted UnityScript calls, doing the real work.
using System;
using System.Collections;
using System.Globalization;

namespace UnityScript.Lang {
	public static class UnityBuiltins {
		public static int parseInt(string value) {
			return int.Parse(value, CultureInfo.InvariantCulture);
		}

		public static float parseFloat(string value) {
			return float.Parse(value, CultureInfo.InvariantCulture);
		}

		public static float parseFloat(int value) {
			return value;
		}
	}

	public static class UnityRuntimeServices {
		private sealed class NullType {
			public override string ToString() {
				return "Null";
			}
		}

		private static readonly object Null = new NullType();

		/// <summary>What a for-in loop walks: nothing for null, else the collection's items.</summary>
		public static IEnumerator GetEnumerator(object collection) {
			if (collection == null) return new object[0].GetEnumerator();
			return collection as IEnumerator ?? ((IEnumerable) collection).GetEnumerator();
		}

		/// <summary>The type of a value; for null a marker whose name is "Null".</summary>
		public static object GetTypeOf(object value) {
			return value == null ? Null : value.GetType();
		}

		/// <summary>UnityScript wrote loop variables back through this; nothing to do here.</summary>
		public static void Update(IEnumerator enumerator, object value) {
		}
	}
}
