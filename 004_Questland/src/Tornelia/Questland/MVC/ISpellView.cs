using System;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Plays a spell and reports the moment it hits and the moment it is over.
	/// </summary>
	public interface ISpellView : IView
	{
		event EventHandler<SpellEventArgs> OnSpellHit;
		event EventHandler<SpellEventArgs> OnSpellFinished;

		void HandleSpellUsed(object sender, SpellEventArgs e);
	}
}
