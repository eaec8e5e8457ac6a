/*
 * Shows a hero's four main stats, health, attack, defence and magic, in that fixed order and with
 * localized labels. Each index is filled only if the list is long enough, so shorter lists in the
 * scene simply show fewer stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLHeroProfileStatsPanel : ExtendedMonoBehaviour
    {
        [SerializeField]
        private List<TextMeshProUGUI> _stats;
        [SerializeField]
        private List<GameObject> _icons;
        [SerializeField]
        private List<TextMeshProUGUI> _statNames;
        [SerializeField]
        private GameObject _statsContainer;

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.LocalizationChanged);
            base.Awake();
        }

        /// <summary>
        /// Label indexes must match the value indexes in SetContent: 0 health, 1 attack, 2 defense,
        /// 3 magic.
        /// </summary>
        protected override void UpdateLocalization()
        {
            if (_statNames.Count > 0)
            {
                _statNames[0].text = Lexicon.Get(LexiconTags.T_HEALTH).ToUpper();
            }

            if (_statNames.Count > 1)
            {
                _statNames[1].text = Lexicon.Get(LexiconTags.T_ATTACK).ToUpper();
            }

            if (_statNames.Count > 2)
            {
                _statNames[2].text = Lexicon.Get(LexiconTags.T_DEFENSE).ToUpper();
            }

            if (_statNames.Count > 3)
            {
                _statNames[3].text = Lexicon.Get(LexiconTags.T_MAGIC).ToUpper();
            }
        }

        /// <summary>
        /// Reads the cached profile; with no profile every value is left empty. Stats are rounded
        /// with GMath.Round before formatting.
        /// </summary>
        public void SetContent(long heroID)
        {
            var profile = GameMaster.World.HeroProfiles.GetProfile(heroID);

            if (_stats.Count > 0)
            {
                _stats[0].text = profile != null ? StringFormatter.StatNumber(GMath.Round(profile.Data.HealthStat), false) : string.Empty;
            }

            if (_stats.Count > 1)
            {
                _stats[1].text = profile != null ? StringFormatter.StatNumber(GMath.Round(profile.Data.AttackStat), false) : string.Empty;
            }

            if (_stats.Count > 2)
            {
                _stats[2].text = profile != null ? StringFormatter.StatNumber(GMath.Round(profile.Data.DefenceStat), false) : string.Empty;
            }

            if (_stats.Count > 3)
            {
                _stats[3].text = profile != null ? StringFormatter.StatNumber(GMath.Round(profile.Data.MagicStat), false) : string.Empty;
            }

            SetIcons();
        }

        /// <summary>
        /// Turns on every icon, whether or not a profile was found.
        /// </summary>
        private void SetIcons()
        {
            for (int i = 0; i < _icons.Count; i++)
            {
                _icons[i].ChangeActive(true);
            }
        }

    }
}
