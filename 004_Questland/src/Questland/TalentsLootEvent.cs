/*
 * Sub-event view for the talent loot event. It shows a gem-priced buy button, the promoted talent
 * icon and the tier track, all from the sub-event's TalentsLoot data. Setup fills all three, and
 * hero stats and inventory change events refresh the button and track unless _isBuyingItems is
 * set. Buying checks inventory space and funds, then switches to the talents opening screen
 * instead of sending a purchase from here. The possible-rewards action fetches a preview from the
 * server and builds per-talent availability for the rewards list popup.
 */
using System.Collections;
using System.Linq;
using DataEntity;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
    public class TalentsLootEvent : QLNewSubEventBehaviour
    {
        [SerializeField] private QLButtonLoader _buttonBuy;
        [SerializeField] private RectTransform _iconParent;
        [SerializeField] private string _buyButtonLexiconTag;
        [SerializeField] private TalentLootChances _lootChanges;
        [SerializeField] private GameObject _promotedTalentContainer;
        [SerializeField] private QLItemRewardDisplayBehaviour _icon;

        private QLItemIcon _itemIconBehaviour;
        private bool _isBuyingItems;
        private bool _isWaitingForRewards;
        private UUITappedInfoBehaviour _tappedInfo;

        protected override void CustomAwake()
        {
            // NewChests is also listened to, but OnGameEvent has no case for it here, so only the
            // base handler sees it.
            ListenToEvents(GameEventType.HeroStatsChanged, GameEventType.HeroInventoryChanged, GameEventType.NewChests);
            base.CustomAwake();
        }

        private void SetupLootChances()
        {
            if (_lootChanges == null)
            {
                return;
            }

            _lootChanges.UpdateData(SubEvent.Data.TalentsLoot);
        }

        private void GetInfoIcon()
        {
            _tappedInfo = this.GetComponentInChildren<UUITappedInfoBehaviour>();
            if (_tappedInfo == null)
            {
                return;
            }

            GLog.Info("Tapped info found, what next?");
        }

        private void SetupPromotedTalent()
        {
            var talentsLootData = SubEvent.Data.TalentsLoot;
            // Missing loot data, a missing icon parent or a promo id of 0 hides the promoted
            // talent UI.
            if (talentsLootData == null
                || _iconParent == null
                || talentsLootData.PromoTemplateId == 0)
            {
                if (_iconParent != null)
                {
                    _iconParent.gameObject.Deactivate();
                }
                _promotedTalentContainer.Deactivate();
                return;
            }

            _icon.SetSubEvent(SubEvent, null);

            _iconParent.gameObject.Activate();
            _promotedTalentContainer.Activate();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                case GameEventType.HeroInventoryChanged:
                    // Skipped while _isBuyingItems is set. SetupButtonsAfterRequest clears that
                    // flag and refreshes everything itself.
                    if (!_isBuyingItems)
                    {
                        SetupBuyButton();
                        SetupLootChances();
                    }
                    break;
            }
            // The base handler runs for every event type, including the ones handled above.
            base.OnGameEvent(gameEvent);
        }

        public override void Setup(SubEvent subEvent)
        {
            base.Setup(subEvent);

            SetupBuyButton();
            SetupPromotedTalent();
            SetupLootChances();
        }

        private void SetupBuyButton()
        {
            if (_buttonBuy == null)
            {
                return;
            }

            // Without loot data the button is disabled, but its active state is left as it is.
            if (SubEvent.Data.TalentsLoot == null)
            {
                _buttonBuy.IsEnabled = false;
                return;
            }

            _buttonBuy.IsEnabled = true;
            _buttonBuy.gameObject.SetActive(true);

            // Only the premium part of the current price is shown, with the gems icon.
            var price = SubEvent.Data.TalentsLoot.GetCurrentPrice().Premium;
            _buttonBuy.UpdateContent(Lexicon.GetByTextTag(_buyButtonLexiconTag), price, QLTextIconType.Gems);
        }

        private void SetupButtonsAfterRequest()
        {
            // The refresh waits two frames and does nothing if the component was destroyed in the
            // meantime. It also clears _isBuyingItems so game events refresh the view again.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, delegate
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _isBuyingItems = false;
                SetupBuyButton();
                SetupPromotedTalent();
                SetupLootChances();
            }, this, Job.ExecuteType.Update));
        }

        public void OnClickBuy()
        {
            // An inactive sub-event or a failed check leaves the current screen unchanged.
            if (!SubEvent.IsActive())
            {
                return;
            }

            if (!CheckBeforeOpening())
            {
                return;
            }
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.TalentsOpening);
        }

        private bool CheckBeforeOpening()
        {
            var talentsLootData = SubEvent.Data.TalentsLoot;
            if (talentsLootData == null)
            {
                return false;
            }

            // Fails when the inventory cannot take another item or the hero cannot afford the
            // current price.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
            {
                return false;
            }

            if (!HeroActivity.HasEnoughMoney(talentsLootData.GetCurrentPrice(), null, null, "event_talentsloot"))
            {
                return false;
            }
            return true;
        }

        public void OnClickShowPossibleRewardsPopup()
        {
            CoroutineRunner.Run(ShowPossibleRewardsPopup());
        }

        public IEnumerator ShowPossibleRewardsPopup()
        {
            // Exits while an earlier preview is awaited and the network is in use. Otherwise the
            // flag is reset and a new preview is requested.
            if (_isWaitingForRewards && GameMaster.Network.IsUsingConnectivity())
            {
                yield break;
            }

            _isWaitingForRewards = false;
            var talentsLootData = SubEvent.Data.TalentsLoot;

            if (talentsLootData == null)
            {
                yield break;
            }

            // Input stays blocked until the preview response callback ends the block.
            InputBlocker.StartBlocking(BlockGroup.Loading);

            GameMaster.Network.SendRequest(new TalentLootPreviewRequest(), delegate (TalentLootPreviewRequest req)
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);

                var availabilityInterEntity = new InterEntity(false, "data", "talents_loot_availbility");

                // Each child entry gives the template id at index 0, an availability flag at index
                // 1 and the stars needed at index 3. A talent also counts as available if the hero
                // already owns one with that template id.
                var availability = availabilityInterEntity.GetMyChildren(e => new QLPossibleRewardsPopupBehaviour.TalentAvailability
                {
                    TemplateId = e.Value<uint>(true, 0),
                    Available = e.Value<int>(true, 1) == 1 || GameMaster.World.Items.GetInventoryItems(InventoryType.Talents).Select(x => x.TemplateID).Contains(e.Value<uint>(true, 0)),
                    StarsNeeded = e.Value<int>(true, 3)
                });

                // Availability is keyed by template id, so duplicate ids in the response would
                // make ToDictionary throw.
                PopupManager.Instance.ShowPopup(PopupType.RewardsListPopup, new QLPossibleRewardsPopupBehaviour.Config
                {
                    TalentAvailabilities = availability.ToDictionary(x => x.TemplateId, x => x)
                });
            });
        }

        /// <summary>
        /// Opens the same tiers popup as TalentLootChances.OnClickTiers.
        /// </summary>
        public void OnClickTiers()
        {
            PopupManager.Instance.ShowPopup(PopupType.TalentsLootTiers);
        }
    }
}
