/*
 * Highlights one attribute icon: the image is enabled only while the latest OnSkillCardSelected
 * event names the attribute set in the inspector, and it is disabled for any other attribute.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
  public class QLGuildAcademyIconSlot : ExtendedMonoBehaviour
  {
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private string _attribute;

    protected override void Awake()
    {
      ListenToEvents(
        GameEventType.OnSkillCardSelected
      );
      base.Awake();
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
      if (gameEvent.Type == GameEventType.OnSkillCardSelected)
      {
        string attribute = (string)gameEvent.Parameter;
        Set(attribute);
      }

      base.OnGameEvent(gameEvent);
    }

    public void Set(string attribute)
    {
      _icon.enabled = attribute == _attribute;
    }
  }
}
