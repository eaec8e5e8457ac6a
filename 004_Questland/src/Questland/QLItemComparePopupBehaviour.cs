/*
 * Shows a comparison between two gear items by spawning a comparison view under a parent transform
 * and filling it. Show stores the passed config, forces the view to be created, and then runs
 * Setup before the base popup shows. When no left item is given, the hero's equipped item in the
 * right item's slot is used instead. If the view cannot be created, Setup closes the popup.
 */
using System;
using UnityEngine;

namespace Questland
{
	public class QLItemComparePopupBehaviour : GenericPopupBehaviour
	{
		public class Config
		{
			public GearItem RightItem;

			public GearItem OptionalLeftItem;
		}

		[SerializeField]
		private QLCompareItemDetailsPopupBehaviour _compareItemsBehaviour;

		[SerializeField]
		private RectTransform _parentForPopup;

		private QLCompareItemDetailsPopupBehaviour _spawnedBehaviour;

		private Config _config;

		/// <summary>
		/// Instantiates the prefab once and caches the copy; later reads reuse it.
		/// </summary>
		private QLCompareItemDetailsPopupBehaviour CompareItemsBehaviour
		{
			get
			{
				if (_spawnedBehaviour != null)
				{
					return _spawnedBehaviour;
				}
				_spawnedBehaviour = UnityEngine.Object.Instantiate(_compareItemsBehaviour, _parentForPopup, worldPositionStays: false);
				if (_spawnedBehaviour == null)
				{
					GLog.Error("Can't instantiate compare popup in QLItemCOmparePopupBehaviour");
					return null;
				}
				_spawnedBehaviour.transform.localPosition = Vector3.zero;
				_spawnedBehaviour.transform.localScale = Vector3.one;
				return _spawnedBehaviour;
			}
		}

		public override Tornelia.Stone.TweenBase Show(object parameter)
		{
			// A parameter that is not a Config gives null here, which Setup handles.
			_config = (parameter as Config);
			if (CompareItemsBehaviour == null)
			{
				GLog.Warning("After initialization of Compare item popup is still null");
			}
			Setup();
			return base.Show(parameter);
		}

		private void Setup()
		{
			if (CompareItemsBehaviour == null)
			{
				CloseSelf();
				return;
			}
			// These flags are static, so clearing them affects every comparison view.
			QLCompareItemDetailsPopupBehaviour.AreBasicGearsEnabled = false;
			QLCompareItemDetailsPopupBehaviour.AreStatisticDetailsEnabled = false;
			if (_config == null)
			{
				GLog.Error("Given parameter to compare items popup");
				// Missing input leaves the view empty and does not show it.
				CompareItemsBehaviour.SetupItems(null, null, false, true);
				return;
			}
			if (_config.RightItem == null)
			{
				GLog.Error("Not optional Main Item is null");
				CompareItemsBehaviour.SetupItems(null, null, false, true);
				return;
			}
			GearItem left = _config.OptionalLeftItem;
			// For example, a new helmet is compared against the helmet currently worn.
			if (left == null)
			{
				left = GameMaster.Hero.Gear.GetEquippedItemAtSlot(_config.RightItem.Slot);
			}
			CompareItemsBehaviour.SetupItems(left, _config.RightItem, true, false);
			CompareItemsBehaviour.Show(true);
		}

		public void OnClickExitButton()
		{
			CloseSelf();
		}
	}
}
