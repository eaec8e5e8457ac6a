using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Unranked versin of the slot. That contains info about amount of wins and items. Also user cannot see the data of the player
    /// So options that allow him to see data are disabled
    /// </summary>
    public class QLLeagueUnrankedSlotBehaviour : QLLeagueRankingSlotBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Parents of the icons in this slot
        /// </summary>
        [SerializeField]
        private List<RectTransform> _itemIconParents;
        #endregion

        #region Fields
        
        private readonly List<QLItemIcon> _itemsIcons = new List<QLItemIcon>();
        #endregion

        #region Setup Methods

        /// <inheritdoc />
        public override void Setup(RankingPosition rankingPosition)
        {
            // Base setup runs first so RankingPosition is set before the item icons read it.
            base.Setup(rankingPosition);
            
            SetupHeroItems();
        }

        /// <inheritdoc />
        protected override void SetupLevelLabel()
        {
            if (RankingPosition == null)
            {
                _levelLabel.text = string.Empty;
                
                return;
            }
            
            _levelLabel.text = $"{Lexicon.Get(LexiconTags.B_LEVEL).ToUpper()} {RankingPosition.HeroLevel}";
        }
        
        /// <summary>
        /// Setups icons with hero items
        /// </summary>
        private void SetupHeroItems()
        {
            var itemsCount = RankingPosition == null ? 0 : RankingPosition.HeroItems.Count;
            
            // One icon per parent. Items beyond the parent count are not shown, and parents beyond
            // the item count are hidden.
            for (var i = 0; i < _itemIconParents.Count; i++)
            {
                if (i >= itemsCount)
                {
                    _itemIconParents[i].gameObject.Deactivate();
                    
                    continue;
                }

                _itemIconParents[i].gameObject.Activate();

                // Icons are created lazily and reused on later setups. Because the loop goes up
                // from 0, all lower indices exist before index i is created, which keeps the list
                // aligned with the parents.
                var icon = GetIcon(i);
                
                icon.Set(new QLItemIcon.Config
                {
                    Item = RankingPosition.HeroItems[i],
                    IconSize = (int) _itemIconParents[i].sizeDelta.x,
                    IconType = IconType.IconMini,
                });
            }
        }

        /// <summary>
        /// Returns Icon from the list or instantiates new one is there is no one spawned on index
        /// </summary>
        private QLItemIcon GetIcon(int i)
        {
            if (_itemsIcons.Count > i)
            {
                return _itemsIcons[i];
            }

            var icon = ResourceLoader.CreateIcon(_itemIconParents[i]);

            _itemsIcons.Add(icon);

            return icon;
        }
        
        /// <inheritdoc />
        protected override void SetupRankPosition()
        {
            if (RankingPosition == null)
            {
                _rankValueLabel.text = string.Empty;
                
                return;
            }
            
            _rankValueLabel.text = $"#{RankingPosition.Position}";
        }
        
        /// <inheritdoc />
        protected override bool IsButtonFightActive()
        {
            // The fight button is always enabled in this slot.
            return true;
        }
        
        /// <inheritdoc />
        protected override void SetupLeagueSlot()
        {
            // do nothing, because this thing doesnt exists at all
        }
        
        /// <inheritdoc />
        public override void SetupLoading()
        {
            // do nothing, because there is no need to load anything
        }
        
        /// <inheritdoc />
        protected override void SetupRankIcon()
        {
            // do nothing, because there is no need to rank anything
        }
        
        /// <inheritdoc />
        protected override void SetupTextColor()
        {
            // do nothing, because there is no multiple text fields to setup
        }
        
        /// <inheritdoc />
        protected override void SetupSlotBackground()
        {
            // do nothing, because there is no need to select anything
        }
        
        /// <inheritdoc />
        protected override void DisableDownloadingDataObject()
        {
            // do nothing, because no download action is available in the unranked version
        }
        
        /// <inheritdoc />
        protected override void SetupWinsLabel()
        {
            // do nothing, because there is no wins function in the unranked league
        }
        #endregion

        #region On Click Action

        /// <summary>
        /// Called when the fight button is pressed
        /// </summary>
        public new void OnClickFightButton()
        {
            // A slot that was never set up does nothing when pressed.
            if (RankingPosition == null)
            {
                return;
            }
            
            /* posToAttack is counted from 1 in the slot, but its required from 0 in the backend, so substract 1 from the value
            */
            StartFight(RankingPosition.HeroId, RankingPosition.Position - 1);
        }

        /// <inheritdoc />
        protected override void StartFight(int heroId, int positionToAttack)
        {
            // The player's own hero cannot be attacked; the press is ignored.
            if (heroId == GameMaster.Hero.ID) return;
            
            if (GameMaster.World.PvpMaintenance.IsLocked)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_ARENA_MAINTENANCE_IS_PLANNED_ALERT_BATTLE_BEGIN);
                return;
            }
            
            // The fight count is decremented locally before the request. This code never restores
            // it.
            if (GameMaster.Hero.Stats.PvpPossibleLeagueBattles > 0)
            {
                GameMaster.Hero.Data.PvpPossibleLeagueBattles--;

                // The request is sent from the empty screen. After the response, the league battle
                // screen opens if battle info exists, otherwise the gameplay screen.
                GameMaster.Switcher.ShowEmptyScreen(() => {
                    GameMaster.Network.SendRequest(new PvpUnrankedFightStartRequest(heroId), (request) =>
                    {
                        GameMaster.Switcher.ShowScreen(GameMaster.World.CurrentBattleInfo != null
                            ? SceneSwitcher.GameplayScreen.ArenaBattle
                            : SceneSwitcher.GameplayScreen.World);
                    });
                });
            } else
            {
                int itemAmount = 0;
                // A template id of 0 leaves the amount at 0, which leads to the not-enough-fights
                // alert.
                uint itemTemplateId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.LeagueFight);
                
                if(itemTemplateId > 0)
                    itemAmount = GameMaster.World.Items.ItemAmount(itemTemplateId);
                
                if(itemAmount > 0)
                {
                    NotEnoughArenaFightsLeftPopupBehaviour.Config config = new NotEnoughArenaFightsLeftPopupBehaviour.Config()
                    {
                        HeroID = (uint) heroId,
                        PositionToAttack = positionToAttack,
                        IsUnranked = true,
                    };

                    // The button stays disabled while the refill popup is open. The close callback
                    // re-enables it only if the slot and button still exist.
                    _buttonFight.IsEnabled = false;
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughFightPoints, config, () =>
                    {
                        if (this == null || this.Destroyed() || _buttonFight == null || _buttonFight.Destroyed())
                        {
                            return;
                        }

                        _buttonFight.IsEnabled = true;
                    });
                } else
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_NOT_ENOUGH_LEAGUE_FIGHTS_LEFT);
                }
            }
        }
        #endregion
    }
}
