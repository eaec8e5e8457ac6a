/*
 * Drives the look of one slot in a battle progress bar through two independent pairs of switches.
 * The first/middle/last methods choose which end label shows: the start label, the boss label, or
 * neither. The current/completed/not-completed methods choose the progress look. A caller sets one
 * option from each group, and each method only touches its own group's objects.
 */
using UnityEngine;

namespace Questland
{
	public class BattleProgressSlotBehaviour : MonoBehaviour
	{
		[SerializeField] private GameObject _bossLabel;

		[SerializeField] private GameObject _fillRect;

        [SerializeField] private GameObject _startLabel;

        [SerializeField] private GameObject _fillRect2;

        [SerializeField] private GameObject _sprite;

        public void SetAsFirst()
        {
            _bossLabel.SetActive(false);
            _startLabel.SetActive(true);
        }

        public void SetAsLast()
		{
			_bossLabel.SetActive(true);
            _startLabel.SetActive(false);
		}

        /// <summary>
        /// The slot being fought shows the marker sprite and the second fill. The plain fill stays
        /// off until SetAsCompleted swaps the two fills.
        /// </summary>
        public void SetAsCurrent()
        {
            _sprite.SetActive(true);
            _fillRect2.SetActive(true);
            _fillRect.SetActive(false);
        }

        public void SetAsCompleted()
        {
            _sprite.SetActive(false);
            _fillRect2.SetActive(false);
            _fillRect.SetActive(true);
        }

        public void SetAsMiddle()
        {
            _bossLabel.SetActive(false);
            _startLabel.SetActive(false);
        }

        /// <summary>
        /// Hides the sprite and both fills, so the slot shows no progress at all.
        /// </summary>
        public void SetAsNotCompleted()
        {
            _sprite.SetActive(false);
            _fillRect.SetActive(false);
            _fillRect2.SetActive(false);
        }
	}
}
