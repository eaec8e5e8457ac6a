namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// The model side of a controller: it can drop its listeners and per-battle state.
	/// </summary>
	public interface IModel
	{
		void Clear();
	}
}
