/*
 * A pet description popup: Show passes the parameter as a Config, or null for any other type, to
 * Setup before the base show. Every frame, Update closes the popup whenever the gesture recognizer
 * does not report a single touch.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLPetDescriptionPopupBehaviour : GenericPopupBehaviour
    {
        #region Nested

        public class Config
        {
            public GearItem Pet;
        }

        #endregion

        #region Variables

		[SerializeField] private PetSkillDescriptionBehaviour[] _petSkill;
		[SerializeField] private Color[] _colors;

        #endregion

        #region Methods

        public override TweenBase Show (object parameter)
        {
            Setup (parameter as Config);
            return base.Show (parameter);
        }

        private void Setup (Config config)
        {

        }

		private void Update()
		{
			if (!GestureRecognizer.IsSingleTouch())
			{
				CloseSelf();
				return;
			}
		}

        #endregion
    }
}
