using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Pet skill upgrade popup, opened from the pet popup with the pet: its skills and the highest
    /// skill level its evolve level allows.
    /// </summary>
    public class UUIUpgradePetSkillPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private QLPetSkillsPrefabBehaviour _skills;
        [SerializeField] private TextMeshProUGUI _maxSkillLevel;

        private GearItem _pet;

        public override TweenBase Show(object parameter)
        {
            _pet = parameter as GearItem;
            _skills.Setup(_pet);
            _maxSkillLevel.text = _pet == null ? string.Empty : string.Format("MAX {0}", _pet.GetPetMaxSkillLevel());
            return base.Show(parameter);
        }
    }
}
