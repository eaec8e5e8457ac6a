/*
 * Wraps one barber shop tab button, holding the body-part group and element it stands for and
 * disabling the button while the tab is selected.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tab button for barber shop panels. Toggles interactable on switch.
/// </summary>
public class QLBarberShopTab : Questland.ExtendedMonoBehaviour
{
    public Questland.BodyPartGroup _group;
    [SerializeField] private Questland.HeroBody.Element _part;
    private Button _cachedButton;

    /// <summary>
    /// Looks up the Button on first use and caches it. If none is attached, it logs a warning and
    /// leaves the tab unchanged. A selected tab is made non-interactable, so it can't be pressed
    /// again.
    /// </summary>
    public void Toggle(bool markSelected)
    {
        if (_cachedButton == null)
            _cachedButton = GetComponent(typeof(Button)) as Button;
        if (_cachedButton == null)
        {
            Questland.Log.Message(Questland.MessageType.Warning,
                "Can't find Button component in Tab widget. Tab name: " + gameObject.name);
            return;
        }
        _cachedButton.interactable = !markSelected;
    }

    public Questland.BodyPartGroup GetGroup()
    {
        // A group of Head logs the "not assigned" warning, but Head is still returned to the
        // caller.
        if (_group == Questland.BodyPartGroup.Head)
        {
            Questland.Log.Message(Questland.MessageType.Warning, "Tab group is not assigned!");
        }
        return _group;
    }

    public Questland.HeroBody.Element GetElementType()
    {
        return _part;
    }
}
