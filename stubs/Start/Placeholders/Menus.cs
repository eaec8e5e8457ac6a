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
            // (the world) enable their copies once a hero is there. The bottom menu's quest, hero
            // and campaign buttons are the tutorial's elements.
            Piece<QLBottomMenuBehaviour>("UUI/UUIBottomMenu", menu =>
            {
                foreach (var type in new[] { TutorialElementType.BottomMenuQuestButton, TutorialElementType.BottomMenuHeroButton,
                    TutorialElementType.BottomMenuCampaginButton })
                    TutorialElement(ChildOf<UnityEngine.UI.Button>(menu), type, true);
            }, false).AddComponent<Canvas>();
            Piece<QLHeroTopBarBehaviour>("UUI/UUIHeroTopBar", null, false).AddComponent<Canvas>();
            // The world screen's layout shows both menus.
            var world = Resources.Load<GameObject>("UUI/Panels/UUIWorldPanel").GetComponent<QLWorldPanelBehaviour>();
            world.TopMenuVisibility = GUIVisibility.Show;
            world.BottomMenuVisibility = GUIVisibility.Show;
        }

        /// <summary>
        /// The tutorial's element that a layout sets on an object, of its type; a button's element
        /// names the button, which the tutorial copies over its background.
        /// </summary>
        private static TutorialElementBehaviour TutorialElement(Component on, TutorialElementType type, bool button = false)
        {
            var element = on.gameObject.AddComponent<TutorialElementBehaviour>();
            element.Type = type;
            if (button)
                element.ButtonWidget = on.GetComponent<RectTransform>();
            return element;
        }
    }
}
