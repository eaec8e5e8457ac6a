/*
 * Names the two layouts an inventory can be shown in.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Tornelia.Questland;
using UnityEngine.Events;

namespace Questland
{
	public enum InventoryDisplay
	{
		Grid, List
	}
}
