/*
 * Popup that shows a reminder to connect a platform game account. On each Show it shows the icon
 * for the running platform (iOS or Android), sets a switch from whether the local Social user is
 * authenticated, and spawns an NPC under a parent transform. The NPC is cached in _taraNPC after
 * the first successful setup, so later shows reuse it. Its canvas group fades in over half a
 * second of unscaled time. Pressing OK always closes the popup. Only when the switch reports
 * logged in does it then open the settings popup followed by the account management popup.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
  public class GameCenterConnectRemindPopupBehaviour : GenericPopupBehaviour
  {
    [SerializeField] private SwitchBehaviour _isLoggedIn;
    [SerializeField] private GameObject _gameCenterIcon;
    [SerializeField] private GameObject _playGamesIcon;

    [SerializeField] private Transform       _npcParent;
    [SerializeField] private CanvasGroup     _npcCanvasGroup;

    private NpcCharacter _taraNPC;

    private TweenBase _npcAnimation;

    public override TweenBase Show(object parameter)
    {
      Setup();
      return base.Show(parameter);
    }

    private void Setup()
    {
      _gameCenterIcon.ChangeActive(Application.platform == RuntimePlatform.IPhonePlayer);
      _playGamesIcon.ChangeActive(Application.platform == RuntimePlatform.Android);

      _isLoggedIn.SetValue(Social.localUser.authenticated, false);

      LoadNPC();
    }

    private void LoadNPC()
    {
      // Each failure below returns before _taraNPC is set, so the next Show tries again.
      if (_taraNPC != null)
      {
        return;
      }

      GameObject npcPrefab = ResourceLoader.LoadNPCPrefab();
      if (npcPrefab == null)
      {
        Log.Message(MessageType.Warning, "npc prefab is null");
        return;
      }

      GameObject npcObj = Instantiate (npcPrefab, _npcParent);
      if (npcObj == null)
      {
        Log.Message(MessageType.Warning, "cant instantiate npc");
        return;
      }

      // Resets the local transform so the prefab sits at the parent's origin at unit scale,
      // whatever values the prefab was saved with.
      npcObj.transform.localEulerAngles = Vector3.zero;
      npcObj.transform.localPosition = Vector3.zero;
      npcObj.transform.localScale = Vector3.one;

      NpcCharacter npcCharacter = npcObj.GetComponent<NpcCharacter>();
      if (npcCharacter == null)
      {
        Log.Message(MessageType.Warning, "can't get npc character component from loaded npc");
        return;
      }

      _taraNPC = npcCharacter;
      npcCharacter.LoadNpc(NPCType.Tara, AnimateNPC);
      npcCharacter.SetNPCColor(true);
      npcCharacter.SetScale(1.0f, 1.0f);
      npcCharacter.SetExpression(NPC.GetExpressionString(NPC.ExpressionType.Surprised));
      npcCharacter.SetQuestScale();
    }

    private void AnimateNPC()
    {
      // Stops and unregisters any fade still running so two tweens never drive the same alpha,
      // then starts a fresh fade from 0 to 1.
      if(_npcAnimation != null)
      {
        _npcAnimation.Stop();
        TweensManager.RemoveAnimation(_npcAnimation);
        _npcAnimation = null;
      }
      _npcAnimation = new TweenCanvasGroupAlpha(_npcCanvasGroup, 0, 1)
      {
        Creator = this,
        Time = 0.5f,
        UnscaledTime = true
      };
      _npcAnimation.Play();
    }
  

    public void OnClickOk()
    {
      CloseSelf();

      // The switch value set in Setup decides this, not a fresh authentication check.
      if (!_isLoggedIn.Value)
      {
        return;
      }

      PopupManager.Instance.ShowPopup(PopupType.SetttingsPopup);
      PopupManager.Instance.ShowPopup(PopupType.AccountManagement);
    }
  }
}
