/*
 * Loads the "Config/ItemsSettings" text resource once and exposes it as a JSON-decoded dictionary
 * that is cached for every later access.
 */
using System.Collections.Generic;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
	public static class BodySettings
	{

		private static Dictionary<string, object> _settings;

		public static Dictionary<string, object> Settings
		{
			// If the resource is missing, Resources.Load gives null and the read throws before
			// assignment, so _settings stays null and the next access tries again.
			get { return _settings ?? (_settings = ReadSettings()); }
		}

		private static Dictionary<string, object> ReadSettings()
		{
			var asset = (TextAsset) Resources.Load("Config/ItemsSettings", typeof(TextAsset));

			return JsonHelper.Deserialize<Dictionary<string, object>>(asset.text, true);
		}
	}
}
