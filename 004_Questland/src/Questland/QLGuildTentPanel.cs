/*
 * Shows the guild tent screen: fame progress toward the next level, the upgrade button, and tent
 * decorations that depend on level, framing the hero's portrait. Refresh computes progress from
 * the fame_level perks and, when the panel is enabled, loads the decoration prefab for the clamped
 * level; stat changes refresh only the numbers. Upgrade covers the screen with a fade and sends
 * the request. WaitForResponse then waits for both the fade and the response before refreshing and
 * fading back. _isWaitingForResponse is shared by the network callback, the coroutine and
 * CanUpgrade.
 */
using System;
using System.Collections;
using System.Globalization;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLGuildTentPanel : GenericPanel
    {
        private const string PROGRES_FORMAT = "{0} {1}/{2}";

        [SerializeField]
        private Transform _content;
        [SerializeField]
        private RawImage _heroTexture;
        [SerializeField]
        private Image _fade;

        [SerializeField]
        private QLProgressBar _progressBar;
        [SerializeField]
        private TMPro.TextMeshProUGUI _fameProgress;

        [SerializeField]
        private TMPro.TextMeshProUGUI _levelLeft;
        [SerializeField]
        private TMPro.TextMeshProUGUI _levelRight;

        [SerializeField]
        private QLButtonLoader _upgradeButton;
        [SerializeField]
        private TMPro.TextMeshProUGUI _currentTentLevel;
        /// <summary>
        /// Highest level that has its own decoration prefab; higher fame levels reuse this one.
        /// </summary>
        [SerializeField]
        private int MAX_LEVEL = 15;

        [SerializeField]
        private string _showPerksQmark;

        private TweenBase _fadeAnimation;
        private PerksList _perksList;
        private bool _canUpgrade;
        private bool _isWaitingForResponse;
        /// <summary>
        /// -1 matches no real level, so the first SpawnDecorations call loads the prefab.
        /// </summary>
        private int _spawnedDecorationsLevel = -1;

        protected override void Awake()
        {
            base.Awake();
            ListenToEvents(GameEventType.HeroStatsChanged);

            _perksList = Di.Resolve<PerksList>();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                    // Stat changes update the numbers and the button but keep the loaded
                    // decorations.
                    Refresh(withDecoration: false);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Refresh(withDecoration: true);
        }

        private void Refresh(bool withDecoration = true)
        {
            Perks fameLevelPerks = _perksList.GetPerksOfType("fame_level");

            int fameLevel = GameMaster.Hero.Stats.FameLevel;
            int nextFameLevel = fameLevel + 1;
            int currentExp = fameLevelPerks.GetCurrentExperience();
            int nextTotal = fameLevelPerks.GetTotalExpToLevel(nextFameLevel);
            // Progress is measured within the current level. If reaching the current level takes
            // 1000 total exp, reaching the next takes 1500, and 1200 has been earned, the bar
            // reads 200/500 = 0.4.
            int prevTotal = fameLevelPerks.GetTotalExpToLevel(nextFameLevel - 1);
            int currCountStep = currentExp - prevTotal;
            int countStep = nextTotal - prevTotal;

            _levelLeft.text = fameLevel.ToString();
            _levelRight.text = nextFameLevel.ToString();

            _progressBar.Value = (float)currCountStep / countStep;
            _fameProgress.text = string.Format(
                PROGRES_FORMAT, 
                QLTextIconGetter.GetPerkIcon("fame_level"), 
                FormatNumber(currCountStep), 
                FormatNumber(countStep));

            _currentTentLevel.text = fameLevel.ToString();

            // Upgrade is allowed once earned exp reaches the next level's total, for example 1500
            // of 1500.
            _canUpgrade = currentExp >= nextTotal;
            _upgradeButton.IsEnabled = _canUpgrade;

            if (withDecoration)
            {
                SpawnDecorations(fameLevel);
            }
        }

        private string FormatNumber(int input)
        {
            // Groups thousands using the current culture, then replaces its group separator with a
            // space, so 1234567 becomes 1 234 567.
            return string.Format("{0:n0}", input).Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, " ");
        }

        public void Upgrade()
        {
            if (!CanUpgrade())
            {
                return;
            }

            // The button is disabled and the wait flag set before the request goes out. The
            // response callback clears the flag whatever the result, which lets the coroutine
            // continue.
            _upgradeButton.IsEnabled = false;
            _isWaitingForResponse = true;
            StartCoroutine(WaitForResponse());
            GameMaster.Network.SendRequest(
                new GuildFameLevelUpgradeRequest(),
                x => { _isWaitingForResponse = false; });
        }

        public void ShowPerks()
        {
            GameMaster.World.Qmarks.Show(_showPerksQmark);
        }

        public void OnClickExit()
        {
            // Leaving returns a guild member to the guild screen and anyone else to the city.
            bool inGuild = GameMaster.Hero.Stats.GuildID > 0;
            if (inGuild)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Guild);
            }
            else
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.City);
            }
        }

        private IEnumerator WaitForResponse()
        {
            bool fadeFinished = false;
            Fade(() =>
            {
                fadeFinished = true;
            });

            // wait a second because we want to guarantee wait at least a second
            while (!fadeFinished)
            {
                yield return null;
            }
            
            // Next it waits for the upgrade response. The decorations are refreshed while the
            // screen is still covered, then revealed by the reverse fade.
            while (_isWaitingForResponse)
            {
                yield return null;
            }
            Refresh(withDecoration: true);
            Fade(null, reverse: true);
        }

        public bool CanUpgrade()
        {
            return !_isWaitingForResponse && _canUpgrade;
        }

        private void SpawnDecorations(int level)
        {
            // Clamps the level to MAX_LEVEL, so with the default of 15 a level 20 tent uses
            // guild_tent_level_15. If the level is unchanged, the reload is skipped.
            if (level > MAX_LEVEL)
            {
                level = MAX_LEVEL;
            }

            if (_spawnedDecorationsLevel == level)
            {
                return;
            }
            _spawnedDecorationsLevel = level;

            // Old decorations are removed and the hero portrait reloaded before the new prefab is
            // requested.
            Unload();
            LoadHeroBody();
            ResourceLoader.LoadFromMixedGraphics(
                "guild_tent_level_" + level, 
                "guild_tent_level_" + level, 
                OnLoaded);
        }

        private void LoadHeroBody()
        {
            HeroBodiesManager.Instance.GetBody(GameMaster.Hero.Profile, body =>
            {
                _heroTexture.texture = body.GetHeroTexture2D();
            });
        }

        private void OnLoaded(GameObject loadedObj)
        {
            if (loadedObj == null)
            {
                Log.Message(MessageType.Warning, "Can't load tent bundle");
                return;
            }

            GameObject tent = (GameObject)Instantiate(loadedObj, _content, instantiateInWorldSpace: false);
            QLGuildTentContent tentContent = tent.GetComponent<QLGuildTentContent>();
            if (tentContent == null)
            {
                Log.Message(MessageType.Warning, "Missing tent content");
                return;
            }
            // The tent prefab is given the parent of the hero texture to place within it.
            tentContent.Set(_heroTexture.transform.parent);
        }

        private void Unload()
        {
            if (_content.childCount == 0)
            {
                return;
            }

            for (int i = _content.childCount - 1; i >= 0; --i)
            {
                // The hero texture's parent is moved back under the panel before each child is
                // destroyed, so it is not destroyed along with content it may have been placed
                // under.
                _heroTexture.transform.parent.SetParent(transform);
                Destroy(_content.GetChild(i).gameObject);
            }
        }

        private void Fade(Action onFinish, bool reverse = false, float delay = 0f)
        {
            // A running fade is stopped so that two tweens don't both drive the same alpha.
            if (_fadeAnimation != null && _fadeAnimation.IsPlaying())
            {
                _fadeAnimation.Stop();
            }
            // Raycasts are blocked while the fade plays and released when it finishes, in both
            // directions.
            _fade.raycastTarget = true;
            // A forward fade takes alpha from 0 to 1 over one second; a reverse fade takes it from
            // 1 to 0.
            _fadeAnimation = (new TweenImageAlpha(_fade, reverse ? 1 : 0, reverse ? 0 : 1)
            {
                Time = 1f,
                Delay = delay,
                OnFinish = () =>
                {
                    _fade.raycastTarget = false;
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                }
            });
            _fadeAnimation.Play();
        }
    }
}
