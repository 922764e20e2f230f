// Stand-in for the sound card's microphone, not a real capture device: it reads the raw PCM file
// named by ZNAUDIO_IN (8 kHz, 16-bit, mono) and hands on a 320-byte frame every 20 ms.
using System;
using System.IO;
using System.Threading;

namespace ZNAudio
{
	public class ZAudioInput
	{
		public Action<byte[]> audioAction;

		private bool running;

		public void init()
		{
			string path = Environment.GetEnvironmentVariable("ZNAUDIO_IN");
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			byte[] pcm = File.ReadAllBytes(path);
			this.running = true;
			new Thread(delegate()
			{
				int offset = 0;
				while (this.running)
				{
					// A microphone never stops, so the file starts over at its end.
					if (offset >= pcm.Length)
					{
						offset = 0;
					}
					byte[] frame = new byte[Math.Min(320, pcm.Length - offset)];
					Array.Copy(pcm, offset, frame, 0, frame.Length);
					offset += frame.Length;
					this.audioAction?.Invoke(frame);
					Thread.Sleep(20);
				}
			}) { IsBackground = true }.Start();
		}

		public void Close()
		{
			this.running = false;
		}
	}
}
