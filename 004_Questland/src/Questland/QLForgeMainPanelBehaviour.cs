/*
 * Forge hub panel whose public methods switch the gameplay screen to extract, craft, smelt, divide
 * or reforge; GoToCraft also raises a tutorial event before switching. On its first enable it
 * attaches badges under the extract and craft buttons, each driven by forge events and its own
 * exclamation check, and _badgesCreated stops later enables from adding duplicates.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLForgeMainPanelBehaviour : GenericPanel
	{
		[SerializeField] private QLLocationPanelButton _extractButton;
		[SerializeField] private QLLocationPanelButton _craftButton;
		[SerializeField] private QLLocationPanelButton _smeltButton;
		[SerializeField] private QLLocationPanelButton _divideButton;
		[SerializeField] private QLLocationPanelButton _reforgeButton;

		private bool _badgesCreated;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			CreateBadges();
		}

		/// <summary>
		/// Runs once per panel instance; smelt, divide and reforge buttons get no badge here.
		/// </summary>
		private void CreateBadges()
		{
			if (_badgesCreated)
				return;

			_badgesCreated = true;

			QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent = _extractButton.BadgeDoneParent,
				Events = BadgeActions.ForgeEvents(),
				ExclemationDelegate = BadgeActions.ForgeExtractExclamation
			});

			QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent = _craftButton.BadgeDoneParent,
				Events = BadgeActions.ForgeEvents(),
				ExclemationDelegate = BadgeActions.ForgeCraftExclamation
			});
		}


		public void GoToSmelt()
		{
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeSmelt);
		}

		public void GoToDivide()
		{
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeDivide);
		}

		public void GoToCraft()
		{
			// The tutorial event is raised before the screen switch.
			GameMaster.Events.Rise(GameEventType.TutorialChallengeCraftCustomEvent);
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
		}

		public void GoToExtract()
		{
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Extract);
		}

		public void GoToReforge()
		{
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Reforge);
		}
	}
}
