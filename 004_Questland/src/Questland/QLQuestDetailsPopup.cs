/*
 * Shows a quest's details: an NPC with a background and speech text, reward slots and the first
 * requirement. Show(object) casts the parameter to Quest, fills the content and then plays the
 * show animation. Two frames after the NPC character finishes loading, the NPC fades in, followed
 * by its speech cloud. Hide destroys the NPC and resets both fades. When the GameObject is
 * deactivated, the quest is marked as seen.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Questland
{
	public class QLQuestDetailsPopup : GenericPopupBehaviour
	{
		/// <summary>
		/// Each value indexes the parallel _rewards and _rewardInfo arrays, so every slot must sit
		/// at the same position in both arrays.
		/// </summary>
		private enum RewardType : int
		{
			Exp 						= 0,
			Gold 						= 1,
			Premium 					= 2,
			Item 						= 3,
            ItemUpgradeCurrency 		= 4
		}

		#region Editor

		public Image _placeSprite;
		public TextMeshProUGUI _description;
		public GameObject[] _rewards;
		public TextMeshProUGUI[] _rewardInfo;
		[SerializeField]
		private QLButtonLoader _buttonGo;
		/// <summary>
		/// Parent of the item reward icon, which is created once and then reused.
		/// </summary>
		public Transform _lootItemTrans;
		public Transform _rewardItemUpgradeCurrency;
		[SerializeField]
		private TextMeshProUGUI _labelProgress;

        [SerializeField]
		private TextMeshProUGUI _expLabel;
		[SerializeField]
		private TextMeshProUGUI _goldLabel;
		[SerializeField]
		private TextMeshProUGUI _itemLabel;
		[SerializeField]
		private TextMeshProUGUI _gemLabel;
		[SerializeField]
		private TextMeshProUGUI _rewardsLabel;


        [SerializeField]
        private TextMeshProUGUI _popupTitleLabel;

		public QLQuestCriterium[] _requirements;
		[SerializeField]
		private RectTransform _npcParent;
		[SerializeField]
		private CanvasGroup _npcCanvasGroup;
		[SerializeField]
		private CanvasGroup _cloudCanvasGroup;

		#endregion

		/// <summary>
		/// Kept so a repeated fade-in can stop the one already playing.
		/// </summary>
		private TweenBase _npcAnimation;
		private NpcCharacter _spawnedNPC;
		private NPCType _questNPCType;
		/// <summary>
		/// Kept so OnDisable can look up the quest and mark it as seen.
		/// </summary>
		private uint _questID;
		/// <summary>
		/// Holds the full description. SetExpression receives it as is, while SetNPCText shows it
		/// after passing it through NPCs.CutOutExpression.
		/// </summary>
		private string _questDialog;
		private QLItemIcon _iconRewardItem;
        private QLItemIcon _iconRewardItemUpgradeCurrency;

		/// <summary>
		/// Names longer than this are cut to this length and end with "...".
		/// </summary>
		private const int MAX_LETTERS_IN_ITEM_NAME = 15;


		/// <summary>
		/// NPC types missing from this map use Holger's Tavern background.
		/// </summary>
		private Dictionary<NPCType, NPCBackgroundTypes> _npcBackgrounds = new Dictionary<NPCType, NPCBackgroundTypes>
	    {
	        {NPCType.Barnaby, NPCBackgroundTypes.Shop },
	        {NPCType.Tara, NPCBackgroundTypes.City},
	        {NPCType.Holger, NPCBackgroundTypes.Tavern},
	        {NPCType.Blacksmith, NPCBackgroundTypes.Forge}
        };


		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);

			base.Awake();
		}


		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.LocalizationChanged:
					UpdateLocalization();
					break;
			}
			base.OnGameEvent(gameEvent);
		}


		protected override void UpdateLocalization()
		{
			_labelProgress.text = Lexicon.Get(LexiconTags.I_QUEST_PROGRESS);
			_buttonGo.UpdateContent(Lexicon.Get(LexiconTags.B_GO));

            _expLabel.text = Lexicon.Get(LexiconTags.I_EXP);
			_goldLabel.text = Lexicon.Get(LexiconTags.T_GOLD);
			_itemLabel.text = Lexicon.Get(LexiconTags.B_GEAR);
			_gemLabel.text = Lexicon.Get(LexiconTags.T_GEMS);
			_rewardsLabel.text = Lexicon.Get(LexiconTags.T_REWARDS);
			_popupTitleLabel.text = Lexicon.Get(LexiconTags.T_QUESTS);
		}


		public override TweenBase Show(object parameter)
		{
			// A non-Quest parameter arrives as null and hides the popup through HidePopup, but
			// ShowAnimation still runs afterwards.
			Show(parameter as Quest);

			return ShowAnimation();
		}


		public override TweenBase Hide()
		{
			RemoveNPC();

			// Removing the NPC first means the next show starts with both fades at alpha 0.
			return HideAnimation();
		}


		protected override void OnDisable()
		{
			if (!GameMaster.IsInstanceCreated())
			{
				return;
			}

			// enabled stays true when the GameObject is deactivated. Disabling only this component
			// leaves enabled false, which skips both the tween cleanup and marking the quest as
			// seen.
			if (enabled)
			{
				// Stops tweens created by this popup, including the NPC and cloud fades.
				TweensManager.RemoveAllAnimationsByCreator(this);

				var quest = GameMaster.Quests.GetQuest(_questID, false);
				if (quest != null)
				{
					quest.MarkSeen();
				}
			}
			base.OnDisable();
		}


		public void Show(Quest quest)
		{
			// Reset first so a null quest leaves no old speech text behind.
			_questDialog = string.Empty;

			if (quest == null)
			{
				Log.Message(MessageType.Error, "Can't show quest details popup, given quest is null.");
				HidePopup();
				return;
			}

			if (quest.IsNew())
			{
				Audio.PlaySound("quest_read_new");
			}

			_questID = quest.ID;
			_questDialog = quest.Description;
			_questNPCType = quest.NPCKind;

			// Hides every reward slot first, and each Set*Reward call then shows only the slots
			// whose value is positive.
			for (var i = 0; i < _rewardInfo.Length; i++)
			{
				_rewards[i].SetActive(false);
			}

			// The NPC and background are loaded only for quests that have a criterium.
			if (quest.HasCriterium)
			{
				LoadQuestSprites(quest.NPCKind);
			}

			SetExpReward(quest.RewardExperience);
			SetGoldReward(quest.Reward.Basic);
			SetPremiumReward(quest.Reward.Premium);
			SetItemReward(quest.ID, quest.RewardLoot);
			SetItemUpgradeCurrencyReward(quest.RewardItemUpgradeCurrency);

            SetNPCText();

			// Only the first requirement row is shown and filled, using index 0.
			for (var i = 0; i < _requirements.Length; i++)
			{
				if (i == 0)
				{
					_requirements[i].gameObject.SetActive(true);
					_requirements[i].SetRequirement(quest, i);
				}
				else
				{
					_requirements[i].gameObject.SetActive(false);
				}
			}
		}


		private void LoadNPC(GameObject prefab)
		{
			// Any earlier NPC is destroyed first, so at most one spawned NPC exists at a time.
			RemoveNPC();

			if (prefab == null)
			{
				Log.Message(MessageType.Warning, "npc prefab is null");
				return;
			}

			var npc = Instantiate(prefab, _npcParent);

			if (npc == null)
			{
				Log.Message(MessageType.Warning, "cant instantiate npc");
				return;
			}

			npc.transform.localEulerAngles = Vector3.zero;
			npc.transform.localPosition = Vector3.zero;
			npc.transform.localScale = Vector3.one;

			_spawnedNPC = npc.GetComponent<NpcCharacter>();

			if (_spawnedNPC == null)
			{
				Log.Message(MessageType.Warning, "can't get npc character component from loaded npc");
				return;
			}

			// OnNPCLoaded runs when the character has finished loading and starts the fade chain.
			_spawnedNPC.LoadNpc(_questNPCType, OnNPCLoaded);
			_spawnedNPC.SetNPCColor(true);
			_spawnedNPC.SetQuestPosition();
			_spawnedNPC.SetScale(1f, 1f);
			_spawnedNPC.SetExpression(_questDialog);
			_spawnedNPC.SetQuestScale();
		}


		private void OnNPCLoaded()
		{
			// Waits two frames before starting the fade-in.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, AnimateNPC, this));
		}


		private void AnimateNPC()
		{
			// Unity's overloaded this == null is true if the popup was destroyed before the
			// delayed job ran.
			if (this == null || this.Destroyed() || _npcCanvasGroup == null)
			{
				return;
			}

			if (_npcAnimation != null && _npcAnimation.IsPlaying())
			{
				_npcAnimation.Stop();
			}

			// Fades alpha from 0 to 1 over 0.5 seconds regardless of timeScale, then starts the
			// cloud fade.
			_npcAnimation = new TweenCanvasGroupAlpha(_npcCanvasGroup, 0f, 1f)
			{
				Creator = this,
				Time = 0.5f,
				UnscaledTime = true,
				OnFinish = AnimateCloud,
				Easing =
				{
					Method = EasingType.EaseInOut,
					TimeRate = 4f
				}
			};
			_npcAnimation.Play();
		}


		private void AnimateCloud()
		{
			var anim = new TweenCanvasGroupAlpha(_cloudCanvasGroup, 0f, 1f)
			{
				Creator = this,
				Time = 0.5f,
				UnscaledTime = true
			};
			anim.Play();
		}


		private void ResetNPCAnimation()
		{
			// Both groups stay hidden until AnimateNPC fades them in.
			_npcCanvasGroup.alpha = 0f;
			_cloudCanvasGroup.alpha = 0f;
		}


		private void RemoveNPC()
		{
			ResetNPCAnimation();

			if (_spawnedNPC != null)
			{
				Destroy(_spawnedNPC.gameObject);
				_spawnedNPC = null;
			}
		}


		private void SetNPCText()
		{
			_description.text = NPCs.CutOutExpression(_questDialog);
		}


		private void LoadQuestSprites(NPCType type)
	    {
			LoadNPCBackground(type);
	        LoadNPC(ResourceLoader.LoadNPCPrefab());
		}


		private void LoadNPCBackground(NPCType type)
	    {
	        if(!_npcBackgrounds.ContainsKey(type))
	        {
	            ResourceLoader.GetQuestPlace(_npcBackgrounds[NPCType.Holger], _placeSprite);
	        }
	        else
	        {
                ResourceLoader.GetQuestPlace(_npcBackgrounds[type], _placeSprite);
	        }
	    }


		private void SetExpReward(int expirence)
		{
			if (expirence <= 0)
			{
				return;
			}
			// The cast gives the slot index, so 150 experience shows "x150" in slot 0.
			_rewardInfo[(byte)RewardType.Exp].text = "x" + expirence;
			_rewards[(byte)RewardType.Exp].SetActive(true);
		}


		private void SetGoldReward(int basicGold)
		{
			if (basicGold <= 0)
			{
				return;
			}

			var gold = basicGold;

		    string info = string.Empty;

            if (gold > 0)
			{
				info += "x" + gold;
			}

		    _rewardInfo[(byte)RewardType.Gold].text = info;
			_rewards[(byte)RewardType.Gold].SetActive(true);
		}


		private void SetPremiumReward(int premium)
		{
			if (premium <= 0)
			{
				return;
			}
			_rewardInfo[(byte)RewardType.Premium].text = "x" + premium;
			_rewards[(byte)RewardType.Premium].SetActive(true);
		}


		private void SetItemReward(uint questID, GearItem item)
		{
			// A quest id of 0 is treated as having no item reward.
			if (questID == 0 || item == null)
			{
				return;
			}

		    // The icon is created on the first item reward and reused on later shows.
		    CreateItemIcon(_lootItemTrans, ref _iconRewardItem);

			QLItemIcon.Config questItem = new QLItemIcon.Config();
			questItem.Item = item;
			questItem.IconSize = 60;
			questItem.ElementsToRemove = QLItemIcon.RemovableElement.Level;
			_iconRewardItem.Set(questItem);

			_rewardInfo[(int)RewardType.Item].text = GetItemInfo(item).ToUpper();
			// Replaces the localized Gear label with the item's inventory type. UpdateLocalization
			// resets it to Gear when the language changes.
			_itemLabel.text = GetItemType(item).ToUpper();
			_rewards[(byte)RewardType.Item].SetActive(true);
		}


        private void SetItemUpgradeCurrencyReward(int amount)
        {
			if (amount <= 0)
			{
				return;
			}


            if(_iconRewardItemUpgradeCurrency == null)
            {
                _iconRewardItemUpgradeCurrency = ResourceLoader.CreateIcon(_rewardItemUpgradeCurrency);
            }

			QLItemIcon.Config questItem = new QLItemIcon.Config();
			// The icon is built from an item with amount 0, and the reward amount appears in the
			// slot text instead.
			questItem.Item = GearItem.CreateUpgradeCurrencyItemWithAmount(0);
			questItem.IconSize = 60;
			questItem.ElementsToRemove = QLItemIcon.RemovableElement.Level;
			_iconRewardItemUpgradeCurrency.Set(questItem);

            _rewardInfo[(int)RewardType.ItemUpgradeCurrency].text = "x" + amount;
			_rewards[(byte)RewardType.ItemUpgradeCurrency].SetActive(true);
        }

		private string GetItemInfo(GearItem item)
		{
		    // Quality goes on the first line and the name on the second.
		    string itemInfo = Lexicon.GetItemQuality(item.Quality) + "\n";

            // A 20-character name shows its first 15 characters plus "...", while a name of
            // exactly 15 characters is shown whole.
            itemInfo += item.Name.Length > MAX_LETTERS_IN_ITEM_NAME ? item.Name.Remove(MAX_LETTERS_IN_ITEM_NAME) : item.Name;

            if (item.Name.Length > MAX_LETTERS_IN_ITEM_NAME)
            {
                itemInfo += "...";
            }

            return itemInfo;
		}


		/// <summary>
		/// The ref parameter lets the caller's field receive the newly created icon.
		/// </summary>
		private void CreateItemIcon(Transform parent, ref QLItemIcon behaviour)
		{
			if (behaviour != null)
			{
				return;
			}
			behaviour = ResourceLoader.CreateIcon(parent);
		}


		private string GetItemType(GearItem item)
		{
			if (item.GetInventoryType() == InventoryType.Gear)
			{
				return Lexicon.Get(LexiconTags.B_GEAR); 
			}

			if (item.GetInventoryType() == InventoryType.Glyphs)
			{
				return Lexicon.Get(LexiconTags.T_ORB);
			}
			if (item.GetInventoryType() == InventoryType.Items)
			{
				return Lexicon.Get(LexiconTags.T_ITEM); 
			}
			if (item.GetInventoryType() == InventoryType.Schemes)
			{
				return Lexicon.Get(LexiconTags.T_PART); 
			}
			Log.Message(MessageType.Warning, "Can't find translation for item type");
			// An unrecognised inventory type gives an empty label after logging a warning.
			return string.Empty;
		}


		public void ViewQuestIntro()
	    {
	    }


		public void HidePopup()
		{
			// Hides through PopupManager by popup type rather than through CloseSelf.
			PopupManager.Instance.HidePopup(PopupType.QuestDetails);
		}
	}
}
