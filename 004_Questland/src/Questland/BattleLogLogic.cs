/*
 * Builds a battle log by instantiating round-marker and entry templates under a parent transform.
 * The constructor records the passives each warrior starts with and adds one entry for every such
 * warrior. Each accepted attack may insert a round marker, then entries for the attack itself,
 * every passive triggered by the attacker or defenders, and any heal. _activePassives tracks which
 * passives are active per warrior. After each attack it is compared with a fresh snapshot of the
 * passives warriors hold, a "deactivated" entry is added for each one that vanished, and the
 * snapshot replaces the map.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
  public class BattleLogLogic
  {
    private readonly GameObject _roundTemplate;
    private readonly GameObject _slotTemplate;
    private readonly Transform _logsParent;
    /// <summary>
    /// Starts at 0, so a first attack on turn 0 gets no round marker, while a first attack on turn
    /// 1 does.
    /// </summary>
    private int _currentTurn;
    /// <summary>
    /// Maps a warrior ID to the IDs of passives with positive duration that were last known to be
    /// active on that warrior.
    /// </summary>
    private Dictionary<int, HashSet<int>> _activePassives = new Dictionary<int, HashSet<int>>();

    public BattleLogLogic(BattleInfo battleInfo, GameObject roundTemplate, GameObject slotTemplate, Transform logsParent)
    {
      this._roundTemplate = roundTemplate;
      this._slotTemplate = slotTemplate;
      this._logsParent = logsParent;
      this.SetupPermanentPassives(battleInfo);
    }

    public void ShowLog(BattleInfo battleInfo, IAttackModel attack)
    {
      // Filtered attacks and Info attacks add no entries and also leave passive tracking
      // unchanged.
      if (battleInfo == null || attack == null || !QLBattleLogSlotBehaviour.ShouldShowAttackInfo(attack) || attack.Type == AttackType.Info)
        return;
      // Several attacks in the same turn share one marker; a marker is added only when the turn
      // differs from the previous shown attack.
      if (this._currentTurn != attack.Turn)
      {
        this._currentTurn = attack.Turn;
        this.CreateRoundMarker(attack.Turn);
      }
      this.CreateSlot(battleInfo, attack);
    }

    private void SetupPermanentPassives(BattleInfo battleInfo)
    {
      if (battleInfo == null)
        return;
      List<IWarriorModel> allWarriors = battleInfo.GetAllWarriors();
      for (int index = 0; index < allWarriors.Count; ++index)
      {
        IWarriorModel warrior = allWarriors[index];
        if (warrior.InitialStats.PassivesActive.Count != 0)
        {
          HashSet<int> keys = new HashSet<int>(warrior.InitialStats.PassivesActive.Keys);
          foreach (int passiveID in keys)
            BattleLogLogic.AddActivePassive(battleInfo, this._activePassives, warrior.InitialStats.ID, passiveID);
          // The entry is kept only if SetPersistentPassives returns true; otherwise CreateSlot
          // destroys it.
          this.CreateSlot((QLBattleLogSlotBehaviour slot) => slot.SetPersistentPassives(battleInfo, warrior));
        }
      }
    }

    private void CreateRoundMarker(int turn)
    {
      GameObject gameObject = Object.Instantiate<GameObject>(this._roundTemplate, this._logsParent.transform, false);
      if (gameObject == null)
        return;
      // A copy of the template without the round component is destroyed instead of being shown.
      if (!(gameObject.GetComponent(typeof (QLBattleLogRoundSlotBehaviour)) is QLBattleLogRoundSlotBehaviour component) || component == null)
      {
        Object.Destroy(gameObject);
      }
      else
      {
        component.SetRound(turn);
        gameObject.Activate();
      }
    }

    /// <summary>
    /// Unknown passive IDs and passives with duration 0 or less are never tracked, so they never
    /// produce deactivation entries. The set ignores duplicates.
    /// </summary>
    private static void AddActivePassive(
      BattleInfo battleInfo,
      Dictionary<int, HashSet<int>> container,
      int warriorID,
      int passiveID)
    {
      if (battleInfo == null || container == null)
        return;
      IPassiveEffectModel passiveEffect = battleInfo.GetPassiveEffect(passiveID);
      if (passiveEffect == null || passiveEffect.Stats.Duration <= 0)
        return;
      HashSet<int> hashSet;
      if (!container.TryGetValue(warriorID, out hashSet))
      {
        hashSet = new HashSet<int>();
        container[warriorID] = hashSet;
      }
      hashSet.Add(passiveID);
    }

    private void AddActivePassives(BattleInfo battleInfo, ParticipantInfo participant)
    {
      if (participant == null)
        return;
      List<IPassiveEffectModel> passivesActivated = participant.PassivesActivated;
      if (passivesActivated == null)
        return;
      for (int index = 0; index < passivesActivated.Count; ++index)
        BattleLogLogic.AddActivePassive(battleInfo, this._activePassives, participant.ID, passivesActivated[index].Stats.ID);
    }

    private static bool ContainsPassive(
      Dictionary<int, HashSet<int>> container,
      int warriorID,
      int passiveID)
    {
      HashSet<int> hashSet;
      return container.TryGetValue(warriorID, out hashSet) && hashSet.Contains(passiveID);
    }

    /// <summary>
    /// The filler returns whether the new entry is worth keeping; false destroys the instantiated
    /// object.
    /// </summary>
    private void CreateSlot(BattleLogLogic.FillSlotDelegate onSlotCreated)
    {
      if (onSlotCreated == null)
        return;
      QLBattleLogSlotBehaviour logSlot = this.CreateLogSlot();
      if (logSlot == null)
        return;
      if (onSlotCreated(logSlot))
        return;
      Object.Destroy(logSlot.gameObject);
    }

    private void CreateSlot(BattleInfo battleInfo, IAttackModel attack)
    {
      if (attack == null)
        return;
      AttackerInfo attacker = attack.GetAttacker();
      if (attacker == null)
        return;
      // Passives triggered in this attack are added to tracking before the comparison below. A
      // passive that triggers and expires in the same attack therefore still gets a deactivated
      // entry.
      this.AddActivePassives(battleInfo, attacker);
      List<DefenderInfo> allDefenders = attack.GetAllDefenders();
      if (allDefenders != null)
      {
        for (int index = 0; index < allDefenders.Count; ++index)
          this.AddActivePassives(battleInfo, allDefenders[index]);
      }
      // Only Melee and Spell attacks get an attack entry; other types show only passive, heal and
      // deactivation entries.
      if (attack.Type == AttackType.Melee || attack.Type == AttackType.Spell)
        this.CreateSlot((QLBattleLogSlotBehaviour slot) => slot.SetAttack(battleInfo, attack));
      this.ExecuteOnEachPassive(attack, (passive, warriorID) => this.CreateSlot((QLBattleLogSlotBehaviour slot) => slot.SetPassive(battleInfo, passive, warriorID)));
      if (attacker.Heal > 0L)
        this.CreateSlot((QLBattleLogSlotBehaviour slot) => slot.SetHeal(battleInfo, attack));
      // Snapshot of the passives each warrior holds now, filtered by the same duration rule as the
      // tracked map.
      Dictionary<int, HashSet<int>> container = new Dictionary<int, HashSet<int>>();
      List<IWarriorModel> allWarriors = battleInfo.GetAllWarriors();
      for (int index = 0; index < allWarriors.Count; ++index)
      {
        IPassiveEffectModel[] passivesActive = allWarriors[index].PassivesActive;
        if (passivesActive != null && passivesActive.Length != 0)
        {
          for (int passiveIndex = 0; passiveIndex < passivesActive.Length; ++passiveIndex)
            BattleLogLogic.AddActivePassive(battleInfo, container, allWarriors[index].InitialStats.ID, passivesActive[passiveIndex].Stats.ID);
        }
      }
      // Each tracked passive missing from the snapshot yields one entry. For example, if warrior 3
      // was tracked with {7, 9} and now holds {7}, one entry for passive 9 is added.
      foreach (KeyValuePair<int, HashSet<int>> keyValuePair in this._activePassives)
      {
        int warriorID = keyValuePair.Key;
        HashSet<int> passives = keyValuePair.Value;
        HashExtensions.GCFreeEnumerator<int> enumerator = passives.Each<int>().GetEnumerator();
        while (enumerator.MoveNext())
        {
          int passiveID = enumerator.Current;
          if (!BattleLogLogic.ContainsPassive(container, warriorID, passiveID))
            this.CreateSlot((QLBattleLogSlotBehaviour slot) => slot.SetDeactivatedPassive(battleInfo, warriorID, passiveID));
        }
      }
      // Replacing the map with the snapshot means each deactivation is reported only once.
      this._activePassives = container;
    }

    /// <summary>
    /// Calls onEach for the attacker's activated passives first, then for each defender's in list
    /// order, passing the owning warrior's ID. This order sets the order of the log entries.
    /// </summary>
    private void ExecuteOnEachPassive(IAttackModel attack, System.Action<IPassiveEffectModel, int> onEach)
    {
      if (attack == null)
        return;
      AttackerInfo attacker = attack.GetAttacker();
      if (attacker != null)
      {
        List<IPassiveEffectModel> passivesActivated = attacker.PassivesActivated;
        if (passivesActivated != null)
        {
          int index = 0;
          for (int count = passivesActivated.Count; index < count; ++index)
            onEach(passivesActivated[index], attacker.ID);
        }
      }
      List<DefenderInfo> allDefenders = attack.GetAllDefenders();
      if (allDefenders == null)
        return;
      int defenderIndex = 0;
      for (int count = allDefenders.Count; defenderIndex < count; ++defenderIndex)
      {
        DefenderInfo defenderInfo = allDefenders[defenderIndex];
        List<IPassiveEffectModel> passivesActivated = defenderInfo.PassivesActivated;
        if (passivesActivated != null)
        {
          int passiveIndex = 0;
          for (int passiveCount = passivesActivated.Count; passiveIndex < passiveCount; ++passiveIndex)
            onEach(passivesActivated[passiveIndex], defenderInfo.ID);
        }
      }
    }

    /// <summary>
    /// Returns null when instantiation fails or the template lacks the slot component; in the
    /// latter case the copy is destroyed.
    /// </summary>
    private QLBattleLogSlotBehaviour CreateLogSlot()
    {
      GameObject gameObject = Object.Instantiate<GameObject>(this._slotTemplate, this._logsParent.transform, false);
      if (gameObject == null)
        return null;
      if (!(gameObject.GetComponent(typeof (QLBattleLogSlotBehaviour)) is QLBattleLogSlotBehaviour component) || component == null)
      {
        Object.Destroy(gameObject);
        return null;
      }
      return component;
    }

    private delegate bool FillSlotDelegate(QLBattleLogSlotBehaviour slot);
  }
}
