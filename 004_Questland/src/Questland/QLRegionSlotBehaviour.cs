/*
 * One row in the region list. Setup sets its name, selection highlight, and a green or red icon.
 * When the row is picked it highlights itself and raises GUI_RegionSelected. Every row listens for
 * that event and highlights itself only if the chosen region is its own, so only one row stays
 * highlighted.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLRegionSlotBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _regionName;

        [SerializeField]
        private GameObject _greenIcon;

        [SerializeField]
        private GameObject _redIcon;

        [SerializeField]
        private GameObject _selected;

        private RegionType _region;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.GUI_RegionSelected);

            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Setup runs again with the stored region so the highlight matches the current
            // temporary choice. The green icon's own active state is reused to keep its colour.
            Setup(_region, _region == GameplaySettings.TemporaryRegion, _greenIcon.activeSelf);
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.GUI_RegionSelected:
                    var parameter = gameEvent.Parameter as RegionSelectedEventParam;
                    if (parameter != null)
                    {
                        // Every row hears the event, and only the row whose region matches stays
                        // highlighted.
                        _selected.gameObject.ChangeActive(parameter.Region == _region);
                    }
                    break;
            }
            base.OnGameEvent(gameEvent);
        }


        public void Setup(RegionType region, bool selected, bool green)
        {
            _region = region;
            _regionName.text = Lexicon.GetRegion(_region);
            _selected.ChangeActive(selected);
            _greenIcon.ChangeActive(green);
            // The red icon is always the opposite of the green one.
            _redIcon.ChangeActive(!green);
        }

        public void Selected()
        {
            _selected.gameObject.Activate();
            // The picker listens for this event, updates its temporary region, and closes the
            // list.
            GameMaster.Events.Rise(GameEventType.GUI_RegionSelected, new RegionSelectedEventParam { Region = _region });
        }
    }
}
