/*
 * Stores boolean hero options as bits of one int, using each OptionType value as the bit index,
 * and hands the whole packed int to the callback whenever a bit changes.
 */
using System;
using Tornelia.Stone.Utilities;

namespace Questland
{
	public class HeroOptions
	{
		private int _values;
		
		private readonly Action<int> _onValueChanged;

		public enum OptionType
		{
			PrivateChatNotification = 0,
			GuildNotification 		= 1
		}
		
		public HeroOptions(int values, Action<int> onValueChanged)
		{
			_values			= values;
			_onValueChanged = onValueChanged;
		}

		public bool Get(OptionType type)
		{
			return BitwiseUtils.GetBit(_values, (int) type);
		}

		public void Set(OptionType type, bool value)
		{
			bool oldValue = Get(type);

			// Because of this early return the callback fires only on a real flip, so setting an
			// option to its current value sends nothing.
			if (oldValue == value)
				return;

			_values = BitwiseUtils.SetBit(_values, (int) type, value);

			_onValueChanged?.Invoke(_values);
		}

		public void Toggle(OptionType type)
		{
			bool value = Get(type);
			
			Set(type, !value);
		}
	}
} // namespace Questland
