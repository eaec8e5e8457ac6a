/*
 * One colour swatch in the barber shop. Swatches form two groups, skin and non-skin, and the
 * DeselectBarberShopColor event keeps selection within a group exclusive. A selecting swatch
 * raises the event with its group flag, and every swatch of that group that receives it hides its
 * border. SetSlot must run before selection so that the colour, index, group and callback are set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBodyColorSlot : ExtendedMonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private Image _border;

		public Color Color;
        private bool _skinColorSlot;
        private int _colorIndex;
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SelectSlot();
            }
        }

        private Action<bool, int> _onColorSelected;
        public int ColorIndex{ get{ return _colorIndex; } }


        protected override void Awake()
        {
            ListenToEvents(GameEventType.DeselectBarberShopColor);
            base.Awake();
        }
        
        protected override void OnGameEvent( GameEvent gameEvent )
        {
            switch (gameEvent.Type)
            {
                case GameEventType.DeselectBarberShopColor:
                    // Events without a parameter are ignored; otherwise the boolean is compared
                    // with this slot's group.
                    if (gameEvent.Parameter != null && (bool) gameEvent.Parameter == _skinColorSlot)
                    {
                        IsSelected = false;
                    }
                    break;
            }
            base.OnGameEvent(gameEvent);
        }
        
        private void SelectSlot()
        {
            _border.gameObject.SetActive(_isSelected);
        }

        public void SetSlot(Color color, int index, bool skinColorSlot, Action<bool, int> onColorSelected)
        {
			Color = color;
			_colorIndex = index;
            _skinColorSlot = skinColorSlot;
            _background.color = color;
            _onColorSelected = onColorSelected;
        }

        /// <summary>
        /// Without a callback, the group's selection is still cleared but this slot stays
        /// unselected. Otherwise it marks itself selected and reports its group flag and colour
        /// index.
        /// </summary>
        public void ItemSelected()
        {
            GameMaster.Events.Rise(GameEventType.DeselectBarberShopColor, _skinColorSlot);
            if (_onColorSelected == null)
                return;

            IsSelected = true;
            _onColorSelected.Invoke(_skinColorSlot, _colorIndex);
        }
    }
}
