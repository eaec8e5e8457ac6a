/*
 * Fills each configured label or button with the localized text for its tag. On Android, fields
 * marked multi-platform with a non-empty TagAndroid use that tag instead. The text is refreshed
 * whenever a LocalizationChanged event arrives.
 */
using System;
using UnityEngine;
using TMPro;

namespace Questland
{
	public class QLTranslator : ExtendedMonoBehaviour
	{
		[Serializable]
		public struct TranslationFields
		{
			public TextMeshProUGUI Label;
			public QLButtonLoader Button;
			public string Tag;
			public string TagAndroid;
			public bool IsMultiPlatform;
		}

		public TranslationFields[] Fields;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			if (Fields == null)
			{
				return;
			}

			for (int i = 0; i < Fields.Length; i++)
			{
				var tag = Fields[i].Tag;
				// This is always false, so the platform check alone decides whether the Android
				// tag is used.
				bool isAndroidWithDynamicsPermission = false;
				if (isAndroidWithDynamicsPermission || Application.platform == RuntimePlatform.Android)
				{
					if (Fields[i].IsMultiPlatform
						&& !string.IsNullOrEmpty(Fields[i].TagAndroid))
					{
						tag = Fields[i].TagAndroid;
					}
				}

				var text = Lexicon.GetByTextTag(tag);
				// A field with both a Label and a Button set updates only the Label.
				if (Fields[i].Label != null)
				{
					Fields[i].Label.text = text;
				}
				else if (Fields[i].Button != null)
				{
					Fields[i].Button.UpdateContent(text);
				}
			}

			base.UpdateLocalization();
		}
	}
}
