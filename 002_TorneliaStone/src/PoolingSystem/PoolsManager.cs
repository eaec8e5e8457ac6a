using System;
using System.Collections.Generic;

namespace Tornelia.Stone.PoolingSystem
{
	/// <summary>
	/// Named pools of reusable objects. A pool is made from a template and filled with copies up front;
	/// taking from an empty pool makes a new copy, and giving back parks the object again. A pool
	/// keeps at most its capacity of parked objects: one given back to a full pool is destroyed. How
	/// objects are copied, parked and destroyed is given by the owner, so the pools know nothing of the
	/// engine.
	/// </summary>
	public class PoolsManager
	{
		private class Pool
		{
			public IPoolObject Template;
			public int Capacity;
			public readonly Stack<IPoolObject> Parked = new Stack<IPoolObject>();
			public readonly HashSet<IPoolObject> Contents = new HashSet<IPoolObject>();
		}

		private readonly Action<IPoolObject> _park;
		private readonly Action<IPoolObject> _destroy;
		private readonly Func<IPoolObject, IPoolObject> _instantiate;
		private readonly Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();

		public PoolsManager(Action<IPoolObject> park, Action<IPoolObject> destroy, Func<IPoolObject, IPoolObject> instantiate)
		{
			_park = park;
			_destroy = destroy;
			_instantiate = instantiate;
		}

		/// <summary>
		/// True when the manager can copy and park objects.
		/// </summary>
		public bool IsInitialized
		{
			get { return _park != null && _destroy != null && _instantiate != null; }
		}

		/// <summary>
		/// Makes the pool of that name from the template and parks capacity copies in it. A pool made
		/// again keeps its parked objects and takes the new template and capacity.
		/// </summary>
		public void InitializePool(string poolName, IPoolObject template, int capacity)
		{
			if (!IsInitialized || string.IsNullOrEmpty(poolName) || template == null)
			{
				GLog.Error("Can't initialize pool " + poolName + ": no template or the manager is not initialized");
				return;
			}

			Pool pool;
			if (!_pools.TryGetValue(poolName, out pool))
			{
				pool = new Pool();
				_pools[poolName] = pool;
			}

			pool.Template = template;
			pool.Capacity = Math.Max(0, capacity);

			while (pool.Parked.Count < pool.Capacity)
			{
				var copy = _instantiate(template);
				if (copy == null)
					break;

				Park(pool, copy);
			}
		}

		/// <summary>
		/// An object of the pool: a parked one when there is one, otherwise a new copy of the template.
		/// Null for an unknown pool.
		/// </summary>
		public T GetPrefab<T>(string poolName) where T : class, IPoolObject
		{
			Pool pool;
			if (poolName == null || !_pools.TryGetValue(poolName, out pool))
			{
				GLog.Error("There is no pool " + poolName);
				return null;
			}

			IPoolObject result = null;
			while (result == null && pool.Parked.Count > 0)
			{
				result = pool.Parked.Pop();
				pool.Contents.Remove(result);
			}

			if (result == null)
				result = _instantiate(pool.Template);

			return result as T;
		}

		/// <summary>
		/// Parks the object in its pool again. Returning an object twice parks it once; one returned to
		/// a full pool, or to an unknown pool, is destroyed.
		/// </summary>
		public void ReturnToPool(string poolName, IPoolObject poolObject)
		{
			if (poolObject == null)
				return;

			Pool pool;
			if (poolName == null || !_pools.TryGetValue(poolName, out pool))
			{
				_destroy(poolObject);
				return;
			}

			if (pool.Contents.Contains(poolObject))
				return;

			if (pool.Parked.Count >= pool.Capacity)
			{
				_destroy(poolObject);
				return;
			}

			Park(pool, poolObject);
		}

		private void Park(Pool pool, IPoolObject poolObject)
		{
			_park(poolObject);
			pool.Parked.Push(poolObject);
			pool.Contents.Add(poolObject);
		}
	}
}
