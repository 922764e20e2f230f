/*
 * Tests AVComponent end to end. Each test owns a loopback UdpClient on a free port, which plays
 * the relay, and an MQTT client on the local broker subscribed to audio/server, which plays the
 * talk server. Temp files reach the ZNAudio input and output through ZNAUDIO_IN and ZNAUDIO_OUT.
 * Replies go back to whatever address last sent to the relay. xUnit builds a new instance for
 * every test, so the constructor runs before each test and Dispose after it.
 */
using MQTTnet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ZSocket.Tests
{
	/// <summary>
	/// Each test plays the relay with its own UdpClient and the talk server with its own MQTT client
	/// on the local mosquitto. MQTTUtils is one per process, so these tests stay in this one class.
	/// </summary>
	public class AVComponentTests : IDisposable
	{
		private UdpClient relay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

		private IMqttClient server = new MqttClientFactory().CreateMqttClient();

		/// <summary>
		/// Every payload the component publishes to audio/server, in arrival order; the handler
		/// adds under a lock because it may run on another thread.
		/// </summary>
		private List<string> commands = new List<string>();

		/// <summary>
		/// A fresh imei per test keeps topics and client ids apart between tests.
		/// </summary>
		private string imei = "dev" + Guid.NewGuid().ToString("N").Substring(0, 8);

		private string input = Path.GetTempFileName();

		private string output = Path.GetTempFileName();

		/// <summary>
		/// The bytes run 0 to 255 and then 0 to 63, because the byte cast wraps. This is one
		/// 320-byte frame, so the input file holds exactly one frame and every captured frame
		/// equals it.
		/// </summary>
		private byte[] frame = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();

		/// <summary>
		/// The same path LogUtils writes, so the test reads what the component logged.
		/// </summary>
		private string log = Path.Combine(AppContext.BaseDirectory, "log.txt");

		/// <summary>
		/// Learned by Receive and used by Reply, so each test must call Receive before Reply.
		/// </summary>
		private IPEndPoint client;

		private AVComponent av;

		public AVComponentTests()
		{
			File.WriteAllBytes(this.input, this.frame);
			Environment.SetEnvironmentVariable("ZNAUDIO_IN", this.input);
			Environment.SetEnvironmentVariable("ZNAUDIO_OUT", this.output);
			this.server.ApplicationMessageReceivedAsync += delegate(MqttApplicationMessageReceivedEventArgs e)
			{
				lock (this.commands)
				{
					this.commands.Add(e.ApplicationMessage.ConvertPayloadToString());
				}
				return Task.CompletedTask;
			};
			this.server.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).Build()).Wait();
			this.server.SubscribeAsync("audio/server").Wait();
			// Without a timeout, a component that never sends would hang the test; with it,
			// Receive throws SocketException after 7 s.
			this.relay.Client.ReceiveTimeout = 7000;
			// Written before the component is built; LogsIn expects it gone afterwards, so the log
			// must be cleared at construction.
			File.AppendAllText(this.log, "a line from before the start\n");
			// The tests read a login packet without calling start, so building the component is
			// enough to begin logging in to the relay's port.
			this.av = new AVComponent(this.imei, "127.0.0.1", ((IPEndPoint)this.relay.Client.LocalEndPoint).Port, "127.0.0.1");
		}

		public void Dispose()
		{
			this.av.CancelAV();
			this.server.DisconnectAsync().Wait();
			this.relay.Close();
			File.Delete(this.input);
			File.Delete(this.output);
		}

		private string Receive()
		{
			IPEndPoint from = null;
			byte[] data = this.relay.Receive(ref from);
			this.client = from;
			return Encoding.UTF8.GetString(data);
		}

		private void Reply(int id, params byte[] audio)
		{
			// With no audio bytes this is a 4-byte login answer; with audio bytes it is sender id
			// then audio, in the form the relay forwards.
			byte[] data = BitConverter.GetBytes(id).Concat(audio).ToArray();
			this.relay.Send(data, data.Length, this.client);
		}

		private void Publish(string json)
		{
			this.server.PublishStringAsync("audio/" + this.imei, json).Wait();
		}

		private byte[] NextAudio()
		{
			IPEndPoint from = null;
			byte[] data = null;
			// Reads at most three packets, skipping heartbeats until one of 328 bytes arrives
			// (4-byte room, 4-byte own id, 320-byte frame); otherwise it returns the last packet
			// read.
			for (int i = 0; i < 3 && (data == null || data.Length != 328); i++)
			{
				data = this.relay.Receive(ref from);
			}
			return data;
		}

		/// <summary>
		/// True once half a second passes with nothing sent to the relay.
		/// </summary>
		private bool Silent()
		{
			this.relay.Client.ReceiveTimeout = 500;
			IPEndPoint from = null;
			try
			{
				// A timeout means silence; 250 packets in a row mean the component is still
				// sending. The timeout stays at 500 ms afterwards.
				for (int i = 0; i < 250; i++)
				{
					this.relay.Receive(ref from);
				}
			}
			catch (SocketException)
			{
				return true;
			}
			return false;
		}

		private static void WaitFor(Func<bool> condition)
		{
			// At most 100 polls of 50 ms, about 5 s, and it returns quietly either way, so the
			// asserts that follow report any failure.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(50);
			}
		}

		[Fact]
		public void LogsInWithAnIdInRangeThenSendsHeartbeats()
		{
			Assert.Equal("IMEIL" + this.imei, this.Receive());
			// An id of 999 is not taken, and the component sends its login again; 1234 is taken,
			// and a heartbeat follows.
			this.Reply(999);
			Assert.Equal("IMEIL" + this.imei, this.Receive());
			this.Reply(1234);
			Assert.Equal("IMEIH" + this.imei, this.Receive());
			Assert.EndsWith("audioServer_ID:1234", Assert.Single(File.ReadAllLines(this.log)));
		}

		[Fact]
		public void SpeaksToTheRoomOfTheHeartbeatUntilStop()
		{
			this.Receive();
			this.Reply(1234);
			this.av.start();
			// This heartbeat puts the component in room 7, with devB as member 1001.
			this.Publish("{\"type\":\"heartbeat\",\"value\":\"7\",\"musers\":\"1001:devB\"}");
			byte[] packet = this.NextAudio();
			Assert.Equal(7, BitConverter.ToInt32(packet, 0));
			Assert.Equal(1234, BitConverter.ToInt32(packet, 4));
			Assert.Equal(this.frame, packet.Skip(8));
			this.Publish("{\"type\":\"stop\"}");
			// A stop message must end the audio.
			Assert.True(this.Silent());
		}

		[Fact]
		public void PlaysEachMemberOnItsPlayerAndDropsUnknownSenders()
		{
			this.Receive();
			this.Publish("{\"type\":\"heartbeat\",\"value\":\"7\",\"musers\":\"1001:devB\"}");
			WaitFor(delegate()
			{
				// Sender 1002 is not in musers, so its 0x22 bytes must never reach the output
				// file. The replies repeat because the first ones may arrive before the heartbeat
				// is handled.
				this.Reply(1002, 0x22, 0x22);
				this.Reply(1001, 0x11, 0x11);
				return new FileInfo(this.output).Length > 0;
			});
			byte[] heard = File.ReadAllBytes(this.output);
			Assert.NotEmpty(heard);
			Assert.All(heard, b => Assert.Equal(0x11, b));
			Assert.True(this.av.findUserOnline("devB"));
			// A newer heartbeat replaces the member list, so devB is no longer found once devC is.
			this.Publish("{\"type\":\"heartbeat\",\"value\":\"7\",\"musers\":\"1003:devC\"}");
			WaitFor(delegate()
			{
				this.Reply(1003, 0x33, 0x33);
				return this.av.findUserOnline("devC");
			});
			Assert.True(this.av.findUserOnline("devC"));
			Assert.False(this.av.findUserOnline("devB"));
		}

		[Fact]
		public void SendsCommandsToTheTalkServerButNoneForAnEmptyId()
		{
			// Blank and empty ids publish nothing, so only four of the six calls send a command,
			// each as single-quoted JSON.
			this.av.connectUser("devB,devC");
			this.av.connectUser(" ");
			this.av.connectOneUser("devD");
			this.av.exitOneUser("");
			this.av.exitOneUser("devB");
			this.av.closeOpenAudio();
			WaitFor(() => this.commands.Count >= 4);
			Assert.Equal(new[]
			{
				"{'type':'connect','commander':'" + this.imei + "','users':['devB','devC']}",
				"{'type':'connectuser','commander':'" + this.imei + "','user':'devD'}",
				"{'type':'disconnect','commander':'" + this.imei + "','user':'devB'}",
				"{'type':'stop','user':'" + this.imei + "'}"
			}, this.commands);
		}

		[Fact]
		public void CancelAVStopsSendingAndClosesMqtt()
		{
			this.Receive();
			this.Reply(1234);
			this.av.start();
			this.Publish("{\"type\":\"heartbeat\",\"value\":\"7\",\"musers\":\"1001:devB\"}");
			this.NextAudio();
			// After CancelAV, no audio reaches the relay, connectUser publishes nothing and
			// ThreadState is false.
			this.av.CancelAV();
			this.av.connectUser("devB");
			Assert.True(this.Silent());
			Assert.Empty(this.commands);
			Assert.False(this.av.ThreadState);
		}
	}
}
