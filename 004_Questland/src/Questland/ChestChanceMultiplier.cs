/*
 * Shows a chest's open-count thresholds, each with its own chance value. ChestChanceMultiplier
 * shows the current and next chance with a bar for progress inside the current threshold.
 * ChestChanceMultiplierLongBar shows total opens across thresholds with one marker per threshold;
 * the markers are BarThreshold copies of a hidden blueprint, pooled between calls. Both hide their
 * root and return false when the chest lacks usable threshold data.
 */
using Tornelia.Stone;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class BarThreshold : MonoBehaviour
	{
		[SerializeField] private Image _icon = default;
		[SerializeField] private Sprite _inactiveSprite = default;
		[SerializeField] private Sprite _activeSprite = default;
		[SerializeField] private TextMeshProUGUI _multiplierLabel = default;
		[SerializeField] private string _multiplierLabelTag = default;
		[SerializeField] private TextMeshProUGUI _opensLabel = default;

		/// <summary>
		/// Chooses the active or inactive sprite and formats the multiplier through the localized
		/// text for the serialized tag.
		/// </summary>
		public void Setup(bool isActive, int multiplier, int opens)
		{
			_icon.sprite = isActive ? _activeSprite : _inactiveSprite;
			_multiplierLabel.text = Lexicon.GetByTextTag(_multiplierLabelTag, multiplier);
			_opensLabel.text = opens.ToString();
		}
	}
	
	public class ChestChanceMultiplier : MonoBehaviour
	{
		[SerializeField] private GameObject _root = default;
		[SerializeField] private TextMeshProUGUI _chanceLabel = default;
		[SerializeField] private string _changeLabelTextTag = default;
		[SerializeField] private string _changeLabelLastThresholdTextTag = default;
		[SerializeField] private QLProgressBar _progressBar = default;
		[SerializeField] private TextMeshProUGUI _progressBarLabel = default;
		[SerializeField] private string __progressBarTextMaxReached = default;
		[SerializeField] private TextMeshProUGUI _leftText = default;
		[SerializeField] private TextMeshProUGUI _rightText = default;
		[SerializeField] private string _chanceTextTag = default;
		[SerializeField] private GameObject _leftBadgeGameObject = default;
		[SerializeField] private GameObject _rightBadgeGameObject = default;


		public bool Setup(Chest chest)
		{
			if (chest == null || chest.Thresholds.Count == 0)
			{
				_root.SetActive(false);
				return false;
			}
			
			var currentThreshold = chest.GetCurrentThreshold(out var openTimesLeft, out var nextThreshold);
			if (currentThreshold == null)
			{
				GLog.Error("Could not find chest threshold");
				_root.SetActive(false);
				return false;
			}

			// Opens made inside the current threshold: a limit of 10 and openTimesLeft of 4 give
			// left 6, label "6/10" and progress 0.6.
			var left = currentThreshold.CurrentThresholdLimit - openTimesLeft;

			float progress;
			// No next threshold means the last one is reached: the bar is full, and the right
			// chance and badge are hidden.
			if (nextThreshold == null)
			{
				_leftText.text = Lexicon.GetByTextTag(_chanceTextTag, currentThreshold.Chance);
				_rightText.text = string.Empty;
				_chanceLabel.text = Lexicon.GetByTextTag(_changeLabelLastThresholdTextTag);
				_progressBarLabel.text = Lexicon.GetByTextTag(__progressBarTextMaxReached);
				progress = 1;
				_rightBadgeGameObject.SetActive(false);
			}
			else
			{
				_leftText.text = Lexicon.GetByTextTag(_chanceTextTag, currentThreshold.Chance);
				_rightText.text = Lexicon.GetByTextTag(_chanceTextTag, nextThreshold.Chance);
				_chanceLabel.text = Lexicon.GetByTextTag(_changeLabelTextTag, openTimesLeft);
				_progressBarLabel.text = $"{left}/{currentThreshold.CurrentThresholdLimit}";
				progress = Mathf.Clamp01((float)left / currentThreshold.CurrentThresholdLimit);
				_rightBadgeGameObject.SetActive(true);
			}

			_progressBar.SetValue(progress, false, 0.2f);

			_root.SetActive(true);
			return true;
		}
	}
	
	public class ChestChanceMultiplierLongBar : MonoBehaviour
	{
		[SerializeField] private GameObject _root = default;
		[SerializeField] private QLProgressBar _progressBar = default;
		[SerializeField] private RectTransform _thresholdsParent = default;
		[SerializeField] private BarThreshold _barThresholdBlueprint = default;
		[SerializeField] private TextMeshProUGUI _opensCountLabel = default;
		[SerializeField] private string _opensCountTag = default;

		public GameObject Root => _root;
		
		public bool Setup(Chest chest)
		{
			// The blueprint is hidden on every call, even ones that return early; each spawned
			// copy is activated on its own.
			_barThresholdBlueprint.gameObject.SetActive(false);
			
			if (chest == null || chest.Thresholds.Count == 0)
			{
				_root.SetActive(false);
				return false;
			}
			
			var currentThreshold = chest.GetCurrentThreshold(out var openTimesLeft, out var nextThreshold);
			var all = chest.GetAllThresholds();
			var opens = chest.GetTotalOpenedCount();
			
			// At least two thresholds are needed: the last is never drawn, and the second-to-last
			// gives the bar's full length.
			if (all.Length < 2)
			{
				GLog.Error("Found no thresholds");
				_root.SetActive(false);
				return false;
			}
			
			if (currentThreshold == null)
			{
				GLog.Error("Could not find chest threshold");
				_root.SetActive(false);
				return false;
			}

			// Reverse().Skip(1).First() is the second-to-last threshold; reaching its Limit fills
			// the bar.
			var grandTotal = all.Reverse().Skip(1).First();
			var grandTotalLimit = grandTotal.Limit;

			float progress;
			if (nextThreshold == null)
			{
				progress = 1;
			}
			else
			{
				// With limits 10, 25, 50 and a final one, progress is opens over 50, so 20 opens
				// give 0.4.
				progress = (float)opens / grandTotalLimit;
			}

			_opensCountLabel.text = Lexicon.GetByTextTag(_opensCountTag, opens.ToString());
			_progressBar.SetValue(progress, false, 0.2f);
			_root.SetActive(true);
			
			SetupThresholds(all, currentThreshold);
			return true;
		}

		/// <summary>
		/// Markers are pooled in _spawnedThresholds: all are hidden first, then existing ones are
		/// reused by index, and copies are instantiated only when the pool is too short.
		/// </summary>
		private void SetupThresholds(ThresholdsData[] thresholds, ThresholdsData currentThreshold)
		{
			foreach (var previousSpawned in _spawnedThresholds)
			{
				previousSpawned.gameObject.ChangeActive(false);
			}

			var parentWidth = _thresholdsParent.rect.width;
			var half = parentWidth / 2;
			
			// The last item is not shown
			var relevant = thresholds.Reverse().Skip(1).Reverse().ToArray();
			// Equals grandTotalLimit in Setup, since relevant drops only the last threshold.
			var grandTotalLimit = relevant.Last().Limit;

			for (var i = 0; i < relevant.Length; i++)
			{
				var item = relevant[i];
				BarThreshold existing;
				if (_spawnedThresholds.Count > i)
				{
					existing = _spawnedThresholds[i];
				}
				else
				{
					var spawn = GameObject.Instantiate(_barThresholdBlueprint.gameObject, _thresholdsParent, true);
					existing = spawn.GetComponent<BarThreshold>();
					_spawnedThresholds.Add(existing);
				}

				// A marker sits at threshold i's limit but shows the chance of threshold i+1. That
				// threshold always exists because relevant is one shorter than thresholds. The
				// marker is highlighted when that next threshold is the current one.
				var nextItem = thresholds[i + 1];
				var chance = nextItem.Chance;
				var isActive = nextItem == currentThreshold;
				
				existing.Setup(isActive, chance, item.Limit);

				// Limit 0 maps to -width/2 and grandTotalLimit to +width/2: with width 400 and
				// grandTotalLimit 50, a limit of 25 gives 400*0.5-200 = 0.
				var limitPercents = (float) item.Limit / grandTotalLimit;
				var offset = parentWidth * limitPercents - half;
				
				var t = existing.transform;
				var pos = t.localPosition;
				pos.x = offset;
				t.localPosition = pos;
				
				existing.gameObject.ChangeActive(true);
			}
		}

		private readonly List<BarThreshold> _spawnedThresholds = new List<BarThreshold>();
	}
}
