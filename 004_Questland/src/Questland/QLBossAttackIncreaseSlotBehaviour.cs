/*
 * Tints one icon with one of two inspector-set colors depending on whether an attack was
 * performed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBossAttackIncreaseSlotBehaviour : MonoBehaviour
	{
		[SerializeField]
		private Image _icon = default(Image);

        [SerializeField]
        private Color _attcked;

        [SerializeField]
        private Color _notAttcked;

        public void SetAttackPerformed(bool performed)
        {
            _icon.color = performed ? _attcked : _notAttcked;
        }
	}
}
