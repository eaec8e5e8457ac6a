using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// Makes a layout element as wide as its text: after SetText the element's preferred width is the
	/// text's preferred width plus an offset. A text not laid out yet (width 0) is fitted again on the
	/// next frames, a few times at most. The first preferred width is kept so a new text can start from
	/// it.
	/// </summary>
	[RequireComponent(typeof(LayoutElement))]
	public class TMPLayoutWidthFitter : MonoBehaviour
	{
		private const int MaxRetries = 3;

		[SerializeField] private TextMeshProUGUI _textComponent;
		[SerializeField] private float _widthOffset;

		private LayoutElement _layoutElement;
		private int _retriesLeft;

		protected float? StartSize;

		public TextMeshProUGUI TextComponent
		{
			get { return _textComponent != null ? _textComponent : (_textComponent = GetComponentInChildren<TextMeshProUGUI>()); }
		}

		protected LayoutElement LayoutElement
		{
			get { return _layoutElement != null ? _layoutElement : (_layoutElement = GetComponent<LayoutElement>()); }
		}

		/// <summary>
		/// Shows the text and fits the element to it, first putting back the starting size unless told
		/// not to.
		/// </summary>
		public void SetText(string text, bool restoreStartSize = true)
		{
			if (TextComponent == null)
				return;

			if (restoreStartSize)
				SetStartSize();

			TextComponent.text = text;
			_retriesLeft = MaxRetries;
			SetWidth();
		}

		protected virtual void SetStartSize()
		{
			if (LayoutElement != null && StartSize != null)
				LayoutElement.preferredWidth = StartSize.Value;
		}

		protected virtual void SetWidth()
		{
			if (this == null || LayoutElement == null || TextComponent == null)
				return;

			if (StartSize == null)
				StartSize = LayoutElement.preferredWidth;

			var width = TextComponent.preferredWidth;
			if (width > 0f)
				LayoutElement.preferredWidth = width + _widthOffset;
			else
				TryOneMoreTime();
		}

		/// <summary>
		/// Fits again on the next frame.
		/// </summary>
		protected void TryOneMoreTime()
		{
			if (_retriesLeft <= 0)
				return;

			_retriesLeft--;
			_retryPending = true;
		}

		private bool _retryPending;

		private void LateUpdate()
		{
			if (!_retryPending)
				return;

			_retryPending = false;
			SetWidth();
		}
	}
}
