// Part of the start program: the placeholders of the orbs' popups (the orb details popup with its orb
// cards, the orb enhance popup).
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Orbs()
        {
            // The orb details popup: its looping grid's three cards (the orb shown and its neighbours)
            // in its snap's view, each an orb card.
            Popup<QLOrbDetailsBehaviour>(PopupType.Glyph, popup =>
            {
                LoopPages(popup);
                Set(popup, "_orbPrefab", Template<QLOrbPopupBehaviour>(OrbCard).gameObject);
            });
            // The orb enhance popup, which a card's enhance opens: its confirm button enhances the orb
            // with the chosen orbs, and a button on each of its selection switches chooses the
            // uncommon or the rare orbs; the orbs to choose lie in rows in its scroll view.
            Popup<QLOrbEnhancePopupBehaviour>(PopupType.GlyphsViewer, popup =>
            {
                LoopList((Component)Get(popup, "_scrollView"), (QLLoopGrid)Get(popup, "_grid"));
                var confirm = (Component)Get(popup, "_confirmButton");
                Set(confirm, "_color", QLButtonColor.Green);
                Click(confirm, popup.OnClickUpgradeButton);
                Click(ChildOf<Button>((Component)Get(popup, "_uncommonSelection")), popup.SelectUncommonEnhanceMaterials);
                Click(ChildOf<Button>((Component)Get(popup, "_rareSelection")), popup.SelectRareEnhanceMaterials);
            });
        }

        /// <summary>
        /// An orb card: its name, quality, stat, potential, title and level labels, the upgrade level on
        /// a badge of its own (hidden at level 0), the orb's icon place, the equipped bonus with its
        /// item's icon place (shown for an orb docked on an item it favours), and the bonus items' row:
        /// their icons' grid in a scroll view, within the bonuses group. Its buttons, each in its
        /// colour: in the buttons' container upgrade, change, unequip, enhance and buy; beside it close.
        /// </summary>
        private static void OrbCard(QLOrbPopupBehaviour card)
        {
            var badge = ChildOf<RectTransform>(card);
            ((Component)Get(card, "_upgradeLevel")).transform.SetParent(badge, false);
            ((Component)Get(card, "_shortLevelLabel")).transform.SetParent(badge, false);
            var bonus = (Transform)Get(card, "_equippedBonusContainer");
            ((GameObject)Get(card, "_equippedBonusIconParent")).transform.SetParent(bonus, false);
            var view = (ScrollRectEx)Get(card, "_view");
            view.transform.SetParent((Transform)Get(card, "_bonusesGroup"), false);
            view.viewport = ChildOf<RectTransform>(view);
            var rewards = (QLGrid)Get(card, "_gridForRewards");
            rewards.transform.SetParent(view.viewport, false);
            view.content = rewards.GetComponent<RectTransform>();
            ((GameObject)Get(card, "_iconsParent")).transform.SetParent(rewards.transform, false);
            var buttons = ((GameObject)Get(card, "_buttonsContainer")).transform;
            foreach (var (button, color, handler) in new (string, QLButtonColor, UnityEngine.Events.UnityAction)[] {
                ("_upgradeButton", QLButtonColor.Green, card.OnClickUpgradeButton), ("_changeButton", QLButtonColor.Blue, card.OnClickChangeButton),
                ("_unequipButton", QLButtonColor.Red, card.OnClickUnequip), ("_enhanceButton", QLButtonColor.Blue, card.OnClickEnhanceButton),
                ("_buyButton", QLButtonColor.Green, card.OnClickBuyButton), ("_closeButton", QLButtonColor.Blue, card.OnClickClose) })
            {
                var loader = (Component)Get(card, button);
                if (button != "_closeButton")
                    loader.transform.SetParent(buttons, false);
                Set(loader, "_color", color);
                Click(loader, handler);
            }
        }
    }
}
