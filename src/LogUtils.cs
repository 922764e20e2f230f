using System;
using System.IO;

namespace ALog
{
	/// <summary>
	/// The library's log: one text file beside the program, cleared at start.
	/// </summary>
	public class LogUtils
	{
		private static string path = Path.Combine(AppContext.BaseDirectory, "log.txt");

		public static void delLog()
		{
			File.Delete(LogUtils.path);
		}

		public static void writeMessage(string message)
		{
			File.AppendAllText(LogUtils.path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
		}
	}
}
