using System;
using System.Collections.Generic;

namespace DataEntity
{
	/// <summary>
	/// A path into the data tree, from the data root or from another InterEntity. It is resolved on
	/// every access, so it sees data that arrives after it was made and turns invalid when its
	/// entity is removed.
	/// </summary>
	public class InterEntity
	{
		/// <summary>The key under which replies carry their data.</summary>
		public const string ROOT = "data";

		/// <summary>The root entity that paths without a parent start from.</summary>
		public static Entity DataRoot;

		private readonly InterEntity _parent;
		private readonly object[] _path;
		private readonly bool _empty;

		/// <summary>An InterEntity that points at nothing: always invalid, with no value or children.</summary>
		public InterEntity()
		{
			_path = new object[0];
			_empty = true;
		}

		/// <summary>Points at the same entity as the given one.</summary>
		public InterEntity(InterEntity other)
			: this(other, other != null && other.IsObservable)
		{
		}

		public InterEntity(bool isObservable, params object[] pathElements)
			: this(null, isObservable, pathElements)
		{
		}

		public InterEntity(InterEntity parent, params object[] pathElements)
			: this(parent, parent != null && parent.IsObservable, pathElements)
		{
		}

		public InterEntity(InterEntity parent, bool isObservable, params object[] pathElements)
		{
			_parent = parent;
			_path = pathElements ?? new object[0];
			IsObservable = isObservable;
		}

		public bool IsObservable { get; private set; }

		public Entity Entity
		{
			get
			{
				if (_empty)
				{
					return null;
				}
				var start = _parent != null ? _parent.Entity : DataRoot;
				return start != null ? start.Get(_path) : null;
			}
		}

		public bool IsValid
		{
			get
			{
				var entity = Entity;
				return entity != null && entity.IsValid;
			}
		}

		public T Value<T>()
		{
			var entity = Entity;
			return entity != null ? entity.Value<T>() : default(T);
		}

		/// <summary>Converts the value to T; false (and default) when there is no value.</summary>
		public bool TryGetValue<T>(out T value)
		{
			var entity = Entity;
			if (entity == null || entity.RawValue == null)
			{
				value = default(T);
				return false;
			}
			value = entity.Value<T>();
			return true;
		}

		/// <summary>The value at the path below this one.</summary>
		public T Value<T>(bool isObservable, params object[] pathElements)
		{
			return new InterEntity(this, isObservable, pathElements).Value<T>();
		}

		/// <summary>The value at the path below this one, observed as this one is.</summary>
		public T Value<T>(params object[] pathElements)
		{
			return new InterEntity(this, IsObservable, pathElements).Value<T>();
		}

		public static T Value<T>(InterEntity parent, bool isObservable, params object[] pathElements)
		{
			return new InterEntity(parent, isObservable, pathElements).Value<T>();
		}

		public List<object> ChildrenKeys()
		{
			var entity = Entity;
			return entity != null ? entity.ChildrenKeys() : new List<object>();
		}

		public int ChildrenCount()
		{
			var entity = Entity;
			return entity != null ? entity.ChildrenCount() : 0;
		}

		/// <summary>Removes the entity this path points at from the tree.</summary>
		public void Remove()
		{
			var entity = Entity;
			if (entity != null)
			{
				entity.Remove();
			}
		}

		/// <summary>Merges the data into the entity this path points at.</summary>
		public void Update(object data)
		{
			var entity = Entity;
			if (entity != null)
			{
				entity.Update(data);
			}
		}

		public List<T> GetMyChildren<T>(Func<InterEntity, T> create)
		{
			return GetChildrenWithKeys((entity, key) => create(entity));
		}

		public List<T> GetMyChildrenWithKeys<T>(Func<InterEntity, object, T> create)
		{
			return GetChildrenWithKeys(create);
		}

		/// <summary>One result per child of the entity at the path below this one, in key order of arrival.</summary>
		public List<T> GetChildren<T>(Func<InterEntity, T> create, params object[] pathElements)
		{
			return GetChildrenWithKeys((entity, key) => create(entity), pathElements);
		}

		public List<T> GetChildrenWithKeys<T>(Func<InterEntity, object, T> create, params object[] pathElements)
		{
			var result = new List<T>();
			var parent = pathElements != null && pathElements.Length > 0 ? new InterEntity(this, IsObservable, pathElements) : this;
			var keys = parent.ChildrenKeys();
			for (var i = 0; i < keys.Count; i++)
			{
				result.Add(create(new InterEntity(parent, IsObservable, keys[i]), keys[i]));
			}
			return result;
		}

		public static List<T> GetChildren<T>(InterEntity parent, Func<InterEntity, T> create, params object[] pathElements)
		{
			return parent != null ? parent.GetChildren(create, pathElements) : new List<T>();
		}

		public static List<T> GetChildrenWithKeys<T>(InterEntity parent, Func<InterEntity, object, T> create, params object[] pathElements)
		{
			return parent != null ? parent.GetChildrenWithKeys(create, pathElements) : new List<T>();
		}
	}
}
