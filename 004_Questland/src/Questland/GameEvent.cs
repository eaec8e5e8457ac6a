/*
 * Carries one game event's type, an untyped parameter and its sender, fixed at construction
 * because every setter is private.
 */
namespace Questland
{
	public class GameEvent 
	{
		public GameEvent (GameEventType type, object parameter, object sender)
        {
			Type = type;
			Parameter = parameter;
			Sender = sender;
		}

		public GameEventType Type
        {
			get;
			private set;
		}

		public object Parameter
        {
			get;
			private set;
		}

		public object Sender
        {
			get;
			private set;
		}
	}
}
