namespace Questland
{
	using Tornelia.Stone.Network;

	public class Tavern
	{
        public readonly TavernEnergy TavernEnergy = new TavernEnergy();
    }

	/// <summary>
	/// Values are seconds as sent by the server.
	/// </summary>
	public class TavernEnergy : DataObject<TavernEnergyData>
	{
		public int EnergyAvailableInSec { get { return Data.EnergyAvailableInSec; } }
		public int EnergyNotAvailableInSec { get { return Data.EnergyNotAvailableInSec; } }
	    public int Energy { get { return Data.Energy; } }
	}
}
