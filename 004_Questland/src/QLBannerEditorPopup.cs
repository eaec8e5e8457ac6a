/*
 * Shows a popup for editing a guild banner, one part at a time. Show takes the banner's template
 * IDs as a list and edits that same list in place. SetData fills the loop grid with the templates
 * available for one part, sorted, and marks the IDs already in the list as selected. Picking a
 * slot replaces the entry of the same part, or appends a new one, then redraws the grid and the
 * preview banner. The six part buttons call SetData, and each one's hover image is hidden only
 * while its own part is open.
 */
using System.Collections.Generic;
using Questland;
using PartType = Questland.GearItem.BannerPart;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

public class QLBannerEditorPopup : GenericPopupBehaviour
{
	#region Fields

	/// <summary>
	/// Grid that creates and refreshes its slots through the two delegates set in Awake.
	/// </summary>
	[SerializeField]
	private QLLoopGrid _loopGrid;
	[SerializeField]
	private Transform _bannerParent;
	[SerializeField]
	private QLGuildBannerSlot _bannerSlotPrefab;
	
	// hover buttons
	[SerializeField]
	private Image _btnShapeHover;
	[SerializeField]
	private Image _btnCrownHover;
	[SerializeField]
	private Image _btnShapeColor1;
	[SerializeField]
	private Image _btnShapeColor2;
	[SerializeField]
	private Image _btnSymbol;
	[SerializeField]
	private Image _btnSymbolColor;
	
	/// <summary>
	/// Template IDs that make up the banner being edited. This is the object passed to Show, so
	/// selections change the caller's list directly.
	/// </summary>
	private List<int> _currentTemplates;
	private GuildBannerBehaviour _banner;

	/// <summary>
	/// Part whose templates the grid currently lists. RefreshButtons reads it.
	/// </summary>
	private PartType _currentPart;
	
	#endregion
	
	#region  Methods
	
	/// <summary>
	/// The grid delegates and the preview banner are set up once per popup instance, before the
	/// base Awake runs.
	/// </summary>
	protected override void Awake()
	{
		ListenToEvents(GameEventType.LocalizationChanged);
		
		_loopGrid.OnGridItemCreateDelegate = OnGridItemCreateDelegate;
		_loopGrid.OnUpdateGridItemDelegate = OnUpdateGridItemDelegate;
		
		_banner = ResourceLoader.CreateBanner(_bannerParent);
		
		base.Awake();
	}
	
	private MonoBehaviour OnGridItemCreateDelegate()
	{
		return Instantiate(_bannerSlotPrefab, _loopGrid.transform, false);
	}

	/// <summary>
	/// Called by the grid for each visible slot. A slot shows as selected when its template ID is
	/// already in _currentTemplates.
	/// </summary>
	private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
	{
		QLGuildBannerSlot slot = behaviour as QLGuildBannerSlot;

		// Skips the slot if the grid handed over another component type or a non-GearItem entry.
		if (slot == null)
		{
			Log.Message(MessageType.Warning, "guild banner icon is null");
			return;
		}
		
		GearItem guildItem = item as GearItem;
		
		int slotWidth = _loopGrid.GetSlotWidth();
		
		if (guildItem == null)
		{
			Log.Message(MessageType.Warning, "Item is null");
			return;
		}

		slot.Set(guildItem, OnItemSelected, slotWidth, _currentTemplates.Contains((int)guildItem.TemplateID));
	}
	
	#endregion
	
	#region Public API

	/// <summary>
	/// The popup always opens on the Symbol part, whatever part was open last time.
	/// </summary>
	public override TweenBase Show(object parameter)
	{
		_currentTemplates = parameter as List<int>;
		
		SetData(PartType.Symbol);
		
		return ShowAnimation();
	}
	
	#endregion
	
	#region Private API

	/// <summary>
	/// Rebuilds the whole grid for one part. The order is: clear, convert the IDs to items, sort,
	/// add, reposition, then refresh the buttons and the preview.
	/// </summary>
	private void SetData(PartType part)
	{
		_currentPart = part;
		
		// A GuildID above zero means the hero is in a guild, so the guild's unlocked templates are
		// used. Otherwise the world's general list of banner items is used.
		bool guildExists = GameMaster.Hero.Stats.GuildID > 0;

		List<uint> availableItems = new List<uint>();
		List<GearItem> availableTemplates = new List<GearItem>();

		if (guildExists)
		{
			Guild guild = Questland.Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
			// If the guild lookup returns null, no templates are added and the grid stays empty.
			if (guild != null)
			{
				availableItems.AddRange(guild.GetAvailableBannerTemplates(part));
			}
		}
		else
		{
			availableItems.AddRange(GameMaster.World.ItemTemplates.GetGuildBannerAvailableItems(part));
		}
		
		// The grid is cleared first, so entries from the previously open part don't remain.
		_loopGrid.RemoveAllGridItems();
		
		// add items
		for (int i = 0; i < availableItems.Count; i++)
		{
			availableTemplates.Add(GearItem.CreateBannerItem(availableItems[i]));
		}
		
		// sort items
		availableTemplates.Sort(GearItem.SortGuildBanners);


		for (int i = 0; i < availableTemplates.Count; i++)
		{
			_loopGrid.AddGridItem(availableTemplates[i]);
		}
		
		// reposition after filling
		_loopGrid.Reposition(false);
		
		RefreshButtons();
		RefreshBanner();
	}
	
	/// <summary>
	/// Example: when the Crown part is open, only the crown hover image is turned off and the other
	/// five stay on.
	/// </summary>
	private void RefreshButtons()
	{
		_btnShapeHover.enabled = _currentPart != PartType.Shape;
		_btnCrownHover.enabled = _currentPart != PartType.Crown;
		_btnShapeColor1.enabled = _currentPart != PartType.ShapeColor1;
		_btnShapeColor2.enabled = _currentPart != PartType.ShapeColor2;
		_btnSymbol.enabled = _currentPart != PartType.Symbol;
		_btnSymbolColor.enabled = _currentPart != PartType.SymbolColor;
	}

	
	#endregion
	
	#region Callbacks
	
	/// <summary>
	/// Matches on Banner.Part, so each part holds at most one template. Example: [10 (shape), 20
	/// (symbol)] with 25 (symbol) selected becomes [10, 25]. Selecting a part not yet in the list
	/// just appends it.
	/// </summary>
	private void OnItemSelected(uint templateID)
	{
		ItemTemplate template = GameMaster.World.ItemTemplates.GetTemplate(templateID);
		bool found = false;
		
		// find selected item in current banner items
		for (int i = 0; i < _currentTemplates.Count; i++)
		{
			ItemTemplate currentTemplate = GameMaster.World.ItemTemplates.GetTemplate((uint)_currentTemplates[i]);
			
			// IDs with no known template are skipped and stay in the list.
			if (currentTemplate == null)
			{
				continue;
			}

			// if we've found the same part and selected another one, then replace
			if (currentTemplate.Data.Banner.Part == template.Data.Banner.Part)
			{
				_currentTemplates.RemoveAt(i);
				_currentTemplates.Add((int)templateID);
				found = true;
			}
		}

		if (!found)
		{
			_currentTemplates.Add((int)templateID);	
		}

		// reposition after refreshing
		_loopGrid.RefreshCurrent(false);
		RefreshBanner();
	}

	private void RefreshBanner()
	{
		_banner.Set(_currentTemplates);
	}
	
	/*
	 
	Callbacks on hover buttons

	 */
	public void OnClickShape()
	{
		// Each part button reloads the grid for its part and switches which hover image is hidden.
		SetData(PartType.Shape);
	}

	public void OnClickCrown()
	{
		SetData(PartType.Crown);
	}

	public void OnClickShapeColor1()
	{
		SetData(PartType.ShapeColor1);
	}

	public void OnClickShapeColor2()
	{
		SetData(PartType.ShapeColor2);
	}

	public void OnClickSymbol()
	{
		SetData(PartType.Symbol);
	}

	public void OnClickSymbolColor()
	{
		SetData(PartType.SymbolColor);
	}

	#endregion

	public void OnClickClose()
	{
		CloseSelf();
	}
}
