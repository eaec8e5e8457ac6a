/*
 * Maps barber-shop body part rows from the server onto BodyPart entries in
 * GameMaster.World.BarberShop. Each row is a positional list. GetTargetObject finds the existing
 * part by the ID in item 0, ParseData fills in its data, and NotifyFinished raises
 * NewBarberShopItems. Dictionary payloads are ignored.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BodyPartParser : Parser<BodyPart, BodyPartData>
    { 
        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewBarberShopItems);
        }

        protected override BodyPart GetTargetObject(List<object> data)
        {
            int id = 0;
            if (TryParseFromList(0, data, ref id))
            {
                return GameMaster.World.BarberShop.GetBodyPartByID(id);
            }
            return null;
        }
        
        protected override void ParseData(Dictionary<string, object> data, BodyPartData storage) { }

        protected override void ParseData(List<object> data, BodyPartData storage)
        {
            TryParseFromList(0, data, ref storage.ID);
            TryParseFromList(1, data, ref storage.OrderBy);
            TryParseFromList(2, data, ref storage.IsStarting);
            TryParseFromList(3, data, ref storage.Name);
            TryParseEnumFromList(4, data, ref storage.BodyElement, ServerDictionary.GetBodyPart);
            TryParseFromList(5, data, ref storage.RequiredLevel);
            TryParseFromList(6, data, ref storage.PriceGold);
            TryParseFromList(7, data, ref storage.PricePremium);
            TryParseFromList(8, data, ref storage.GraphicsID);

            // The list is cleared first, so parsing the same part again replaces its graphics list
            // instead of appending to it.
            storage.BodyPartGraphicInfoDatas.Clear();

            int indexLoop = 9;
            int lastIndex = 22; // actual url assets

            // Items 9 to 22 inclusive are up to 14 optional [id, name] graphic slots. Missing or
            // non-list slots are skipped, so the list can hold fewer than 14 entries.
            for (; indexLoop <= lastIndex; indexLoop++)
            {
                List<object> bodyPartUrlData = ConvertToList(indexLoop, data);
                if (bodyPartUrlData != null)
                {
                    BodyPartGraphicInfoData info = new BodyPartGraphicInfoData();
                    TryParseFromList(0, bodyPartUrlData, ref info.Id); // 0 BodyPartGraphicId
                    TryParseFromList(1, bodyPartUrlData, ref info.Name); // 1 Name

                    storage.BodyPartGraphicInfoDatas.Add(info);
                }
            }
        }

        protected override MultiDataContainer<BodyPart, BodyPartData> GetMultipleContainer() 
        { 
            return GameMaster.World.BarberShop; 
        }
    }
}
