// Replacement for MiniJSON: writes values as JSON, handing on to the framework's JSON writer.
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		public static string Serialize(object value) {
			return JsonSerializer.Serialize(value);
		}
	}
}
