using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// JSON for the game's data: objects read as Hashtable, arrays as UnityScript arrays, whole numbers
/// as int (long when larger), other numbers as double.
/// </summary>
public static class JSONUtils
{
	/// <summary>
	/// The object the text holds, or null when it holds no JSON object.
	/// </summary>
	public static Hashtable ParseJSON(string json)
	{
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
				return read(document.RootElement) as Hashtable;
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private static object read(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in element.EnumerateObject())
					table[property.Name] = read(property.Value);
				return table;
			case JsonValueKind.Array:
				UnityScript.Lang.Array array = new UnityScript.Lang.Array();
				foreach (JsonElement item in element.EnumerateArray())
					array.Add(read(item));
				return array;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				int small;
				long large;
				if (element.TryGetInt32(out small)) return small;
				if (element.TryGetInt64(out large)) return large;
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	public static string HashtableToJSON(Hashtable table)
	{
		MemoryStream stream = new MemoryStream();
		using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
			write(writer, table);
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	private static void write(Utf8JsonWriter writer, object value)
	{
		if (value == null)
			writer.WriteNullValue();
		else if (value is string)
			writer.WriteStringValue((string) value);
		else if (value is bool)
			writer.WriteBooleanValue((bool) value);
		else if (value is IDictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary) value)
			{
				writer.WritePropertyName(entry.Key.ToString());
				write(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is IEnumerable)
		{
			writer.WriteStartArray();
			foreach (object item in (IEnumerable) value)
				write(writer, item);
			writer.WriteEndArray();
		}
		else if (value is float || value is double || value is decimal)
			writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
		else if (value is IConvertible)
			writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
		else
			writer.WriteStringValue(value.ToString());
	}
}
