// Stands in for MiniJSON: parsing goes to LitJson, results come back in MiniJSON's shapes.
using System.Collections.Generic;
using LitJson;

namespace MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string, object>, arrays List<object>, numbers long or double;
		// text that is not JSON gives null, as MiniJSON does.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			JsonData data;
			try {
				data = JsonMapper.ToObject(json);
			} catch (JsonException) {
				return null;
			}
			return Convert(data);
		}

		static object Convert(JsonData data)
		{
			if (data == null) return null;
			switch (data.GetJsonType()) {
			case JsonType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (string key in data.Keys) dict[key] = Convert(data[key]);
				return dict;
			case JsonType.Array:
				List<object> list = new List<object>();
				for (int i = 0; i < data.Count; i++) list.Add(Convert(data[i]));
				return list;
			case JsonType.String:
				return (string)data;
			case JsonType.Int:
				return (long)(int)data;
			case JsonType.Long:
				return (long)data;
			case JsonType.Double:
				return (double)data;
			case JsonType.Boolean:
				return (bool)data;
			default:
				return null;
			}
		}
	}
}
