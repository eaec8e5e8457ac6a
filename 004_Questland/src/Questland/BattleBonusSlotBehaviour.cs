/*
 * Shows one passive battle bonus as a UI slot with its icon, value and remaining duration, and
 * opens a tooltip while the slot is pressed. ShowBonus binds the slot to an effect type, fills it
 * and fades it in. UpdateBonus only replays the scale bump, and only when the incoming effect
 * matches the bound type. UpdateData always reads values fresh from the first attacker of the
 * current battle. It runs once on show and again at the peak of every bump, so the new numbers
 * appear while the slot is largest.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
  public class BattleBonusSlotBehaviour :
    MonoBehaviour,
    IPointerUpHandler,
    IPointerDownHandler
  {
    /// <summary>
    /// Total length of one bump. The grow half, the shrink half and the fade-in each take half of
    /// it, so the default 0.5 gives 0.25 seconds per phase.
    /// </summary>
    [SerializeField]
    private float _bossBonusShowDuration = 0.5f;
    /// <summary>
    /// Scale factor reached at the peak of the bump, relative to a resting scale of one.
    /// </summary>
    [SerializeField]
    private float _bossBonusBumpSize = 1.5f;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private TextMeshProUGUI _bonusValue;
    [SerializeField]
    private TextMeshProUGUI _durationLabel;
    [SerializeField]
    private Image _icon;
    /// <summary>
    /// The effect type this slot is bound to. ShowBonus sets it, UpdateBonus matches against it,
    /// and UpdateData and the tooltip use it for lookup.
    /// </summary>
    [HideInInspector]
    public PassiveEffectType Bonus;

    public void ShowBonus(IPassiveEffectModel bonus, QLBattleGuiBonusesBehaviour.BonusInfo info)
    {
      if (bonus == null)
      {
        Log.Message(MessageType.Warning, "trying to show null bonus");
        return;
      }
      this.gameObject.Activate();
      this.Bonus = bonus.Stats.Effect;
      // Without display info the icon object is hidden, but value and duration are still filled.
      if (info == null)
        this._icon.gameObject.Deactivate();
      else
      {
        this._icon.gameObject.Activate();
        this._icon.sprite = info.GetIcon();
      }
      this.UpdateData();
      this.Animate(true);
    }

    public void UpdateBonus(IPassiveEffectModel bonus)
    {
      // A null or mismatched effect only logs a warning, and the slot keeps showing its current
      // data.
      if (bonus == null || this.Bonus != bonus.Stats.Effect)
      {
        Log.Message(MessageType.Warning, bonus == null ? "null bonus to update" : "cannot update bonus slot");
      }
      else
      {
        this.Animate(false);
      }
    }

    /// <summary>
    /// Returns false and leaves the labels untouched when there is no battle, no attacker, or the
    /// first attacker lacks this bonus.
    /// </summary>
    public bool UpdateData()
    {
      BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
      if (currentBattleInfo == null)
        return false;
      List<IWarriorModel> allAttackers = currentBattleInfo.GetAllAttackers();
      IWarriorModel warriorModel = allAttackers != null && allAttackers.Count > 0 ? allAttackers[0] : null;
      if (warriorModel == null)
        return false;
      IPassiveEffectModel bonus = warriorModel.GetBonus(this.Bonus);
      if (bonus == null)
        return false;
      this._bonusValue.text = GameMaster.World.BattleBonusDescriptions.GetFormattedValue(bonus) ?? string.Empty;
      this._durationLabel.text = bonus.Stats.Duration.ToString();
      // The duration box is shown only for durations from 1 to 999; a duration of 0 or 1000 hides
      // it, though the label text is still set.
      this._durationLabel.transform.parent.gameObject.ChangeActive(bonus.Stats.Duration > 0 && bonus.Stats.Duration < 1000);
      return true;
    }

    private void Animate(bool fadeIn)
    {
      new TweenScale(this.transform, Vector3.one, Vector3.one * this._bossBonusBumpSize)
      {
        Time = this._bossBonusShowDuration * 0.5f,
        Creator = this,
        Easing = TweenEasing.CreateSimple(EasingType.EaseOut, 1f),
        OnFinish = () =>
        {
          // The data is refreshed between growing and shrinking, so a changed value becomes
          // visible at the largest scale.
          this.UpdateData();
          new TweenScale(this.transform, Vector3.one * this._bossBonusBumpSize, Vector3.one)
          {
            Time = this._bossBonusShowDuration * 0.5f,
            Creator = this,
            Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f)
          }.Play();
        }
      }.Play();
      // Only the first show fades in from transparent; updates just bump.
      if (!fadeIn)
        return;
      new TweenCanvasGroupAlpha(this._canvasGroup, 0.0f, 1f)
      {
        Time = this._bossBonusShowDuration * 0.5f,
        Creator = this
      }.Play();
    }

    public void OnPointerUp(PointerEventData eventData) => PopupManager.Instance.HidePopup(PopupType.PassiveToolTip);

    public void OnPointerDown(PointerEventData eventData)
    {
      // Repeated presses while the tooltip is open do not reopen it.
      if (PopupManager.Instance.IsPopupVisible(PopupType.PassiveToolTip))
        return;
      PopupManager.Instance.ShowPopup(PopupType.PassiveToolTip, new QLPassiveToolTipPopupBehaviour.Config()
      {
        Icon = this._icon.sprite,
        BattleBonusType = this.Bonus,
        TouchScreenPosition = eventData.position
      }, null, null);
    }
  }
}
