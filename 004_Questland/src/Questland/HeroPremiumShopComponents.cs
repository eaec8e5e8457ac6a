/*
 * Registers a data policy under "hero_premium_shop" that keys its children by their "slot_id"
 * value, then reads those children as HeroPremiumShopComponent wrappers. Each wrapper exposes the
 * slot ID and the "amount" value as Uses. GetAll wraps every child, and Get looks up one slot
 * directly.
 */
using DataEntity;
using System.Collections.Generic;
using Zenject;

namespace Questland {
    public class HeroPremiumShopComponent : InfoEntityData {

        public HeroPremiumShopComponent(InterEntity entity) : base(entity) { }

        public int SlotID {
            get {
                return Entity.Value<int>(true, new object[] {"slot_id" });
            }
        }

        public int Uses {
            get {
                return Entity.Value<int>(true, new object[] { "amount" });
            }
        }
    }

    public class HeroPremiumShopComponents {
        const string TAG_PREMIUM_SHOP_COMPONENTS = "hero_premium_shop";

        InterEntity _entity;

        [Inject]
        public HeroPremiumShopComponents(IDataRoot root) {
            // The policy must be registered before any lookup, because Get builds a path ending in
            // the slot ID itself rather than a list position.
            root.Policies.Add(
                DataRoot.CreatePolicyPath(TAG_PREMIUM_SHOP_COMPONENTS),
                new Policy(
                    new Policy.ChildKeyInsteadOfIndex("slot_id")
                )
            );

            _entity = new InterEntity(false, new object[] { "data", TAG_PREMIUM_SHOP_COMPONENTS });
        }

        public List<HeroPremiumShopComponent> GetAll() {
            return _entity.GetMyChildren(entity => new HeroPremiumShopComponent(entity));
        }

        public HeroPremiumShopComponent Get(int slotID) {
            // The path is data → hero_premium_shop → slotID, for example slot 3 resolves to the
            // child keyed 3. An absent slot fails IsValid and yields null.
            InterEntity slotEntity = new InterEntity(false, new object[] { "data", TAG_PREMIUM_SHOP_COMPONENTS, slotID });
            if (slotEntity.IsValid) {
                return new HeroPremiumShopComponent(slotEntity);
            }
            return null;
        }
    }
}
