/*
 * Draws one stat of a gear item as a horizontal bar split into segments, one per stat origin, with
 * an animated number beside it. SetupItem compares against another item and redraws on
 * compare-popup game events, reading that popup's static toggles. SetupSingleItemStat switches to
 * single-item mode, which ignores those events and colors by the item's collection and level
 * state. Widths, colors and the number each animate through a tween; before a new one starts, the
 * running one for the same origin or value is stopped and removed. SetupColorsForSingleItem must
 * run before SetupSingleItemStat, or those colors stay at default(Color).
 */
namespace Questland
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using Tornelia.Stone;
	using Tornelia.Stone.Tween;
	using Tornelia.Stone.Extensions;
	using TMPro;

	[RequireComponent( typeof( HorizontalLayoutGroup ) )]
	public class QLItemStatisticBarBehaviour : ExtendedMonoBehaviour
	{
		[Serializable]
		private class SingleBar
		{
			public StatOriginType			StatOrigin;
			public Color					Color;
			public LayoutElement 			LayoutElement;
			public Image					Image;
		}

		[SerializeField]
		private List<SingleBar>				_bars;

		[SerializeField]
		private RectTransform 				_parentBar;
		
		[SerializeField]
		private TextMeshProUGUI 			_statValueText;

		[SerializeField]
		private Image 						_downgradedStatArrow;

		private GearItem					_item;

		private GearItem					_compareItem;

		private GearItem.StatType 			_stat;

		/// <summary>
		/// Stat value that fills the whole parent width; it must be above 0 for the bars to grow.
		/// </summary>
		private int 						_scaleValue;
		
		/// <summary>
		/// Start value of the next number tween, so the number counts on from the last target.
		/// </summary>
		private int 						_lastStatValue;

		private TweenBase 					_statValueAnimation;

		/// <summary>
		/// Set only by SetupSingleItemStat; SetupItem does not clear it, so once set the bar
		/// ignores compare events.
		/// </summary>
		private bool 						_isUsedOnlyForSingleItem;

		// colors for single item
		private Color						_normalStatColorInSingleItemSetup;
		private Color 						_notActiveStatColor;
		private Color 						_downgradedStatColor;
		private Color 						_downgradedHighlightedStatColor;

		[Header("Animation Values")]
		[SerializeField]
		private float						_singleBarMorphTime = 0.35f;

		[SerializeField]
		private float						_barColorFadeTime = 0.35f;

		[Header("Stat Colors")]
		[SerializeField]
		private Color						_betterStatColor = new Color( 169, 212, 86, 255 );
		[SerializeField]
		private Color						_worseStatColor = new Color( 199, 93, 64, 255 );
		[SerializeField]
		private Color						_normalStatColor = new Color( 199, 93, 64, 255 );
		
		/// <summary>
		/// Each origin holds at most one running tween per dictionary.
		/// </summary>
		private readonly Dictionary<StatOriginType, TweenBase> _statOriginToMorphTween = new Dictionary<StatOriginType, TweenBase>();

		private readonly Dictionary<StatOriginType, TweenBase> _statOriginToColorTween = new Dictionary<StatOriginType, TweenBase>();

		protected override void Awake()
		{
			ListenToEvents( GameEventType.GearItemComparePopupStateChanged, GameEventType.GearItemCompareDetailsChanged );
			base.Awake();
		}

		protected override void OnGameEvent( GameEvent gameEvent )
		{
			switch( gameEvent.Type )
			{
				case GameEventType.GearItemComparePopupStateChanged:
				case GameEventType.GearItemCompareDetailsChanged:
					if( _isUsedOnlyForSingleItem )
						return;

					// Refreshes everything, because either toggle may have changed which stats are
					// shown.
					SetupColors();
					SetupStats();
					SetupStatValue();
					SetupStatCompareColor();
					break;
			}
			
			base.OnGameEvent( gameEvent );
		}

		private bool AreBasicStatsEnabled
		{
			get
			{
				return QLCompareItemDetailsPopupBehaviour.AreBasicGearsEnabled;
			}
		}

		private bool AreStatisticDetailsEnabled
		{
			get
			{
				return QLCompareItemDetailsPopupBehaviour.AreStatisticDetailsEnabled;
			}
		}

		public void SetupItem( GearItem item, GearItem.StatType statToShow, int scaleValue, GearItem compareItem )  
		{
			_item 		= item;
			_stat 		= statToShow;
			_scaleValue = scaleValue;
			_compareItem = compareItem;
			SetupStatValue();
			SetupStats();
			SetupColors();
			SetupStatCompareColor();
		}

		private void SetupStatCompareColor()
		{
			if( _isUsedOnlyForSingleItem )
				return;
			
			if( _item == null )
				return;
			
			if( _compareItem == null )
			{
				_statValueText.color = _betterStatColor;
				return;
			}
			
			// Both items are read the same way: base stat when basic stats are on, otherwise
			// GetStat(stat, false, false). Example: current 120 against 100 is better; equal is
			// normal; lower is worse.
			var otherStat = (int)(AreBasicStatsEnabled ? _compareItem.GetBaseStat( _stat ) : _compareItem.GetStat( _stat, false, false ));
			var currStat = (int)(AreBasicStatsEnabled ? _item.GetBaseStat( _stat ) : _item.GetStat( _stat, false, false ));
			
			_statValueText.color = otherStat < currStat ? _betterStatColor : otherStat == currStat ? _normalStatColor : _worseStatColor;
		}


		private void SetupStatValue()
		{
			// Stops the running number tween so two tweens never write the text at once.
			if( _statValueAnimation != null )
			{
				_statValueAnimation.Stop();
				TweensManager.RemoveAnimation( _statValueAnimation );
				_statValueAnimation = null;
			}

			var statValue = _item == null ? 0 : AreBasicStatsEnabled ? (int)_item.GetBaseStat( _stat ) : (int)_item.GetStat( _stat, false, false );
			if( _isUsedOnlyForSingleItem )
			{
				// In single-item mode GetStat's second argument is true only for a collection item
				// above level 1.
				statValue = (int)(_item != null ? _item.GetStat( _stat, _item.IsEquippedInCollection && _item.Level > 1, false ) : 0f);
			}

			// OnFinish writes the target once more so the text ends on the exact value.
			_statValueAnimation = new TweenIntCallback( SetStatValue, _lastStatValue, statValue )
			{
				Time = _singleBarMorphTime,
				Creator = this,
				OnFinish = () => 
				{
					SetStatValue( statValue );
				}
			};
			_statValueAnimation.Play();

			// Stored as the target, not the displayed value, so an interrupting call counts from
			// here.
			_lastStatValue = statValue;
		}

		private void SetStatValue( int currValue )
		{
			// Tween callbacks can fire after the object is destroyed; Unity's null check on this
			// catches that.
			if( this == null || this.Destroyed() || _statValueText == null )
				return;

			_statValueText.text = StringFormatter.StatNumber( currValue );
		}

		private void SetupColors()
		{
			for( var i = 0; i < _bars.Count; ++i )
			{
				var bar = _bars[i];

				if( bar == null )
					continue;

				CreateColorAnimation( bar.StatOrigin );
			}			
		}

		private void SetupStats()
		{
			//bars are only 0
			if( _item == null )
			{
				for( var i = 0; i < _bars.Count; ++i )
				{
					var bar = _bars[i];
					
					if( bar == null )
						continue;
					
					CreateMorphAnimation( bar.StatOrigin, bar.LayoutElement, 0 );
				}
				return;
			}

			for( var i = 0; i < _bars.Count; ++i )
			{
				var bar = _bars[i];

				if( bar == null )
					continue;

				// A scale of zero or below collapses each bar instead of dividing by it.
				if( _scaleValue <= 0 )
				{
					GLog.Warning( "_scaleValue is smaller or equal to 0" );
					CreateMorphAnimation( bar.StatOrigin, bar.LayoutElement, 0 );
					continue;
				}

				var stat = _item.GetStatByOrigin( bar.StatOrigin, _stat );
				var percent = stat / _scaleValue;

				// In compare mode with basic stats on, only the Base segment keeps a width; the
				// others shrink to 0.
				if( bar.StatOrigin != StatOriginType.Base && !_isUsedOnlyForSingleItem && AreBasicStatsEnabled )
				{
					CreateMorphAnimation( bar.StatOrigin, bar.LayoutElement, 0 );
				}
				else
				{
					CreateMorphAnimation( bar.StatOrigin, bar.LayoutElement, percent );
				}
			}
		}

		private void CreateMorphAnimation( StatOriginType type, LayoutElement element, float percent )
		{
			// The old tween is removed even when element is null, which just stops any motion.
			RemoveMorphAnimation( type );

			if( element == null )
				return;
			
			// Starts from the current width so an interrupted animation carries on smoothly; e.g.
			// percent 0.5 with a 400-wide parent targets 200.
			var currValue = element.preferredWidth;
			var targetValue = percent * _parentBar.sizeDelta.x;

			_statOriginToMorphTween[type] = new TweenFloatCallback( val => { BarChangedAnimationCallback( element, val ); }, currValue, targetValue )
			{
				Time = _singleBarMorphTime,
				Easing = TweenEasing.CreateSimple( EasingType.EaseOut ),
				Creator = this
			}; 
			_statOriginToMorphTween[type].Play();
		}

		private void CreateColorAnimation( StatOriginType type )
		{
			RemoveColorAnimation( type );

			var bar = GetBarByType( type );
			if( bar == null || bar.Image == null )
				return;

			// Bars turn white when statistic details are off; single-item mode overrides this.
			Color color = AreStatisticDetailsEnabled ? bar.Color : Color.white;

			if( _isUsedOnlyForSingleItem )
			{
				color = GetColorForSingleItemStat();
			}

			var currColor = bar.Image.color;

			_statOriginToColorTween[type] = new TweenGraphicColor( bar.Image, currColor, color )
			{
				Time = _barColorFadeTime,
				Easing = TweenEasing.CreateSimple( EasingType.EaseOut ),
				Creator = this
			}; 
			_statOriginToColorTween[type].Play();
		}

		/// <summary>
		/// Checked in order: not in a collection gives normal; above level 1 on the collection's
		/// stat gives downgraded highlighted; above level 1 otherwise gives downgraded; a stat
		/// other than the collection's gives not active; else normal. E.g. a level 3 collection
		/// item showing its collection stat is downgraded highlighted.
		/// </summary>
		private Color GetColorForSingleItemStat()
		{
			if( _item == null || !_item.IsEquippedInCollection )
			{
				return _normalStatColorInSingleItemSetup;
			}

			if( _item.Level > 1 && _item.GetCollectionStatType() == _stat )
			{
				return _downgradedHighlightedStatColor;
			}

			if( _item.Level > 1 )
			{
				return _downgradedStatColor;
			}

			if( _stat != _item.GetCollectionStatType() )
			{
				return _notActiveStatColor;
			}

			return _normalStatColorInSingleItemSetup;
		}

		private void BarChangedAnimationCallback( LayoutElement element, float value )
		{
			if( this == null || this.Destroyed() || element == null )
				return;

			// Width is truncated to whole units.
			element.preferredWidth = (int)value;
		}

		private void RemoveMorphAnimation( StatOriginType type )
		{
			RemoveAnimation( type, _statOriginToMorphTween );
		}

		private void RemoveColorAnimation( StatOriginType type )
		{
			RemoveAnimation( type, _statOriginToColorTween );
		}

		private void RemoveAnimation( StatOriginType type, Dictionary<StatOriginType, TweenBase> dict )
		{
			TweenBase tween;
			if( dict.TryGetValue( type, out tween ) )
			{
				tween.Stop();
				TweensManager.RemoveAnimation( tween );
				dict.Remove( type );
			}
		}

		/// <summary>
		/// Returns the first bar with that origin, or null when none matches.
		/// </summary>
		private SingleBar GetBarByType( StatOriginType type )
		{
			for( var i = 0; i < _bars.Count; ++i )
			{
				if( _bars[i].StatOrigin == type )
				{
					return _bars[i];
				}
			}

			return null;
		}

		/// <summary>
		/// The flag is set before the setup calls because each of them reads it.
		/// </summary>
		public void SetupSingleItemStat( GearItem item, int scaleValue, GearItem.StatType health )
		{
			_item 		= item;
			_scaleValue = scaleValue;
			_stat 		= health;
			_isUsedOnlyForSingleItem = true;
			SetupColors();
			SetupStats();
			SetupStatValue();
			SetupStatValueColors();
			SetupArrow();
		}

		private void SetupArrow()
		{
			if( _downgradedStatArrow == null )
				return;
			
			// The arrow shows only for collection items above level 1 and uses the same color as
			// the value.
			_downgradedStatArrow.gameObject.ChangeActive( _item != null && _item.Level > 1 && _item.IsEquippedInCollection );
			_downgradedStatArrow.color = GetColorForSingleItemStat();
		}

		private void SetupStatValueColors()
		{
			if( !_isUsedOnlyForSingleItem )
				return;

			var color = GetColorForSingleItemStat();
			_statValueText.color = color;
		}

		/// <summary>
		/// The second argument is stored as the not-active stat color.
		/// </summary>
		public void SetupColorsForSingleItem( Color normalStatColor, Color highlightedStatColor, Color downgradedStatColor, Color downgradedHighlightedStatColor )
		{
			_normalStatColorInSingleItemSetup = normalStatColor;
			_notActiveStatColor = highlightedStatColor;
			_downgradedStatColor = downgradedStatColor;
			_downgradedHighlightedStatColor = downgradedHighlightedStatColor;
		}
	}
}
