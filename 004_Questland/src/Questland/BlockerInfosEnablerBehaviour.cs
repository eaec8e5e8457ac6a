/*
 * Activates every GameObject in the serialized _infos array when the component awakes.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class BlockerInfosEnablerBehaviour : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] _infos;

		private void Awake()
		{
			for (var i = 0; i < _infos.Length; i++)
			{
				_infos[i].Activate();
			}
		}
	}
}
