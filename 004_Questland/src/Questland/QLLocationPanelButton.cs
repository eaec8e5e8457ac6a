/*
 * Drives a city location button: title text, an optional info box, a lock overlay, a coming-soon
 * marker and two badge slots. SetButton is the central refresh. It runs on enable and again
 * whenever hero stats or localization change, so the lock follows feature unlocks. The coming-soon
 * state comes from a nullable override once one is set, otherwise from the serialized flag, and
 * that same rule feeds the info text, the lock and the button action. Existing badges are
 * destroyed before new ones are created.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLLocationPanelButton : ExtendedMonoBehaviour
	{
		[Header("SETUP")]
		[SerializeField] protected FeatureType _feature;
		[SerializeField] protected string _defaultLexiconTag;
		[SerializeField] protected bool _comingSoon;
		[SerializeField] private QLCityButton _button;
		[SerializeField] private string _comingSoonQmarkName;
		[Header("REFERENCES")]
		[SerializeField] protected TextMeshProUGUI _buttonTitle;
		[SerializeField] protected RectTransform _buttonBackground;
		[SerializeField] protected Transform _badgeNewParent;
		[SerializeField] protected Transform _badgeDoneParent;
		[SerializeField] protected RectTransform _infoBox;
		[SerializeField] protected TextMeshProUGUI _infoBoxText;
		[SerializeField] protected GameObject _lock;

		private const float MIN_WIDTH_BG = 120f;
		/// <summary>
		/// Null means no override. Once set by OverrideComingSoon or SetButton it stays in force,
		/// since nothing here resets it to null.
		/// </summary>
		private bool? _overrideComingSoon = null;

		private QLBadge BadgeNew { get; set; }
		private QLBadge BadgeDone { get; set; }

		public Transform BadgeNewParent => _badgeNewParent;
		public Transform BadgeDoneParent => _badgeDoneParent;
		public Transform BadgeNewTextParent => _badgeNewParent;

		private static readonly Color _activeColor = Color.white;
		private static readonly Color _inactiveColor = new Color32(121, 121, 121, 255);

		/// <summary>
		/// Existing badges are always removed first, so a null or empty event set leaves the button
		/// with no badges. A counter or exclamation delegate produces the "new" badge, and a done
		/// delegate produces a separate "done" badge.
		/// </summary>
		public void CreateBadge(HashSet<GameEventType> events, QLBadgeCounter counterDelegate, QLBadgeDone doneDelegate, QLBadgeExclemationMark exclamationDelegate = null)
		{
			RemoveBadge();
			if (events == null || events.Count == 0)
			{
				return;
			}

			if (counterDelegate != null || exclamationDelegate != null)
			{
				BadgeNew = QLBadge.CreateBadge(new QLBadge.Config
				{
					Parent = _badgeNewParent,
					Events = events,
					CounterDelegate = counterDelegate,
					ExclemationDelegate = exclamationDelegate
				});
			}

			if (doneDelegate != null)
			{
				BadgeDone = QLBadge.CreateBadge(new QLBadge.Config
				{
					Parent = _badgeDoneParent,
					Events = events,
					DoneDelegate = doneDelegate
				});
			}
		}

		public void RemoveBadge()
		{
			if (BadgeNew != null)
			{
				Destroy(BadgeNew.gameObject);
				BadgeNew = null;
			}

			if (BadgeDone != null)
			{
				Destroy(BadgeDone.gameObject);
				BadgeDone = null;
			}
		}

		protected override void Awake()
		{
			// Subscribed before the base Awake, so hero stat changes and language switches refresh
			// the button through OnGameEvent.
			ListenToEvents(GameEventType.HeroStatsChanged, GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void OnEnable()
		{
			SetButton();
			base.OnEnable();
		}

        public void OverrideComingSoon(bool comingSoon)
        {
            _overrideComingSoon = comingSoon;
            SetButton();
        }

		/// <summary>
		/// A null title falls back to the default lexicon text, while an empty title leaves the
		/// current label unchanged.
		/// </summary>
		public void SetButton(string title = null, string info = null, bool active = true, bool? overrideComingSoon = null)
        {
            if (overrideComingSoon.HasValue)
            {
                _overrideComingSoon = overrideComingSoon.Value;
            }
            if (title == null)
            {
                title = Lexicon.GetByTextTag(_defaultLexiconTag);
            }
            if (_buttonTitle != null && title != string.Empty)
            {
                _buttonTitle.text = title;
            }
            if (_infoBoxText != null && _infoBox != null)
            {
                SetupInfo(info);
            }
            
            // Recomputed after the title is set so the background fits the new text.
            SetBackgroundWidth(_buttonTitle, _buttonBackground);
            SetupLock();
            SetupQmark();
        }

        private void SetupQmark()
        {
            if (_button != null)
            {
                bool comingSoon = _overrideComingSoon ?? _comingSoon;
                _button.QmarkName = comingSoon ? _comingSoonQmarkName : null;
                _button.ActionEnabled = !comingSoon;
            }
        }

        private void SetBackgroundWidth(TextMeshProUGUI textLabel, RectTransform background)
        {
            if (background != null)
            {
                textLabel.ForceMeshUpdate();
                // Width is the text width plus 50, with a floor of MIN_WIDTH_BG. A 40-wide label
                // gives 90, which is raised to 120; a 100-wide label gives 150.
                float width = textLabel.bounds.size.x + 50;
                if (width < MIN_WIDTH_BG)
                {
                    width = MIN_WIDTH_BG;
                }
                background.SetUIWidth(width);
            }
        }

        private void SetupInfo(string overrideDefault = null)
        {
            if (_infoBoxText == null || _infoBox == null)
            {
                return;
            }

            // With no explicit text, the box shows the coming-soon line first, then the unlock
            // level for a locked feature, and otherwise hides itself.
            if (string.IsNullOrEmpty(overrideDefault))
            {
                bool comingSoon = _overrideComingSoon ?? _comingSoon;
                if (comingSoon)
                {
                    _infoBoxText.text = Lexicon.Get(LexiconTags.I_COMING_SOON);
                }
                else if (_feature != FeatureType.Unknown && !GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(_feature))
                {
                    _infoBoxText.text = Lexicon.Get(LexiconTags.I_HERO_CHOICE_LEVEL, GameMaster.World.FeaturesUnlock.UnlockLevel(_feature));
                }
                else
                {
                    _infoBox.gameObject.Deactivate();
                    _infoBoxText.gameObject.Deactivate();
                    return;
                }
            }
            else
            {
                _infoBoxText.text = overrideDefault;
            }

            _infoBox.gameObject.Activate();
            _infoBoxText.gameObject.Activate();
            _infoBoxText.ForceMeshUpdate();
            // The box is sized to the rendered text width plus 30, which relies on the mesh update
            // just above.
            _infoBox.SetUIWidth(_infoBoxText.bounds.size.x + 30f);
        }

		private void SetupLock()
		{
			_lock.SetActive(_Locked);
			_buttonTitle.color = _Locked ? _inactiveColor : _activeColor;

			// A locked button hides both badge parents by scaling them to zero rather than
			// deactivating them.
			_badgeDoneParent.localScale = _Locked ? Vector3.zero : Vector3.one;
			_badgeNewParent.localScale = _Locked ? Vector3.zero : Vector3.one;
		}

		bool _Locked
		{
			get
			{
				bool comingSoon = _overrideComingSoon ?? _comingSoon;
				// && binds tighter than ||, so the button is locked when it is coming soon, or
				// when a feature is set and not yet unlocked. FeatureType.Unknown means there is
				// no feature gate.
				return comingSoon || _feature != FeatureType.Unknown && !GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(_feature);
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroStatsChanged:
				case GameEventType.LocalizationChanged:
					SetButton();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public bool Show()
		{
			return _comingSoon;
		}
	}
}
