/*
 * Builds the battle log's display pieces from a BattleInfo. QLBattleLogWaveLogic collects one
 * wave's label, its non-player warriors with their names, and the stars earned at a turn and the
 * turn before. QLBattleLogHeroComparer fetches hero profiles through callbacks and fills either
 * one comparer or a mirrored pair, all sharing one stat scale. QLBattleLogWinSlot writes a
 * localized win or loss line in its matching colour.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using Questland;

/// <summary>
/// Plain data holder filled by Set; Names and Warriors are parallel arrays indexed alike.
/// </summary>
public class QLBattleLogWaveLogic
{
    public string Wave;
    public string[] Names;
    public IWarriorModel[] Warriors;
    public int Turn;
    public int ActiveStars;
    public int StarsBefore;
    public bool ShowTurns;

    /// <summary>
    /// Setup wave log info.
    /// </summary>
    /// <param name="battleInfo">Battle info.</param>
    /// <param name="waveNumber">Wave number.</param>
    /// <param name="turn">Turn.</param>
    /// <param name="showTurn">Show turn in wave log slot.</param>
    public void Set(BattleInfo battleInfo, int waveNumber, int turn, bool showTurn)
    {
        // A null battle returns early, leaving every field at its previous value.
        if (battleInfo == null)
        {
            return;
        }

        // Wave numbers are zero-based here, so wave 0 is shown with the number 1.
        Wave = Lexicon.GetByTextTag("T_WAVE_X", waveNumber + 1);
        Turn = turn;
        ShowTurns = showTurn;
        SetWarriors(battleInfo, waveNumber);
        SetTurns(battleInfo, turn);
    }

    /// <summary>
    /// Set up list of attackers and defenders from the wave.
    /// </summary>
    /// <param name="battleInfo">Battle info.</param>
    /// <param name="wave">Wave number.</param>
    private void SetWarriors(BattleInfo battleInfo, int wave)
    {
        var warriors = battleInfo.GetAttackersInWave(wave).ToList();
        warriors.AddRange(battleInfo.GetDefendersInWave(wave));
        // After RemoveAt the next warrior shifts into index x, so x-- re-checks that slot; for
        // [player, player, enemy] both players are removed and only the enemy remains.
        for (int x = 0; x < warriors.Count; x++)
        {
            if (warriors[x].IsPlayer)
            {
                warriors.RemoveAt(x);
                x--;
            }
        }
        // Attackers come first, then defenders, in the order the two BattleInfo queries returned
        // them.
        Names = new string[warriors.Count];
        Warriors = new IWarriorModel[warriors.Count];
        for (int x = 0; x < warriors.Count; x++)
        {
            int y = x;
            Warriors[y] = warriors[x];
            Names[y] = warriors[x].InitialStats.Name;
        }
    }

    /// <summary>
    /// Sets up turns from battle.
    /// </summary>
    /// <param name="battle">Battle.</param>
    private void SetTurns(BattleInfo battle, int turn)
    {
        var stage = GameMaster.World.BattleLocations.GetStageByLocationTypeAndNumber(battle.Config.LocationType, battle.Config.StageNumber);
        // With no matching stage the star fields keep their previous values, which are 0 on a
        // fresh instance.
        if (stage == null)
        {
            return;
        }

        ActiveStars = stage.GetStarsForTurn((BattleDifficulty)battle.Config.Difficulty, turn);
        // StarsBefore is read for the preceding turn, so a caller can compare it with ActiveStars
        // to see what changed at this turn.
        StarsBefore = stage.GetStarsForTurn((BattleDifficulty)battle.Config.Difficulty, turn - 1);
    }
}

public class QLBattleLogHeroComparer : MonoBehaviour
{
    [SerializeField]
    private RectTransform _rect;
    [SerializeField]
    private QLStatScaleBehaviour _singleStatHelper;
    [SerializeField]
    private QLStatScaleBehaviour _multipleStatHelper;
    [SerializeField]
    private QLHeroComparisonSingleCharacterBehaviour _comparerSingle;
    [SerializeField]
    private QLHeroComparisonSingleCharacterBehaviour[] _comparerMultiple;

    private const float HEIGHT_SINGLE = 200f;
    private const float HEIGHT_MULTIPLE = 340f;

    private int _currentScale;

    /// <summary>
    /// Configure comparison.
    /// </summary>
    /// <param name="battleInfo">Battle info.</param>
    public void Set(BattleInfo battleInfo)
    {
        var attackers = battleInfo.GetAllAttackers();
        var defenders = battleInfo.GetAllDefenders();
        // Only the first hero on each side is compared; a null or empty list yields ID 0, and the
        // ID is taken as its absolute value.
        var attackerID = Mathf.Abs(attackers != null && attackers.Count > 0 ? attackers[0].InitialStats.ID : 0);
        var defenderID = Mathf.Abs(defenders != null && defenders.Count > 0 ? defenders[0].InitialStats.ID : 0);
        // League and Unranked modes compare attacker against defender; every other mode shows the
        // attacker alone.
        if (battleInfo.Config.Mode == BattleModeType.League || battleInfo.Config.Mode == BattleModeType.Unranked)
        {
            SetupMultiple(attackerID, defenderID);
            return;
        }

        SetupSingle(attackerID);
    }

    /// <summary>
    /// Setup one hero comparison.
    /// </summary>
    /// <param name="attackerID">Attacker ID.</param>
    private void SetupSingle(int attackerID)
    {
        GameMaster.World.HeroProfiles.Get(attackerID, attacker =>
        {
            // The profile arrives through a callback, so the behaviour may already be destroyed by
            // then; this check stops the UI update in that case.
            if (this == null || this.Destroyed() || attacker == null) { return; }

            var scale = attacker.GetBestStat();
            _comparerSingle.Setup(attacker, null, scale);
            _comparerSingle.gameObject.SetActive(true);

            SetSize(true);
            SetScale(_singleStatHelper, scale);
        }, false);
    }

    /// <summary>
    /// Setup multiple hero comparison.
    /// </summary>
    /// <param name="attackerID">Attacker ID.</param>
    /// <param name="defenderID">Defender ID.</param>
    private void SetupMultiple(int attackerID, int defenderID)
    {
        int leftScale = 0;
        int rightScale = 0;
        GameMaster.World.HeroProfiles.Get(attackerID, attacker =>
        {
            // The defender request starts only inside the attacker callback, so the setup runs
            // after both profiles are available.
            GameMaster.World.HeroProfiles.Get(defenderID, defender =>
            {
                if (this == null || this.Destroyed() || attacker == null || defender == null) { return; }

                leftScale = attacker.GetBestStat();
                rightScale = defender.GetBestStat();
                // Both sides use the larger best stat, so their bars share one scale; for 120 and
                // 90, both use 120.
                var bestScale = Mathf.Max(leftScale, rightScale);
                _comparerMultiple[0].Setup(attacker, defender, bestScale);
                // The second comparer mirrors the first, with the defender as subject and the
                // attacker as opponent.
                _comparerMultiple[1].Setup(defender, attacker, bestScale);
                _comparerMultiple[0].transform.parent.gameObject.SetActive(true);

                SetScale(_multipleStatHelper, bestScale);
            }, false);
        }, false);
        
        // Unlike the single case, the height is set right away rather than inside the profile
        // callbacks.
        SetSize(false);
    }

    /// <summary>
    /// Apply size.
    /// </summary>
    /// <param name="isSingle">Is single.</param>
    private void SetSize(bool isSingle)
    {
        _rect.SetUIHeight(isSingle ? HEIGHT_SINGLE : HEIGHT_MULTIPLE);
    }
    
    /// <summary>
    /// Update the given hero stat helper with the given stat.
    /// </summary>
    /// <param name="statHelper">Stat helper.</param>
    /// <param name="scale">Stat scale.</param>
    private void SetScale(QLStatScaleBehaviour statHelper, int scale)
    {
        statHelper.SetScale(scale, false);
    }
}

public class QLBattleLogWinSlot : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;
    [SerializeField]
    private Color _winColor;
    [SerializeField]
    private Color _loseColor;

    /// <summary>
    /// Set win or lose field.
    /// </summary>
    /// <param name="turns">Turns.</param>
    /// <param name="won">Won fight.</param>
    public void Set(int turns, bool won)
    {
        // The turn count is passed into the localized text for either outcome.
        var message = won
            ? Lexicon.GetByTextTag("T_BATTLE_LOG_WIN_INFO", turns)
            : Lexicon.GetByTextTag("T_BATTLE_LOG_LOST_INFO", turns);
        _text.text = message;
        _text.color = won ? _winColor : _loseColor;
    }
}
