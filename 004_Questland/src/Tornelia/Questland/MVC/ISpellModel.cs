using System;
using Tornelia.Questland.Battle;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// A warrior's spell: its stats, its cooldown and value during the battle, and the event that
	/// starts its view.
	/// </summary>
	public interface ISpellModel : IModel
	{
		Spell.InitialStats Stats { get; }
		float Value { get; }
		int CooldownLeft { get; }

		event EventHandler<SpellEventArgs> OnSpellUsed;

		void UpdateStats(Spell.InitialStats updatedStats);
		void HandleSpellHit(object sender, SpellEventArgs e);
		void HandleSpellFinished(object sender, SpellEventArgs e);
		void Use(object sender, SpellEventArgs e);
		void Reset();
	}
}
