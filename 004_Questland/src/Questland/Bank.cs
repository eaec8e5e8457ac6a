/*
 * Wraps the bank data: current and next-level stats, plus timing for gold that builds up since the
 * last collection. CurrentReward turns the collectable gold into a Reward, ResetCollection
 * restarts the build-up clock, and SetupTimer schedules a NewBankInfo event for when storage
 * should be full.
 */
using Tornelia.Stone;
using Tornelia.Stone.Network;

namespace Questland{
	public class Bank:DataObject<BankData>{
		public int Level{get{return Data.Level;}}
		public int RequiredUserLevel{get{return Data.RequiredUserLevel;}}
		public int UpgradeCost{get{return Data.UpgradeCost;}}
		public int Income{get{return Data.Income;}}
		public int Capacity{get{return Data.Capacity;}}
		public int GoldTime{get{return Data.GoldTime;}}
		public double TimeStamp{get{return Data.TimeStamp;}}

		public int NextLevel{get{return Data.NextLevel;}}
		public int NextRequiredUserLevel{get{return Data.NextRequiredUserLevel;}}
		public int NextUpgradeCost{get{return Data.NextUpgradeCost;}}
		public int NextIncome{get{return Data.NextIncome;}}
		public int NextCapacity{get{return Data.NextCapacity;}}

		public float SecondsFromLastCollect(){
			// Stored GoldTime is added to the seconds elapsed since TimeStamp.
			return (float)(GoldTime + (Timer.Timestamp() - TimeStamp));
		}

		public Reward CurrentReward(){
			int value=Equations.GoldToCollect(Capacity,Income);
			// Nothing to collect gives null rather than an empty reward.
			if(value<=0){
				return null;
			}
			
			RewardData rewardData=new RewardData();
			rewardData.Gold=value;
			
			return DataObject<RewardData>.Create<Reward>(rewardData);
		}

		public void ResetCollection () {
			Data.TimeStamp = Timer.Timestamp();
		}

		public void SetupTimer(){
			// Storage already full: no countdown is needed, so any pending timer is dropped.
			if(Equations.GoldToCollect(Data.Capacity,Data.Income)>=Data.Capacity){
				Timer.RemoveTimer(TimerType.BankStorage);
				return;
			}

			// Seconds to fill from empty, minus the seconds already passed: Capacity 1000 with
			// Income 3600 gives 1000/(3600/3600)=1000, and after 400 seconds since TimeStamp the
			// timer gets 600.
			int timeFor1Point = (int)(Data.Capacity/(Data.Income/3600f));            
			int timeForAll = (int)(Timer.Timestamp() - Data.TimeStamp);
			
			int timeLeft = timeFor1Point - timeForAll;
			
			Timer.AddOrUpdateTimer(TimerType.BankStorage, timeLeft, 
				() => {
					GameMaster.Events.Rise(GameEventType.NewBankInfo);
				});
		}
	}
}
