/*
 * On each enable, fills the daily tasks page from the daily quests group. Every frame it rewrites
 * the countdown to the daily features reset as localized text.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLDailyTasksPage : QLQuestPageBase
	{
		[SerializeField] private TextMeshProUGUI _resetTimerText;
		[SerializeField] private string _resetTimerTextTag;
		[SerializeField] private QLQuestsGroupDetailsPanel _detailsPanel;
		[SerializeField] private QLDailyQuestsGroupDetails _newDetailsPanel;

		protected override void CustomOnEnable()
		{
			SetContent();
			base.CustomOnEnable();
		}

		void SetContent()
		{
			var dailyQuestsGroup = GameMaster.World.QuestsGroups.GetDailyQuestsGroup();
			if (dailyQuestsGroup == null)
			{
				GLog.Warning($"Daily Quests Group could not be found");
				return;
			}

			// The older details panel wins when both are assigned. Only one of the two is set up.
			if (_detailsPanel != null)
			{
				_detailsPanel.Setup(dailyQuestsGroup);
			}
			else if (_newDetailsPanel != null)
			{
				_newDetailsPanel.Setup(dailyQuestsGroup);
			}
			else
			{
				GLog.Error("Daily tasks page panel not found");
			}
		}

		void Update()
		{
			// This runs every frame, so the countdown text is rebuilt from the seconds left each
			// frame.
			_resetTimerText.text = Lexicon.GetByTextTag(_resetTimerTextTag, StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(TimerType.DailyFeaturesReset), false, false, false, false));
		}
	}
}
