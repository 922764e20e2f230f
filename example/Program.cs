/*
 * Runs one AVComponent from the command line: it starts, connects the users, waits for Enter,
 * reports who is online, then closes audio and cancels.
 */
using System;
using ZSocket;

namespace Example
{
	/// <summary>
	/// dotnet run --project example -- &lt;imei&gt; [users] [audioIp] [audioPort] [mqttServer]
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			string users = args.Length > 1 ? args[1] : "";
			AVComponent av = new AVComponent(args[0], args.Length > 2 ? args[2] : "127.0.0.1", args.Length > 3 ? int.Parse(args[3]) : 9000, args.Length > 4 ? args[4] : "127.0.0.1");
			av.start();
			av.connectUser(users);
			Console.ReadLine();
			// An empty users argument prints nothing, since empty entries are dropped.
			foreach (string user in users.Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				Console.WriteLine(user + " online: " + av.findUserOnline(user));
			}
			av.closeOpenAudio();
			av.CancelAV();
		}
	}
}
