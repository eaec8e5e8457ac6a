namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// The view side of a controller: it can drop what it shows and its own listeners.
	/// </summary>
	public interface IView
	{
		void Clear();
	}
}
