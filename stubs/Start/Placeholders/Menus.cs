// Part of the start program: the placeholders of the bottom menu and the hero's top bar, which the
// game loads at start-up and spawns under the interface loader's expanded canvas, standing for the
// game's missing art.
using Questland;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Menus()
        {
            // Both menus are canvases of their own, saved hidden: the screens that show them
            // (the world) enable their copies once a hero is there.
            Piece<QLBottomMenuBehaviour>("UUI/UUIBottomMenu", null, false).AddComponent<Canvas>();
            Piece<QLHeroTopBarBehaviour>("UUI/UUIHeroTopBar", null, false).AddComponent<Canvas>();
            // The world screen's layout shows both menus.
            var world = Resources.Load<GameObject>("UUI/Panels/UUIWorldPanel").GetComponent<QLWorldPanelBehaviour>();
            world.TopMenuVisibility = GUIVisibility.Show;
            world.BottomMenuVisibility = GUIVisibility.Show;
        }
    }
}
