/*
 * Fills its text with one custom text of the sub event shown by a linked panel, chosen by a
 * zero-based index. It updates only when a RefreshItemRewardIcons event arrives; a missing panel
 * or sub event clears the text and logs a warning.
 */
using TMPro;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class QLCustomEventTextBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] public int                      TextIndexFromZero;
        [SerializeField] public TextMeshProUGUI          Text;

        [SerializeField] public QLNewSubEventBehaviour SubEventPanel;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.RefreshItemRewardIcons);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RefreshItemRewardIcons:
                SetupText();
                break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void SetupText()
        {
            if (SubEventPanel == null)
            {
                Text.text = string.Empty;
                GLog.Warning("The sub event panel is not serialized in event assetbundle, search for type: QLCustomEventTextBehaviour");
                return;
            }
            SubEvent subEvent = SubEventPanel.GetSubEvent();
            if (subEvent == null)
            {
                Text.text = string.Empty;
                GLog.Warning("Can't get subevent from subevent panel in QLCustomEventTextBehaviour");
                return;
            }
            // TextIndexFromZero 0 selects the first custom text of the sub event.
            Text.text = subEvent.GetCustomTextByIndex(TextIndexFromZero);
        }
    }
}
