/*
 * Shows the current extract recipe's result name and paid/price progress, plus a pooled grid of
 * buttons for the merge recipes on offer. Setup re-reads the world data and runs on enable, on
 * recipe or inventory events, after the recipe popup closes, and as the completion callback of
 * pay, extract and merge. Pay and extract open the recipe popup instead when no current recipe
 * exists. Merge uses the id stored when a merge button reports a selection.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The forge's extract screen: the current extract recipe, paid for step by step and then
	/// extracted, the recipe chosen in the extract recipes popup; and the merge recipes on offer,
	/// one chosen and merged from the hero's items.
	/// </summary>
	public class QLExtractPanelBehaviour : GenericPanel
	{
		[SerializeField] private TextMeshProUGUI _recipeName;
		[SerializeField] private TextMeshProUGUI _paidLabel;
		[SerializeField] private Transform _mergeRecipesGrid;
		[SerializeField] private QLMergeRecipeButton _mergeRecipeTemplate;

		private readonly List<QLMergeRecipeButton> _mergeButtons = new List<QLMergeRecipeButton>();
		private uint _selectedMergeRecipe;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewExtractRecipes, GameEventType.NewMergeRecipes, GameEventType.HeroInventoryChanged);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Setup();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			Setup();
			base.OnGameEvent(gameEvent);
		}

		private void Setup()
		{
			// The this == null check catches a destroyed panel when a late callback arrives; an
			// inactive panel is skipped because OnEnable refreshes it anyway.
			if (this == null || !gameObject.activeInHierarchy)
			{
				return;
			}

			var recipe = GameMaster.World.ExtractRecipes.GetCurrentRecipe();
			_recipeName.text = recipe != null && recipe.ResultItem != null ? recipe.ResultItem.Name.ToUpper() : string.Empty;
			_paidLabel.text = recipe != null ? recipe.Paid + "/" + recipe.Price : string.Empty;

			var mergeRecipes = GameMaster.World.MergeRecipes.GetAllEventRecipes();
			// Buttons are pooled: one is created only when the pool is shorter than the list. For
			// example, 5 recipes and then 3 leave buttons 3 and 4 hidden by the next loop.
			for (int i = 0; i < mergeRecipes.Count; i++)
			{
				if (_mergeButtons.Count <= i)
				{
					_mergeButtons.Add(Instantiate(_mergeRecipeTemplate, _mergeRecipesGrid, false));
				}

				_mergeButtons[i].gameObject.SetActive(true);
				_mergeButtons[i].Setup(mergeRecipes[i], OnMergeRecipeSelected);
			}

			for (int i = mergeRecipes.Count; i < _mergeButtons.Count; i++)
			{
				_mergeButtons[i].gameObject.SetActive(false);
			}
		}

		public void OnClickChooseRecipe()
		{
			PopupManager.Instance.ShowPopup(PopupType.ExtractRecipes, null, null, Setup);
		}

		public void OnClickPay()
		{
			var recipe = GameMaster.World.ExtractRecipes.GetCurrentRecipe();
			if (recipe == null)
			{
				PopupManager.Instance.ShowPopup(PopupType.ExtractRecipes, null, null, Setup);
				return;
			}

			// Each click pays one step, and the label then shows the new Paid/Price.
			recipe.Pay(1, Setup);
		}

		public void OnClickExtract()
		{
			var recipe = GameMaster.World.ExtractRecipes.GetCurrentRecipe();
			if (recipe == null)
			{
				PopupManager.Instance.ShowPopup(PopupType.ExtractRecipes, null, null, Setup);
				return;
			}

			recipe.Craft(Setup);
		}

		private void OnMergeRecipeSelected(uint id)
		{
			_selectedMergeRecipe = id;
			foreach (var button in _mergeButtons)
			{
				button.Deselect();
			}
		}

		/// <summary>
		/// Each component slot takes an item of its template that the hero does not wear, in the
		/// order of the recipe's components.
		/// </summary>
		public void OnClickMerge()
		{
			var recipe = GameMaster.World.MergeRecipes.GetById(_selectedMergeRecipe);
			if (recipe == null)
			{
				return;
			}

			var components = recipe.Components;
			// A component with no item keeps 0 in its slot.
			var ids = new long[components.Count];
			for (int i = 0; i < components.Count; i++)
			{
				if (components[i].Item == null)
				{
					continue;
				}

				foreach (var item in GameMaster.World.Items.FindItemsByTemplateId(components[i].Item.TemplateID))
				{
					// The IndexOf check stops one item from filling two component slots.
					if (!item.IsEquippedAnywhere() && System.Array.IndexOf(ids, item.ID) < 0)
					{
						ids[i] = item.ID;
					}
				}
			}

			recipe.Craft(ids, Setup);
		}
	}
}
