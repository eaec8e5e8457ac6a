/*
 * Looks up pet skills under "data"/"static_active_skills". Each call builds a new PetSkill wrapper
 * around the child keyed by id; nothing is cached.
 */
using Tornelia.Stone;

namespace Questland
{
    public class PetSkills
    {
        private const string MAIN_ENTITY_PATH = "static_active_skills";

        private readonly DataEntity.InterEntity _entity;

        public PetSkills()
        {
            _entity = new DataEntity.InterEntity(false, "data", MAIN_ENTITY_PATH);
        }

        public PetSkill GetSkill(int id) =>
            new PetSkill(id, new DataEntity.InterEntity(_entity, true, id));
    }
}
