/*
 * Thin wrappers over Json.NET that return null, or the type's default, instead of throwing when
 * the text does not parse.
 */
using Newtonsoft.Json;


namespace ZSocket
{
	public class JsonUtil
	{
		public static MqttMSG GetMqttMSG(string json)
		{
			MqttMSG result = null;
			try
			{
				result = JsonConvert.DeserializeObject<MqttMSG>(json);
			}
			catch
			{
			}
			return result;
		}

		public static T GetModel<T>(string content)
		{
			T result = default(T);
			try
			{
				result = JsonConvert.DeserializeObject<T>(content);
			}
			catch
			{
			}
			return result;
		}
	}
}
