using System;

namespace DataEntity
{
	/// <summary>
	/// Hooks through which the data tree reports what it does and the exceptions it catches; the
	/// game's data root subscribes to them.
	/// </summary>
	public static class Log
	{
		public static event Action<Entity, EntityActionType, object> LogEntity;
		public static event Action<Exception> LogException;

		internal static void Entity(Entity entity, EntityActionType type, object param)
		{
			var handler = LogEntity;
			if (handler != null)
			{
				handler(entity, type, param);
			}
		}

		internal static void Exception(Exception e)
		{
			var handler = LogException;
			if (handler != null)
			{
				handler(e);
			}
		}
	}
}
