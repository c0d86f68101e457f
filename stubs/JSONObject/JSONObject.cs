// Stand-in for the JSONObject library: a plain stand-in holding the fields it is made from.
using System.Collections.Generic;

public class JSONObject {
	public readonly Dictionary<string, string> fields;

	public JSONObject(Dictionary<string, string> fields) {
		this.fields = fields;
	}
}
