/*
 * A cleaner that does no cleaning; it only invokes onFinished, if given, and ignores
 * ResetWaitTime.
 */
#region

using System;

#endregion

namespace Questland
{
	public class ResourceCleanerEmpty : IResourceCleaner
	{
		public void Clean(Action onFinished = null, bool isFromScreenSwitch = false, bool force = false, bool forceResourcesUnload = false)
		{
			if (onFinished != null) onFinished();
		}

		public void ResetWaitTime()
		{
		}
	}
}
