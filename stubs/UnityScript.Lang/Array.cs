// Replacement for UnityScript.Lang.Array, UnityScript's dynamic array, doing the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityScript.Lang {
	/// <summary>
	/// Holds its items in the inner list that CollectionBase provides, and each pair of lowercase
	/// and capitalised names shares one body; setting an index past the end first pads the list
	/// with nulls, so writing index 3 of an empty array gives length 4.
	/// </summary>
	public class Array : CollectionBase {
		public Array() {}

		public Array(params object[] items) {
			if (items != null) InnerList.AddRange(items);
		}

		public Array(IEnumerable items) {
			if (items != null) foreach (object item in items) InnerList.Add(item);
		}

		public static implicit operator Array(System.Array items) {
			return new Array((IEnumerable) items);
		}

		public object this[int index] {
			get { return InnerList[index]; }
			set {
				while (InnerList.Count <= index) InnerList.Add(null);
				InnerList[index] = value;
			}
		}

		public int length {
			get { return InnerList.Count; }
		}

		public void Add(object value) {
			InnerList.Add(value);
		}

		public int push(object value) {
			InnerList.Add(value);
			return InnerList.Count;
		}

		public int Push(object value) {
			return push(value);
		}

		public object Pop() {
			object last = InnerList[InnerList.Count - 1];
			InnerList.RemoveAt(InnerList.Count - 1);
			return last;
		}

		public object shift() {
			object first = InnerList[0];
			InnerList.RemoveAt(0);
			return first;
		}

		public int Unshift(params object[] items) {
			InnerList.InsertRange(0, items);
			return InnerList.Count;
		}

		public string join(string separator) {
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < InnerList.Count; i++) {
				if (i > 0) text.Append(separator);
				text.Append(InnerList[i]);
			}
			return text.ToString();
		}

		public string Join(string separator) {
			return join(separator);
		}

		public void Reverse() {
			InnerList.Reverse();
		}

		public void Sort(IComparer comparer) {
			InnerList.Sort(comparer);
		}

		public void Sort(Comparison<object> comparison) {
			InnerList.Sort(Comparer<object>.Create(comparison));
		}

		public void Sort(Comparison<Hashtable> comparison) {
			Sort((object a, object b) => comparison((Hashtable) a, (Hashtable) b));
		}

		public void sort(Comparison<object> comparison) {
			Sort(comparison);
		}

		public void sort(Comparison<Hashtable> comparison) {
			Sort(comparison);
		}

		/// <summary>A new array holding this one's items, then the collection's, then the extra items.</summary>
		public Array Concat(ICollection items, params object[] more) {
			Array result = new Array((IEnumerable) InnerList);
			if (items != null) foreach (object item in items) result.Add(item);
			foreach (object item in more) result.Add(item);
			return result;
		}

		public System.Array ToBuiltin(Type elementType) {
			return InnerList.ToArray(elementType);
		}
	}
}
