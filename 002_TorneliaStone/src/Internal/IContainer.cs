namespace Tornelia.Stone.Internal
{
	/// <summary>
	/// The framework's view of a dependency container: bind instances, bind types as one shared
	/// instance, and resolve. Shared instances are made on first resolve.
	/// </summary>
	public interface IContainer
	{
		void BindInstance<T>(T instance);

		/// <summary>
		/// Binds TContract to an existing instance of TConcrete.
		/// </summary>
		void BindToInstance<TContract, TConcrete>(TConcrete instance) where TConcrete : TContract;

		void BindAsSingle<T>();

		/// <summary>
		/// Binds TContract to one shared TConcrete, the same object that a BindAsSingle of
		/// TConcrete gives.
		/// </summary>
		void BindToAsSignle<TContract, TConcrete>() where TConcrete : TContract;

		T Resolve<T>();

		/// <summary>
		/// null when nothing is bound for T.
		/// </summary>
		T TryResolve<T>() where T : class;

		void Inject(object target);
	}
}
