/*
 * Fills one side of the hero comparison popup for a profile: name, level, power, league, avatar,
 * four stat bars and the equipped item slots. The other profile and the shared scale are passed
 * through to the stat bars. A null profile clears the texts and hides the avatar. Item slots are
 * switched to profile mode, and clicking one opens an item comparison against the other hero's
 * item in the same slot.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Questland
{
public class QLHeroComparisonSingleCharacterBehaviour : MonoBehaviour 
{
	/// <summary>
	/// Decides which side of the item comparison popup the clicked item appears on.
	/// </summary>
	[SerializeField] private bool 						 _isLeftSlot = false;

	[Header("User presentation")]
	[SerializeField] private TextMeshProUGUI			 _heroNameLabel;
	[SerializeField] private TextMeshProUGUI			 _heroLevelLabel;
	[SerializeField] private TextMeshProUGUI			 _heroPowerLabel;
	[SerializeField] private TextMeshProUGUI			 _leagueName;
	[SerializeField] private TextMeshProUGUI			 _leagueRank;
	[SerializeField] private RawImage					 _avatarTexture;
	
	[Header("Stats")]
	[SerializeField] private List<QLHeroSingleStatBarBehaviour> _statBars;

	[Header("Items")]
	[SerializeField] private List<QLEquippedItemBehaviour> _itemSlots;

	private HeroProfile									 _profile;
	private HeroProfile									 _compareProfile;

	private int											 _scaleValue;

	public void Setup(HeroProfile profile, HeroProfile compareProfile, int scaleValue)
	{
		_profile = profile;
		_compareProfile = compareProfile;
		_scaleValue = scaleValue;

		SetupHeroLeagueInformation();
		SetupHeroInformations();
		SetupHeroAvatar();
		SetupStatBars();
		SetupItemSlots();
	}

	private void SetupItemSlots()
	{
		for (int i = 0; i < _itemSlots.Count; i++) 
		{
			if(_itemSlots[i] == null) continue;

			var slot = _itemSlots[i];
			slot.SetProfile(_profile);
			// The override replaces the slot's default EquippedItemSelected event, so a click here
			// opens the comparison instead.
			slot.OnItemSelectedOverride = OnComparePopupSelected;
		}
	}

	private void OnComparePopupSelected(GearItem item)
	{
		if(item == null) return;
		// Prevents opening a second comparison popup while one is visible.
		if(PopupManager.Instance.IsPopupVisible(PopupType.CompareItems)) return;

		var slot = item.Slot;
		GearItem comparedItem = null;
		// comparedItem stays null when there is no comparison profile or that hero has nothing in
		// the slot.
		if(_compareProfile != null) comparedItem = _compareProfile.GetEquippedItemAtSlot(slot);
		// For the left panel, the clicked item goes to OptionalLeftItem and the other hero's item
		// to RightItem. The right panel swaps them, so each hero's item keeps its screen side.
		if(_isLeftSlot)
		{
			PopupManager.Instance.ShowPopup(PopupType.CompareItems, new QLItemComparePopupBehaviour.Config()
			{
				RightItem = comparedItem,
				OptionalLeftItem = item
			});
		}
		else
		{
			PopupManager.Instance.ShowPopup(PopupType.CompareItems, new QLItemComparePopupBehaviour.Config()
			{
				RightItem = item,
				OptionalLeftItem = comparedItem
			});
		}
	}

	private void SetupStatBars()
	{
		// Requires at least four bars, bound by index to Health, Attack, Defence and Magic in that
		// order.
		_statBars[0].Setup(_profile, _compareProfile, _scaleValue, GearItem.StatType.Health);
		_statBars[1].Setup(_profile, _compareProfile, _scaleValue, GearItem.StatType.Attack);
		_statBars[2].Setup(_profile, _compareProfile, _scaleValue, GearItem.StatType.Defence);
		_statBars[3].Setup(_profile, _compareProfile, _scaleValue, GearItem.StatType.Magic);
	}

	#region User presentation
	private void SetupHeroAvatar()
	{
		if(_profile == null)
		{
			_avatarTexture.gameObject.Deactivate();
			return;
		}

		// Cleared before the request so a previous hero's avatar is not shown while the new one
		// loads.
		_avatarTexture.texture = null;
		HeroAvatarGetter.GetAvatar(_profile.ID, (texture) =>
			{
				// The callback can arrive after the panel or image is destroyed.
				if(this == null || this.Destroyed() || _avatarTexture.Destroyed() || _avatarTexture == null) return;
				// A null texture leaves the image cleared.
				if(texture == null) return;

				_avatarTexture.texture = texture;
				_avatarTexture.gameObject.SetActive(true);
			}, this);
	}

	private void SetupHeroInformations()
	{
		if(_profile == null)
		{
			_heroNameLabel.text = string.Empty;
			_heroLevelLabel.text = string.Empty;
			_heroPowerLabel.text = string.Empty;
			return;
		}

		_heroNameLabel.text = _profile.Name;
		_heroLevelLabel.text = Lexicon.GetByTextTag("T_LEVEL_SHORTCUT") + " " + _profile.Level;
		_heroPowerLabel.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", StringFormatter.StatNumber(_profile.HeroPower, false));
	}

	private void SetupHeroLeagueInformation()
	{
		if(_profile == null)
		{
			_leagueName.text = string.Empty;
			_leagueRank.text = string.Empty;
			return;
		}

		var league = GameMaster.World.Leagues.GetHeroLeague(_profile.ID);
		var position = GameMaster.World.Leagues.GetPositionForHero(_profile.ID);

		// Without a league, both labels are cleared even if a position exists.
		if(league == null)
		{
			_leagueName.text = string.Empty;
			_leagueRank.text = string.Empty;
			return;
		}

		_leagueName.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_LEAGUE") + ": " + PvpLeagues.GetLeagueName(league.Number).ToUpper();
		// A missing position shows rank 0.
		_leagueRank.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_RANK, position != null ? position.Position : 0);
	}
	#endregion
}
}
