/*
 * Holds one value per mobile platform, and Get returns the value for the current device. Any other
 * platform logs a warning and gets the type's default, for example 0 for the int and float
 * subclasses.
 */
using System;

namespace Questland
{
	[Serializable]
	public class PlatformSetting<T>
	{
		public T iOS;
		public T Android;

		public T Get()
		{
			switch (Device.Platform)
			{
				case Platform.iOS:
					return iOS;
				case Platform.Android:
					return Android;
				default:
					Log.Message(MessageType.Warning, "uknown platform for platfor setting: " + Device.Platform);
					return default(T);
			}
		}
	}

	[Serializable]
	public class IntPlatformSetting : PlatformSetting<int>
	{
	}

	[Serializable]
	public class FloatPlatformSetting : PlatformSetting<float>
	{
	}
}
