// Replacement for Boo.Lang (the Boo runtime that UnityScript builds on): Hash, ICallable and List, doing the real work.
using System.Collections;
using System.Collections.Generic;

namespace Boo.Lang {
	/// <summary>A Boo hash: a plain Hashtable.</summary>
	public class Hash : Hashtable {
		public Hash() {}
	}

	/// <summary>Anything Boo code can call with an argument list.</summary>
	public interface ICallable {
		object Call(object[] args);
	}

	/// <summary>Boo's generic list.</summary>
	public class List<T> : System.Collections.Generic.List<T> {
		public List() {}
		public List(IEnumerable<T> items) : base(items) {}
	}
}
