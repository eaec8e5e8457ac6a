// Part of the start program: the placeholders of the chat, PvP, item details and quest popups with
// what their layouts hold, the quests group's details screen, and the keyboard overlay of the chats' input.
using System.Collections.Generic;
using Questland;
using Questland.LeaguePopups;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Popups()
        {
            // The chat holds its clock: a label and the clock's format (the server's UTC time after its prefix).
            Popup<QLChatPopupBehaviour>(PopupType.Chat, chat =>
            {
                var clock = ChildOf<ChatClock>(chat);
                Set(clock, "_chatClockFormattingInfo", "[UTC ]{dd/MM HH:mm}");
                Set(clock, "_currentTimeLabel", clock.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
            });
            // The input's keyboard overlay.
            Piece<KeyboardHelper>("Prefabs/GUI/General/KeyboardHelper");
            // The promotion popup's cups: one a league and the unranked one.
            Popup<QLLeaguePromotionPopupBehaviour>(PopupType.PvpLeaguePromotionInfoPopup, p => Set(p, "_cupIcons", ObjectsOf(p, LeagueCups + 1)));
            // The item details: the looping grid's three pages (the item shown and its neighbours), a
            // page with the three orb slots (health, attack, defence) of the worn item's docked orbs,
            // and its stats' four bars (health, attack, defence, magic) on their scale's steps.
            Popup<QLItemDetailsPopupBehaviour>(PopupType.ItemComaprison, popup =>
            {
                Set(Get(popup, "_grid"), "_maxVisibleItems", 3);
                Set(popup, "_contentPrefab", Template<QLItemDetailsBehaviour>(page =>
                {
                    Set(page, "_orbSlots", ChildrenOf<QLOrbSlotBehaviour>(page, 3));
                    var stats = (Component)Get(page, "_itemStatisticsBehaviour");
                    Set(stats, "_possibleScales", new List<int> { 100, 1000, 10000, 100000 });
                    Set(stats, "_statBars", ChildrenOf<QLItemStatisticBarBehaviour>(stats, 4));
                }).gameObject);
            });
            // The quests group's details screen, whose quest slots and ranking page open the quest and ranking popups.
            Panel<QLQuestsGroupDetailsPanelRoot>(SceneSwitcher.GameplayScreen.QuestsGroupDetailsPanel, root =>
            {
                // The group's own slot on top of the quests' page, in the look of its kind (normal, event, championship).
                var details = Get(root, "_detailsPanel");
                foreach (var field in new[] { "_questSlotPrefab", "_questSlotPrefabChampionships" })
                {
                    var slot = (QLQuestsGroupSlot)Get(details, field);
                    foreach (var look in new[] { "_normalQuestsSlotSettings", "_eventQuestsSlotSettings", "_championshipsSlotSettings" })
                    {
                        var settings = ScriptableObject.CreateInstance<QLQuestsGroupSlotSettings>();
                        settings._rewardTemplate = Template<QLQuestsGroupRewardBehaviour>();
                        Set(slot, look, settings);
                    }
                }
            });
        }
    }
}
