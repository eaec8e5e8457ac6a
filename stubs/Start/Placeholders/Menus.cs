// Part of the start program: the placeholders of the bottom menu and the hero's top bar, which the
// game loads at start-up and spawns under the interface loader's expanded canvas, standing for the
// game's missing art.
using Questland;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Menus()
        {
            // Both menus are canvases of their own, saved hidden: the screens that show them
            // enable their copies once a hero is there. The bottom menu's quest, hero
            // and campaign buttons (button loaders, whose tap ends the step) are the tutorial's
            // elements, each opening its screen.
            Piece<QLBottomMenuBehaviour>("UUI/UUIBottomMenu", menu =>
            {
                foreach (var (type, click) in new (TutorialElementType, UnityAction)[] { (TutorialElementType.BottomMenuQuestButton, menu.GoToQuests),
                    (TutorialElementType.BottomMenuHeroButton, menu.GoToHero), (TutorialElementType.BottomMenuCampaginButton, menu.GoToCampaign) })
                {
                    var button = ChildOf<QLButtonLoader>(menu);
                    Set(button, "_color", QLButtonColor.Blue);
                    TutorialElement(button, type, click);
                }
            }, false).AddComponent<Canvas>();
            // The top bar's VIP button shows the VIP benefits.
            Piece<QLHeroTopBarBehaviour>("UUI/UUIHeroTopBar", bar => Click(ChildOf<Button>(bar), bar.ShowVipStatusInfo), false).AddComponent<Canvas>();
            // The layouts of the world, the city, the battle map, the quests, the premium shops and the
            // hero screen show both menus.
            foreach (var screen in new[] { SceneSwitcher.GameplayScreen.World, SceneSwitcher.GameplayScreen.City, SceneSwitcher.GameplayScreen.BattleMap,
                SceneSwitcher.GameplayScreen.Quests, SceneSwitcher.GameplayScreen.PremiumShops, SceneSwitcher.GameplayScreen.MainHero })
            {
                string panelName, assetName;
                ResourceLoader.GetGamePanelPrefabName(screen, out panelName, out assetName);
                var panel = Resources.Load<GameObject>(PanelsFolder + panelName).GetComponent<GenericPanel>();
                panel.TopMenuVisibility = GUIVisibility.Show;
                panel.BottomMenuVisibility = GUIVisibility.Show;
            }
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

        /// <summary>A button's element, the button's click wired to its handler as its layout wires it.</summary>
        private static TutorialElementBehaviour TutorialElement(Component button, TutorialElementType type, UnityAction click)
        {
            Click(button, click);
            return TutorialElement(button, type, true);
        }

        /// <summary>
        /// The handler a layout wires to a button's click (a listener that the button's copies keep):
        /// a button loader's click, which the button it spawns raises, or the button's own.
        /// </summary>
        private static void Click(Component button, UnityAction handler)
        {
            var loader = button as QLButtonLoader;
            UnityEventTools.AddPersistentListener(loader != null ? (UnityEvent)Get(loader, "_onClick") : ((Button)button).onClick, handler);
        }
    }
}
