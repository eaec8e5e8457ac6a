using System.Collections.Generic;

namespace DataEntity
{
	/// <summary>
	/// The policies of the data tree, by entity path ("/", "/data", "/data/hero" ...). Adding a
	/// policy for a path that has one already adds its rules to it.
	/// </summary>
	public class Policies
	{
		private readonly Dictionary<string, Policy> _policies = new Dictionary<string, Policy>();

		public void Add(string path, Policy policy)
		{
			if (policy == null)
			{
				return;
			}
			Policy existing;
			if (_policies.TryGetValue(path, out existing))
			{
				existing.Merge(policy);
				return;
			}
			_policies[path] = policy;
		}

		public Policy Get(string path)
		{
			Policy policy;
			return _policies.TryGetValue(path, out policy) ? policy : null;
		}
	}
}
