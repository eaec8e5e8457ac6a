using System;

namespace Questland
{
	/// <summary>
	/// data.Create&lt;TObject&gt;() wraps server data in its data object, as
	/// DataObject&lt;TData&gt;.Create does; null data gives null.
	/// </summary>
	public static class DataObjectExtensions
	{
		public static TObject Create<TObject>(this object data) where TObject : class
		{
			if (data == null)
			{
				return null;
			}
			var obj = (TObject)Activator.CreateInstance(typeof(TObject));
			var update = typeof(TObject).GetMethod("UpdateData", new[] { data.GetType() });
			if (update == null)
			{
				throw new ArgumentException(typeof(TObject).Name + " does not hold " + data.GetType().Name);
			}
			update.Invoke(obj, new[] { data });
			return obj;
		}
	}
}
