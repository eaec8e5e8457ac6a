
/*
 * Reads a notification's text and its send time, a Unix timestamp; SecondsLeft is the time from
 * now until that send date, negative once it has passed.
 */
namespace Questland
{
	public class EventNotification : InfoEntityData
	{
		public EventNotification(DataEntity.InterEntity entity) : base(entity)
		{

		}

		public long Date
		{
			get { return Entity.Value<long>(false, "date"); }
		}

		public System.DateTime SendDate
		{
			get
			{
				return Timer.UnixTimeStampToDateTime(Date);
			}
		}

		public double SecondsLeft
		{

			get { return (SendDate - System.DateTime.Now).TotalSeconds; }
		}

		public string Message
		{
			get { return Entity.Value<string>(false, "text"); }
		}
	}

}
