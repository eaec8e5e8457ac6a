/*
 * Sizes the cells of a grid layout so its constrained column count fills the width of a reference
 * rect, keeping the cell height. It runs on Awake and every OnEnable, and optionally again two
 * frames after enabling; OnDestroy drops any delayed job this component queued.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(GridLayoutGroup))]
    public class DynamicGridCellSize : MonoBehaviour
    {
        [SerializeField] private RectTransform _sizeRect;
        [Tooltip("Recalculate grid size one more time with 2 frames delay after OnEnable")]
        [SerializeField] private bool _recalculateSizeAfterEnabled = false;
        private GridLayoutGroup _gridLayoutGroup;

        private void Awake()
        {
            SetupGridCellSize();
        }

        private void OnEnable()
        {
            SetupGridCellSize();
            if (_recalculateSizeAfterEnabled)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, SetupGridCellSize, this));
            }
        }

        private void OnDestroy()
        {
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
        }

        private void SetupGridCellSize()
        {
            if (_sizeRect == null)
            {
                return;
            }

            if (_gridLayoutGroup == null)
            {
                _gridLayoutGroup = GetComponent<GridLayoutGroup>();
            }

            if (_gridLayoutGroup == null)
            {
                return;
            }

            var padding = _gridLayoutGroup.padding;
            // Width minus horizontal padding is split across constraintCount columns: a 600-wide
            // rect with 10 padding each side and 3 columns gives cells 580 / 3 ≈ 193.3 wide.
            var sizeRect = _sizeRect.rect.width - padding.left - padding.right;
            // A zero or negative width leaves the cell size unchanged.
            if (sizeRect > 0)
            {
                _gridLayoutGroup.cellSize = new Vector2(sizeRect / _gridLayoutGroup.constraintCount,
                    _gridLayoutGroup.cellSize.y);
            }
        }
    }
}
