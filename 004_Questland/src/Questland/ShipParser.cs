/*
 * Rebuilds the world's journey ship list from the server. ParseMutliple empties JourneyShips
 * before the base parser fills it, so ships missing from the reply disappear. Each entry is
 * matched by id and filled field by field. NotifyFinished then adds the target ship, if there is
 * one, and raises NewJourneyShips.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ShipParser : Parser<Ship, ShipData>
    {
        private const string TagShipId = "id";
        private const string TagShipName = "name";
        private const string TagShipPriceBasic = "price_gold";
        private const string TagShipPricePremium = "price_premium";
        private const string TagShipRentTime = "rent_time";
		private const string TagShipDefault = "default";
		private const string TagShipGoldBonus = "gold_bonus";
		private const string TagShipSpeedBonus = "speed_bonus";
		private const string TagShipExpBonus = "exp_bonus";
		private const string TAG_SHIP_IMAGE_URL = "image_url";

		public override void ParseMutliple(List<object> data)
        {
            // This must run before base.ParseMutliple, or old ships would remain alongside the new
            // ones.
            GameMaster.World.JourneyShips.RemoveAll();
            base.ParseMutliple(data);
        }

        protected override Ship GetTargetObject(Dictionary<string, object> data)
        {
            int id = 0;
            // Without an id, no ship is looked up and null is returned.
            return TryParseType(TagShipId, data, ref id) ? GameMaster.World.JourneyShips.GetShipById(id) : null;
        }

        protected override void ParseData(Dictionary<string, object> data, ShipData storage)
        {
            TryParseType(TagShipId, data, ref storage.Id);
            TryParseType(TagShipName, data, ref storage.Name);
            TryParseType(TagShipPriceBasic, data, ref storage.PriceBasic);
            TryParseType(TagShipPricePremium, data, ref storage.PricePremium);
            TryParseType(TagShipRentTime, data, ref storage.RentTime);
			TryParseType(TagShipGoldBonus, data, ref storage.GoldBonus);
			TryParseType(TagShipSpeedBonus, data, ref storage.SpeedBonus);
			TryParseType(TagShipExpBonus, data, ref storage.ExpBonus);
			TryParseType(TagShipDefault, data, ref storage.IsDefault);

            // The name key is read a second time and mapped to the ship type through
            // ServerDictionary, so the type depends on the name string.
            TryParseEnumToInt(TagShipName, data, ref storage.Type, ServerDictionary.GetShipType);
            // image_url is stored as the ship's graphics id.
            TryParseType(TAG_SHIP_IMAGE_URL, data, ref storage.GraphicsID);
        }

        protected override MultiDataContainer<Ship, ShipData> GetMultipleContainer()
        {
            return GameMaster.World.JourneyShips;
        }

        public override void NotifyFinished()
        {
            Ship ship = GetTargetObject();
            if (ship != null)
            {
                GameMaster.World.JourneyShips.AddObject(ship);
            }

            GameMaster.Events.Rise(GameEventType.NewJourneyShips);
        }
    }
}
