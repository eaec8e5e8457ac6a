using System;
using System.Collections.Generic;

namespace DataEntity
{
	/// <summary>
	/// Rules for one entity path of the data tree: callbacks run when the entity is created,
	/// updated or invalidated, and how its data is merged.
	/// </summary>
	public class Policy
	{
		public abstract class Rule
		{
		}

		/// <summary>Runs after the entity at the path is created by a server reply.</summary>
		public class ExecuteOnCreate : Rule
		{
			public readonly Action Action;

			public ExecuteOnCreate(Action action)
			{
				Action = action;
			}
		}

		/// <summary>Runs after the existing entity at the path is updated by a server reply.</summary>
		public class ExecuteOnUpdate : Rule
		{
			public readonly Action Action;

			public ExecuteOnUpdate(Action action)
			{
				Action = action;
			}
		}

		/// <summary>Runs after the entity at the path is removed.</summary>
		public class ExecuteOnInvalidate : Rule
		{
			public readonly Action Action;

			public ExecuteOnInvalidate(Action action)
			{
				Action = action;
			}
		}

		/// <summary>An empty or null value leaves the entity as it is.</summary>
		public class DisableUpdateWithEmptyData : Rule
		{
		}

		/// <summary>
		/// The items of a list are keyed by the value of their field named Key (for example "id")
		/// instead of their index, so an update merges the item with the same key.
		/// </summary>
		public class ChildKeyInsteadOfIndex : Rule
		{
			public readonly string Key;

			public ChildKeyInsteadOfIndex(string key)
			{
				Key = key;
			}
		}

		/// <summary>Children whose keys are not in the new data are removed on update.</summary>
		public class RemoveChildrenWhenKeysAreDifferent : Rule
		{
		}

		private readonly List<Rule> _rules = new List<Rule>();

		public Policy(params Rule[] rules)
		{
			if (rules != null)
			{
				for (var i = 0; i < rules.Length; i++)
				{
					if (rules[i] != null)
					{
						_rules.Add(rules[i]);
					}
				}
			}
		}

		internal void Merge(Policy other)
		{
			_rules.AddRange(other._rules);
		}

		public bool Has<T>() where T : Rule
		{
			return Find<T>() != null;
		}

		public T Find<T>() where T : Rule
		{
			for (var i = 0; i < _rules.Count; i++)
			{
				var rule = _rules[i] as T;
				if (rule != null)
				{
					return rule;
				}
			}
			return null;
		}

		internal void OnCreate()
		{
			for (var i = 0; i < _rules.Count; i++)
			{
				var rule = _rules[i] as ExecuteOnCreate;
				if (rule != null && rule.Action != null)
				{
					rule.Action();
				}
			}
		}

		internal void OnUpdate()
		{
			for (var i = 0; i < _rules.Count; i++)
			{
				var rule = _rules[i] as ExecuteOnUpdate;
				if (rule != null && rule.Action != null)
				{
					rule.Action();
				}
			}
		}

		internal void OnInvalidate()
		{
			for (var i = 0; i < _rules.Count; i++)
			{
				var rule = _rules[i] as ExecuteOnInvalidate;
				if (rule != null && rule.Action != null)
				{
					rule.Action();
				}
			}
		}
	}
}
