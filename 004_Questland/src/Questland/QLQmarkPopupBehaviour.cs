/*
 * Shows the description of a qmark entry, chosen by type and name, in a scroll view. One frame
 * after the text is set, the scroll content is resized to fit it.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Questland
{
	public class QLQmarkPopupBehaviour : GenericPopupBehaviour
	{
		public class Config
		{
			public QmarkType QmarkTypeToShow;
			public string QmarkName;
		}

		#region Editor

		[SerializeField]
		private TextMeshProUGUI _labelTitle;
		[SerializeField]
		private TextMeshProUGUI _descriptionText;
		[SerializeField]
		private ScrollRect _scrollView;
		[SerializeField]
		private RectTransform _scrollContent;

		#endregion

		private Config _config;


		public override TweenBase Show(object parameter)
		{
			// A parameter that is not a Config becomes null, and the popup then shows an empty
			// description.
			_config = parameter as Config;

			SetupDescription();

			return base.Show(parameter);
		}


		private void SetupDescription()
		{
			// Cleared first so an old description never remains when the lookup fails. The title
			// is left unchanged in that case.
			_descriptionText.text = string.Empty;

			if (_config == null)
			{
				return;
			}

			var qmarkData = GameMaster.World.Qmarks.Get(_config.QmarkTypeToShow, _config.QmarkName);
			if (qmarkData == null)
			{
				return;
			}

			_labelTitle.text = Lexicon.Get(LexiconTags.T_INFORMATION);
			_descriptionText.text = StringFormatter.ConvertTagsFromNguiToUui(qmarkData.Description);
			_scrollView.verticalNormalizedPosition = 1f;
			// Makes TextMeshPro rebuild its geometry now so bounds reflects the new text.
			_descriptionText.ForceMeshUpdate();
			// The height is applied one frame later through a delayed job.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, SetHeight, this));
		}


		private void SetHeight()
		{
			if (_scrollContent != null)
			{
				// Adds 20 units of padding to the text height, so a 300-unit text gives 320.
				_scrollContent.SetUIHeight(_descriptionText.bounds.size.y + 20f);
			}
		}
	}
}
