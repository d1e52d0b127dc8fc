// Replacement for JsonFx: JsonReader / JsonWriter handed on to Newtonsoft.Json. Untyped reads give
// Dictionary<string, object> for objects, object[] for arrays, and int / long / double / string / bool / null.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonWriter
	{
		public static string Serialize(object value) => JsonConvert.SerializeObject(value);
	}

	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return default;
			JToken token;
			using (var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None })
				token = JToken.ReadFrom(reader);
			var plain = ToPlain(token);
			if (plain is T typed)
				return typed;
			return plain == null ? default : token.ToObject<T>();
		}

		static object ToPlain(JToken token)
		{
			switch (token)
			{
				case JObject o:
					var dict = new Dictionary<string, object>();
					foreach (var p in o.Properties())
						dict[p.Name] = ToPlain(p.Value);
					return dict;
				case JArray a:
					return a.Select(ToPlain).ToArray();
				case JValue v when v.Type == JTokenType.Integer:
					var n = System.Convert.ToInt64(v.Value);
					return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
				case JValue v:
					return v.Value;
				default:
					return null;
			}
		}
	}
}
