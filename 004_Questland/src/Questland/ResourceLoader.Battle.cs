using System;
using Tornelia.Questland.MVC;
using UnityEngine;
using UnityEngine.UI;
using BattleLocationType = Tornelia.Questland.Battle.BattleLocationType;

namespace Questland
{
	/// <summary>
	/// The loader's pieces for battles: monsters of their bundles, enemy avatars, the location pagination icons and the resources kept for one battle.
	/// </summary>
	public static partial class ResourceLoader
	{
		/// <summary>
		/// Resources kept for the current battle only; the battle removes them when it ends.
		/// </summary>
		public static readonly TemporaryResources Temporary = new TemporaryResources();

		/// <summary>
		/// The monster prefab of a downloaded bundle (named as the bundle); null for no bundle.
		/// </summary>
		public static void GetMonsterFromBundle(AssetBundle bundle, Action<GameObject> onLoaded)
		{
			LoadAsync(bundle != null ? bundle.name : null, onLoaded);
		}

		/// <summary>
		/// The avatar texture of a fighter, by its avatar graphics id; null without a fighter.
		/// </summary>
		public static void GetEnemyAvatar(IWarriorModel warrior, Action<Texture2D> onLoaded)
		{
			string path = warrior != null && warrior.InitialStats != null ? GraphicsFolder + warrior.InitialStats.AvatarID : null;
			LoadAsync(path, onLoaded);
		}

		/// <summary>
		/// Puts the pagination icon of a location type (its big variant when asked) on the image.
		/// </summary>
		public static void LoadBattlePaginationSprite(BattleLocationType type, bool big, Image target)
		{
			LoadAsync<Sprite>("UUI/BattlePagination/" + type + (big ? "_big" : string.Empty), sprite =>
			{
				if (target != null)
					target.sprite = sprite;
			});
		}
	}
}
