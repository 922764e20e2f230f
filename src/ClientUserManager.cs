/*
 * Keeps the remote speakers of a room, keyed by the numeric ID that prefixes each received packet,
 * and hands each packet's audio to that speaker. Two dictionaries are kept in step: one holds the
 * ClientUser objects and one holds delegates to their PlayerAudio methods. All access locks a
 * static string, so the lock is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZSocket
{
	public class ClientUserManager
	{
		public delegate void DelegateRoomAudioData(byte[] data);

		private IDictionary<int, ClientUserManager.DelegateRoomAudioData> usersAudioArgs = new Dictionary<int, ClientUserManager.DelegateRoomAudioData>();

		private IDictionary<int, ClientUser> cUserList = new Dictionary<int, ClientUser>();

		public static string locks = string.Empty;

		/// <summary>
		/// Matches on device code, not key. It returns false when no speaker has the code; a null
		/// deviceCode throws, and the exception is caught.
		/// </summary>
		public bool findUserOnline(string deviceCode)
		{
			try
			{
				lock (ClientUserManager.locks)
				{
					foreach(KeyValuePair<int,ClientUser> kp in cUserList)
					{
						bool hasuser = deviceCode.Equals(kp.Value.device_code);
						if (hasuser)
						{
							bool online = kp.Value.getDeviceOnline;
							Console.WriteLine("[deviceCode]:online:[" + (online ? "true" : "false") + "]");
							return online;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.StackTrace);
			}
			Console.WriteLine("deviceCode:online:[false]");
			return false;
		}

		public void addUserClient(IDictionary<int, string> users)
		{
			try
			{
				lock (ClientUserManager.locks)
				{
					// A null or empty users map is skipped, so the existing speakers stay rather
					// than all being removed.
					if (users != null && users.Count != 0)
					{
						// The keys are copied first because removing from cUserList while
						// enumerating it would throw.
						List<int> list = cUserList.Keys.ToList();
						foreach (int current in list)
						{
							if (!users.ContainsKey(current))
							{
								this.cUserList[current].Close();
								this.cUserList.Remove(current);
								this.usersAudioArgs.Remove(current);
								Console.WriteLine("删除用户:" + current);
							}
						}
						foreach (KeyValuePair<int, string> current2 in users)
						{
							int key = current2.Key;
							if (!this.usersAudioArgs.ContainsKey(key))
							{
								Console.WriteLine("新增用户:" + key);
								ClientUser clientUser = new ClientUser(current2.Value);
								ClientUserManager.DelegateRoomAudioData value = new ClientUserManager.DelegateRoomAudioData(clientUser.PlayerAudio);
								this.cUserList.Add(key, clientUser);
								this.usersAudioArgs.Add(key, value);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.StackTrace);
			}
		}

		public void Clear()
		{
			try
			{
				lock (ClientUserManager.locks)
				{
					if (this.cUserList != null && this.cUserList.Count > 0)
					{
						for (int i = 0; i < this.cUserList.Count; i++)
						{
							foreach (KeyValuePair<int, ClientUser> current in this.cUserList)
							{
								ClientUser value = current.Value;
								if (value != null)
								{
									value.Close();
									value = null;
								}
							}
						}
						this.cUserList.Clear();
						this.usersAudioArgs.Clear();
					}
				}
			}
			catch
			{
			}
		}

		public void PlayerAudio(byte[] data)
		{
			try
			{
				lock (ClientUserManager.locks)
				{
					// The first 4 bytes are the sender ID in the platform's byte order, and the
					// rest is audio. For example, a 644-byte packet yields 640 bytes of audio.
					// Packets from unknown IDs are dropped.
					int key = SocketUtils.DecodeUserId(ref data);
					if (this.usersAudioArgs.ContainsKey(key))
					{
						byte[] array = new byte[data.Length - 4];
						Array.Copy(data, 4, array, 0, array.Length);
						this.usersAudioArgs[key](array);
					}
				}
			}
			catch
			{
			}
		}
	}
}
