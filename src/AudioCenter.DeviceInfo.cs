/*
 * Holds the effect property names that OnEffectValueChanged drops before logging, profile tracking
 * or refresh. A name is dropped only when it matches an entry as a whole, so entries must be
 * spelled exactly as the events report them.
 */
using System.Collections.Generic;
using System.Timers;

namespace ElmeZa.UI
{
    partial class MainWindow
    {
        List<string> IgnorePropertyList = new List<string>
        {
            "HeadTracking_OrientationYaw",
            "HeadTracking_OrientationPitch",
            "HeadTracking_OrientationRoll",
            "SS_LF_ANGLE",
            "SS_RF_ANGLE",
            "SS_LS_ANGLE",
            "SS_RS_ANGLE",
            "SS_LB_ANGLE",
            "SS_RB_ANGLE",
            "SS_C_ANGLE",
            "SS_LFE_ANGLE",
            "SS_LF_DIST",
            "SS_RF_DIST",
            "SS_LS_DIST",
            "SS_RS_DIST",
            "SS_LB_DIST",
            "SS_RB_DIST",
            "SS_C_DIST",
            "SS_LFE_DIST",
        };
    }
}
