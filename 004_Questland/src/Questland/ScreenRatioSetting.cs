/*
 * Base for presets tagged with a screen height-to-width ratio; GetForCurrentRatio sorts them by
 * that ratio and finds the pair around the current screen.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;

namespace Questland {
[Serializable]
public class ScreenRatioSetting : IComparable {
    public float Ratio;

    public int CompareTo( object obj ) {
        var other = obj as ScreenRatioSetting;
        if ( other != null ) {
            return Ratio.CompareTo( other.Ratio );
        }

        return 0;
    }

    /// <summary>
    /// Needs at least two presets. Picks the first neighbouring pair whose upper ratio is at least
    /// the screen ratio, or else the last pair, and returns the position between the two, which can
    /// fall outside 0-1. Example: ratios 1.5, 2.0 and 2.2 with a screen 1080 wide and 1920 tall
    /// (1.78) give 1.5 and 2.0 with factor 0.56, while a screen ratio of 2.5 gives 2.0, 2.2 and
    /// factor 2.5.
    /// </summary>
    public static bool GetForCurrentRatio<T>( T[] presets , out T ratioA , out T ratioB , out float ratio ) where
    T : ScreenRatioSetting {
        ratioA = null;
        ratioB = null;
        ratio = 0f;

        if ( presets == null || presets.Length < 2 ) {
            return false;
        }

        var all = new List<ScreenRatioSetting>(presets);
        all.Sort();
        var screenRatio = ( float ) UnityEngine.Screen.height / UnityEngine.Screen.width;
        for ( int i = 0 , iMax = all.Count; i < iMax - 1; i++ ) {
            ratioA = all[ i ] as T;
            ratioB = all[ i + 1 ] as T;
            if ( screenRatio <= all[ i + 1 ].Ratio ) {
                break;
            }
        }

        if ( ratioA == null || ratioB == null ) {
            return false;
        }

        var rDiff = ratioB.Ratio - ratioA.Ratio;
        if ( GMath.AlmostEquals( rDiff , 0f , float.Epsilon ) ) {
            return false;
        }

        ratio = ( screenRatio - ratioA.Ratio ) / ( ratioB.Ratio - ratioA.Ratio );
        return true;
    }
}
}
