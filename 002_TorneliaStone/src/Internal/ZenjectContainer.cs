/*
 * Implements the framework's container interface by handing every bind, resolve and inject call to
 * one Zenject DiContainer, either a new one or one passed in. Container exposes that same
 * instance, so bindings made directly through Zenject and through this class land in one place.
 */
using Zenject;

namespace Tornelia.Stone.Internal
{
	/// <summary>
	/// <see cref="IContainer"/> over a Zenject DiContainer.
	/// </summary>
	public class ZenjectContainer : IContainer
	{
		private readonly DiContainer _container;

		public ZenjectContainer() : this(new DiContainer())
		{
		}

		public ZenjectContainer(DiContainer container)
		{
			_container = container;
		}

		public DiContainer Container
		{
			get { return _container; }
		}

		public void BindInstance<T>(T instance)
		{
			_container.Bind<T>().FromInstance(instance);
		}

		/// <summary>
		/// Binds under the contract type only, so resolving TContract returns this instance while
		/// resolving TConcrete does not find it unless it is bound separately.
		/// </summary>
		public void BindToInstance<TContract, TConcrete>(TConcrete instance) where TConcrete : TContract
		{
			_container.Bind<TContract>().FromInstance(instance);
		}

		public void BindAsSingle<T>()
		{
			_container.Bind<T>().AsSingle();
		}

		public void BindToAsSignle<TContract, TConcrete>() where TConcrete : TContract
		{
			_container.Bind<TContract>().To<TConcrete>().AsSingle();
		}

		public T Resolve<T>()
		{
			return _container.Resolve<T>();
		}

		/// <summary>
		/// Zenject's TryResolve gives null when nothing is bound, which is why T must be a class.
		/// </summary>
		public T TryResolve<T>() where T : class
		{
			return _container.TryResolve<T>();
		}

		public void Inject(object target)
		{
			_container.Inject(target);
		}
	}
}
