/*
 * Builds and parses the UDP voice packets. A login or heartbeat packet is a five-byte header
 * followed by the device identifier in Encoding.Default. An outgoing audio packet carries the room
 * ID and user ID as 4-byte integers ahead of the audio.
 */
using System;
using System.Text;

namespace ZSocket
{
	public class SocketUtils
	{
		public static byte[] isLoginHead = new byte[] { 73, 77, 69, 73, 76 };

		public static byte[] isHeartHead = new byte[] { 73, 77, 69, 73, 72 };

		/// <summary>
		/// Writes a 4-byte length, the uid bytes and the audio into a new 9216-byte buffer and
		/// returns the bytes used. For example, a 5-byte uid and 100 bytes of audio fill 4+5+100 =
		/// 109 bytes.
		/// </summary>
		public static int Encode(ref byte[] data, string uid, byte[] audio)
		{
			int num = 0;
			data = new byte[9216];
			byte[] bytes = Encoding.Default.GetBytes(uid);
			byte[] bytes2 = BitConverter.GetBytes(bytes.Length);
			Array.Copy(bytes2, 0, data, num, bytes2.Length);
			num += bytes2.Length;
			Array.Copy(bytes, 0, data, num, bytes.Length);
			num += bytes.Length;
			Array.Copy(audio, 0, data, num, audio.Length);
			num += audio.Length;
			return num;
		}

		/// <summary>
		/// The room ID goes at offset 0, the user ID at offset 4 and the audio from offset 8. For
		/// example, 640 bytes of audio make a 648-byte packet.
		/// </summary>
		public static byte[] Encode(int roomid, int uid, byte[] audio)
		{
			byte[] array = new byte[audio.Length + 8];
			byte[] bytes = BitConverter.GetBytes(roomid);
			byte[] bytes2 = BitConverter.GetBytes(uid);
			Array.Copy(bytes, 0, array, 0, bytes.Length);
			Array.Copy(bytes2, 0, array, 4, bytes2.Length);
			Array.Copy(audio, 0, array, 8, audio.Length);
			return array;
		}

		public static byte[] EncodeLogin(string IMEI)
		{
			byte[] result;
			try
			{
				byte[] bytes = Encoding.Default.GetBytes(IMEI);
				byte[] array = new byte[bytes.Length + SocketUtils.isLoginHead.Length];
				Array.Copy(SocketUtils.isLoginHead, 0, array, 0, SocketUtils.isLoginHead.Length);
				Array.Copy(bytes, 0, array, SocketUtils.isLoginHead.Length, bytes.Length);
				result = array;
			}
			catch
			{
				result = null;
			}
			return result;
		}

		public static byte[] EncodeHeartBate(string IMEI)
		{
			byte[] result;
			try
			{
				byte[] bytes = Encoding.Default.GetBytes(IMEI);
				byte[] array = new byte[bytes.Length + SocketUtils.isHeartHead.Length];
				Array.Copy(SocketUtils.isHeartHead, 0, array, 0, SocketUtils.isHeartHead.Length);
				Array.Copy(bytes, 0, array, SocketUtils.isHeartHead.Length, bytes.Length);
				result = array;
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Returns -1 when the buffer is null or shorter than 4 bytes.
		/// </summary>
		public static int DecodeUserId(ref byte[] ReadBuffer)
		{
			int result;
			try
			{
				byte[] array = new byte[4];
				Array.Copy(ReadBuffer, 0, array, 0, array.Length);
				result = BitConverter.ToInt32(array, 0);
			}
			catch
			{
				result = -1;
			}
			return result;
		}
	}
}
