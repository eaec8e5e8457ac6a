using System;
using Tornelia.Questland.Battle;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// A passive effect or battle bonus; two are the same effect when their IDs match.
	/// </summary>
	public interface IPassiveEffectModel : IModel, IEquatable<IPassiveEffectModel>
	{
		PassiveEffect.InitialStats Stats { get; }
	}
}
