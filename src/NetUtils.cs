/*
 * Picks a random local port from a fixed range that no active TCP listener, UDP listener or TCP
 * connection is using. P2PClientV1 binds its UDP socket to this port.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ZSocket
{
	public class NetUtils
	{
		public static int getAvailablePort()
		{
			Random random = new Random();
			IList<int> list = PortIsUsed();
			int result = -1;
			while (true)
			{
				// Random.Next excludes its upper bound, so candidates run from 14344 to 14398.
				int num = random.Next(14344, 14399);
				if (!list.Contains(num))
				{
					result = num;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Gathers the ports from all three tables into one list. Duplicates do no harm because the
		/// list is only searched with Contains.
		/// </summary>
		private static IList<int> PortIsUsed()
		{
			IPGlobalProperties iPGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
			System.Net.IPEndPoint[] activeTcpListeners = iPGlobalProperties.GetActiveTcpListeners();
			System.Net.IPEndPoint[] activeUdpListeners = iPGlobalProperties.GetActiveUdpListeners();
			TcpConnectionInformation[] activeTcpConnections = iPGlobalProperties.GetActiveTcpConnections();
			IList<int> list = new List<int>();
			System.Net.IPEndPoint[] array = activeTcpListeners;
			for (int i = 0; i < array.Length; i++)
			{
				System.Net.IPEndPoint iPEndPoint = array[i];
				list.Add(iPEndPoint.Port);
			}
			array = activeUdpListeners;
			for (int i = 0; i < array.Length; i++)
			{
				System.Net.IPEndPoint iPEndPoint2 = array[i];
				list.Add(iPEndPoint2.Port);
			}
			TcpConnectionInformation[] array2 = activeTcpConnections;
			for (int i = 0; i < array2.Length; i++)
			{
				TcpConnectionInformation tcpConnectionInformation = array2[i];
				list.Add(tcpConnectionInformation.LocalEndPoint.Port);
			}
			return list;
		}
	}
}
