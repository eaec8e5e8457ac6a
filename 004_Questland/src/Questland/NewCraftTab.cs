/*
 * Sub event tab whose button shows a go-to text for the forge merge place and, on click, opens the
 * forge craft screen at the tab chosen by the sub event.
 */
using System;
using UnityEngine;

namespace Questland
{
    public class NewCraftTab : QLNewSubEventBehaviour
    {
        public QLButtonLoader _buttonLoader;

        protected override void OnEnable()
        {
            _buttonLoader.UpdateContent(Lexicon.GetByTextTag("I_GO_TO", Lexicon.GetPlace(Place.ForgeMerge)));
            base.OnEnable();
        }

        public void OnClickGoToCraftButton()
        {
            // ModifierValue is rounded to the nearest integer to pick the tab index.
            CraftChallengesMainPanelBehaviour.TabIdToScroll = (int)Math.Round(SubEvent.ModifierValue);
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
        }
    }
}
