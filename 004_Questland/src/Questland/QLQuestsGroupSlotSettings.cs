/*
 * Shared style asset for quests group slots: colors, sprites, templates and layout numbers for
 * timers, points, progress bars, rewards and headers in normal, ending and ended states. It is
 * created from the Unity asset menu, and the championships slot reads its frame and header sprites
 * through _settings.
 */
using UnityEngine;

namespace Questland
{
	[CreateAssetMenu(menuName = "Scriptable Object/QLQuestsGroupSlotSettings")]
	public class QLQuestsGroupSlotSettings : ScriptableObject
	{
		public Color _timerNormalColor;
		public Color _timerEndsColor;
		public Color _timerEndedColor;
		public Color _timerEndedDetailsColor;
		public QLQuestsGroupRewardBehaviour _rewardTemplate;
		public Color _eventEndedBackgroundColor;
		public Color _normalProgressColor;
		public Color _eventEndedProgressColor;
		public int _rewardsPadding;
		public int _rewardsOffsetLeft;
		public QLQuestsGroupDetailsSlot _detailSlotPrefab;
		public string _currentPointsTextTag;
		public Sprite _pointsBgSpriteDefault;
		public Sprite _pointsBgSpriteEnded;
		public Sprite _timerBgSpriteDefault;
		public Sprite _timerBgSpriteEnding;
		public Sprite _timerBgSpriteEnded;
		public Color _pointNormalColor;
		public Color _pointsEndedColor;
		public Color _totalPointsColor;
		public Color _totalPointsEndedColor;
		public Sprite _progressBarForeground;
		public Sprite _progressBarEndedForeground;
		public Sprite _selectedRewardsMarker;
		/// <summary>
		/// Bottom frame sprites, picked by the group's IsActive.
		/// </summary>
		public Sprite _slotBottomActive;
		public Sprite _slotBottomInactive;
		/// <summary>
		/// Header sprites: ending takes priority over active, and ended is used when the group is
		/// neither.
		/// </summary>
		public Sprite _headerTopActive;
		public Sprite _headerTopEnding;
		public Sprite _headerTopEnded;
		public Sprite _detailsIconSprite;
		public Sprite _detailsEndedIconSprite;
	}
}
