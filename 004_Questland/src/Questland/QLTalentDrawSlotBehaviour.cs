/*
 * Shows one drawn talent in a slot. Setup finds the talent item by template ID and sets its icon,
 * name, slot glow and the new and promoted markers. When the config asks for animation, it starts
 * the bar at the amount owned before the draw. Each frame, Update passes the serialized
 * AmountProgress (0 to 1) to UpdateProgressBar, which interpolates the shown amount up to the
 * current amount and writes the exact final amount once progress reaches 1. A hero inventory
 * change reruns Setup with the stored config.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using UnityEngine;
using TMPro;

namespace Questland
{
	public class QLTalentDrawSlotBehaviour : QLInventoryPetSlotBehaviour
	{
		public class Config
		{
			public uint TalentTemplateID;
			public int PreviousAmount;
			public bool PrepareForAnimation;
			public int WonAmount;
		}

		[SerializeField]
		GameObject[] _glow;

		[SerializeField]
		TextMeshProUGUI _name;

		[SerializeField, Range(0, 1)]
		float AmountProgress;

		[SerializeField]
		GameObject _new;

		[SerializeField]
		GameObject _promoted;

		Config _config;

		int _nextLevelRequiredAmount;
		/// <summary>
		/// -1 lies outside AmountProgress's 0–1 range, so the first UpdateProgressBar after Setup
		/// always counts as a change.
		/// </summary>
		float _lastProgress = -1;

		/// <summary>
		/// Cleared while interpolating and set again once the final amount has been written, so
		/// that write happens a single time.
		/// </summary>
		bool _finalValuesSet = true;

		#region override functions

		protected override void CustomAwake()
		{
			ListenToEvents(GameEventType.HeroInventoryChanged);
			base.CustomAwake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
				{
					Setup(_config);
					break;
				}
			}
			base.OnGameEvent(gameEvent);
		}

		#endregion

		public void Setup(Config config)
		{
			_config = config;
			_lastProgress = -1;
			_nextLevelRequiredAmount = 0;

			if (_config == null)
				return;

			Setup(GameMaster.World.Items.FindItemByTemplateId(_config.TalentTemplateID));
			SetupIcon();

			if (Talent != null)
			{
				// Equip slot 20 maps to glow index 0, slot 21 to index 1, and so on; a slot
				// outside the glow array leaves every glow off.
				var slotNumber = (int) Talent.Slot - 20;
				for (var i = 0; i < _glow.Length; i++)
					_glow[i].ChangeActive(i == slotNumber);
			}

			SetupName();

			if (_config.PrepareForAnimation)
				PrepareForAnimation();

			SetupDecorations();
		}

		void SetupDecorations()
		{
			// Marked new when the hero owned none of this talent before the draw.
			if (_new != null)
				_new.ChangeActive(_config.PreviousAmount == 0);

			if (_promoted != null)
			{
				var subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TalentsLoot);
				// When the talents loot sub-event or its data is missing, the promoted marker
				// keeps its previous state.
				if (subEvent != null && subEvent.Data.TalentsLoot != null)
					_promoted.ChangeActive(subEvent.Data.TalentsLoot.PromoTemplateId == _config.TalentTemplateID);
			}
		}

		void PrepareForAnimation()
		{
			if (Talent == null)
				return;

			SetupProgressBarInternal(_config.PreviousAmount);

			var talentsLevels = Di.Resolve<TalentLevels>();
			// At max level no requirement is read, so _nextLevelRequiredAmount stays 0 and the bar
			// gets no normalized progress.
			if (talentsLevels != null && Talent.TalentLevel < talentsLevels.MaxLevel)
			{
				var req = talentsLevels.GetAllRequirementsForLevel(Talent.TalentLevel, Talent.TalentLevel + 1);
				_nextLevelRequiredAmount = req.Amount;
			}

			UpdateProgressBar();
		}

		void SetupName()
		{
			_name.text = (Talent != null && !string.IsNullOrEmpty(Talent.Name)) ? Talent.Name : string.Empty;
		}

		protected override void SetupIcon()
		{
			var icon = GetIcon();
			if (_config == null || Talent == null)
			{
				icon.gameObject.Deactivate();
				return;
			}

			icon.Set(new QLItemIcon.Config
			{
				Item = Talent,
				IconSize = IconSize,
				OnItemSelected = i => { if (Talent != null) Talent.ShowPopup(); },
				IconType = IconType.Preview,
				ForceAmount = _config.WonAmount
			});
			icon.gameObject.Activate();
		}

		void Update()
		{
			UpdateProgressBar();
		}

		public void UpdateProgressBar()
		{
			// Returns early when progress has not moved or no animation applies. On that path,
			// once progress sits at 1 after interpolating, the exact current amount is written one
			// time.
			if (GMath.AlmostEquals(AmountProgress, _lastProgress) || _config == null || !_config.PrepareForAnimation || Talent == null)
			{
				if (!_finalValuesSet)
				{
					if (_config != null && Talent != null)
					{
						if (GMath.AlmostEquals(AmountProgress, 1f))
						{
							_finalValuesSet = true;
							SetupProgressBarInternal(Talent.Amount);
						}
					}
				}
				return;
			}

			_finalValuesSet = false;
			_lastProgress = AmountProgress;

			// Example: PreviousAmount 3, current amount 7 and progress 0.5 give 5. With 10
			// required for the next level the bar shows 0.5. The int cast truncates fractional
			// amounts.
			var lerpAmount = Mathf.Lerp(_config.PreviousAmount, Talent.Amount, AmountProgress);
			var normalizedProgress = _nextLevelRequiredAmount > 0 ? lerpAmount / _nextLevelRequiredAmount : (float?) null;
			SetupProgressBarInternal((int) lerpAmount, normalizedProgress);
		}
	}
}
