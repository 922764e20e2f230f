/*
 * Wraps one remote speaker's audio output. Each instance creates and initializes its own player
 * and marks itself online on the first buffer it plays. Close marks it offline and drops the
 * playback action, so later buffers are discarded.
 */
using System;
using ZNAudio;

namespace ZSocket
{
	public class ClientUser
	{
		private Action<byte[]> audioDataAction = null;

		private ZAudioOutput player = null;

		public string device_code
		{
			get;
			set;
		}

		private bool isOnline
		{
			get;
			set;
		}

		public bool getDeviceOnline
		{
			get
			{
				return this.isOnline;
			}
		}

		public ClientUser()
		{
			this.player = new ZAudioOutput();
            this.audioDataAction = new Action<byte[]>(this.player.PlaySound);
			this.player.init();
		}

		public ClientUser(string deviceCode)
		{
			this.device_code = deviceCode;
			this.player = new ZAudioOutput();
            this.audioDataAction = new Action<byte[]>(this.player.PlaySound);
			this.player.init();
		}

		/// <summary>
		/// A newly added speaker reports offline until its first packet arrives here.
		/// </summary>
		public void PlayerAudio(byte[] audio)
		{
			if (!this.isOnline)
			{
				this.isOnline = true;
				Console.WriteLine("api: " + this.device_code + " online");
			}
			this.audioDataAction?.Invoke(audio);
		}

		public void Close()
		{
			this.isOnline = false;
			this.audioDataAction = null;
			if (this.player != null)
			{
				this.player.Close();
			}
		}
	}
}
