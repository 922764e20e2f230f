/*
 * Keeps one process-wide MQTT client. Once started, it blocks until it has connected to port 1883
 * with the imei as client id and subscribed to audio/<imei>, and then raises MqttDataArgs with
 * each payload as text. Publish and close use that same instance, and do nothing before
 * getInstinct and start have run.
 */
using MQTTnet;
using System.Threading.Tasks;

namespace Mqtt
{
	/// <summary>
	/// One MQTT client per process: it subscribes to audio/&lt;imei&gt; and hands each message on as
	/// text.
	/// </summary>
	public class MQTTUtils
	{
		public delegate void DelegateMqttData(string data);

		public event MQTTUtils.DelegateMqttData MqttDataArgs;

		private static MQTTUtils instance;

		private IMqttClient client;

		private string imei;

		private string mqttServer;

		public static MQTTUtils getInstinct(string imei, string mqttServer)
		{
			// Only the first call's imei and server count; later calls get the same instance until
			// close() clears it.
			if (MQTTUtils.instance == null)
			{
				MQTTUtils.instance = new MQTTUtils();
				MQTTUtils.instance.imei = imei;
				MQTTUtils.instance.mqttServer = mqttServer;
			}
			return MQTTUtils.instance;
		}

		public void start()
		{
			this.client = new MqttClientFactory().CreateMqttClient();
			this.client.ApplicationMessageReceivedAsync += delegate(MqttApplicationMessageReceivedEventArgs e)
			{
				this.MqttDataArgs?.Invoke(e.ApplicationMessage.ConvertPayloadToString());
				return Task.CompletedTask;
			};
			MqttClientOptions options = new MqttClientOptionsBuilder().WithTcpServer(this.mqttServer, 1883).WithClientId(this.imei).Build();
			this.client.ConnectAsync(options).Wait();
			this.client.SubscribeAsync("audio/" + this.imei).Wait();
		}

		public static void Publish(string topic, string json)
		{
			MQTTUtils.instance?.client?.PublishStringAsync(topic, json).Wait();
		}

		public static void close()
		{
			MQTTUtils.instance?.client?.DisconnectAsync().Wait();
			MQTTUtils.instance = null;
		}
	}
}
