/*
 * Draws daily-points progress for the hero: one mini bar per reward threshold, one widget for the
 * current total plus one per threshold, and one reward slot per reward. Everything is redrawn
 * through SetDailyTasks on enable and on NewDailyPoints or HeroStatsChanged. SetProgress fills the
 * bars and widgets from GameMaster.Hero.Stats.DailyTaskPoints. SpawnRewards then grows the slot
 * list as needed, hides every slot and reactivates one slot per reward with its data.
 */
using System.Collections.Generic;
using Questland;
using UnityEngine;

public class QLQuestPointBehaviour : ExtendedMonoBehaviour
{
    [SerializeField] private List<QLQuestPointWidget> _pointWidgets;
    [SerializeField] private List<Transform> _rewards;
    [SerializeField] private GameObject _slotPrefab;
    [SerializeField] private List<QLProgressBar> _miniBars;

    /// <summary>
    /// Only SpawnSlots adds to this list and nothing removes from it; entry i is the slot placed
    /// under _rewards[i] and shows reward i.
    /// </summary>
    private List<QLQuestPointRewardSlot> _slots = new List<QLQuestPointRewardSlot>();
    
    protected override void Awake()
    {
        // DailyPointsRewardSelected is subscribed but has no case in OnGameEvent here, so it only
        // reaches the base handler.
        ListenToEvents(GameEventType.DailyPointsRewardSelected,
            GameEventType.NewDailyPoints,
            GameEventType.HeroStatsChanged);
        base.Awake();
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
            case GameEventType.NewDailyPoints:
            case GameEventType.HeroStatsChanged:
                // NewDailyPoints is also raised by QLQuestPointRewardSlot.CollectReward after a
                // claim, so the bars and slots redraw with that reward marked taken.
                SetDailyTasks();
                break;
        }

        base.OnGameEvent(gameEvent);
    }

    protected override void OnEnable()
    {
        SetDailyTasks();
        base.OnEnable();
    }

    public void SetDailyTasks()
    {
        SetProgress();
        SpawnRewards();
    }
    
    private void ResetBars()
    {
        for (var i = 0; i < _miniBars.Count; i++)
        {
            _miniBars[i].Value = 0f;
        }
    }

    /// <summary>
    /// Bars and widgets follow the reward list in order, and the loop treats that list as ordered
    /// by RequiredPoints: it stops at the first threshold not yet reached.
    /// </summary>
    private void SetProgress()
    {
        var rewards = GameMaster.World.DailyPoints.GetDailyPointsRewards();
        if (rewards == null)
        {
            Log.Message(MessageType.Error, "Can't get any DailyPointRewards");
            return;
        }

        if (rewards.Count <= 0)
        {
            Log.Message(MessageType.Error, "Can't get any DailyPointRewards");
            return;
        }

        // All bars are zeroed first, so bars beyond the current threshold stay empty when the
        // points or the reward list change.
        ResetBars();
        
        // Amount of Daily Tasks Current Earned Points
        var currentPoints = GameMaster.Hero.Stats.DailyTaskPoints;

        // set proper bars and widgets by progress
        var barIndex = 0;
        // Bars for reached thresholds are set full, and barIndex becomes the first threshold not
        // reached. Example: thresholds 10, 30 and 60 with 40 points fill bars 0 and 1 and stop at
        // barIndex 2. _miniBars needs at least rewards.Count entries.
        for (var i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].RequiredPoints > currentPoints)
            {
                barIndex = i;
                break;
            }
            _miniBars[i].Value = 1;
        }

        // barIndex stays 0 when the first threshold is not reached and when every threshold is
        // reached, so no partial bar is drawn in those cases. Otherwise the bar gets the fraction
        // of the way from the previous threshold to the current one: 40 points between 30 and 60
        // gives (40-30)/(60-30) ≈ 0.33.
        if (barIndex != 0)
        {
            float current = rewards[barIndex].RequiredPoints;
            float previous = rewards[barIndex - 1].RequiredPoints;
            _miniBars[barIndex].Value =
                (currentPoints - previous) /
                (current - previous);
        }

        // set widget's visibility by current points
        if (_pointWidgets.Count <= 0)
        {
            return;
        }

        // Widget 0 always shows the current point total, marked and never collected. Widgets 1 and
        // up map to rewards 0 and up, so _pointWidgets needs rewards.Count + 1 entries.
        _pointWidgets[0].SetVales(true, false, currentPoints);
        for (var i = 0; i < rewards.Count; i++)
        {
            _pointWidgets[i+1].SetVales(rewards[i].RequiredPoints <= currentPoints, rewards[i].IsTaken, rewards[i].RequiredPoints);
        }
    }
    
    private void SpawnRewards()
    {
        var rewards = GameMaster.World.DailyPoints.GetDailyPointsRewards();
        if (rewards == null)
        {
            return;
        }

        // The order matters. Slots are created first, then all are hidden, then exactly one per
        // reward is reactivated, so extra slots left from a longer earlier list stay hidden.
        SpawnSlots();
        RestSlots();
        SetSlots();
    }

    private void SetSlots()
    {
        var rewards = GameMaster.World.DailyPoints.GetDailyPointsRewards();
        if (rewards == null)
        {
            return;
        }

        for (var i = 0; i < rewards.Count; i++)
        {
            _slots[i].gameObject.SetActive(true);
            _slots[i].SetReward(rewards[i]);
        }
    }

    private void SpawnSlots()
    {
        var rewards = GameMaster.World.DailyPoints.GetDailyPointsRewards();
        if (rewards == null)
        {
            return;
        }

        // Slots are only created when there are fewer than rewards; in that case one slot is
        // created for each reward that has no slot yet. _rewards needs at least
        // rewards.Count parents.
        if (_slots.Count >= rewards.Count)
        {
            return;
        }

        for (var i = _slots.Count; i < rewards.Count; i++)
        {
            // Passing false keeps the prefab's local layout under the parent instead of its world
            // position.
            var instantiated = Instantiate(_slotPrefab, _rewards[i], false);
            if (instantiated != null)
            {                    
                _slots.Add(instantiated.GetComponent<QLQuestPointRewardSlot>());
            }
        }
    }

    private void RestSlots()
    {
        for (var i = 0; i < _slots.Count; i++)
        {
            _slots[i].gameObject.SetActive(false);
        }
    }
}
