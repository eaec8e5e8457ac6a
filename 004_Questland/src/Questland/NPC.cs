/*
 * Wraps NPC data behind read-only id, name and type. It also maps each facial expression to the
 * bracketed tag, such as "[angry]", that marks it inside dialog text.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using System.Collections.Generic;

using Tornelia.Stone.Resources;

namespace Questland
{
	public class NPC : DataObject<NPCData>
	{
		public uint ID => Data.Id;

		public string Name => Data.Name;

		public NPCType Type => Data.Type;

		public enum ExpressionType
		{
			Neutral,
			Angry, 
			Happy, 
			Happy_2, 
			Sad, 
			Surprised
		}
		
		/// <summary>
		/// Neutral has no entry, so it maps to no tag.
		/// </summary>
		static Dictionary<ExpressionType, string> _expressions = 
			new Dictionary<ExpressionType, string>
			{
				{ExpressionType.Angry, "[angry]"}, 
				{ExpressionType.Happy, "[happy]"},
				{ExpressionType.Happy_2, "[happy_2]"}, 
				{ExpressionType.Sad, "[sad]"}, 
				{ExpressionType.Surprised, "[surprised]"}
			};
		
		public static string GetExpressionString(ExpressionType type)
		{
			string exp = string.Empty;
			// TryGetValue leaves exp null on a miss, so it is reset to empty. Neutral therefore
			// yields an empty string.
			if (!_expressions.TryGetValue(type, out exp))
				exp = string.Empty;
			return exp;
		}
	}
}
