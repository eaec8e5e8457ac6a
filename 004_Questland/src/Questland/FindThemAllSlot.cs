/*
 * Shows one battle stage, found by ID, in a slot: its name, its location's name, an icon that
 * loads later and a locked switch. Setup stores the stage, location and difficulty for Go, which
 * opens the stage info popup. Go does nothing until Setup has found both a stage and its location.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class FindThemAllSlot : ExtendedMonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _locationNameText;
		[SerializeField] private TextMeshProUGUI _stageNameText;
		[SerializeField] private Image _stageImage;
		[SerializeField] private SwitchBehaviour _lockedSwitchBehaviour;

		private BattleStage _targetStage;
		private BattleLocation _targetLocation;
		private BattleDifficulty _targetDifficulty;

		public void Setup(int stageId, BattleDifficulty difficulty, GenericPopupBehaviour parentPopup)
		{
			// Unknown falls back to Normal, so the unlock check and the popup always get a
			// concrete difficulty.
			if (difficulty == BattleDifficulty.Unknown)
			{
				difficulty = BattleDifficulty.Normal;
			}

			this._targetDifficulty = difficulty;

			var stage = GameMaster.World.NewBattleLocations.GetStageByID(stageId);
			_targetStage = stage;
			// Cleared first, so a location name from an earlier Setup does not remain when the
			// stage or its location is missing.
			_locationNameText.text = string.Empty;

			if (stage == null)
			{
				_stageNameText.text = string.Empty;
				_stageImage.sprite = null;
				return;
			}

			var isStageUnlocked = stage.IsUnlocked(_targetDifficulty, false);
			_lockedSwitchBehaviour.SetValue(isStageUnlocked, false);

			_stageNameText.text = stage.Name;
			ResourceLoader.LoadStageIcon(stage.Image, stage.BattleLocationID, (sprite, locationID, fromCache) =>
			{
				// The icon can arrive after the slot has changed. It is dropped if this component
				// was destroyed (Unity's null check), if the slot now shows another stage, or if
				// the location ID differs.
				if (this == null || _targetStage != stage || stage.BattleLocationID != locationID)
					return;

				_stageImage.sprite = sprite;
				_stageImage.SetAlpha(1);
			});

			var location = stage.GetBattleLocation();
			_targetLocation = location;
			if (location == null)
				return;

			_locationNameText.text = location.Name;
		}

		public void Go()
		{
			if (_targetStage == null || _targetLocation == null)
				return;

			// These values are written to static fields of the battle map behaviour before the
			// popup opens.
			QLBattleMapBehaviour.LastLocationType = _targetLocation.Type;
			QLBattleMapBehaviour.ShowLastBattleStage = true;
			var parameters = new QLStageListInfoPopup.Config
			{
				LocationID = _targetLocation.ID,
				StageNumber = _targetStage.StageNumber,
				Difficulty = _targetDifficulty
			};
			PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, parameters, null, null);
		}
	}
}
