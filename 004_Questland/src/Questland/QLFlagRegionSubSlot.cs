/*
 * One flag entry in a region list. Setup shows the flag and the selected checkbox and remembers
 * the name and callback. OnSelected hands that name back to the callback.
 */
using System;
using UnityEngine;

namespace Questland
{
    public class QLFlagRegionSubSlot : MonoBehaviour
    {
        [SerializeField] private QLFlagComponent _flagComponent;
        [SerializeField] private GameObject _checkbox;

        private Action<string> _onSelected;
        private string _countryName;

        public void Setup(string flagCode, Action<string> onSelected, bool isSelected)
        {
            // On an empty name only the warning is logged. The earlier name, callback, flag and
            // checkbox stay as they were.
            if (String.IsNullOrEmpty(flagCode))
            {
                Log.Message(MessageType.Warning, "flag name can't be null");
                return;
            }

            _countryName = flagCode;
            _onSelected = onSelected;

            _flagComponent.Load(flagCode);

            _checkbox.SetActive(isSelected);
        }

        public void OnSelected()
        {
            // Before any successful Setup there is no callback, so a selection does nothing.
            if (_onSelected == null)
            {
                return;
            }

            _onSelected(_countryName);
        }
    }
}
