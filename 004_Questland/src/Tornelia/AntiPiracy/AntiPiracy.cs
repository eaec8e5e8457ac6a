using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tornelia.AntiPiracy
{
	/// <summary>
	/// Tells whether the running package came from an allowed store: the installer that put the
	/// package on the device is read from the platform and compared with the list of legal
	/// installers the game's flags name. No installer known, or one outside the list, is not legal.
	/// </summary>
	public class AntiPiracy
	{
		private static AntiPiracy _instance;

		private readonly HashSet<string> _legalInstallers = new HashSet<string>(StringComparer.Ordinal);

		public static AntiPiracy Instance
		{
			get { return _instance ?? (_instance = new AntiPiracy()); }
		}

		/// <summary>
		/// Adds the installers of a list separated by commas, semicolons or white space.
		/// </summary>
		public void AddLegalInstallers(string installers)
		{
			if (string.IsNullOrEmpty(installers))
				return;
			foreach (var installer in installers.Split(new[] { ',', ';', ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
			{
				_legalInstallers.Add(installer.Trim());
			}
		}

		/// <summary>
		/// The package name of the installer of this package, asked from the platform's package
		/// manager; null where the platform has none or tells none.
		/// </summary>
		public string GetCurrentPackageInstaller()
		{
			if (Application.platform != RuntimePlatform.Android)
				return null;
			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			if (activity == null)
				return null;
			var packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
			if (packageManager == null)
				return null;
			var packageName = activity.Call<string>("getPackageName");
			return packageManager.Call<string>("getInstallerPackageName", packageName);
		}

		/// <summary>
		/// True only when the installer is known and is one of the legal installers.
		/// </summary>
		public bool IsLegal()
		{
			var installer = GetCurrentPackageInstaller();
			return !string.IsNullOrEmpty(installer) && _legalInstallers.Contains(installer);
		}
	}
}
