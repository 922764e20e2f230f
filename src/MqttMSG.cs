/*
 * Holds one MQTT control message as deserialized from JSON: a type, a value and two
 * comma-separated user lists. getUserList reads users as plain integers, while getMUserList reads
 * musers as id:code pairs.
 */
using System;
using System.Collections.Generic;

namespace ZSocket
{
	public class MqttMSG
	{
		public MqttMSG()
		{
		}

		public MqttMSG(string type, string value)
		{
			this.type = type;
			this.value = value;
		}

		public MqttMSG(string type, string value, string users)
		{
			this.type = type;
			this.value = value;
			this.users = users;
		}

		public string type
		{
			get;
			set;
		}

		public string value
		{
			get;
			set;
		}

		public string users
		{
			get;
			set;
		}

		public string musers
		{
			get;
			set;
		}

		/// <summary>
		/// A non-numeric entry ends parsing, and the numbers read before it are still returned.
		/// </summary>
		public IList<int> getUserList()
		{
			IList<int> list = new List<int>();
			try
			{
				if (!string.IsNullOrEmpty(this.users) && this.users.Trim().Length != 0)
				{
					string[] array = this.users.Split(new char[]
					{
						','
					});
					for (int i = 0; i < array.Length; i++)
					{
						int item = Convert.ToInt32(array[i]);
						list.Add(item);
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// For example "12:abc,15:def" gives 12→"abc" and 15→"def". A malformed entry or a repeated
		/// ID ends parsing, and the pairs already read are kept.
		/// </summary>
		public IDictionary<int, string> getMUserList()
		{
			IDictionary<int, string> dictionary = new Dictionary<int, string>();
			try
			{
				if (!string.IsNullOrEmpty(this.musers) && this.musers.Trim().Length != 0)
				{
					string[] array = this.musers.Split(new char[]
					{
						','
					});
					for (int i = 0; i < array.Length; i++)
					{
						string text = array[i];
						string[] array2 = text.Split(new char[]
						{
							':'
						});
						int key = Convert.ToInt32(array2[0]);
						string value = array2[1];
						dictionary.Add(key, value);
					}
				}
			}
			catch
			{
			}
			return dictionary;
		}
	}
}
