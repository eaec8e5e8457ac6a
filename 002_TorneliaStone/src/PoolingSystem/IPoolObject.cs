namespace Tornelia.Stone.PoolingSystem
{
	/// <summary>
	/// An object a pool hands out and takes back. Its parent tells it before being destroyed, so it
	/// can go back to its pool instead of being destroyed along with the parent.
	/// </summary>
	public interface IPoolObject
	{
		void OnParentIsAboutToDestroy();
	}
}
