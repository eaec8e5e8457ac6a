/*
 * On every enable, fills the serialized avatar config for the current hero's ID and shows it only
 * when that ID is above zero; without a config it does nothing.
 */
using UnityEngine;

namespace Questland
{
	public class QLHeadAvaterGetter : ExtendedMonoBehaviour
	{
		[SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;

		protected override void OnEnable(){
			base.OnEnable();
			
			SetupAvatar();

		}

		private void SetupAvatar()
		{
			if(_avatarConfig == null) return;
			
			var heroId = (int) GameMaster.World.Hero.ID;
			_avatarConfig.SetupAvatar(heroId);
			_avatarConfig.ChangeActive(heroId > 0);
		}
	}
}
