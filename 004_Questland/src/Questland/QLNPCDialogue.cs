/*
 * Plays a scripted sequence of NPC dialogue lines. ShowDialogue clears any previous NPCs, copies
 * the list, creates one hidden NpcCharacter per distinct NPCType, and shows the first line. Each
 * TestDialog call does one of three things: it completes a running cloud intro, shows the next
 * line, or, after the last line, fades out and destroys the NPCs. _dialogIndex always points at
 * the next line to show. The end callback fires when the NPC dictionary becomes empty through
 * DeleteNPC or InstantDeleteAllNPCs.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLNPCDialogue : MonoBehaviour
	{
		[Serializable]
		public class Dialogue
		{
			public QLNPCBehaviour.NPCPosition Position;
			public NPCType Type;
			public string Text;

			public Dialogue(NPCType type, string text, QLNPCBehaviour.NPCPosition position)
			{
				Type = type;
				Text = text;
				Position = position;
			}

			/// <summary>
			/// These defaults apply when a Dialogue is built with no arguments.
			/// </summary>
			public Dialogue()
			{
				Type = NPCType.Holger;
				Text = "Hey, my name is Holger";
				Position = QLNPCBehaviour.NPCPosition.Left;
			}
		}

		[SerializeField] private Canvas _mainPanel;
		[SerializeField] private RectTransform _npcParent;
		[SerializeField] private Image _background;

		/// <summary>
		/// When a line containing this marker is left behind, its speaker is hidden (see
		/// ParseDialogue).
		/// </summary>
		private const string TAG_HIDE_NPC = "(disappears)";

		private bool _skip;
		/// <summary>
		/// This is the index of the next line to show. After the ending step it rises to Count + 1,
		/// which TestDialog checks for.
		/// </summary>
		private int _dialogIndex;
		private Action _onEnd;

		private List<Dialogue> _dialogues = new List<Dialogue>();
		private readonly Dictionary<NPCType, NpcCharacter> _npcs = new Dictionary<NPCType, NpcCharacter>();

		public void ShowDialogue(List<Dialogue> dialogues, Action OnEnd, bool showBackground)
		{
			if (dialogues == null)
			{
				return;
			}

			// Passing false removes the previous NPCs without firing the previous end callback.
			InstantDeleteAllNPCs(false);
			Reset();

			_onEnd = OnEnd;

			// Only the list is copied. The Dialogue objects are shared with the caller, and
			// NextDialog may rewrite their Position.
			_dialogues = new List<Dialogue>(dialogues);
			_background.gameObject.SetActive(showBackground);
			_mainPanel.gameObject.SetActive(true);

			// Create All NPCs
			for (int i = 0; i < _dialogues.Count; i++)
			{
				// CreateNPC ignores types it already has, so each NPCType gets one character,
				// placed by its first line.
				CreateNPC(_dialogues[i].Type, _dialogues[i].Position);
			}

			NextDialog();
		}

		public void TestDialog()
		{
			if (_dialogIndex > _dialogues.Count)
			{
				FinishCloudAnimationOut(() =>
				{
					if (_npcs.Count > 0)
					{
						InstantDeleteAllNPCs();
					}
				});

				if (_npcs.Count == 0)
				{
					EndDialogue();
				}

				return;
			}

			NextDialog();
		}

		private void NextDialog()
		{
			CleanupNPCList();

			// While a visible NPC's cloud intro runs, the call only completes that intro. A tap
			// therefore first completes the animation and then advances.
			if (_npcs.Count == 0 || IsFinishingCloudAnimationIn())
			{
				return;
			}

			// Check if dialog is finished
			if (_dialogIndex >= _dialogues.Count)
			{
				_dialogIndex += 1;
				EndDialogue();
				return;
			}

			// Hide current npc's cloud animation and text
			if (_dialogIndex > 0)
			{
				NpcCharacter currentNPC = _npcs[_dialogues[_dialogIndex - 1].Type];
				NpcCharacter nextNPC = _npcs[_dialogues[_dialogIndex].Type];

				currentNPC.Reset();
				currentNPC.SetNPCColor(false);
				// The line just finished is parsed here, so a "(disappears)" marker hides its
				// speaker after that line.
				ParseDialogue(_dialogues[_dialogIndex - 1]);

				// Check if the next dialogue is performed by the same Npc.
				// If positions are same then keep the character at the same position
				// otherwise swap the positions.
				if (currentNPC.GetyNpcType() == nextNPC.GetyNpcType())
				{
					// When the same speaker continues, they keep their side.
					_dialogues[_dialogIndex].Position = _dialogues[_dialogIndex - 1].Position;
				}
				else if (currentNPC.GetyNpcType() != nextNPC.GetyNpcType() && _dialogues[_dialogIndex].Position == _dialogues[_dialogIndex - 1].Position)
				{
					// When a different speaker would share the side, the next line's side is
					// flipped: Left to Right, or Right to Left.
					_dialogues[_dialogIndex].Position = _dialogues[_dialogIndex].Position == QLNPCBehaviour.NPCPosition.Left ? QLNPCBehaviour.NPCPosition.Right : QLNPCBehaviour.NPCPosition.Left;
				}

				if (currentNPC.GetyNpcType() != nextNPC.GetyNpcType())
				{
					currentNPC.FadeOutTextCloud(null);
					currentNPC.RemoveCloudAnimation();

					// Any NPC that is neither the previous nor the next speaker is hidden.
					foreach (var npc in _npcs.Each())
					{
						if (npc.Value.GetyNpcType() != currentNPC.GetyNpcType() && npc.Value.GetyNpcType() != nextNPC.GetyNpcType())
						{
							npc.Value.gameObject.SetActive(false);
						}
					}
				}
			}

			// Show next Npc
			_npcs[_dialogues[_dialogIndex].Type].gameObject.SetActive(true);
			_npcs[_dialogues[_dialogIndex].Type].SetNPCColor(true);
			_npcs[_dialogues[_dialogIndex].Type].Show(_dialogues[_dialogIndex].Position, _dialogues[_dialogIndex].Text);
			_npcs[_dialogues[_dialogIndex].Type].MoveToFront();
			// The index moves past the line just shown.
			_dialogIndex++;
		}

		private void CleanupNPCList()
		{
			foreach (var npc in _npcs.Each())
			{
				if (npc.Value == null || npc.Value.Destroyed())
				{
					DeleteNPC(npc.Key, true);
				}
			}
		}

		/// <summary>
		/// Returns true when there is nothing to show, or when no active NPC is still animating its
		/// cloud in.
		/// </summary>
		public bool NpcsDialogueAnimationsIsFinished()
		{
			if (_npcs.Count == 0 || _dialogues.Count == 0)
			{
				return true;
			}

			foreach (var npc in _npcs.Each())
			{
				if (npc.Value.gameObject.activeSelf)
				{
					if (npc.Value.IsAnimatingCloudIn())
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Finish animation only for visible NPC
		/// </summary>
		/// <returns><c>true</c>, if finishing cloud animation in was ised, <c>false</c> otherwise.</returns>
		private bool IsFinishingCloudAnimationIn()
		{
			if (_npcs.Count == 0 || _dialogues.Count == 0)
			{
				return false;
			}

			foreach (var npc in _npcs.Each())
			{
				if (npc.Value.gameObject.activeSelf)
				{
					if (npc.Value.IsAnimatingCloudIn())
					{
						// Only the first animating NPC found is completed on each call.
						npc.Value.FinishCloudAnimationIn();
						return true;
					}
				}
			}

			return false;
		}

		private void FinishCloudAnimationOut(Action onFinish)
		{
			if (_npcs.Count == 0)
			{
				return;
			}

			foreach (var npc in _npcs.Each())
			{
				if (npc.Value.gameObject.activeSelf)
				{
					npc.Value.FinishCloudAnimationOut(onFinish);
				}
			}
		}

		private void CreateNPC(NPCType type, QLNPCBehaviour.NPCPosition position)
		{
			if (_npcs.ContainsKey(type))
			{
				return;
			}

			GameObject npcPrefab = ResourceLoader.LoadNPCPrefab();

			if (npcPrefab == null)
			{
				return;
			}

			var instance = Instantiate(npcPrefab, _npcParent);

			if (instance == null)
			{
				return;
			}

			ResourceLoader.SetLayer(instance.transform, gameObject.layer);
			instance.transform.localScale = Vector3.one;
			instance.transform.localPosition = Vector3.zero;

			_npcs[type] = instance.GetComponent<NpcCharacter>();
			_npcs[type].LoadNpc(type);
			// The starting x is -600 for Right and +600 for any other position; the line's
			// position is applied later in Show.
			_npcs[type].SetLocalPosition(position == QLNPCBehaviour.NPCPosition.Right ? new Vector3(-600, 0, 0) : new Vector3(600, 0, 0));
			// NPCs start inactive; NextDialog activates each one on its first line.
			instance.gameObject.SetActive(false);
		}

		private void Reset()
		{
			_onEnd = null;
			_mainPanel.gameObject.SetActive(false);
			_dialogues.Clear();
			_dialogIndex = 0;
		}

		private void EndDialogue()
		{
			if (_npcs == null)
			{
				OnEnd(true);
				return;
			}

			// Cache list due to old elements edit in dictionary
			List<NPCType> npcTypes = new List<NPCType>(_npcs.Keys);

			// Loop backwards due to List deletion
			for (int i = _npcs.Count - 1; i >= 0; i--)
			{
				var type = npcTypes[i];
				// Each NPC fades out before it is destroyed. The last deletion empties the
				// dictionary and fires the end callback.
				_npcs[npcTypes[i]].FadeOut(() =>
				{
					_npcs[type].RemoveAllAnimations();
					DeleteNPC(type, true);
				});
			}
		}

		/// <summary>
		/// Destroys all NPCs immediately
		/// </summary>
		private void InstantDeleteAllNPCs(bool executeOnEnd = true)
		{
			// Cache list due to old elements edit in dictionary
			List<NPCType> npcTypes = new List<NPCType>(_npcs.Keys);

			// Loop backwards due to List deletion
			for (int i = _npcs.Count - 1; i >= 0; i--)
			{
				DeleteNPC(npcTypes[i], executeOnEnd);
				_npcs.Remove(npcTypes[i]);
			}

			// With no NPCs to delete, the callback is still fired here, subject to executeOnEnd.
			if (npcTypes.Count == 0)
			{
				OnEnd(executeOnEnd);
			}
		}

		/// <summary>
		/// Delete the NPC of particular type gameobject from the scene and also from dictionary
		/// </summary>
		/// <param name="type">Type of NPC.</param>
		private void DeleteNPC(NPCType type, bool executeOnEnd = true)
		{
			if (!_npcs.ContainsKey(type))
			{
				return;
			}

			if (_npcs[type] != null)
			{
				Destroy(_npcs[type].gameObject);
			}

			_npcs.Remove(type);

			// The callback fires whenever the dictionary becomes empty, including through
			// CleanupNPCList.
			if (_npcs.Count == 0)
			{
				OnEnd(executeOnEnd);
			}
		}

		private void OnEnd(bool execute = true)
		{
			if (execute && _onEnd != null)
			{
				_onEnd();
			}
		}

		/// <summary>
		/// Parse dialogue text in order to get information, for example " (disappears)" 
		/// </summary>
		private void ParseDialogue(Dialogue dialogue)
		{
			// Dialogue can be null
			if (dialogue == null)
			{
				return;
			}

			// Cache NPC
			NpcCharacter npc = _npcs[dialogue.Type];

			// Check TAG_HIDE_NPC, "(disappears)"
			if (dialogue.Text.Contains(TAG_HIDE_NPC))
			{
				npc.Hide();
			}
		}
	}
}
