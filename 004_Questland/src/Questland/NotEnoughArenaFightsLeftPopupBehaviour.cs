/*
 * Runs the popup shown when the player has no arena fights left, letting them spend one arena
 * ticket item to start the fight anyway. Show stores the Config passed in and sets the fight
 * button from the ticket template and how many tickets the player holds. A fight click checks the
 * Config and the VIP use limit, then locks both buttons and input. It removes one ticket locally
 * and sends a use request. Only when that request answers does it unblock input, lower the
 * possible battle count, hide the popup and start a ranked or unranked fight.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class NotEnoughArenaFightsLeftPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private QLButtonLoader _fightButton = null;
        [SerializeField] private QLButtonLoader _cancelButton = null;

        /// <summary>
        /// Stays null when Show gets anything other than a Config, and then both the setup and the
        /// fight click do nothing.
        /// </summary>
        private Config _config;


        public override TweenBase Show(object parameter)
        {
            _config = parameter as Config;
            // The fight click disables the cancel button, so it is turned back on here in case the
            // same popup instance is shown again.
            _cancelButton.IsEnabled = true;
            Setup();

            return base.Show(parameter);
        }


        private void Setup()
        {
            SetupFightButton();
        }

        private void SetupFightButton()
        {
            if (_config == null)
                return;

            var tpl = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.LeagueFight);
            // A template id of zero or less means no ticket template was found, so the fight
            // button is hidden rather than left clickable.
            if (tpl <= 0)
            {
                GLog.Warning("Showed not enough arena tickets popup and couldn't find arena ticket item template id");
                _fightButton.gameObject.Deactivate();
                return;
            }
            _fightButton.SetContentType(QLButtonContentType.TitleIconPrice);
            // The button always advertises a cost of one arena ticket.
            _fightButton.UpdateContent(Lexicon.GetByTextTag("B_FIGHT"), 1, QLTextIconType.ArenaTicket);

            var itemAmount = GameMaster.World.Items.ItemAmount(tpl);
            // With no tickets the button stays visible but disabled.
            if (itemAmount <= 0)
            {
                _fightButton.IsEnabled = false;
                return;
            }

             _fightButton.IsEnabled = true;
        }

        public void OnClickFightButton()
        {
            if (_config == null)
                return;

            // The hero cannot fight itself, and a negative position means no target was given.
            if (_config.HeroID == GameMaster.World.Hero.ID) return;
            if (_config.PositionToAttack < 0) return;

            var itemTemplate = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.LeagueFight);
            if (itemTemplate <= 0) return;

            var item = GameMaster.World.Items.FindItemByTemplateId(itemTemplate);
            if (item == null) return;

            var perks = GameMaster.Hero.Activity.VipStatus();
            // A missing VIP status counts as having no uses left, so the alert is shown and no
            // ticket is spent.
            if (perks == null ||
                GameMaster.Hero.Stats.PvpLeagueRenewUsed >= perks.GetCurrentValueAsInt("league_points_stew_uses"))
            {
                AlertManager.Instance.ShowAlert("I_ALERT_ARENA_TICKET_LIMIT");
                return;
            }

            // Both buttons and input stay locked until the item request answers, so a second click
            // cannot spend another ticket while the first is pending.
            _fightButton.IsEnabled = false;
            _cancelButton.IsEnabled = false;

            InputBlocker.StartBlocking(BlockGroup.Loading);
            // The Config values are copied to locals so the callback uses the target chosen at
            // click time, even if Show replaces _config in the meantime.
            var heroId = _config.HeroID;
            var tmpPositionToAttack = _config.PositionToAttack;
            var isUnranked = _config.IsUnranked;
            UseItem(item, () =>
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                // The local battle count is only lowered once the server has answered the ticket
                // use.
                GameMaster.Hero.Data.PvpPossibleLeagueBattles--;

                PopupManager.Instance.HidePopup(PopupType);
                if (isUnranked)
                {
                    // The uint hero id is cast to int for the unranked request.
                    BeginUnankedFight((int)heroId);
                }
                else
                {
                    BeginRankedFight(tmpPositionToAttack);
                }
            });
        }

        /// <summary>
        /// Switches to an empty screen first, then asks the server to start the fight. The answer
        /// opens the arena battle only if CurrentBattleInfo is set afterwards, and otherwise
        /// returns to the world screen.
        /// </summary>
        private void BeginRankedFight(int tmpPositionToAttack)
        {
            GameMaster.Switcher.ShowEmptyScreen(() =>
            {
                GameMaster.Network.SendRequest(new PvpLeagueFightStartRequest(tmpPositionToAttack),
                    request => { GameMaster.Switcher.ShowScreen(GameMaster.World.CurrentBattleInfo != null ? SceneSwitcher.GameplayScreen.ArenaBattle : SceneSwitcher.GameplayScreen.World); });
            });
            
        }

        private void BeginUnankedFight(int heroId)
        {
            GameMaster.Switcher.ShowEmptyScreen(() =>
            {
                GameMaster.Network.SendRequest(new PvpUnrankedFightStartRequest(heroId),
                    request => { GameMaster.Switcher.ShowScreen(GameMaster.World.CurrentBattleInfo != null ? SceneSwitcher.GameplayScreen.ArenaBattle : SceneSwitcher.GameplayScreen.World); });
            });

        }
        /// <summary>
        /// Removes one of the item locally and raises the inventory event before the server request
        /// is sent, so the UI updates at once. onFinish runs inside the request callback.
        /// </summary>
        private void UseItem(GearItem item, Action onFinish)
        {
            if (item == null)
            {
                Log.Message(MessageType.Error, $"Invalid item ID in InventorySlotWide UseItem()");
                return;
            }

            GameMaster.World.Items.ChangeItemAmount(item, -1);
            GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
            GameMaster.Network.SendRequest(new ItemUseUseableRequest(item.ID, 0, false), (request) =>
            {
                onFinish();
            });
        }


        public void OnClickCancelButton()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }

        public class Config
        {
            public uint HeroID;
            public bool IsUnranked;
            public int PositionToAttack;
        }

        
    }
}
