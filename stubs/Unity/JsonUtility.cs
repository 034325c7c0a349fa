/*
 * Part of the Unity stand-in: JsonUtility, handing on to Newtonsoft.Json over the public fields of the
 * [Serializable] classes; fields missing from the text keep their values.
 */
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static string ToJson(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}
	}
}
