namespace Questland
{
	/// <summary>
	/// Which colour of the hero a layer of his generated avatar takes: none (drawn as it is), the
	/// body's skin colour or the hair colour. The value is the layer's colour index, 0 for none.
	/// </summary>
	public enum AvatarColoringType
	{
		None,
		Body,
		Hair,
	}
}
