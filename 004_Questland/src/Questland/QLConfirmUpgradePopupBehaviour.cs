namespace Questland
{
    using System;
    using Tornelia.Stone.Extensions;
    using TMPro;
    using UnityEngine;

    public class QLConfirmUpgradePopupBehaviour : GenericPopupBehaviour
    {
        private const string TAG_UPGRADE_GEAR = "I_CONFIRM_UPGRADE_GEAR_HEADER";
        private const string TAG_UPGRADE_ORB = "I_CONFIRM_UPGRADE_ORB_HEADER";
        private const string TAG_COST = "I_CONFIRM_UPGRADE_COST";
        private const string TAG_LEVEL = "I_CONFIRM_UPGRADE_LEVEL";

        [SerializeField] private QLButtonLoader _buttonYes;
        [SerializeField] private QLButtonLoader _buttonNo;
        [SerializeField] private TextMeshProUGUI _tfHeader;
        [SerializeField] private TextMeshProUGUI _tfLevelFrom;
        [SerializeField] private TextMeshProUGUI _tfLevelTo;
        [SerializeField] private TextMeshProUGUI _tfCost;

        private Action _onConfirmAction;
        private Action _onCancelAction;

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            Parameters parameters = parameter as Parameters;
            if (parameters == null)
            {
                GLog.Warning("`parameter` parameter is not a proper QLConfirmUpgradePopupBehaviour.parameters " +
                             "object or it's null!");
                return null;
            }

            if (parameters.Type == Type.None)
            {
                GLog.Info("ConfirmUpgrade popup was displayed " +
                          #if UNITY_EDITOR
                          "from " + new System.Diagnostics.StackTrace().ToString() +
                          #endif
                          "without type");
                CloseSelf();
                return null;
            }

            if (parameters.ConfirmAction != null)
            {
                _onConfirmAction = parameters.ConfirmAction;
            }
            if (parameters.CancelAction != null)
            {
                _onCancelAction = parameters.CancelAction;
            }

            if (parameters.GoldCost < 0 || parameters.UpgradeCurrencyCost < 0)
            {
                GLog.Info("QLConfirmUpgradePopupBehaviour displaying with upgrade cost equal " +
                          "to or less than zero!");
            }

            _tfLevelFrom.text = Lexicon.GetByTextTag(TAG_LEVEL, parameters.LevelFrom);
            _tfLevelTo.text = Lexicon.GetByTextTag(TAG_LEVEL, parameters.LevelTo);
            _tfHeader.text = Lexicon.GetByTextTag(parameters.Type == Type.Gear ? TAG_UPGRADE_GEAR : TAG_UPGRADE_ORB);

            string costString = Lexicon.GetByTextTag(TAG_COST);
            if (parameters.UpgradeCurrencyCost > 0)
            {
                costString = costString + " <sprite=\"text_icons\" index=\"2\"> " + 
                             StringFormatter.BigNumberSymbolicated(parameters.UpgradeCurrencyCost) + "   ";
            }
            if (parameters.GoldCost > 0)
            {
                costString = costString + " <sprite=\"text_icons\" index=\"7\"> " +
                             StringFormatter.BigNumberSymbolicated(parameters.GoldCost);
            }
            _tfCost.text = costString;

            return base.Show(parameter);
        }

        public override Tornelia.Stone.TweenBase Hide()
        {
            _onConfirmAction = null;
            _onCancelAction = null;
            return HideAnimation();
        }

        public void Confirm()
        {
            if (_onConfirmAction != null)
            {
                _onConfirmAction.Invoke();
                _onConfirmAction = null;
            }
            CloseSelf();
        }

        public void Cancel()
        {
            if (_onCancelAction != null)
            {
                _onCancelAction.Invoke();
                _onCancelAction = null;
            }
            CloseSelf();
        }
    
        public enum Type
        {
            None,
            Gear,
            Orb,
        }
        public class Parameters
        {
            public Type Type;
            public Action ConfirmAction;
            public Action CancelAction;
            public int LevelFrom;
            public int LevelTo;
            public int GoldCost;
            public int UpgradeCurrencyCost;
        }
    }
}
