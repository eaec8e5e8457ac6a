namespace DataEntity
{
	/// <summary>
	/// What happened to an entity of the data tree; passed to the entity log.
	/// </summary>
	public enum EntityActionType
	{
		Create,
		Update,
		Invalidate
	}
}
