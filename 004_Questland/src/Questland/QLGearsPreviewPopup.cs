/*
 * Lists a set of gear items in a scrolling popup. Show takes a Config, and any other parameter
 * leaves it null so no slots appear. Setup hides every cached slot, then activates or spawns one
 * slot per list index, fills it and scrolls to the top. Slots are kept across showings and reused
 * by index. Any slot beyond the current item count stays hidden.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLGearsPreviewPopup : GenericPopupBehaviour
    {
        public class Config
        {
            public List<GearItem> GearItemsToShow;
        }

        [SerializeField]
        private GameObject _gearsPreviewSlotPrefab;
        [SerializeField]
        private ScrollRect _scrollView;
        [SerializeField] 
        private TextMeshProUGUI _infoLabel;
        [SerializeField]
        private TextMeshProUGUI _headerLabel;
        [SerializeField]
        private QLButtonLoader _closeButton;
        [SerializeField]
        private Transform _slotParent;

        private Config _config;
        /// <summary>
        /// Keyed by the position in GearItemsToShow, not by the gear, so a slot is reused for
        /// whatever item holds that index.
        /// </summary>
        private readonly Dictionary<int, QLGearPreviewSlot> _spawnedSlots = new Dictionary<int, QLGearPreviewSlot>();

        private List<GearItem> Items => _config?.GearItemsToShow;

        protected override void UpdateLocalization()
        {
            // All three texts are upper-cased before the base refresh runs.
            _closeButton.UpdateContent(Lexicon.Get(LexiconTags.B_CLOSE).ToUpper());
            _infoLabel.text = Lexicon.Get(LexiconTags.I_GEARS_REWARD_PREVIEW_POPUP_INFO).ToUpper();
            _headerLabel.text = Lexicon.Get(LexiconTags.T_GEARS_REWARD_PREVIEW_POPUP_HEADER).ToUpper();
            base.UpdateLocalization();
        }

        public override TweenBase Show(object parameter)
        {
            _config = parameter as Config;
            Setup();
            return base.Show(parameter);
        }
        
        private void Setup()
        {
            ResetSpawnedSlot();
            SetupSlots();
            ResetScrollView();
        }

        private void ResetScrollView()
        {
            // In a ScrollRect, 1 is the top of the content.
            _scrollView.verticalNormalizedPosition = 1;
        }

        private void SetupSlots()
        {
            if(Items == null)
                return;
            for (int i = 0; i < Items.Count; i++)
            {
                var gear = Items[i];
                // A null entry leaves its index's slot hidden from the earlier reset.
                if(gear == null)
                    continue;
                var slot = GetSlot(i);
                slot.Setup(gear);
            }
        }
        
        private void ResetSpawnedSlot()
        {
            foreach (var kvp in _spawnedSlots.Each())
            {
                kvp.Value.gameObject.SetActive(false);
            }
        }
        
        private QLGearPreviewSlot GetSlot(int index)
        {
            // The second check catches a slot object that Unity has destroyed while its entry is
            // still in the dictionary.
            if (_spawnedSlots.ContainsKey(index) && _spawnedSlots[index] != null)
            {
                _spawnedSlots[index].gameObject.SetActive(true);
                return _spawnedSlots[index];
            }
      
            var spawned = Instantiate(_gearsPreviewSlotPrefab);
            if (spawned == null)
            {
                Log.Message(MessageType.Error,"Prefab is null");
                return null;
            }
            // The spawned slot takes the popup's own layer.
            ResourceLoader.SetLayer(spawned.transform, gameObject.layer);
            spawned.transform.SetParent(_slotParent);
            spawned.transform.localScale = Vector3.one;
            spawned.transform.localPosition = Vector3.zero;
            var item = spawned.GetComponent<QLGearPreviewSlot>();
            if (item == null)
            {
                Log.Message(MessageType.Warning, "spawned slot dont have correct behaviour");
                return null;
            }
            
            // Cached only after the slot component is found, so a failed spawn is retried at the
            // next showing.
            _spawnedSlots[index] = item;
            return item;
        }

        public void OnClickClosePopupButton()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }
    }
}
