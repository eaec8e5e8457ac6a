using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
/// <summary>
/// Shows one item's four base stats as bars sharing a single scale picked from a fixed list of
/// scale steps.
/// </summary>
public class QLItemStatisticsBehaviour : MonoBehaviour
{
    [SerializeField] private List<int>              _possibleScales;
    [SerializeField] private QLStatScaleBehaviour   _scaleBehaviour;

    [Header("Stats")]
    [SerializeField] private List<QLItemStatisticBarBehaviour> _statBars;

    [Header("Colors")]
    [SerializeField] private Color _normalStatColor;
    [SerializeField] private Color _highlightedStatColor;
    [SerializeField] private Color _downgradedStatColor;
    [SerializeField] private Color _downgradedHighlightedStatColor;

    private GearItem _item;
    private int _scaleValue;

    /// <summary>
    /// A null item is accepted: the scale falls back to the first step and the bars are set up with
    /// a null item.
    /// </summary>
    public void Setup(GearItem item)
    {
        _item = item;
        
        SetScale();
        SetupStatBars();
    }

    private void SetupStatBars()
    {
        for (int i = 0, c = _statBars.Count; i < c; i++)
        {
            _statBars[i].SetupColorsForSingleItem(_normalStatColor, _highlightedStatColor, _downgradedStatColor, _downgradedHighlightedStatColor);
        }

        // Bar order is fixed: index 0 Health, 1 Attack, 2 Defence, 3 Magic, so at least four bars
        // must be assigned.
        _statBars[0].SetupSingleItemStat(_item, _scaleValue, GearItem.StatType.Health);
        _statBars[1].SetupSingleItemStat(_item, _scaleValue, GearItem.StatType.Attack);
        _statBars[2].SetupSingleItemStat(_item, _scaleValue, GearItem.StatType.Defence);
        _statBars[3].SetupSingleItemStat(_item, _scaleValue, GearItem.StatType.Magic);
    }

    /// <summary>
    /// Picks the first step strictly greater than the best stat, so steps must be listed in
    /// ascending order. With steps 100, 500, 1000 and a best stat of 500, the scale is 1000. If no
    /// step exceeds the best stat, the last (largest) step is kept.
    /// </summary>
    private void SetScale()
    {
        int scale = _possibleScales[_possibleScales.Count - 1];
        float bestStatValue = _item != null 
            ? _item.GetBestStat(false) 
            : 0f;

        for (int i = 0, c = _possibleScales.Count; i < c; i++)
        {
            if (_possibleScales[i] > bestStatValue)
            {
                scale = _possibleScales[i];
                break;
            }
        }

        // The scale widget skips its animation when the value is unchanged, so setting up the same
        // scale again leaves the labels as they are.
        _scaleBehaviour.SetScale(scale, true);
        _scaleValue = scale;
    }
}
}
