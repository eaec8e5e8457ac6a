using System;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// What the game knows of the device it runs on: its id (the engine's device id, or a generated
	/// one once the player data was wiped), its platform (this client is the Android build unless
	/// it runs on Apple's players), the graphics quality and the memory tier chosen from the
	/// device's memory, and the names sent to the server for them.
	/// </summary>
	public static class Device
	{
		public enum MemoryEfficiency
		{
			Unknown,
			None,
			Low,
			Medium,
			High
		}

		private const long MEDIUM_MEMORY_BYTES = 2L * 1024 * 1024 * 1024;
		private const long HIGH_MEMORY_BYTES = 4L * 1024 * 1024 * 1024;

		private static string _id;
		private static MemoryEfficiency? _memoryEfficiency;

		public static string ID
		{
			get
			{
				if (_id == null)
				{
					_id = GameplaySettings.FakeDeviceID.Exists() ? GameplaySettings.FakeDeviceID.Get() : SystemInfo.deviceUniqueIdentifier;
				}
				return _id;
			}
			set { _id = value; }
		}

		/// <summary>Makes a new random device id, keeps it in the settings and uses it from now on.</summary>
		public static void GenerateFakeID()
		{
			_id = Guid.NewGuid().ToString("N");
			GameplaySettings.FakeDeviceID.Set(_id);
		}

		public static Platform Platform
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.IPhonePlayer:
					case RuntimePlatform.OSXEditor:
					case RuntimePlatform.OSXPlayer:
						return Platform.iOS;
					default:
						return Platform.Android;
				}
			}
		}

		/// <summary>The platform name of the graphics bundles ("android", "ios").</summary>
		public static string PlaformGraphicName
		{
			get { return ServerDictionary.GetPlatformGraphicName(Platform); }
		}

		public static string ClientPlatformName
		{
			get { return PlaformGraphicName ?? Platform.ToString().ToLowerInvariant(); }
		}

		public static string ClientMemeoryName
		{
			get { return GetMemoryEfficiency().ToString().ToLowerInvariant(); }
		}

		/// <summary>HD graphics unless the device is in the low memory tier.</summary>
		public static GraphicsQuality GraphicsQuality
		{
			get { return IsLowPerformanceDevice() ? GraphicsQuality.SD : GraphicsQuality.HD; }
		}

		/// <summary>The memory tier: High from 4 GB, Medium from 2 GB, Low below, Unknown when unread.</summary>
		public static MemoryEfficiency GetMemoryEfficiency()
		{
			if (_memoryEfficiency == null)
			{
				var bytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
				if (bytes <= 0)
				{
					_memoryEfficiency = MemoryEfficiency.Unknown;
				}
				else if (bytes >= HIGH_MEMORY_BYTES)
				{
					_memoryEfficiency = MemoryEfficiency.High;
				}
				else if (bytes >= MEDIUM_MEMORY_BYTES)
				{
					_memoryEfficiency = MemoryEfficiency.Medium;
				}
				else
				{
					_memoryEfficiency = MemoryEfficiency.Low;
				}
			}
			return _memoryEfficiency.Value;
		}

		public static bool IsLowPerformanceDevice()
		{
			return GetMemoryEfficiency() == MemoryEfficiency.Low;
		}
	}
}
