/*
 * Shows a locked-location popup with three NPCs: Tara, Holger and Weasel. Each NPC is loaded
 * asynchronously from a bundle, placed under its own parent transform and given a fixed
 * expression. Spawned instances are remembered per type, so later shows skip any type whose
 * instance still exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone;


namespace Questland
{
	public class QLLocationLockedPopup : GenericPopupBehaviour
	{
		#region Editor

		[SerializeField]
		private GameObject _npcContainer;
		[SerializeField]
		private Transform _npcTaraParent;
		[SerializeField]
		private Transform _npcHolgerParent;
		[SerializeField]
		private Transform _npcWeaselParent;

		#endregion

		/// <summary>
		/// This array sets the order in which loads are requested, but load callbacks may finish in
		/// any order.
		/// </summary>
		private readonly NPCType[] _npcTypes = { NPCType.Tara, NPCType.Holger, NPCType.Weasel };
		private readonly Dictionary<NPCType, GameObject> _spawnedNPCs = new Dictionary<NPCType, GameObject>();

		public override TweenBase Show(object parameter)
		{
			SetNPCs();
			
			return base.Show(parameter);
		}


		private void SetNPCs()
		{
			foreach (var type in _npcTypes)
			{
				// Unity's overloaded == treats a destroyed instance as null, so a destroyed NPC is
				// loaded again.
				if (_spawnedNPCs.ContainsKey(type) && _spawnedNPCs[type] != null)
				{
					continue;
				}

				// The callback captures the loop variable type, and C# 5 and later give each
				// foreach iteration its own copy.
				ResourceLoader.LoadNPCBundlePrefab(type, o =>
				{
					if (o == null)
					{
						Log.Message(MessageType.Warning, string.Format("Can't load npc prefab of type:{0}", type));
						return;
					}
					
					var npcClone = Instantiate(o, GetNPCParent(type));
					npcClone.transform.localPosition = Vector3.zero;
					npcClone.transform.localScale = Vector3.one;
					
					var npcComponent = npcClone.GetComponentInChildren<QLNPCBehaviour>();
					
					if (npcComponent == null)
					{
						Log.Message(MessageType.Warning, string.Format("Can't get npc component for npc of type:{0}", type));
						return;
					}
					
					npcComponent.SetExpression(NPC.GetExpressionString(GetNPCExpression(type)));
					// The clone is recorded only after the component check passes. A clone without
					// QLNPCBehaviour is therefore not recorded, and its type is loaded again on
					// the next Show.
					_spawnedNPCs[type] = npcClone;		
				});
			}
		}
		
		private NPC.ExpressionType GetNPCExpression(NPCType type)
		{
			switch (type)
			{
				case NPCType.Tara:
					// Tara is the only NPC given a non-neutral expression.
					return NPC.ExpressionType.Happy_2;
				case NPCType.Holger:
					return NPC.ExpressionType.Neutral;
				case NPCType.Weasel:
					return NPC.ExpressionType.Neutral;
				
				default:
					return NPC.ExpressionType.Neutral;
			}
		}
		
		private Transform GetNPCParent(NPCType type)
		{
			switch (type)
			{
				case NPCType.Tara:
					return _npcTaraParent;
				case NPCType.Holger:
					return _npcHolgerParent;
				case NPCType.Weasel:
					return _npcWeaselParent;
				
				default:
					Log.Message(MessageType.Warning, "Missing npc parent for type: " + type);
					// Unknown types fall back to Tara's parent after logging a warning.
					return _npcTaraParent;
			}
		}
		
		
		public void OnClickOk()
		{
			CloseSelf();
		}
	}
}
