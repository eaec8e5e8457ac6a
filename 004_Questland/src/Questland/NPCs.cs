/*
 * Holds the loaded NPCs and offers static helpers for dialog text. The helpers turn a bracketed
 * expression tag into an animation name, strip the tag from displayed text and play the matching
 * voice clip. The animation name returned by GetAnimationName is also the key into the per-NPC
 * sound table.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Questland
{
	public class NPCs : MultiDataContainer<NPC, NPCData>
	{
		public NPCs()
		{
			
		}
		/// <summary>
		/// Two entries count as the same NPC only when both Id and Type match; other fields are
		/// ignored.
		/// </summary>
		protected override bool AreSame(NPCData a, NPCData b)
		{
			return a.Id == b.Id && a.Type == b.Type;
		}

		protected override NPC Create(NPCData data)
		{
			return DataObject<NPCData>.Create<NPC>(data);
		}
		
		/// <summary>
		/// Linear scan that returns the first match, or null when no NPC has this id.
		/// </summary>
		public NPC GetById(uint id)
		{
			foreach (var npc in Objects)
			{
				if (npc.ID == id) return npc;
			}

			return null;
		}
		
		/// <summary>
		/// Returns the first NPC of this type, or null.
		/// </summary>
		public NPC GetByType(NPCType type)
		{
			foreach (var npc in Objects)
			{
				if (npc.Type == type) return npc;
			}
			
			return null;
		}
		
		/// <summary>
		/// Index 0, "neutral", is the fallback returned by GetAnimationName.
		/// </summary>
		static readonly List<string> NPCExpressions = new List<string>{"neutral", "angry", "happy", "happy_2", "sad", "surprised"};
		public static string GetAnimationName(string text)
		{
			// Greedy capture up to the last "]" with no ")" in between. "[happy] Hi" gives
			// "happy", while "[sad] x [happy]" captures "sad] x [happy", which is not listed, so
			// "neutral" is returned. Null, empty or untagged text also gives "neutral".
			var expressionPattern = "\\[([^)]*)\\]";
			
			string type = string.Empty;
			
			if (!string.IsNullOrEmpty(text) && Regex.IsMatch(text,expressionPattern))
			{
				type = Regex.Match(text, expressionPattern).Groups[1].Value;
				if (NPCExpressions.Contains(type)) return type;
			}
			
			return NPCExpressions[0];
		}
		
		public static string CutOutExpression(string text)
		{
			// Lazy pattern, so only the first tag is examined. "[happy] Hi" becomes " Hi", keeping
			// the leading space.
			var expressionPattern = "\\[(.+?)\\]";
			
			if (Regex.IsMatch(text, expressionPattern))
			{
				var match = Regex.Match(text, expressionPattern);
				
				// A first tag holding a colour code returns the text whole, even if an expression
				// tag follows it.
				if (IsColorTag(match.Groups[1].Value))
				{
					return text;
				}
				
				// Replace removes every occurrence of that exact tag text, not just the first.
				text = text.Replace(match.Groups[0].Value, string.Empty);
			}
			
			return text;
		}

		/// <summary>
		/// Only Holger and Tara have clips, and "happy_2" reuses the happy clip.
		/// </summary>
		private static readonly Dictionary<NPCType,Dictionary<string,string>> NPCSounds = new Dictionary<NPCType, Dictionary<string, string>>()
		{
			{NPCType.Holger, new Dictionary<string, string>()
				{
					{"neutral",  "npc_holger_neutral"},
					{"angry",    "npc_holger_angry"},
					{"happy",    "npc_holger_happy"},
					{"happy_2",  "npc_holger_happy"},
					{"sad",      "npc_holger_sad"},
					{"surprised","npc_holger_suprised"},
				}
			},
			{NPCType.Tara, new Dictionary<string, string>()
			{
				{"neutral",  "npc_tara_neutral"},
				{"angry",    "npc_tara_angry"},
				{"happy",    "npc_tara_happy"},
				{"happy_2",  "npc_tara_happy"},
				{"sad",      "npc_tara_sad"},
				{"surprised","npc_tara_suprised"},
			}
			},
		};

		public static void PlayExpressionSound(string expresssion, NPCType type)
		{
			// An NPC type or expression missing from the table gives an empty name, and no sound
			// is played.
			var name = GetSoundName(expresssion, type);
			if (string.IsNullOrEmpty(name)) return;
			Audio.PlaySound(name);
		}

		public static void StopAllSounds()
		{
			// Stops each distinct clip name held in NPCSounds, so a clip added to that table also
			// needs adding here.
			Audio.StopSound("npc_holger_angry");
			Audio.StopSound("npc_holger_happy");
      	    Audio.StopSound("npc_holger_neutral");
      	    Audio.StopSound("npc_holger_sad");
      	    Audio.StopSound("npc_holger_suprised");
      	    Audio.StopSound("npc_tara_angry");
      	    Audio.StopSound("npc_tara_happy");
      	    Audio.StopSound("npc_tara_neutral");
      	    Audio.StopSound("npc_tara_sad");
      	    Audio.StopSound("npc_tara_suprised");
		}

		private static string GetSoundName(string expression, NPCType type)
		{
			if(NPCSounds.ContainsKey(type) && NPCSounds[type].ContainsKey(expression))
				return NPCSounds[type][expression];

			return string.Empty;
		}

		private static bool IsColorTag(string text)
		{			
			// Matches exactly six or eight hex digits, for example "FF0000" or "FF0000AA".
			var colorPattern = "^([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$";
			
			if (Regex.IsMatch(text, colorPattern))
			{
				return true;
			}
			
			return false;
		}
	}
}
