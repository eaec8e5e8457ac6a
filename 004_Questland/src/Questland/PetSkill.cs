/*
 * Reads one pet skill, keyed by id, from a data entity. It provides the name, description,
 * enhancement type and value. It also resolves the asset ids for the skill's icon and animation
 * through the resource manager.
 */
using Tornelia.Stone.Resources;

namespace Questland
{
    public class PetSkill : InfoEntityData
    {
        private readonly int _id;

        public PetSkill(int id, DataEntity.InterEntity entity)
            : base(entity)
        {
            _id = id;
        }

        public int Id
        {
            get { return _id; }
        }

        public AssetBundleInfo GetIconBundleInfo()
        {
            // "a1" holds the icon asset id, and "a2" below holds the animation's.
            var v = Entity.Value<int>(false, "a1");
            var abInfo = GameMaster.Resources.GetAssetBundleInfo(v);

            return abInfo;
        }
        
        public AssetBundleInfo GetSkillAnimationBundleInfo()
        {
            var v = Entity.Value<int>(false, "a2");
            var abInfo = GameMaster.Resources.GetAssetBundleInfo(v);

            return abInfo;
        }

        public string Name => Entity.Value<string>(true, "n");

        string Description => Entity.Value<string>(true, "d");

        /// <summary>
        /// The stored integer is cast directly to the enum.
        /// </summary>
        public PetSkillEnhanceType GetEnhanceType => (PetSkillEnhanceType) Entity.Value<int>(false, "enhance");

        public int EnhanceValue => Entity.Value<int>(false, "enhance_val");

        /// <summary>
        /// The level argument is unused, so every level gets the same text.
        /// </summary>
        public string GetDescription(int getPetSkillLevel)
        {
            return Description;
        }
    }
}
