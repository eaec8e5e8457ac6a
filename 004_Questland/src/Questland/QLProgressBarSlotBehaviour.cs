/*
 * Switches one progress bar step between four looks by toggling four child objects: finished, not
 * finished, current and boss.
 */
using UnityEngine;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLProgressBarSlotBehaviour : MonoBehaviour
	{
		[SerializeField]
		private GameObject _finished = default(GameObject);

		[SerializeField]
		private GameObject _notFinished = default(GameObject);

		[SerializeField]
		private GameObject _current = default(GameObject);

		[SerializeField]
		private GameObject _boss = default(GameObject);


        public void SetFinished ()
        {
			_finished.ChangeActive(true);
			_notFinished.ChangeActive(false);
			_current.ChangeActive(false);
			_boss.ChangeActive(false);
		}

        public void SetNotFinished()
        {
			_finished.ChangeActive(false);
			_notFinished.ChangeActive(true);
			_current.ChangeActive(false);
			_boss.ChangeActive(false);
		}

		/// <summary>
		/// Unlike the other states, two objects stay on here: the current marker is shown on top of
		/// the not-finished object.
		/// </summary>
		public void SetCurrent()
        {
			_finished.ChangeActive(false);
			_notFinished.ChangeActive(true);
			_current.ChangeActive(true);
			_boss.ChangeActive(false);
		}

		public void SetBoss()
        {
			_finished.ChangeActive(false);
			_notFinished.ChangeActive(false);
			_current.ChangeActive(false);
			_boss.ChangeActive(true);
		}
	}
}
