using Newtonsoft.Json;


namespace ZSocket
{
	public class JsonUtil
	{
		/// <summary>
		/// Returns null for invalid JSON instead of throwing.
		/// </summary>
		public static MqttMSG GetMqttMSG(string json)
		{
			object result = null;
			try
			{
				result = JsonConvert.DeserializeObject<MqttMSG>(json);
			}
			catch
			{
			}
			return (MqttMSG)result;
		}

		/// <summary>
		/// On a parse failure this returns default(T).
		/// </summary>
		public static T GetModel<T>(string content)
		{
			object result = null;
			try
			{
				result = JsonConvert.DeserializeObject<T>(content);
				return (T)((object)result);
			}
			catch
			{
			}
			return (T)((object)result);
		}
	}
}
