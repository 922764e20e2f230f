/*
 * Connects a UDP voice client to an MQTT control channel. MQTT heartbeats set the room number and
 * the set of remote speakers, incoming UDP packets are routed to per-speaker players, and
 * microphone audio goes out once start is called. A watchdog thread clears the room when
 * heartbeats stop for over 30 seconds. A roomId above zero lets audio out, and any value but -1
 * lets received audio through. Connect, disconnect and stop requests are published as JSON on the
 * audio/server topic.
 */
using ALog;
using Mqtt;
using System;
using System.Text;
using System.Threading;

namespace ZSocket
{
	public class AVComponent : P2PClientV1
	{
		private MQTTUtils mqtt;

		private ZNAudio.ZAudioInput audioInput;

		/// <summary>
		/// Ticks of the last heartbeat. It is zero until one arrives and is reset to zero by a stop
		/// message.
		/// </summary>
		private long LastHeartBateTime = 0L;

		public bool ThreadState = false;

		private ClientUserManager clientUserManager = new ClientUserManager();

		/// <summary>
		/// roomId starts at -1, so packets the base class receives before iniAV attaches its
		/// handler are not forwarded.
		/// </summary>
		public AVComponent(string imei, string AudioIp, int AudioPort, string MqttIpServerPath) : base(AudioPort, AudioIp, imei)
		{
			LogUtils.delLog();
			this.ThreadState = true;
            new System.Threading.Thread(new System.Threading.ThreadStart(this.threadHeartBate)).Start();
			this.mqtt = MQTTUtils.getInstinct(imei, MqttIpServerPath);
            this.mqtt.MqttDataArgs += delegate(string d)
			{
				this.MqttMsg(d);
			};
			this.mqtt.start();
			this.iniAV();
		}

		public bool findUserOnline(string deviceCode)
		{
			return this.clientUserManager.findUserOnline(deviceCode);
		}

		/// <summary>
		/// The constructor does not start capture. Captured buffers go through SendAudioData, which
		/// drops them until login has finished and a room is set.
		/// </summary>
		public void start()
		{
			this.audioInput = new ZNAudio.ZAudioInput();
            this.audioInput.audioAction = new Action<byte[]>(base.SendAudioData);
			this.audioInput.init();
		}

		public void iniAV()
		{
			base.RecivedData += delegate(byte[] data)
			{
				if (data != null)
				{
					this.clientUserManager.PlayerAudio(data);
				}
			};
		}

		public void CancelAV()
		{
			try
			{
				// Stopping the loop first keeps the login thread from sending on the socket that
				// closeClient disposes below; the watchdog thread ends too.
				base.startThread = false;
				this.ThreadState = false;
				MQTTUtils.close();
				if (this.audioInput != null)
				{
					this.audioInput.Close();
				}
				this.clientUserManager.Clear();
				base.closeClient();
			}
			catch
			{
			}
		}

		public void MqttMsg(string json)
		{
			MqttMSG mqttMSG = JsonUtil.GetMqttMSG(json);
			if (mqttMSG != null)
			{
				if (mqttMSG.type.Equals("heartbeat"))
				{
					this.LastHeartBateTime = DateTime.Now.Ticks;
					// The heartbeat value is the room number. A null value converts to 0, which
					// lets received audio through but keeps SendAudioData from sending.
					int value = Convert.ToInt32(mqttMSG.value);
					if (base.roomId != value)
					{
						base.roomId = value;
						Console.WriteLine("开始传递语音,房间号:" + base.roomId);
					}
					// Speakers missing from the heartbeat's musers are closed, and new ones get a
					// player. An empty list leaves the set as it is.
					this.clientUserManager.addUserClient(mqttMSG.getMUserList());
				}
				if (mqttMSG.type.Equals("stop"))
				{
					base.roomId = -1;
					this.LastHeartBateTime = 0L;
					this.clientUserManager.Clear();
					Console.WriteLine("停止发送语音");
				}
			}
		}

		public void connectUser(string userImei)
		{
			if (!string.IsNullOrEmpty(userImei) && userImei.Trim().Length != 0)
			{
				// For example "a,b" becomes 'a','b', and the Substring cuts off the trailing comma
				// the loop leaves.
				if (userImei.Contains(","))
				{
					string[] array = userImei.Split(new char[]
					{
						','
					});
					StringBuilder stringBuilder = new StringBuilder();
					for (int i = 0; i < array.Length; i++)
					{
						stringBuilder.Append("'" + array[i] + "',");
					}
					string text = stringBuilder.ToString().Substring(0, stringBuilder.ToString().Length - 1);
					string json = "{'type':'connect','commander':'" + this.IMEI + "','users':[" + text + "]}";
					MQTTUtils.Publish("audio/server", json);
				}
				else
				{
					string json2 = "{'type':'connect','commander':'" + this.IMEI + "','users':['" + userImei + "']}";
					MQTTUtils.Publish("audio/server", json2);
				}
			}
		}

		public void connectOneUser(string userImei)
		{
			if (!string.IsNullOrEmpty(userImei) && userImei.Trim().Length != 0)
			{
				string json = "{'type':'connectuser','commander':'" + this.IMEI + "','user':'" + userImei + "'}";
				MQTTUtils.Publish("audio/server", json);
			}
		}

		public void exitOneUser(string userImei)
		{
			if (!string.IsNullOrEmpty(userImei) && userImei.Trim().Length != 0)
			{
				string json = "{'type':'disconnect','commander':'" + this.IMEI + "','user':'" + userImei + "'}";
				MQTTUtils.Publish("audio/server", json);
			}
		}

		public void threadHeartBate()
		{
			while (this.ThreadState)
			{
				try
				{
					if (base.roomId > 0)
					{
						// Ticks are 100 ns units, so a gap of 310,000,000 ticks is 31 seconds.
						// That is past the limit, so roomId drops to -1.
						long seconds = (DateTime.Now.Ticks - this.LastHeartBateTime) / TimeSpan.TicksPerSecond;
						if (seconds > 30L)
						{
							base.roomId = -1;
							Console.WriteLine("停止语音传输");
						}
					}
					Thread.Sleep(1000);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// roomId is cleared locally at once rather than waiting for a stop message to come back
		/// over MQTT.
		/// </summary>
		public void closeOpenAudio()
		{
			string json = "{'type':'stop','user':'" + this.IMEI + "'}";
			MQTTUtils.Publish("audio/server", json);
			base.roomId = -1;
		}
	}
}
