/*
 * Keeps the journey missions, treating two entries with the same Id as the same mission, and
 * answers which mission is current, which are completed and how many remain. The current mission
 * is marked only by the Current flag on each mission's data, which the two SetCurrentMission
 * overloads set or clear.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class JourneyMissions : MultiDataContainer<Mission, JourneyData>
	{
		protected override bool AreSame(JourneyData a, JourneyData b)
		{
			return a.Id == b.Id;
		}

		protected override Mission Create(JourneyData data)
		{
			return DataObject<JourneyData>.Create<Mission>(data);
		}

		public int Count
		{
			get { return Objects.Count; }
		}

		public List<Mission> GetAll()
		{
			return new List<Mission>(Objects);
		}

		public bool AreAllCompleted()
		{
			for (int i = 0; i < Objects.Count; i++)
			{
				if (!Objects[i].Completed)
				{
					return false;
				}
			}

			return true;
		}

		public Mission CurrentMission
		{
			get
			{
				// Returns the first flagged mission in list order if several are flagged.
				for (int i = 0; i < Objects.Count; i++)
				{
					if (Objects[i].Current)
					{
						return Objects[i];
					}
				}

				return null;
			}
		}

		public bool IsOnJourney()
		{
			return CurrentMission != null && !IsJourneyDone();
		}

		public void SetCurrentMission(uint id)
		{
			// Does not break, so every mission with this id is flagged; other missions keep their
			// Current flag.
			for (int i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].ID == id)
				{
					Objects[i].Data.EndTime = Objects[i].TravelTime;
					Objects[i].Data.Current = true;
				}
			}
		}

		public void SetCurrentMission(Mission mission)
		{
			if (mission == null)
			{
				// A null mission clears the Current flag on every mission.
				for (int i = 0; i < Objects.Count; i++)
				{
					if (Objects[i].Current)
					{
						Objects[i].Data.Current = false;
					}
				}
			}
			else
			{
				var existing = GetMissionById(mission.ID);

				if (existing == null)
				{
					// An unknown mission is added as given, without touching its EndTime or
					// Current values.
					AddObject(mission);
				}
				else
				{
					existing.Data.EndTime = existing.Data.TravelTime;
					existing.Data.Current = true;
				}
			}
		}

		public Mission GetMissionById(uint id)
		{
			foreach (var mission in Objects.Each())
			{
				if (mission.ID == id)
				{
					return mission;
				}
			}

			return null;
		}

		public int AvailableJourneyMissions()
		{
			int count = 0;
			// E.g. five missions with two completed gives 3.
			for (int i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].Completed)
				{
					continue;
				}

				count++;
			}

			return count;
		}

		public bool IsJourneyDone()
		{
			for (int i = 0, len = Objects.Count; i < len; i++)
			{
				if (Objects[i].Completed)
				{
					return true;
				}
			}

			return false;
		}
	}
}
