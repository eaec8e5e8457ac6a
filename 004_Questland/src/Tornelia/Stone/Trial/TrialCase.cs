/*
 * Serializable record of one recorded step in a trial session. It holds where the input landed,
 * which object it targeted, the popup and screen open at that moment, and the swipe end point and
 * duration.
 */
using System;
using Tornelia.Stone.Utils;
using Questland;

namespace Tornelia.Stone.Trial
{
    [Serializable]
    public class TrialCase
    {
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public string GameObjectName { get; set; }
        public string GameObjectParentName { get; set; }
        public int CommonObjectIndex { get; set; }
        public string GameObjectPath { get; set; }
        public bool InputFieldFilled { get; set; }
        public bool IsNPCVisible { get; set; }
        public bool IsWidgetHighlightedVisible { get; set; }
        public PopupType OpenedPopup { get; set; }
        public string OpenedPopupName { get; set; }
        public SceneSwitcher.GameplayScreen OpenedScreen { get; set; }
        public string OpenedScreenName { get; set; }
        public double Timestamp { get; set; }
        public float SwipeEndX { get; set; }
        public float SwipeEndY { get; set; }
        public double Duration { get; set; }
        public string Params { get; set; }
        
        public TrialCase()
        {
            // Timestamp is fixed at construction from the seconds since startup, so it marks when
            // the record was created, not when its fields were set.
            Timestamp = Time.SecondsSinceStartup;
        }

        public override string ToString()
        {
            // Debug text covers only some fields: the visibility flags, the popup and screen enum
            // values, Timestamp and Params are left out, and two labels differ from the property
            // names.
            return $"Offset : ({OffsetX}, {OffsetY})\nGameObjectName : {GameObjectName}\nGameObjectParentName : {GameObjectParentName}\nObjectIndex : {CommonObjectIndex}\nGameObjectPath : {GameObjectPath}\nInputFieldFilled : {InputFieldFilled}\nOpenedPopupName : {OpenedPopupName}\nOpenedSceneName : {OpenedScreenName}\nSwipeEnd : ({SwipeEndX}, {SwipeEndY})\nDuration : {Duration}\n";
        }
    }
}
