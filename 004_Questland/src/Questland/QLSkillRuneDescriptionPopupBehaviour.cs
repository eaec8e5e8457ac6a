/*
 * Popup that shows a skill rune's three merged-skill rows. Show reads a Config with a rune id.
 * Setup looks up the rune's data, chooses a colour by its type value and fills the rows for 1, 2
 * and 4 dots. Each row gets a name and a percentage range. The popup closes itself whenever input
 * is not a single touch.
 */
using DataEntity;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLSkillRuneDescriptionPopupBehaviour : GenericPopupBehaviour
	{
		public class Config
		{
			public int RuneID;
		}

		[SerializeField]
		private MergedSkillDescriptionBehaviour[] _mergedSkill;
		[SerializeField]
		private Color[] _colors;

		public override TweenBase Show(object parameter)
		{
			Setup(parameter as Config);
			return base.Show(parameter);
		}

		private void Setup(Config config)
		{
			if (config == null)
			{
				// Without a Config there is nothing to show, so the popup closes itself one frame
				// later instead of at once.
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
				return;
			}

			InterEntity rune = new InterEntity(true, "dots", config.RuneID);
			// The "t" value is 1-based, so t = 1 picks `_colors[0]`.
			Color color = _colors[rune.Value<int>(true, "t") - 1];

			// The sub-entries 1, 2 and 4 match the dot counts passed to each row. Their key 3
			// holds the row name.
			InterEntity data = new InterEntity(rune, true, 1);
			_mergedSkill[0].Setup(data.Value<string>(true, 3), GenerateDescription(data), color, 1);
			data = new InterEntity(rune, true, 2);
			_mergedSkill[1].Setup(data.Value<string>(true, 3), GenerateDescription(data), color, 2);
			data = new InterEntity(rune, true, 4);
			_mergedSkill[2].Setup(data.Value<string>(true, 3), GenerateDescription(data), color, 4);
		}

		private string GenerateDescription(InterEntity skill)
		{
			int min = skill.Value<int>(true, 1);
			int max = skill.Value<int>(true, 2);
			// Keys 1 and 2 give the range, for example 10 and 15 give "10% - 15%", while 10 and 10
			// give "10%".
			return min == max ? $"{min}%" : $"{min}% - {max}%";
		}

		private void Update()
		{
			// Any input other than a single touch closes the popup, which includes no touch at all
			// if IsSingleTouch reports false then.
			if (!GestureRecognizer.IsSingleTouch())
				CloseSelf();
		}
	}
}
