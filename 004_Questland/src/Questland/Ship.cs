/*
 * Wraps one ship's data with read-only accessors; the price combines the basic and premium amounts
 * into a Currency, and the asset bundle is looked up by graphics id on each read.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;

namespace Questland
{
	public class Ship : DataObject<ShipData>
	{
		public int ID
		{
			get { return Data.Id; }
		}

		public string Label
		{
			get { return Data.Label; }
		}

		public string Name
		{
			get { return Data.Name; }
		}

		public Currency Price
		{
			get { return new Currency(Data.PriceBasic, Data.PricePremium); }
		}

		public int RentTime
		{
			get { return Data.RentTime; }
		}

		public ShipType Type
		{
			// The stored number is cast to ShipType without a range check.
			get { return (ShipType) Data.Type; }
		}

		public bool IsDefault
		{
			get { return Data.IsDefault; }
		}

		public int GoldBonus
		{
			get { return Data.GoldBonus; }
		}

		public int SpeedBonus
		{
			get { return Data.SpeedBonus; }
		}

		public int ExpBonus
		{
			get { return Data.ExpBonus; }
		}

		public AssetBundleInfo AssetBundleInfo
		{
			get { return GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID); }
		}
	}
}
