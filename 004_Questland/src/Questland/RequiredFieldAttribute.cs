/*
 * Field-only marker attribute; the class itself holds no data or behaviour.
 */
using UnityEngine;

namespace Questland
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class RequiredFieldAttribute : PropertyAttribute { }
}
