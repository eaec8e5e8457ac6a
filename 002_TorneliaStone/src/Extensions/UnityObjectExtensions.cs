/*
 * Reports a component as destroyed when it, its transform or its game object compares equal to
 * null.
 */
using UnityEngine;

namespace Tornelia.Stone.Extensions
{
	public static class UnityObjectExtensions
	{
		public static bool Destroyed(this Component engineObject)
		{
			return engineObject == null || engineObject.transform == null || engineObject.gameObject == null;
		}
	}
}
