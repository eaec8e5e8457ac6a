namespace Questland
{
	/// <summary>
	/// World contract with a single entry point, EnterWorld.
	/// </summary>
	public interface IWorld
	{
        void EnterWorld();
    }
}
