/*
 * Runs the premium shop panel, a horizontally snapping set of pages whose order matches
 * PremiumShopTabs. Page changes arrive from drag ends on the snap control or from ScrollToPage;
 * both read the snapped index back into _currentPageIndex and refresh the menu highlights, blink
 * effects and premium-items seen state. Enabling the panel applies localized menu labels and jumps
 * to Chests while the initial tutorial is active. Disabling it returns the view to Special Offers.
 */
using System.Collections.Generic;
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLPremiumShopsBehaviour : GenericPanel
{
    /// <summary>
    /// Values are cast to int and used as page indices, so their order must match the page order
    /// under the scroll content: PremiumItems 0, Chests 1, SpecialOffers 2, Gems 3.
    /// </summary>
    public enum PremiumShopTabs
    {
        PremiumItems,
        Chests,
        SpecialOffers,
        Gems,
    }

	[SerializeField]
	private ScrollRectEx _scroll;
	[SerializeField]
	private ScrollRectSnap _snap;
    /// <summary>
    /// Indexed by page. Each image is enabled on every page except the current one.
    /// </summary>
    [SerializeField]
    private List<Image> _menuHovers;

    [Header("Special Offers")]
    [SerializeField]
    private QLSpecialOffersPanel _offersPanel;
    [SerializeField]
    private ScrollRectSnap _snapOffers;

    [Header("Badges")]
    [SerializeField]
    private Transform _chestBadgeParent;
    [SerializeField]
    private Transform _premiumItemsBadgeParent;

    [Header("Menu")]
    [SerializeField]
    private TextMeshProUGUI _textPremiumItems;
    [SerializeField]
    private TextMeshProUGUI _textChests;
    [SerializeField]
    private TextMeshProUGUI _textSpecialffers;
    [SerializeField]
    private TextMeshProUGUI _textGemShop;
    [SerializeField]
    private TextMeshProUGUI _textVipPacks;
    [SerializeField]
    private TextMeshProUGUI _textCommingSoon;

    [SerializeField]
    private List<QLBlinkAndBump> _blinkAndBumpObjects;

    /// <summary>
    /// Set from the snap control's index or from a clicked menu index; UpdateMenu and
    /// UpdatePremiumItemsBadge compare against it.
    /// </summary>
    private int _currentPageIndex;

    protected override void Awake()
    {
        // Subscribed before base.Awake so drag ends refresh the menu from the start.
        _snap.OnDragEndEvent += SnapOnOnDragEndEvent;
        CreateBadges();
        base.Awake();
    }

    protected override void OnDisable()
    {
        // Resets the view so the panel reopens on Special Offers. ScrollToPage also refreshes the
        // menu state for that page.
        ScrollToPage((int) PremiumShopTabs.SpecialOffers);
        base.OnDisable();
    }

    protected override void OnEnable()
    {
        SetTutorial();
        SetMenuText();

        if(QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
            ScrollToPage((int)PremiumShopTabs.Chests);

        base.OnEnable();
    }

    private void CreateBadges()
    {
        // The premium items badge is optional, but both chest badges are created on
        // _chestBadgeParent without a check.
        if(_premiumItemsBadgeParent != null)
        {
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _premiumItemsBadgeParent,
                Events = BadgeActions.PremiumShopEvents(),
                ExclemationDelegate = BadgeActions.PremiumShopExclamationMark
            });
        }

        // Two badges share the chest events: one shows the free chest count, the other shows the
        // done state.
        QLBadge.CreateBadge(new QLBadge.Config
        {
            Parent = _chestBadgeParent,
            Events = BadgeActions.ChestsEvents(),
            CounterDelegate = BadgeActions.FreeChestsCount
        });

        QLBadge.CreateBadge(new QLBadge.Config
        {
            Parent = _chestBadgeParent,
            Events = BadgeActions.ChestsEvents(),
            DoneDelegate = BadgeActions.ChestsDone
        });
    }
    
    private void SetMenuText()
    {
        _textPremiumItems.text = Lexicon.GetByTextTag("T_PREMIUM_SHOP_MENU_PREMIUM_ITEMS");
        _textChests.text = Lexicon.GetByTextTag("T_PREMIUM_SHOP_MENU_PREMIUM_CHESTS");
        _textSpecialffers.text = Lexicon.GetByTextTag("T_PREMIUM_SHOP_MENU_SPECIAL_OFFERS");
        _textGemShop.text = Lexicon.GetByTextTag("T_PREMIUM_SHOP_MENU_GEM_SHOP");
        _textVipPacks.text = Lexicon.GetByTextTag("T_PREMIUM_SHOP_MENU_VIP_PACKS");
        _textCommingSoon.text = Lexicon.Get(LexiconTags.I_COMMING_SOON);
    }

    private void SetTutorial()
    {
        if(QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
            ScrollToPage((int)PremiumShopTabs.Chests);
    }

    private void OnIndexChanged()
    {
        _currentPageIndex = _snap.GetCurrentIndex();
        UpdateMenu();
    }
    
    private void SnapOnOnDragEndEvent(Transform transform)
    {
        OnIndexChanged();
    }
    
    private void UpdateMenu()
    {
        for (var i = 0; i < _menuHovers.Count; i++)
        {
            _menuHovers[i].enabled = i != _currentPageIndex;
            // _blinkAndBumpObjects may be shorter than _menuHovers, so pages past its end only
            // toggle their hover image.
            if(i < _blinkAndBumpObjects.Count)
            {
	            _blinkAndBumpObjects[i].BlinkAndBumpAction(i == _currentPageIndex);
            }
        }
        UpdatePremiumItemsBadge();
    }

    private void UpdatePremiumItemsBadge()
    {
        // Only landing on PremiumItems (index 0) saves the shop items and raises the seen event.
        if(_currentPageIndex != (int)PremiumShopTabs.PremiumItems)
            return;

        GameplaySettings.SavePremiumShopsItems();
        GameMaster.Events.Rise(GameEventType.PremiumShopItemsSeen);
    }

    public void OnMenuItemClicked(int index)
    {
        // Out-of-range indices are ignored. With 4 pages, valid indices are 0 to 3.
        if (index < 0 || index >= _scroll.content.childCount)
            return;

        _currentPageIndex = index;
        // This stores the index and snaps but does not call UpdateMenu itself.
        _snap.Snap(_currentPageIndex, false);
    }
    
    public void ScrollToPage(int index)
    {
        // Unlike OnMenuItemClicked, this does no bounds check. It re-reads the index from the snap
        // control afterwards.
        _snap.Snap(index, false);
        OnIndexChanged();
    }
    
    public void ScrollToOffer(int productID)
    {
        // Maps a product ID to its position in the offers panel and snaps the nested offers
        // scroller, not the main pages.
        int index = _offersPanel.GetSpecialOfferIndex(productID);
        _snapOffers.Snap(index, true);
    }

    public void OnClickGoToEventChest()
    {
        // The subevent types are passed in order from Chest10 down to Chest1.
        GameMaster.Switcher.ShowEventPanel(new SubeventType[] { 
            SubeventType.Chest10,
            SubeventType.Chest9,
            SubeventType.Chest8,
            SubeventType.Chest7,
            SubeventType.Chest6,
            SubeventType.Chest5,
            SubeventType.Chest4,
            SubeventType.Chest3,
            SubeventType.Chest2,
            SubeventType.Chest1
        });
    }

}
