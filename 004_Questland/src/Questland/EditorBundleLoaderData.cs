using System;
using Tornelia.Stone;

namespace Questland
{
	/// <summary>
	/// The data of the asset bundles built on the developer's machine, read before the hero is
	/// prepared when the game runs on local bundles. Outside the editor there is none to read: it
	/// warns, like the alternative bundle loading, and goes on.
	/// </summary>
	public static class EditorBundleLoaderData
	{
		public static void ObtainData(Action onObtained)
		{
			GLog.Warning("Tried to obtain editor bundle data in non-editor environment");
			onObtained?.Invoke();
		}
	}
}
