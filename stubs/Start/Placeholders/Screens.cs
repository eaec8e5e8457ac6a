// Part of the start program: the placeholders of the screens (the daily demon, the league), of
// their popups, slots and rows, and of the heroes' bodies, standing for the game's missing art.
using System.Linq;
using Questland;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Screens()
        {
            // The heroes' blank bodies (the player's and an opponent's).
            foreach (var gender in new[] { "Female", "Male" })
                Piece<SpineBodyBehaviour>("Heroes/Bodies/Human_" + gender + "_Warrior");

            Panel<QLDailyDemonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDemon);
            // The daily demon's picture on its feature unlock popup.
            Piece<RectTransform>("UUI/FeatureUnlock/" + FeatureType.DailyDemon);
            // The recipes popup's layout holds the recipe slot's prefab.
            Popup<QLExtractRecipesPopupBehaviour>(PopupType.ExtractRecipes, popup =>
                Set(popup, "_prefabToSpawn", Template<QLExtractRecipeSlot>().transform));

            Panel<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League, LeagueLayout);

            // The orb dock's list: its slot prefab holds the wide inventory slot.
            Popup<QLOrbDockPopupBehaviour>(PopupType.OrbDock, popup =>
                Set(popup, "_glyphSlotPrefab", Template<QLInventorySlotWide>().gameObject));
        }

        /// <summary>The league screen's layout: a button per tab, a cup per league and the unranked one, the ranking's rows.</summary>
        private static void LeagueLayout(QLLeaguePanelBehaviour layout)
        {
            Set(layout, "_buttons", Enumerable.Range(0, 3).Select(i => Template<QLLeagueBottomMenuButton>()).ToList());
            Set(layout, "_cupIcons", ObjectsOf(layout, LeagueCups + 1));
            // A row without the details part.
            Set(layout.GetComponentInChildren<QLLeagueRankingBehaviour>(true), "_leagueSlotPrefab",
                Template<QLLeagueRankingSlotBehaviour>(row => Set(row, "_leagueSlotDetails", null)).gameObject);
        }
    }
}
