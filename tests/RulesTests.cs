/*
 * Checks input edge cases: musers stops at its first non-numeric id, so 13:devC is lost; broken
 * JSON gives null; a two-byte buffer decodes to -1.
 */
using System.Collections.Generic;
using Xunit;

namespace ZSocket.Tests
{
	public class RulesTests
	{
		[Fact]
		public void MemberListEndsAtAMalformedEntry()
		{
			MqttMSG msg = new MqttMSG();
			msg.musers = "12:devA,x:devB,13:devC";
			Assert.Equal(new Dictionary<int, string> { { 12, "devA" } }, msg.getMUserList());
		}

		[Fact]
		public void BadJsonGivesNoMessage()
		{
			Assert.Null(JsonUtil.GetMqttMSG("{'type':"));
		}

		[Fact]
		public void ShortBufferDecodesToNoUser()
		{
			byte[] data = new byte[] { 1, 2 };
			Assert.Equal(-1, SocketUtils.DecodeUserId(ref data));
		}
	}
}
