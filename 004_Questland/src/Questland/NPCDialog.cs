/*
 * Steps through a dialog's statements one at a time, swapping "[NICK]" for the hero's name, and
 * can peek at which NPC speaks next. The index starts at 0 and advances on each successful Next.
 * Reset rewinds it so the dialog can be replayed.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Tornelia.Stone.Resources;

namespace Questland
{
	public class NPCDialog
	{
		/// <summary>
		/// NPC ids taking part in the dialog; GetAllNPCs hands back this same list instance.
		/// </summary>
		List<uint> _npcs;

		List<NPCStatement> _texts;

		public NPCDialog(uint id, List<uint> npcs, List<NPCStatement> texts)
		{
			ID = id;
			_npcs = npcs;
			_texts = texts;
		}

		public uint ID { get; private set; }

		public List<uint> GetAllNPCs()
		{
			return _npcs;
		}

		int _currentTextIndex;
		
		public void Reset() 
		{
			_currentTextIndex = 0;
		}
		
		public bool Next(out NPCStatement statement) 
		{
			// A null list or the end of the statements returns false with an empty statement, and
			// the index stays put.
			if (_texts == null || _currentTextIndex >= _texts.Count) 
			{
				statement = new NPCStatement();
				return false;
			}

			// Works on a copy, so the stored text keeps "[NICK]" and the replacement is redone on
			// every pass.
			var st = new NPCStatement() {Id = _texts[_currentTextIndex].Id, Text = _texts[_currentTextIndex].Text};
			ParseStatement(ref st);
			
			statement = st;
			_currentTextIndex++;
			
			return true;
		}
		
		/// <summary>
		/// Peeks without advancing. After Next has returned statement k, this gives the type of the
		/// NPC speaking statement k+1, found by that statement's Id.
		/// </summary>
		public NPCType NextNPC()
		{
			if (_texts == null || _currentTextIndex >= _texts.Count)
			{
				return NPCType.Unknown;
			}

			return GameMaster.World.NPCs.GetById(_texts[_currentTextIndex].Id).Type;
		}
		
		private void ParseStatement(ref NPCStatement statement)
		{
			string text = statement.Text;
			
			// replace name entry
			text = text.Replace("[NICK]", GameMaster.Hero.Stats.Name);

			statement.Text = text;
		}
		
		public int StatementsCount()
		{
			return _texts != null ? _texts.Count : 0;
		}

		public struct NPCStatement
		{
			/// <summary>
			/// Used as the NPC id: NextNPC passes it to NPCs.GetById.
			/// </summary>
			public uint Id;
			public string Text;

			public NPCStatement(uint id, string text)
			{
				Id   = id;
				Text = text;
			}
		}		
	}
}
