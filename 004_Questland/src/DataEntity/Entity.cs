using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace DataEntity
{
	/// <summary>
	/// One node of the data tree that the server replies are merged into. A node holds either a
	/// plain value or children: a reply object gives children keyed by its field names, a reply
	/// list gives children keyed by index (or by a field of the item when the path's policy says
	/// ChildKeyInsteadOfIndex). Updates merge into existing children; policies registered for a
	/// node's path run when it is created, updated or invalidated.
	/// </summary>
	public class Entity
	{
		private static int _nextUniqueId;

		private readonly Policies _policies;
		private readonly List<Entity> _children = new List<Entity>();
		private object _value;
		private bool _hasChildren;
		private bool _isList;

		public Entity(Policies policies)
			: this(policies, null, null)
		{
		}

		private Entity(Policies policies, Entity parent, object key)
		{
			_policies = policies;
			Parent = parent;
			Key = key;
			UniqueID = ++_nextUniqueId;
			FullPathString = parent == null ? "/" : (parent.Parent == null ? "/" : parent.FullPathString + "/") + KeyToString(key);
			IsValid = true;
		}

		public int UniqueID { get; private set; }
		public Entity Parent { get; private set; }
		public object Key { get; private set; }
		public string FullPathString { get; private set; }

		/// <summary>False once the entity has been removed from the tree.</summary>
		public bool IsValid { get; private set; }

		public Policy Policy
		{
			get { return _policies != null ? _policies.Get(FullPathString) : null; }
		}

		public object RawValue
		{
			get { return _value; }
		}

		/// <summary>
		/// Merges a reply (or a part of it) into this entity. Null or empty data is skipped when the
		/// path's policy disables updates with empty data.
		/// </summary>
		public void Update(object data)
		{
			var policy = Policy;
			if (IsEmpty(data) && policy != null && policy.Has<Policy.DisableUpdateWithEmptyData>())
			{
				return;
			}
			Apply(data);
		}

		private void Apply(object data)
		{
			var policy = Policy;
			var dict = data as IDictionary<string, object>;
			if (dict != null)
			{
				_value = null;
				_hasChildren = true;
				_isList = false;
				var keys = new List<object>();
				foreach (var pair in dict)
				{
					keys.Add(pair.Key);
					UpdateChild(pair.Key, pair.Value);
				}
				if (policy != null && policy.Has<Policy.RemoveChildrenWhenKeysAreDifferent>())
				{
					RemoveChildrenExcept(keys);
				}
				return;
			}

			var list = data as IList;
			if (list != null && !(data is string))
			{
				_value = null;
				_hasChildren = true;
				_isList = true;
				var keyRule = policy != null ? policy.Find<Policy.ChildKeyInsteadOfIndex>() : null;
				var keys = new List<object>();
				for (var i = 0; i < list.Count; i++)
				{
					object key = i;
					var item = list[i] as IDictionary<string, object>;
					object itemKey;
					if (keyRule != null && item != null && item.TryGetValue(keyRule.Key, out itemKey) && itemKey != null)
					{
						key = itemKey;
					}
					keys.Add(key);
					UpdateChild(key, list[i]);
				}
				// A list indexed by position is replaced as a whole; items keyed by a field are
				// merged unless the policy removes the missing ones.
				if (keyRule == null || (policy != null && policy.Has<Policy.RemoveChildrenWhenKeysAreDifferent>()))
				{
					RemoveChildrenExcept(keys);
				}
				return;
			}

			if (_hasChildren)
			{
				RemoveChildrenExcept(new List<object>());
				_hasChildren = false;
			}
			_value = data;
		}

		private void UpdateChild(object key, object data)
		{
			var child = FindChild(key);
			if (child == null)
			{
				child = new Entity(_policies, this, key);
				_children.Add(child);
				child.Apply(data);
				Log.Entity(child, EntityActionType.Create, null);
				var policy = child.Policy;
				if (policy != null)
				{
					Run(policy.OnCreate);
				}
				return;
			}

			var childPolicy = child.Policy;
			if (IsEmpty(data) && childPolicy != null && childPolicy.Has<Policy.DisableUpdateWithEmptyData>())
			{
				return;
			}
			child.Apply(data);
			Log.Entity(child, EntityActionType.Update, null);
			if (childPolicy != null)
			{
				Run(childPolicy.OnUpdate);
			}
		}

		private void RemoveChildrenExcept(List<object> keys)
		{
			var keep = new HashSet<string>();
			for (var i = 0; i < keys.Count; i++)
			{
				keep.Add(KeyToString(keys[i]));
			}
			for (var i = _children.Count - 1; i >= 0; i--)
			{
				if (!keep.Contains(KeyToString(_children[i].Key)))
				{
					RemoveAt(i);
				}
			}
		}

		private void RemoveAt(int index)
		{
			var child = _children[index];
			_children.RemoveAt(index);
			child.Invalidate();
		}

		private void Invalidate()
		{
			for (var i = _children.Count - 1; i >= 0; i--)
			{
				RemoveAt(i);
			}
			IsValid = false;
			Log.Entity(this, EntityActionType.Invalidate, null);
			var policy = Policy;
			if (policy != null)
			{
				Run(policy.OnInvalidate);
			}
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		/// <summary>Removes the child with the given key; returns false when there is none.</summary>
		public bool Remove(object key)
		{
			var s = KeyToString(key);
			for (var i = 0; i < _children.Count; i++)
			{
				if (KeyToString(_children[i].Key) == s)
				{
					RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>Removes this entity from its parent.</summary>
		public void Remove()
		{
			if (Parent != null)
			{
				Parent.Remove(Key);
			}
		}

		/// <summary>
		/// Removes this entity from its parent; the root, which has none, drops all its data
		/// instead, so the next update starts from nothing.
		/// </summary>
		public void RemoveSelf()
		{
			if (Parent != null)
			{
				Parent.Remove(Key);
				return;
			}
			RemoveChildrenExcept(new List<object>());
			_hasChildren = false;
			_value = null;
		}

		public Entity FindChild(object key)
		{
			var s = KeyToString(key);
			for (var i = 0; i < _children.Count; i++)
			{
				if (KeyToString(_children[i].Key) == s)
				{
					return _children[i];
				}
			}
			return null;
		}

		/// <summary>The entity at the path below this one, or null when a part of it is missing.</summary>
		public Entity Get(params object[] path)
		{
			var current = this;
			if (path == null)
			{
				return current;
			}
			for (var i = 0; i < path.Length && current != null; i++)
			{
				var element = path[i];
				var nested = element as object[];
				current = nested != null ? current.Get(nested) : current.FindChild(element);
			}
			return current;
		}

		public List<Entity> Children()
		{
			return new List<Entity>(_children);
		}

		public List<object> ChildrenKeys()
		{
			var keys = new List<object>(_children.Count);
			for (var i = 0; i < _children.Count; i++)
			{
				keys.Add(_children[i].Key);
			}
			return keys;
		}

		public int ChildrenCount()
		{
			return _children.Count;
		}

		/// <summary>
		/// The value converted to T: numbers, strings and bools convert into each other, enums are
		/// read from their name or number. A missing or unconvertible value gives default(T).
		/// </summary>
		public T Value<T>()
		{
			// A node of children read whole gives the reply's list or object it was made from.
			if (_hasChildren && (typeof(T) == typeof(List<object>) || typeof(T) == typeof(Dictionary<string, object>)))
			{
				var whole = Whole();
				return whole is T ? (T)whole : default(T);
			}
			return Convert<T>(_value);
		}

		private object Whole()
		{
			if (_isList)
			{
				var list = new List<object>();
				foreach (var child in _children)
					list.Add(child._hasChildren ? child.Whole() : child._value);
				return list;
			}
			var dict = new Dictionary<string, object>();
			foreach (var child in _children)
				dict[KeyToString(child.Key)] = child._hasChildren ? child.Whole() : child._value;
			return dict;
		}

		public static T Convert<T>(object value)
		{
			if (value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			try
			{
				var type = typeof(T);
				var underlying = Nullable.GetUnderlyingType(type) ?? type;
				if (underlying.IsEnum)
				{
					var text = value as string;
					if (text != null)
					{
						return (T)Enum.Parse(underlying, text, true);
					}
					return (T)Enum.ToObject(underlying, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				if (underlying == typeof(bool))
				{
					var text = value as string;
					if (text != null)
					{
						return (T)(object)(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
					}
					return (T)(object)(System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0);
				}
				if (underlying == typeof(string))
				{
					return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);
				}
				if (value is bool && underlying != typeof(bool))
				{
					value = (bool)value ? 1 : 0;
				}
				return (T)System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				Log.Exception(e);
				return default(T);
			}
		}

		internal static string KeyToString(object key)
		{
			return key == null ? string.Empty : System.Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		private static bool IsEmpty(object data)
		{
			if (data == null)
			{
				return true;
			}
			var dict = data as IDictionary<string, object>;
			if (dict != null)
			{
				return dict.Count == 0;
			}
			var list = data as IList;
			return list != null && !(data is string) && list.Count == 0;
		}
	}
}
