// Stand-in for the sound card's speaker, not a real player: each sound is appended as raw PCM to
// the file named by ZNAUDIO_OUT, and nothing is played without it.
using System;
using System.IO;

namespace ZNAudio
{
	public class ZAudioOutput
	{
		private string path;

		public void init()
		{
			this.path = Environment.GetEnvironmentVariable("ZNAUDIO_OUT");
		}

		public void PlaySound(byte[] data)
		{
			if (!string.IsNullOrEmpty(this.path))
			{
				File.AppendAllBytes(this.path, data);
			}
		}

		public void Close()
		{
			this.path = null;
		}
	}
}
