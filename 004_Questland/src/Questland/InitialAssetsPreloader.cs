using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Loads at start-up the assets the game keeps at hand for its whole run: the boost animation
	/// settings, the milestone template and the bottom and top menus, handed to the interface
	/// loader; item icons are made through it. AreAllAssetsPreloaded
	/// turns true once every asset has been asked for and answered (an asset that is missing stays
	/// null).
	/// </summary>
	public static class InitialAssetsPreloader
	{
		private const string BoostSettingsPath = "Settings/BoostSet";
		private const string BigBoostSettingsPath = "Settings/BigBoostSet";
		private const string MilestoneTemplatePath = "UUI/UUIMilestoneTemplateNew";
		private const string BottomMenuPath = "UUI/UUIBottomMenu";
		private const string TopMenuPath = "UUI/UUIHeroTopBar";
		private const int AssetsCount = 5;

		private static int _loadedCount;
		private static bool _started;

		public static BoostSet BoostSettings { get; private set; }

		public static BigBoostSet BigBoostSettings { get; private set; }

		public static GameObject UUIMilestoneTemplateNew { get; private set; }

		public static bool AreAllAssetsPreloaded
		{
			get { return _loadedCount >= AssetsCount; }
		}

		public static void PreloadAssets()
		{
			if (_started)
				return;
			_started = true;
			_loadedCount = 0;
			ResourceLoader.LoadAsync<BoostSet>(BoostSettingsPath, asset =>
			{
				BoostSettings = asset;
				_loadedCount++;
			});
			ResourceLoader.LoadAsync<BigBoostSet>(BigBoostSettingsPath, asset =>
			{
				BigBoostSettings = asset;
				_loadedCount++;
			});
			ResourceLoader.LoadAsync<GameObject>(MilestoneTemplatePath, asset =>
			{
				UUIMilestoneTemplateNew = asset;
				_loadedCount++;
			});
			ResourceLoader.LoadAsync<GameObject>(BottomMenuPath, asset =>
			{
				QLInterfaceLoader.OnBottomMenuLoaded(asset);
				_loadedCount++;
			});
			ResourceLoader.LoadAsync<GameObject>(TopMenuPath, asset =>
			{
				QLInterfaceLoader.OnTopMenuLoaded(asset);
				_loadedCount++;
			});
		}

		public static QLItemIcon CreateIcon(Transform parent)
		{
			return ResourceLoader.CreateIcon(parent);
		}

		public static QLItemIconOptimized CreateIconOptimized(Transform parent)
		{
			return ResourceLoader.CreateIconOptimized(parent);
		}
	}
}
