/*
 * Serialized data only: a list of sorting layer names and a current layer name, with no behaviour
 * here.
 */
using UnityEngine;

namespace Questland
{
	[System.Serializable]
	[ExecuteInEditMode]
	public class SortOrderNormalization : MonoBehaviour
	{
		[SerializeField] public string[] _sortingLayerNamess;

		[SerializeField] public string _currentSortingLayer = string.Empty;
	}
}
