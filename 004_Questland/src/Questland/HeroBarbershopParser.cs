/*
 * Tracks which barber shop body parts the hero owns, in World.BarberShop. A batch first marks
 * every part as not purchased, then locates each listed part by the int id at index 0. A bare int
 * payload marks one part as purchased, and NewBarberShopItems is raised when parsing finishes.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class HeroBarbershopParser : Parser<BodyPart, BodyPartData>
    {
        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewBarberShopItems);
        }

        protected override BodyPart GetTargetObject(List<object> data)
        {
            var id = 0;
            
            // Returns null when the first element is not an int.
            if (TryParseFromList(0, data, ref id))
                return GameMaster.World.BarberShop.GetBodyPartByID(id);
            
            return null;
        }

        protected override void ParseData(Dictionary<string, object> data, BodyPartData storage) { }

        public override void ParseCustom(object data)
        {
            // Only a boxed int is accepted. Any other value, including other numeric types, is
            // ignored.
            if (!(data is int)) return;
            var id = (int) data;
            GameMaster.World.BarberShop.HeroPurchasedPart(id);
        }

        protected override MultiDataContainer<BodyPart, BodyPartData> GetMultipleContainer()
        {
            return GameMaster.World.BarberShop;
        }

        protected override void BeforParseMultiple()
        {
            // Runs before a batch so that parts missing from the server's list end up not
            // purchased.
            GameMaster.World.BarberShop.MarkAllPartNotPurchased();
        }
    }
}
