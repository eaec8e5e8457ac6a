// Part of the start program: the placeholders of the bank screen and of the not-enough-resources
// popup, with the references their layouts give the game's scripts.
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Placeholders
    {
        /// <summary>The gold, the eternium (the items' upgrade currency) and the reforge currency, as the server's config names them (tpl_gold, tpl_item_exp_currency, tpl_item_reforge_currency).</summary>
        private const uint GoldTpl = 1, EterniumTpl = 3001, ReforgeCurrencyTpl = 3002;

        static partial void Bank()
        {
            // The bank: its menu's two tabs, the bank's page (the stored gold, its capacity and income,
            // its collect and ad bonus buttons, reading the panel's menu) and the subscriptions' page;
            // each tab with its button, its active mark and its page's switch.
            Panel<QLBankPanelNew>(SceneSwitcher.GameplayScreen.BankNew, panel =>
            {
                var menu = (TabMenuBehaviour)Get(panel, "_tabMenu");
                var bank = ChildOf<BankTabBehaviour>(panel);
                Set(bank, "_tabMenu", menu);
                Click((QLButtonLoader)Get(bank, "_collectButton"), bank.Collect);
                Click((QLButtonLoader)Get(bank, "_adWatchButton"), bank.WatchAdThenCollect);
                TabPages(menu, bank.gameObject, ChildOf<RectTransform>(panel).gameObject);
            });

            // The not-enough-resources popup: its three button groups, each a button leading to a
            // place (its index the one the popup reads), its texts and its get-extra icon's place.
            // The resources' looks: the gold leads to the bank, the eternium to smelting and the
            // reforge currency to the battles.
            Popup<QLNotEnoughResourcesPopupBehaviour>(PopupType.NotEnoughResourcesPopup, popup =>
            {
                var groups = new QLNotEnoughResourcesButtonGroupBehaviour[3];
                for (var i = 0; i < groups.Length; i++)
                {
                    var group = groups[i] = ChildOf<QLNotEnoughResourcesButtonGroupBehaviour>(popup);
                    group.Button = ChildOf<QLButtonLoader>(group);
                    group.BigDescriptionTF = ChildOf<TMPro.TextMeshProUGUI>(group);
                    group.SmallDescriptionTF = ChildOf<TMPro.TextMeshProUGUI>(group);
                    group.SmallStillLeftTF = ChildOf<TMPro.TextMeshProUGUI>(group);
                    group.GetXTF = ChildOf<TMPro.TextMeshProUGUI>(group);
                    group.GetXIconParent = ChildOf<RectTransform>(group);
                    Click(group.Button, popup.OnButtonPressed, i);
                }
                Set(popup, "_buttons", groups);
                var looks = ScriptableObject.CreateInstance<NotEnoughResourcesPopupPredefinedSettings>();
                looks.Popups = new[]
                {
                    Resource(GoldTpl, "B_BANK_COLLECT_GOLD", Place.Bank),
                    Resource(EterniumTpl, "B_SMELT", Place.ForgeSmelt),
                    Resource(ReforgeCurrencyTpl, "B_FIGHT", Place.Battle),
                };
                Set(popup, "_popupPredefinedSettings", looks);
            });
        }

        /// <summary>A resource's look on the not-enough-resources popup: one button, its title and the place it leads to.</summary>
        private static NotEnoughResourcesPopupSettings Resource(uint template, string title, Place place)
        {
            var button = ScriptableObject.CreateInstance<NotEnoughResourcesButtonSettings>();
            button.TitleLexiconTag = title;
            button.OnClickGoToPlace = place;
            var resource = ScriptableObject.CreateInstance<NotEnoughResourcesPopupSettings>();
            resource.ItemTplId = template;
            resource.Buttons = new[] { button };
            return resource;
        }

        /// <summary>The handler with its argument that a layout wires to a button's click (a button loader's, which its button raises).</summary>
        private static void Click(QLButtonLoader button, UnityEngine.Events.UnityAction<int> handler, int argument)
        {
            UnityEditor.Events.UnityEventTools.AddIntPersistentListener((UnityEngine.Events.UnityEvent)Get(button, "_onClick"), handler, argument);
        }
    }
}
