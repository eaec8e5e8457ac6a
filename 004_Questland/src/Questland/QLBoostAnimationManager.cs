/*
 * Keeps at most one boost animation under this object for a boost level and gear quality. Spawn
 * maps the level to a BoostConfig, whose ReturnLevel picks the prefab, and a change of ReturnLevel
 * unloads the current instance. Load either recolours the existing instance or starts an
 * asynchronous prefab load. _loadingBoostLevel remembers the requested level so that a result
 * arriving late for an old level is dropped. Unload destroys the instance and clears the level.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLBoostAnimationManager : MonoBehaviour
	{
		private QLBoostAnimation _loadedBoost;
		private int _boostLevel;
		private int _loadingBoostLevel;

		protected void OnDestroy()
		{
			Unload();
		}

		public void Spawn(int level, GearItem.ItemQuality quality)
		{
			if (level <= 0 || quality == GearItem.ItemQuality.Unknown)
			{
				Unload();
				return;
			}

			BoostSet boostSettings = InitialAssetsPreloader.BoostSettings;
			if (boostSettings == null)
			{
				Unload();
				return;
			}

			// Clamping caps the level at the config count; for example, level 7 with 5 configs
			// uses the fifth config.
			level = Mathf.Clamp(level, 0, boostSettings.Configs.Count);
			if (level > boostSettings.Configs.Count)
			{
				Log.Message(MessageType.Warning, "Missing boost config for level: " + level);
				return;
			}

			// Configs is one-based by level, so level 1 reads index 0.
			BoostConfig config = boostSettings.Configs[level - 1];
			if (_boostLevel != config.ReturnLevel)
			{
				Unload();
				_boostLevel = config.ReturnLevel;
			}

			Load(config, quality);
		}

		private void Load(BoostConfig config, GearItem.ItemQuality quality)
		{
			// A new load starts only when nothing is loaded and no load is pending for the current
			// level.
			if (_loadedBoost == null && _loadingBoostLevel != _boostLevel)
			{
				int resetLevel = config.ReturnLevel;
				_loadingBoostLevel = resetLevel;
				ResourceLoader.LoadBoostAnimation(resetLevel, prefab =>
				{
					if (this == null || this.Destroyed())
					{
						return;
					}

					// Drops the result if the prefab is missing, the level changed while loading,
					// or an instance already exists; the pending marker is cleared only if it
					// still refers to this load.
					if (prefab == null || resetLevel != _loadingBoostLevel || resetLevel != _boostLevel || _loadedBoost != null)
					{
						if (_loadingBoostLevel == resetLevel)
						{
							_loadingBoostLevel = 0;
						}
						return;
					}

					GameObject spawnedBoost = Instantiate(prefab, transform, false);
					if (spawnedBoost == null)
					{
						Log.Message(MessageType.Warning, "Spawned boost is null");
						return;
					}

					QLBoostAnimation boost = spawnedBoost.GetComponent<QLBoostAnimation>();
					if (boost == null)
					{
						Log.Message(MessageType.Warning, "Can't get boost component");
						return;
					}
					
					boost.Set(config, quality);
					_loadedBoost = boost;
					_loadingBoostLevel = 0;
				});
			}
			else if (_loadedBoost != null)
			{
				_loadedBoost.Set(config, quality);
			}
		}

		private void Unload()
		{
			if (_loadedBoost != null)
			{
				Destroy(_loadedBoost.gameObject);
				_loadedBoost = null;
			}
			_boostLevel = 0;
		}
	}
}
