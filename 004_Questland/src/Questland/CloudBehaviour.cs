/*
 * Scrolls this object rightwards by 2000 units every _duration seconds and loops, moving the
 * _clouds child back by 2000 for the second half of each cycle.
 */
using UnityEngine;

namespace Questland
{
	public class CloudBehaviour : MonoBehaviour
	{
		[SerializeField] private float _duration;
		[SerializeField] private GameObject _clouds;
		
		private float _startingX;
		private float _localPosition;
		private Vector3 _lastPossiblePosition;

		private float LocalPosition
		{
			get => _localPosition;
			set
			{
				// Wraps the phase back into the 0 to 1 range, so 1.2 becomes 0.2.
				if ( value >= 1f )
				{
					_localPosition = value - 1f;
				}
				else
				{
					_localPosition = value;
				}
			}
		}
	
		private void Start()
		{
			_startingX = transform.localPosition.x;
		}
	
		private void Update()
		{
			ChangePosition();
		}

		private void ChangePosition()
		{
			LocalPosition += Time.deltaTime / _duration;

			if ( LocalPosition >= 0.5f )
			{
				_clouds.transform.localPosition = new Vector3(-2000f, 0f, 0f);
			}
			else
			{
				_clouds.transform.localPosition = new Vector3(0f, 0f, 0f);
			}

			// The lerped offset is cut to whole units; with _duration 20 and phase 0.25 the object
			// sits at its start plus 500.
			transform.localPosition = new Vector3(_startingX + (int)Mathf.Lerp(0, 2000f, LocalPosition), transform.localPosition.y);
		}
	}
}
