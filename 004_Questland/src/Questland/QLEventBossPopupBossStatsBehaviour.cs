/*
 * Fills the selected-boss panel of the event boss popup. Setup is given a live boss and the static
 * trophy and medal amounts. It shows the name, level, shield and health as text and as progress
 * bars, spawns the reward icons with their item names, and hides the whole object when the boss is
 * null. ShowBossInfoPopup reuses the boss stored by the last Setup to open the enemy description
 * popup.
 */
using TMPro;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class QLEventBossPopupBossStatsBehaviour : ExtendedMonoBehaviour
    {
        /// <summary>
        /// Animation duration passed to both progress bars.
        /// </summary>
        private const float DURATION = 0.2f;

        [SerializeField] private QLProgressBar _shieldProgressBar;
        [SerializeField] private TextMeshProUGUI _shieldValue;
        [SerializeField] private QLProgressBar _healthProgressBar;
        [SerializeField] private TextMeshProUGUI _healthValue;
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private TextMeshProUGUI _levelLabel;
        [SerializeField] private QLItemIconSpawner _trophiesIcon;
        [SerializeField] private TextMeshProUGUI _trophiesText;
        [SerializeField] private QLItemIconSpawner _medalsIcon;
        [SerializeField] private TextMeshProUGUI _medalsText;

        private Boss _boss;

        public void Setup(Boss boss, int trophiesCount, int medalsCount)
        {
            // The boss is stored even when it is null, so a later ShowBossInfoPopup logs and
            // returns.
            _boss = boss;
            if (boss == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // The name label is optional in the prefab; the other labels are used without a check.
            if (_nameLabel != null)
            {
                _nameLabel.text = boss.Name.ToUpper();
            }
            
            _levelLabel.text = boss.Level.ToString();
            
            //boss shield
            _shieldValue.text = $"{QLTextIconGetter.GetSkillIcon(SkillIcon.Shield)} {StringFormatter.StatNumber(boss.CurrentShield)}/{StringFormatter.StatNumber(boss.MaxShield)}";
            // ShieldProgress comes from the boss and is not computed here.
            _shieldProgressBar.SetValue(boss.ShieldProgress, false, DURATION);
            
            //boss health
            _healthValue.text = $"{QLTextIconGetter.GetStatString(GearItem.StatType.Health, Color.white)} {StringFormatter.StatNumber(boss.CurrentHp)}/{StringFormatter.StatNumber(boss.MaxHp)}";
            _healthProgressBar.SetValue(boss.HpProgress, false, DURATION);

            //rewards
            SetupRewards(trophiesCount, medalsCount);
            // Reactivated on every valid Setup, since a null boss earlier deactivates the object.
            gameObject.SetActive(true);
        }

        private void SetupRewards(int trophiesCount, int medalsCount)
        {
            // The icons are spawned without elements, so no amount is drawn on them; the text
            // beside each one holds the item name.
            _trophiesIcon.Spawn(GameMaster.World.Config.BattleEventTrophies, trophiesCount, QLItemIconElements.None);
            _medalsIcon.Spawn(GameMaster.World.Config.BattleEventMedal, medalsCount, QLItemIconElements.None);
            
            // The items are created with amount 0 only to read their display names.
            var trophiesItem = GearItem.CreateItem(GameMaster.World.Config.BattleEventTrophies, 0);
            _trophiesText.text = trophiesItem.Name;
            var medalsItem = GearItem.CreateItem(GameMaster.World.Config.BattleEventMedal, 0);
            _medalsText.text = medalsItem.Name;
        }

        public void ShowBossInfoPopup()
        {
            // Logs and returns before any Setup, or after Setup was given a null boss.
            if (_boss == null)
            {
                GLog.Info("Cannot show boss info popup: Boss is null");
                return;
            }

            var warriorModel = _boss.GetWarriorModel();
            if (warriorModel == null)
            {
                GLog.Info("Cannot show boss info popup: boss warrior model is null");
                return;
            }
            
            // Unlike the list popup's ShowDetails, this does not set UseOnlyTopPosition.
            var param = new TalenSkillDescriptionParam
            {
                Warrior = warriorModel,
                HideOnPointerUp = false,
            };
            PopupManager.Instance.ShowPopup(PopupType.BattleEnemyDescription, param);
        }
    }
}
