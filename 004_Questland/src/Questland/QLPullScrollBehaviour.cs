/*
 * Handles a pull-to-load footer for a ScrollRectEx. When a pull ends, the callback from Setup runs
 * and returns true if loading has started. While loading, only the updating text shows, and
 * further pulls are ignored until UpdateFinished reports whether more items came in. Each frame,
 * Update stretches the footer to fill any empty viewport space.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLPullScrollBehaviour:MonoBehaviour
    {
		[SerializeField] private RectTransform _rect;
		[SerializeField] private LayoutElement _layputElement;
		[SerializeField] private ScrollRectEx _scrollRect;
		[SerializeField] private GameObject _pullText;
		[SerializeField] private GameObject _updatingText;
		[SerializeField] private GameObject _noMoreText;

		private Func<bool> _onPulled;
		private bool _isUpdating;
		private bool _moreLoaded = true;

		protected void Awake()
		{
			UpdateVisibility();
			_scrollRect.OnPullEnd += OnPullEnd;
		}

		public void Setup(Func<bool> onPulled)
		{
			_onPulled = onPulled;
		}

		private void OnPullEnd()
		{
			if (_isUpdating) return;

			if (_onPulled != null)
				_isUpdating = _onPulled();

			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			_pullText.ChangeActive(!_isUpdating && _moreLoaded);
			_updatingText.ChangeActive(_isUpdating);
			_noMoreText.ChangeActive(!_isUpdating && !_moreLoaded);
		}

		public void UpdateFinished(bool moreLoaded)
		{
			_isUpdating = false;
			_moreLoaded = moreLoaded;
			UpdateVisibility();
		}

		private void Update()
		{
			if (_scrollRect == null || _scrollRect.content == null || _scrollRect.viewport == null || _layputElement == null)
				return;

			var viewHeight = _scrollRect.viewport.rect.height;
			var contentHeight = _scrollRect.content.rect.height;

			// The footer takes its preferred height plus any empty space. A viewport of 800,
			// content of 500 and a preferred height of 100 give 400; content taller than the
			// viewport leaves it at 100.
			_rect.sizeDelta = new Vector2(_rect.sizeDelta.x, Math.Max(_layputElement.preferredHeight, viewHeight - contentHeight + _layputElement.preferredHeight));
		}

    }
}
