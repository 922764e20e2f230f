/*
 * Runs the UDP side of the voice link. A login packet goes out every 5 seconds until the server
 * replies with a 4-byte ID; after that, heartbeats go out on the same schedule. Any other received
 * packet is passed to RecivedData while a room is set. The receive callback re-arms itself after
 * each packet.
 */
using ALog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZSocket
{
	public class P2PClientV1
	{
		protected delegate void DelegateRecivedData(byte[] buff);

		private UdpClient udpClient;

		public string IMEI;

		private IPEndPoint server;

		protected bool startThread;

		protected event P2PClientV1.DelegateRecivedData RecivedData;

		protected int UserID = -1;

		protected int roomId = -1;

		public P2PClientV1(int port, string ServerIp, string imei)
		{
			this.server = new IPEndPoint(IPAddress.Parse(ServerIp), port);
			this.IMEI = imei;
			int availablePort = NetUtils.getAvailablePort();
			IPEndPoint localEP = new IPEndPoint(IPAddress.Any, availablePort);
			this.udpClient = new UdpClient();
			// ReuseAddress is set before Bind because the option only affects a later bind.
			this.udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			this.udpClient.Client.Bind(localEP);
			this.startThread = true;
            this.udpClient.BeginReceive(new AsyncCallback(this.ReceiveCallback), null);
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ListenerThread), 0);
		}

		private void ListenerThread(object state)
		{
			try
			{
				while (this.startThread)
				{
					byte[] array = null;
					// Login packets repeat until ReceiveCallback stores an ID. closeClient's reset
					// to -1 would switch the loop back to login.
					if (this.UserID <= 0)
					{
						array = SocketUtils.EncodeLogin(this.IMEI);
					}
					else
					{
						array = SocketUtils.EncodeHeartBate(this.IMEI);
					}
					if (array != null)
					{
						// A failed send, or one on the socket that closeClient has just disposed, is
						// printed and the loop goes on; only startThread ends it.
						try
						{
							this.udpClient?.Send(array, array.Length, this.server);
						}
						catch (Exception ex)
						{
							Console.WriteLine("error:" + ex.Message);
						}
					}
					Thread.Sleep(5000);
				}
			}
			catch (SocketException ex)
			{
				Console.WriteLine("error:" + ex.Message);
			}
		}

		public void ReceiveCallback(IAsyncResult iar)
		{
			try
			{
				IPEndPoint iPEndPoint = null;
				byte[] array = this.udpClient?.EndReceive(iar, ref iPEndPoint);
				// Any 4-byte reply is read as an ID. Values outside 1000 to 9999 are printed but
				// not kept, so login continues.
				if (array != null && array.Length == 4)
				{
					int num = BitConverter.ToInt32(array, 0);
					Console.WriteLine("语音登录成功ID:" + num);
					if (num > 999 && num <= 9999)
					{
						this.UserID = num;
                        LogUtils.writeMessage("audioServer_ID:" + this.UserID);
                    }
				}
				else
				{
					if (this.roomId != -1)
					{
						this.RecivedData(array);
					}
				}
            }
			catch
			{
			}
            finally
			{
                // Runs even after a failed packet so that receiving continues. Once closeClient
                // has nulled udpClient, nothing is re-armed.
                this.udpClient?.BeginReceive(new AsyncCallback(this.ReceiveCallback), null);
			}
		}

		public void SendAudioData(byte[] audio)
		{
			if (this.UserID > 0 && this.roomId > 0)
			{
				byte[] array = SocketUtils.Encode(this.roomId, this.UserID, audio);
				try
				{
					this.udpClient?.Send(array, array.Length, this.server);
				}
				catch
				{
				}
			}
		}

		public void closeClient()
		{
			try
			{
				this.startThread = false;
				this.UserID = -1;
				if (this.udpClient != null)
				{
					this.udpClient.Close();
					this.udpClient.Dispose();
					this.udpClient = null;
				}
			}
			catch
			{
			}
		}
	}
}
