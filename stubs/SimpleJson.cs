/*
 * Stand-in for the maker's JSON helper (Think.Json), handing on to System.Text.Json. Decoding text
 * that isn't JSON throws.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Think.Json
{
	public static class SimpleJson
	{
		public static string SerializeObject(object value)
		{
			return JsonSerializer.Serialize(value);
		}

		public static object DeserializeObject(string json)
		{
			return JsonNode.Parse(json);
		}
	}
}
