/*
 * Holds a device connect code with its expiry timestamp and reports the whole seconds left, never
 * going below zero.
 */
using System;

namespace Questland
{
	public class ConnectDeviceCodeInfo
	{
		public string UniqueCode;
		public double ValidityTimestamp;

		public int SecondsLeft
		{
			// The difference with the current timer timestamp is clamped at 0 and then truncated,
			// so 12.9 seconds left reads as 12.
			get { return (int)Math.Max(0, ValidityTimestamp - Timer.Timestamp()); }
		}

		public override string ToString ()
		{
			return "Code Info \r\nUniqueCode: "+UniqueCode+"\r\nValidityTimestamp: "+ValidityTimestamp;
		}
	}
}
