using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of LocationDialogue, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class LocationDialogueData
	{
		public List<QLNPCDialogue.Dialogue> Dialogues = new List<QLNPCDialogue.Dialogue>();
		public int Id;
	}
}
