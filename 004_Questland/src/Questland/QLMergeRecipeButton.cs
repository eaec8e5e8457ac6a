/*
 * A selectable button for one merge recipe, showing the recipe's result item icon. Setup stores
 * the recipe and selection delegate, creates the icon once and refreshes the limit label; OnClick
 * passes the recipe ID to the delegate and selects the button. Select and Deselect change the
 * background colour and the _isActive flag, and only an active button shows the remaining-merge
 * label. A NewMergeRecipes game event triggers a fresh label computation.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLMergeRecipeButton : ExtendedMonoBehaviour
	{
		#region Properties

		[SerializeField]
		private RectTransform	_iconParent;

		[SerializeField]
		private Image	_background;

		[SerializeField]
		private TextMeshProUGUI _limitLabel;

		private MergeRecipe		_mergeRecipe;

		private RecipeSelected 	_recipeSelectedDelegate;
		private QLItemIcon		_spawnedIcon;
	    
	    private bool _isActive;
		#endregion
	    
	    #region Time delay and envents

		protected override void Awake()
		{
			// Listens for new merge recipes so the remaining count stays current.
			ListenToEvents(GameEventType.NewMergeRecipes);
			
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.NewMergeRecipes)
			{
				SetupLimitLabel();
			}
			
			base.OnGameEvent(gameEvent);
		}
		#endregion
		
		#region Initialization

		public void Setup(MergeRecipe recipeToSet, RecipeSelected recipeSelectedDelegate)
		{
			if (recipeToSet == null)
			{
				Log.Message(MessageType.Error, "Given merge recipe in button is null");
				return;
			}
			
			if (recipeToSet.ResultItem == null)
			{
				Log.Message(MessageType.Error, "Result Item in given recipe is null.");
				return;
			}
			
			
			_mergeRecipe = recipeToSet;
			_recipeSelectedDelegate = recipeSelectedDelegate;
			var iconBehaviour = GetIconBehaviour();
			  
			iconBehaviour.Set(new QLItemIcon.Config
			{
				Item = recipeToSet.ResultItem,
				IconSize = (int)_iconParent.sizeDelta.x,
				ColliderEnabled = false,
				ShowLevel = false,
				ShowBoost = false,
				ShowEnhance = false
			});	
			
			SetupLimitLabel();
		}

		/// <summary>
		/// Select and Deselect do nothing when already in that state, avoiding repeated label
		/// updates.
		/// </summary>
		public void Deselect()
		{
			if(!_isActive)
				return;
		        
			_isActive = false;
			_background.color = Color.white;
			SetupLimitLabel();
		}
	    
	    public void Select()
	    {
	        if(_isActive)
		        return;
	        
	        _isActive = true;
	        _background.color = Color.black;
	        SetupLimitLabel();
	    }

		#endregion
		
		#region OnClick
		
		public void OnClick()
		{
			if (_mergeRecipe == null)
			{
				Log.Message(MessageType.Error, "Merge recipe in button is null");
				return;
			}
			
			// The delegate is optional; the button selects itself either way.
			if(_recipeSelectedDelegate != null)
				_recipeSelectedDelegate(_mergeRecipe.ID);
			Select();
		}
		#endregion
		
		#region Behaviour

		/// <summary>
		/// Unlike the component slot, the icon is created once and reused.
		/// </summary>
		private QLItemIcon GetIconBehaviour()
		{
			if (_spawnedIcon != null)
			{
				return _spawnedIcon;
			}
			
			_spawnedIcon = ResourceLoader.CreateIcon(_iconParent);
			if (_spawnedIcon == null)
			{
				Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
				return null;
			}

			return _spawnedIcon;
		}

		private void SetupLimitLabel()
		{
			if (_limitLabel == null)
				return;
			
			_limitLabel.text = string.Empty;
			if (_mergeRecipe == null)
			{
				return;
			}
			
			if(!_isActive)
				return;

			// Remaining merges are clamped at zero: a limit of 5 with 7 done shows 0.
			_limitLabel.text = Lexicon.Get(LexiconTags.I_CRAFT_TRADE_BUTTON_LEFT, Math.Max(0, _mergeRecipe.MergeLimit - _mergeRecipe.MergeDone));
		}
		
		/// <summary>
		/// Lifts the icon to a fixed local y of 5 for the tablet layout.
		/// </summary>
		public void SetTabletDimension()
		{
			if (_iconParent != null)
			{
				var pos = _iconParent.transform.localPosition;
				pos.y = 5f;
				_iconParent.transform.localPosition = pos;
			}
		}
		#endregion
	}
}
