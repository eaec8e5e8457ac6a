/*
 * Shows the player's battle event ranking on a button: how much of the score item they hold, that
 * item's sprite, and the current tier's name with its cup. On enable it looks up the setup for the
 * serialized ranking type and draws at once from cached data. If no ranking exists yet, or the
 * ranking says it needs refreshing, it asks the tier rankings service to refresh and redraws in
 * the callback. The ranking and setup are cached and cleared on disable, so each enable reads
 * fresh values. Inventory and stats events redraw only the trophy amount.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class BattleEventRankingButton : ExtendedMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _ranking;
        [SerializeField] private RectTransform _trophiesIconParent;
        [SerializeField] private TextMeshProUGUI _trophiesAmount;
        [SerializeField] private Image _icon;
        [Header("Current Tier")] [SerializeField] private string _rankingType;
        [SerializeField] private TextMeshProUGUI _currentTier;
        [SerializeField] private Image _cupIcon;
        [SerializeField] private TiersSettings _settings;
        private TierRankings _tierRankings;
        /// <summary>
        /// Resolved from the DI container on first access and then kept for the component's
        /// lifetime.
        /// </summary>
        private TierRankings TierRankings => _tierRankings ?? (_tierRankings = Di.Resolve<TierRankings>());
        private TierRanking _tierRanking;
        /// <summary>
        /// The lookup by ranking type is cached once it finds a ranking. While the result is null,
        /// every access queries again.
        /// </summary>
        private TierRanking TierRanking => _tierRanking ?? (_tierRanking = TierRankings.GetByRankingType(_rankingType, false));
        private TiersSettings.TierRankingsSetup _rankingSetup;

        protected override void OnEnable()
        {
            // The setup can be null. In that case the icon and trophy amount stay hidden or empty,
            // and only the tier part is drawn.
            _rankingSetup = _settings.GetTierRankingSetup(_rankingType);
            if (_rankingSetup == null)
            {
                GLog.Warning("Tier ranking setup is null", $"Tier ranking setupis null for type: {_rankingType}");
            }
            // Draws once with whatever is cached, so the button is not blank while a refresh is
            // pending.
            SetupInternal();
            if (TierRanking == null || TierRanking.IsNeededToBeRefreshed)
            {
                // SetupInternal is the completion callback. It can run after this component has
                // been destroyed, which is why SetupInternal checks for that first.
                TierRankings.Refresh("battle_event", SetupInternal);
            }
            base.OnEnable();
        }

        private void SetupInternal()
        {
            // The `this == null` check uses Unity's overloaded equality, which is true for a
            // destroyed component still referenced by the callback.
            if (this == null || this.Destroyed())
            {
                return;
            }
            SetupTrophiesAmount();
            SetupIcon();
            SetupCurrentTierNameAndCup();
        }

        protected override void OnDisable()
        {
            // Clearing both fields makes the next OnEnable look up the ranking and setup again
            // instead of reusing stale ones.
            _tierRanking = null;
            _rankingSetup = null;
            base.OnDisable();
        }

        private void SetupCurrentTierNameAndCup()
        {
            // With no ranking or no settings, the text is cleared. When a ranking exists but has
            // no tier for the player, or no setup for that tier, the text falls back to "N/A"
            // instead.
            if (TierRanking == null || _settings == null)
            {
                _cupIcon.gameObject.Deactivate();
                _ranking.text = string.Empty;
                return;
            }

            var singleTier = TierRanking.GetMyTier();
            if (singleTier == null)
            {
                _cupIcon.gameObject.Deactivate();
                _ranking.text = Lexicon.GetByTextTag("I_CURRENT_TIER_RANKING_INFO", "N/A");
                return;
            }

            // The cup sprite and tier name tag come from the settings entry whose index matches
            // the player's tier index.
            var tierSetup = _settings.GetSetupForIndex(singleTier.GetIndex());
            if (tierSetup == null)
            {
                _cupIcon.gameObject.Deactivate();
                _ranking.text = Lexicon.GetByTextTag("I_CURRENT_TIER_RANKING_INFO", "N/A");
                return;
            }

            _cupIcon.gameObject.Activate();
            _cupIcon.sprite = tierSetup.CupSprite;

            // The tier name is localized first and then inserted into the localized info text.
            _ranking.text = Lexicon.GetByTextTag("I_CURRENT_TIER_RANKING_INFO", Lexicon.GetByTextTag(tierSetup.TierNameTag));
        }

        private void SetupIcon()
        {
            if (TierRanking == null || _rankingSetup == null)
            {
                _icon.gameObject.Deactivate();
                return;
            }
            
            _icon.gameObject.Activate();
            _icon.sprite = _rankingSetup.ScoreSprite;
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.HeroStatsChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroInventoryChanged:
                case GameEventType.HeroStatsChanged:
                    SetupTrophiesAmount();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void SetupTrophiesAmount()
        {
            if(_rankingSetup == null)
            {
                _trophiesAmount.text = string.Empty;
                return;
            }

            // Shows the inventory amount of the setup's score item template, formatted as a stat
            // number.
            _trophiesAmount.text = StringFormatter.StatNumber(GameMaster.World.Items.ItemAmount(_rankingSetup.ScoreItemTemplateId));
        }
    }
}
