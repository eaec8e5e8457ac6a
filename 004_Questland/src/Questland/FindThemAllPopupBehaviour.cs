/*
 * Popup that lists, as grid slots, the stages a given mob appears on. Show takes a
 * FindThemAllParams, and Setup looks the mob up in GameMaster.World.MobsOnStages. It refills the
 * loop grid with the mob's stage numbers and fills the name and avatar header. The grid, wired in
 * CustomAwake, builds slots from the prefab through CreateSlot and binds each stage through
 * SetComponent, which reads the difficulty from the stored parameters, so Show must run before the
 * grid binds items.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class FindThemAllPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField]
        private FindThemAllSlot _slotPrefab;

        [SerializeField]
        private QLLoopGrid _slotsLoopGrid;

        [SerializeField]
        private ScrollRectEx _slotsScrollRect;
        
        [SerializeField]
        private TextMeshProUGUI _mobName;

        [SerializeField]
        private Image _mobAvatar;

        private FindThemAllParams _parameters;

        public override TweenBase Show(object parameter)
        {
            // Kept in a field because SetComponent reads TargetDifficulty from it later, when the
            // grid binds each slot.
            _parameters = parameter as FindThemAllParams;
            if (_parameters == null)
            {
                GLog.Error("FindTheAll popup parameter is no of a type 'FindThemAllParams'");
                // A wrong parameter type still shows the popup, just without any setup.
                return base.Show(parameter);
            }

            Setup();

            _slotsScrollRect.verticalNormalizedPosition = 1.0f;

            return base.Show(parameter);
        }

        protected override void CustomAwake()
        {
            _slotsLoopGrid.OnGridItemCreateExpandedDelegate += CreateSlot;
            _slotsLoopGrid.OnUpdateGridItemDelegate += SetComponent;

            // Deactivates the template; Instantiate copies the active state, so clones made in
            // CreateSlot start inactive too.
            _slotPrefab.gameObject.SetActive(false);

            base.CustomAwake();
        }

        private MonoBehaviour CreateSlot(Transform parent)
        {
            var newSlot = Instantiate(_slotPrefab, parent, false);
            if (newSlot == null)
                return null;
            
            return newSlot;
        }

        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            var objectData = slot as FindThemAllSlot;
            if (objectData == null)
            {
                Log.Message(MessageType.Warning, "FindThemAllSlot is is null");
                return;
            }

            if (itemObject != null)
            {
                // itemObject is the boxed stage int added in SetSlots, unboxed here.
                objectData.Setup((int)itemObject, _parameters.TargetDifficulty, this);
            }
        }

        private int[] GetStages(int targetMobId)
        {
            var mobData = GameMaster.World.MobsOnStages.Get(targetMobId);
            if (mobData == null)
            {
                GLog.Warning("Could not get MobOnStage for give mob id", "mob id: ", targetMobId);
                // An empty array makes SetSlots add no items.
                return new int[0];
            }

            return mobData.Stages;
        }

        private void Setup()
        {
            var mobData = GameMaster.World.MobsOnStages.Get(_parameters.TargetMobID);
            if (mobData == null)
            {
                GLog.Warning("Could not get MobOnStage for give mob id", "mob id: ", _parameters.TargetMobID);
                // An unknown mob leaves the grid and header as they were.
                return;
            }

            SetSlots(mobData);
            SetupMobBar(mobData);
        }

        private void SetupMobBar(MobOnStage mob)
        {
            _mobName.text = mob.Name;
            ResourceLoader.LoadMonsterAvatar(mob.AvatarGraphics, (sprite) =>
            {
                // Unity's overloaded null check skips the assignment if the popup was destroyed
                // before the load callback ran.
                if (this != null)
                    _mobAvatar.sprite = sprite;
            });
        }

        private void SetSlots(MobOnStage mob)
        {
            // Clearing first stops items from an earlier Show piling up; Reposition runs once
            // after all adds.
            _slotsLoopGrid.RemoveAllGridItems();
            var stages = GetStages(mob.MobID);

            for (int i = 0; i < stages.Length; i++)
            {
                _slotsLoopGrid.AddGridItem(stages[i]);
            }
            _slotsLoopGrid.Reposition();
        }
    }
}
