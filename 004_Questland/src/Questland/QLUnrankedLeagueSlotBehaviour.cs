using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// Behaviour for the unranked leage slot. With info about rank and also infoPanel that explains why player is not in leaderboard
    /// </summary>
    public class QLUnrankedLeagueSlotBehaviour : ExtendedMonoBehaviour
    {
        #region Serialized Fields
        
        /// <summary>
        /// Image with the hero avatar
        /// </summary>
        [SerializeField] private RawImage _avatar;
        
        /// <summary>
        /// Text with League's name
        /// </summary>
        [SerializeField] private TextMeshProUGUI _name;

        /// <summary>
        /// GameObject with info about hero ranking position and all informations about his panel
        /// </summary>
        [SerializeField] private GameObject _heroRankingPosition;
        
        /// <summary>
        /// Panel that shows if player has enough attempts to earn rewards in first three leagues
        /// </summary>
        [SerializeField] private CanvasGroup _infoPopup;

        /// <summary>
        /// Duration of the popup animation
        /// </summary>
        [SerializeField] private float _infoAnimationDurationSec = 0.2f;
        #endregion
        
        #region Unity Methods
        
        protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.LocalizationChanged,
            });
            
            base.Awake();
        }
        
        protected override void UpdateLocalization()
        {
            // The unranked title uses the name of league 0. It is refreshed when the localization
            // changes.
            _name.text = PvpLeagues.GetLeagueName(0);
        }
        
        protected override void OnEnable()
        {
            // Refreshes the rank on every enable so that a change of unranked status is reflected.
            SetupHeroRank();
            
            base.OnEnable();
        }
        protected override void OnDisable()
        {
            // Stops this slot's popup tweens when it is disabled.
            TweensManager.RemoveAllAnimationsByCreator(this);
            
            base.OnDisable();
        }
        #endregion
        #region Setup Methods

        /// <summary>
        /// Public method to setup this slots panels
        /// </summary>
        public void Setup()
        {
            SetupHeroRank();
        }
        
        /// <summary>
        /// Setups hero rank
        /// </summary>
        private void SetupHeroRank()
        {
            var hero = GameMaster.Hero;

            // Heroes that are not unranked get no ranking row and no avatar request.
            if (!hero.Stats.IsUnranked)
            {
                _heroRankingPosition.SetActive(false);
                return;
            }

            _heroRankingPosition.SetActive(true);
            
            
            // The avatar may arrive after the slot is destroyed, so the callback guards before
            // writing to it.
            GameMaster.Hero.GetAvatar(texture =>
            {
                // check if is valid after callback, becouse it takes some time to download pictures
                if (this == null || this.Destroyed() || transform == null || transform.Destroyed() || _avatar == null || _avatar.Destroyed())
                {
                    return;
                }
                            
                _avatar.texture = texture;
            });
        }
        #endregion

        #region Button Methods

        /// <summary>
        /// Opens info panel ahout how to got to the league
        /// </summary>
        public void OpenInfo()
        {
            _infoPopup.gameObject.Activate();
            
            // Starts from the current alpha, so an open pressed during a fade continues from where
            // the fade stopped.
            new TweenCanvasGroupAlpha(_infoPopup, _infoPopup.alpha, 1f)
            {
                Time = _infoAnimationDurationSec,
                Creator = this,
            }.Play();
        }
        
        /// <summary>
        /// Closes info panel
        /// </summary>
        public void CloseInfo()
        {
            new TweenCanvasGroupAlpha(_infoPopup, _infoPopup.alpha, 0)
            {
                Time = _infoAnimationDurationSec,
                OnFinish = () =>
                {
                    // The popup is deactivated only after the fade-out finishes.
                    _infoPopup.gameObject.Deactivate();
                },
                Creator = this,
            }.Play();
        }
        #endregion
    }
}
