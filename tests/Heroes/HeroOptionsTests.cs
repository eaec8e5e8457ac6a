/*
 * HeroOptions keeps the notification options as bits of one number and hands the whole new number
 * to its callback each time an option actually changes. Here the callback is List.Add, so the list
 * records every value sent.
 */
using System.Collections.Generic;
using Questland;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>
	/// The hero's notification options, packed one bit each into the number the server keeps.
	/// </summary>
	public class HeroOptionsTests
	{
		[Fact]
		public void SwitchingAnOptionSendsTheNewPackedValue()
		{
			var sent = new List<int>();
			// Starting at 1 means private chat on and guild off.
			var options = new HeroOptions(1, sent.Add);

			options.Set(HeroOptions.OptionType.GuildNotification, true);
			options.Set(HeroOptions.OptionType.PrivateChatNotification, false);

			// 1 with guild on gives 3, so guild is the 2 bit and private chat the 1 bit; private
			// chat off then takes 3 to 2.
			Assert.Equal(new[] { 3, 2 }, sent);
			Assert.True(options.Get(HeroOptions.OptionType.GuildNotification));
			Assert.False(options.Get(HeroOptions.OptionType.PrivateChatNotification));
		}

		[Fact]
		public void SettingTheSameValueAgainSendsNothing()
		{
			var sent = new List<int>();
			var options = new HeroOptions(2, sent.Add);

			// 2 already has the guild bit, so setting it again changes nothing and the callback is
			// never called.
			options.Set(HeroOptions.OptionType.GuildNotification, true);

			Assert.Empty(sent);
		}
	}
}
