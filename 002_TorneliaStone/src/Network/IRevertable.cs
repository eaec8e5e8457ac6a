namespace Tornelia.Stone.Network
{
	/// <summary>
	/// Data that can be put back to its clean, empty state (on a new session or a sign-out).
	/// </summary>
	public interface IRevertable
	{
		void Clean();
	}
}
