// Stand-in for the audio relay and talk server that ZSocket's AVComponent talks to, not the real
// server: it gives login ids over UDP, keeps rooms made by the commands on audio/server, sends each
// member its room's heartbeat and relays audio between the members of a room.
using MQTTnet;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AudioServer
{
	public class Program
	{
		private static object locks = new object();

		// imei to login id, login id to the address it last came from, and imei to room number.
		private static Dictionary<string, int> ids = new Dictionary<string, int>();

		private static Dictionary<int, IPEndPoint> addresses = new Dictionary<int, IPEndPoint>();

		private static Dictionary<string, int> members = new Dictionary<string, int>();

		private static int nextRoom = 1;

		private static UdpClient udp;

		private static IMqttClient mqtt;

		private static Timer heartbeats;

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 9000;
			string mqttServer = args.Length > 1 ? args[1] : "127.0.0.1";
			Program.mqtt = new MqttClientFactory().CreateMqttClient();
			Program.mqtt.ApplicationMessageReceivedAsync += delegate(MqttApplicationMessageReceivedEventArgs e)
			{
				lock (Program.locks)
				{
					Program.Command(JObject.Parse(e.ApplicationMessage.ConvertPayloadToString()));
					Program.SendHeartbeats();
				}
				return System.Threading.Tasks.Task.CompletedTask;
			};
			Program.mqtt.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(mqttServer, 1883).Build()).Wait();
			Program.mqtt.SubscribeAsync("audio/server").Wait();
			Program.udp = new UdpClient(port);
			Program.heartbeats = new Timer(delegate(object state)
			{
				lock (Program.locks)
				{
					Program.SendHeartbeats();
				}
			}, null, 5000, 5000);
			Console.WriteLine("audio server on UDP port " + port + ", MQTT broker " + mqttServer);
			while (true)
			{
				IPEndPoint from = null;
				byte[] data;
				try
				{
					data = Program.udp.Receive(ref from);
				}
				catch (SocketException)
				{
					continue;
				}
				lock (Program.locks)
				{
					Program.Received(data, from);
				}
			}
		}

		private static void Received(byte[] data, IPEndPoint from)
		{
			string text = Encoding.UTF8.GetString(data);
			bool login = text.StartsWith("IMEIL");
			if (login || text.StartsWith("IMEIH"))
			{
				string imei = text.Substring(5);
				if (login && !Program.ids.ContainsKey(imei) && Program.ids.Count < 9000)
				{
					Program.ids[imei] = 1000 + Program.ids.Count;
					Console.WriteLine("login " + imei + ": id " + Program.ids[imei]);
				}
				if (Program.ids.TryGetValue(imei, out int id))
				{
					Program.addresses[id] = from;
					if (login)
					{
						Program.udp.Send(BitConverter.GetBytes(id), 4, from);
						Program.SendHeartbeats();
					}
				}
			}
			else if (data.Length >= 8)
			{
				// Room id and sender id lead the packet; the members hear sender id and audio.
				int room = BitConverter.ToInt32(data, 0);
				int sender = BitConverter.ToInt32(data, 4);
				string imei = Program.ids.FirstOrDefault(kv => kv.Value == sender).Key;
				if (imei != null && Program.members.TryGetValue(imei, out int senderRoom) && senderRoom == room)
				{
					foreach (string other in Program.LoggedIn(room).Where(other => other != imei))
					{
						Program.udp.Send(data.AsSpan(4), Program.addresses[Program.ids[other]]);
					}
				}
			}
		}

		private static void Command(JObject json)
		{
			string type = (string)json["type"];
			string user = (string)json["user"];
			string commander = (string)json["commander"];
			bool hasRoom = commander != null && Program.members.ContainsKey(commander);
			if (type == "connect")
			{
				int room = Program.nextRoom++;
				Program.members[commander] = room;
				foreach (JToken one in json["users"])
				{
					Program.members[(string)one] = room;
				}
				Console.WriteLine("room " + room + ": " + string.Join(",", Program.Members(room)));
			}
			else if (type == "connectuser" && hasRoom)
			{
				Program.members[user] = Program.members[commander];
				Console.WriteLine("room " + Program.members[user] + ": " + user + " joins");
			}
			else if (type == "disconnect" && hasRoom && Program.members.TryGetValue(user, out int room) && room == Program.members[commander])
			{
				Program.members.Remove(user);
				Program.Stop(user);
				Console.WriteLine("room " + room + ": " + user + " leaves");
			}
			else if (type == "stop" && Program.members.TryGetValue(user, out int ended))
			{
				foreach (string member in Program.Members(ended))
				{
					Program.members.Remove(member);
					Program.Stop(member);
				}
				Console.WriteLine("room " + ended + " ends");
			}
		}

		private static List<string> Members(int room)
		{
			return Program.members.Where(kv => kv.Value == room).Select(kv => kv.Key).ToList();
		}

		// The members of a room that have logged in, by imei.
		private static IEnumerable<string> LoggedIn(int room)
		{
			return Program.Members(room).Where(imei => Program.ids.ContainsKey(imei) && Program.addresses.ContainsKey(Program.ids[imei]));
		}

		private static void Stop(string imei)
		{
			Program.mqtt.PublishStringAsync("audio/" + imei, "{\"type\":\"stop\"}").Wait();
		}

		private static void SendHeartbeats()
		{
			foreach (KeyValuePair<string, int> member in Program.members.ToList())
			{
				string musers = string.Join(",", Program.LoggedIn(member.Value).Where(other => other != member.Key).Select(other => Program.ids[other] + ":" + other));
				string json = "{\"type\":\"heartbeat\",\"value\":\"" + member.Value + "\",\"musers\":\"" + musers + "\"}";
				Program.mqtt.PublishStringAsync("audio/" + member.Key, json).Wait();
			}
		}
	}
}
