/*
 * Exposes a body part's data record as read-only properties and turns it into objects other code
 * uses. It builds one graphic-info wrapper for each entry in the record's graphic-info list, and a
 * gear item whose forced template carries the part's id and graphics id in the barber-shop slot.
 */
using System;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;

namespace Questland
{
	public class BodyPart : DataObject <BodyPartData>
	{
		public BodyPart()
		{
		}

		public int ID { get { return Data.ID; } }

		public string Name { get { return Data.Name; } }

		public HeroBody.Element BodyElement { get { return Data.BodyElement; } }

		public int RequiredLevel { get { return Data.RequiredLevel; } }

		public int PriceGold { get { return Data.PriceGold; } }

		public int PricePremium { get { return Data.PricePremium; } }

		public bool IsStarting { get { return Data.IsStarting; } }

		public bool Purchased { get { return Data.Purchased; } }

		/// <summary>
		/// Looked up through the resource manager on every read; nothing is cached here.
		/// </summary>
		public AssetBundleInfo AssetBundleInfo { get { return GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID); } }

		public int OrderBy { get { return Data.OrderBy; } }

		public BodyPartGraphicInfo[] GetBodyPartGraphicInfo()
		{
			BodyPartGraphicInfo[] result = new BodyPartGraphicInfo[Data.BodyPartGraphicInfoDatas.Count];
			// The result array is sized from the list first, so it keeps the list's order and
			// length.
			for (int i = 0, cnt = result.Length; i < cnt; ++i)
			{
				result[i] = DataObject <BodyPartGraphicInfoData>.Create<BodyPartGraphicInfo>(Data.BodyPartGraphicInfoDatas[i]);
			}
			return result;
		}

		public GearItem Item()
		{
			GearItem item = DataObject <ItemData>.Create<GearItem>(new ItemData());

			// The item is created from an empty ItemData, so its identity comes only from this
			// forced template.
			item.SetForcedTemplate(new ItemTemplateData
			{
				ID = (UInt32)Data.ID,
				GraphicsID = Data.GraphicsID,
				Slot = GearItem.EquipSlot.BarberShop
			});

			return item;
		}
	}
}
