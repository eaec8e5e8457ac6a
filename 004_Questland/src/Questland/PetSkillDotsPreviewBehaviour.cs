/*
 * Lays out mergeCount dots that preview a pet slot's type and reuses the instances across calls.
 * The first loop instantiates dots from the "maindottemplate" resource until there are at least
 * mergeCount of them. The list never shrinks, so the second loop deactivates surplus dots.
 * Positions come from serialized values for counts 1, 2 and 4. Any other count logs a warning and
 * leaves each dot at its current position while still activating it.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class PetSkillDotsPreviewBehaviour : MonoBehaviour
    {
        [SerializeField] private Vector2 _1Position;
        /// <summary>
        /// Indexed by dot index, so this array needs at least 2 entries and _4Positions at least 4.
        /// </summary>
        [SerializeField] private Vector2[] _2Positions;        
        [SerializeField] private Vector2[] _4Positions;
        
        private readonly List<BattleDotBehaviour> _dots = new List<BattleDotBehaviour>(4);
        public void Setup(GearItem.EquipSlot dotType, int mergeCount)
        {
            for (int i = 0; i < mergeCount; i++)
            {
                if (i >= _dots.Count)
                {
                    var dotTemplate = ResourceLoader.Temporary.GetInstant("maindottemplate");
                    var instance = dotTemplate != null ? Instantiate(dotTemplate, transform, false) : null;
                    var dot = instance != null ? instance.GetComponent<BattleDotBehaviour>() : null;
                    _dots.Add(dot);
                }
            }
            
            for (int i = 0; i < _dots.Count; i++)
            {
                var dot = _dots[i];

                // Dots beyond the requested count stay in the list for later calls and are only
                // hidden.
                if (i >= mergeCount)
                {
                    dot.gameObject.Deactivate();
                    continue;
                }
            
                dot.SetupPreview(dotType);
                // For example, mergeCount 2 puts dot 0 at _2Positions[0] and dot 1 at
                // _2Positions[1], while a count of 3 falls to the default case.
                switch (mergeCount)
                {
                    case 1:
                        dot.transform.localPosition = _1Position;
                        break;
                    case 2:
                        dot.transform.localPosition = _2Positions[i];
                        break;
                    case 4:
                        dot.transform.localPosition = _4Positions[i];
                        break;
                    default:
                        GLog.Warning($"cannot setup crystal preview position, unknown merge count: {mergeCount}");
                        break;
                }
            
                dot.gameObject.Activate();
            }
        }
    }
}
