/*
 * Shows one PvP opponent entry: Setup stores the config and fills the avatar, name, level and
 * power texts. Figth later uses the stored Id to request a fight with the current pet config, then
 * switches screens when the response arrives.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	public class QLPvpOpponentSlot : MonoBehaviour {
		public class Config {
			public int Id;
			public string Name;
			public int Level;
			public int Power;
		}

		[SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _power;
		
		private Config _config;
		
		public void Setup(Config config) {
			_config = config;
			if(_avatarConfig != null)
			{
				var id = _config.Id;
				_avatarConfig.SetupAvatar(id);
				// The avatar is hidden for ids of 0 or less.
				_avatarConfig.ChangeActive(id > 0);
			}
			_name.text =  string.Format("{0}\nLevel: {1}", _config.Name , _config.Level);
			_power.text =  string.Format("Power: {0}", StringFormatter.StatNumber(_config.Power));
		}

		public void Figth() {
			GameMaster.Network.SendRequest( new PvpFightStartRequest(_config.Id, QLPetsInventoryBehaviour.CurrentPetConfig), (PvpFightStartRequest req) => {
				
				// The screen is the arena battle when battle info exists, and the battle map
				// otherwise.
				GameMaster.Switcher.ShowScreen( GameMaster.World.CurrentBattleInfo != null ? 
					SceneSwitcher.GameplayScreen.ArenaBattle : SceneSwitcher.GameplayScreen.BattleMap);
			} );
		}
	}
}
