using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// One sub-challenge in the details of a craft challenge: its name, the icon of its main reward
	/// and whether it is done. A tap opens the sub-challenge's own screen.
	/// </summary>
	public class SubChallengeCraftSlotBehaviour : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private Transform _rewardIconParent;
		[SerializeField] private GameObject _completedMark;
		[SerializeField] private GameObject _inProgressMark;

		private SubChallengeCraft _subChallenge;
		private QLItemIcon _rewardIcon;

		public SubChallengeCraft SubChallenge => _subChallenge;

		public void Setup(SubChallengeCraft subChallenge)
		{
			_subChallenge = subChallenge;
			if (subChallenge == null)
				return;

			if (_name != null)
				_name.text = subChallenge.Name;
			if (_completedMark != null)
				_completedMark.SetActive(subChallenge.IsCompleted());
			if (_inProgressMark != null)
				_inProgressMark.SetActive(subChallenge.IsInProgress());

			var reward = subChallenge.MainReward;
			var item = reward != null ? reward.GetFirstItem : null;
			if (item == null)
				return;
			if (_rewardIcon == null)
				_rewardIcon = ResourceLoader.CreateIcon(_rewardIconParent != null ? _rewardIconParent : transform);
			_rewardIcon.Set(new QLItemIcon.Config
			{
				Item = item,
				ShowLevel = false,
				ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected,
				OnItemSelected = id => OnClick(),
			});
		}

		/// <summary>Opens the screen of this sub-challenge.</summary>
		public void OnClick()
		{
			if (_subChallenge == null)
				return;
			SubChallengeCraftPanelBehaviour.ChallengeCraftToDisplayID = _subChallenge.ParentChallengeID;
			SubChallengeCraftPanelBehaviour.SubChallengeCraftToDisplayID = _subChallenge.ID;
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SubCraftChallengeDetails);
		}
	}
}
