using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Makes its own rect as wide as its text: after SetText the rect's width is the text's preferred
	/// width plus an offset, kept at least the width it started with unless told otherwise.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class TMPContentWidthFitter : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _textComponent;
		[SerializeField] private float _widthOffset;

		private float? _startWidth;

		public TextMeshProUGUI TextComponent
		{
			get { return _textComponent != null ? _textComponent : (_textComponent = GetComponentInChildren<TextMeshProUGUI>()); }
		}

		public void SetText(string text, bool keepStartWidth = true)
		{
			if (TextComponent == null)
				return;

			TextComponent.text = text;

			var rect = (RectTransform)transform;
			if (_startWidth == null)
				_startWidth = rect.sizeDelta.x;

			var width = TextComponent.preferredWidth + _widthOffset;
			if (keepStartWidth)
				width = Mathf.Max(width, _startWidth.Value);

			rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
		}
	}
}
