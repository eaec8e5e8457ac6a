using System;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// What the game knows of the device it runs on: its platform, its id and how much memory it
	/// has, from which the graphics quality (HD or SD) and the names sent to the server are chosen.
	/// </summary>
	public static class Device
	{
		/// <summary>
		/// How much the device can hold at once, from its memory: below 2 GB Low, below 4 GB Medium,
		/// else High; Unknown when the memory cannot be read.
		/// </summary>
		public enum MemoryEfficiency
		{
			Unknown,
			Low,
			Medium,
			High
		}

		private const long LowMemoryLimitMb = 2048;
		private const long MediumMemoryLimitMb = 4096;

		private static string _id;

		/// <summary>
		/// Phones and tablets report their own platform; desktops and the editor stand for the Android
		/// build, whose bundles they load.
		/// </summary>
		public static Platform Platform
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.IPhonePlayer:
						return Platform.iOS;
					case RuntimePlatform.WebGLPlayer:
						return Platform.Unsupported;
					default:
						return Platform.Android;
				}
			}
		}

		/// <summary>
		/// The id the server knows this device by: the engine's device id until the server gives one.
		/// </summary>
		public static string ID
		{
			get { return _id ?? (_id = SystemInfo.deviceUniqueIdentifier); }
			set { _id = value; }
		}

		/// <summary>
		/// Makes up a new random id, so the server sees a device it never met.
		/// </summary>
		public static void GenerateFakeID()
		{
			_id = Guid.NewGuid().ToString("N");
		}

		public static MemoryEfficiency GetMemoryEfficiency()
		{
			var forced = GameplaySettings.ForcedMemoryEfficiency.Get();
			if (forced != MemoryEfficiency.Unknown)
				return forced;

			// The engine gives the memory in megabytes; 0 or less when it cannot tell.
			long memoryMb = SystemInfo.systemMemorySize;
			if (memoryMb <= 0)
				return MemoryEfficiency.Unknown;
			if (memoryMb < LowMemoryLimitMb)
				return MemoryEfficiency.Low;
			if (memoryMb < MediumMemoryLimitMb)
				return MemoryEfficiency.Medium;
			return MemoryEfficiency.High;
		}

		/// <summary>
		/// A device with little memory or at most two cores: it loads fewer things at once.
		/// </summary>
		public static bool IsLowPerformanceDevice()
		{
			return GetMemoryEfficiency() == MemoryEfficiency.Low || SystemInfo.processorCount <= 2;
		}

		/// <summary>
		/// HD graphics only on devices with much memory.
		/// </summary>
		public static GraphicsQuality GraphicsQuality
		{
			get { return GetMemoryEfficiency() == MemoryEfficiency.High ? GraphicsQuality.HD : GraphicsQuality.SD; }
		}

		public static string ClientPlatformName
		{
			get { return Platform == Platform.iOS ? "ios" : Platform == Platform.Android ? "android" : "unsupported"; }
		}

		public static string ClientMemeoryName
		{
			get { return GraphicsQuality == GraphicsQuality.HD ? "hd" : "sd"; }
		}

		/// <summary>
		/// The folder of the platform's graphics on the server, e.g. "android_hd".
		/// </summary>
		public static string PlaformGraphicName
		{
			get { return ClientPlatformName + "_" + ClientMemeoryName; }
		}
	}
}
