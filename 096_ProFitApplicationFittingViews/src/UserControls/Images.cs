namespace ProFit.Application.FittingViews.UserControls
{
    // Note: Do not rename members in the below enum (example: Custom_PushButton_Off_Rocker_On)
    // since those names are used to build the image names
    public enum Images
    {
        /// <summary>
        /// Member names are turned into image names, so renaming breaks the lookup even when the
        /// order is kept.
        /// </summary>
        Custom_PushButtonOff,
        Custom_PushButtonOn,
        Custom_Push,
        Custom_Tap_Push,
        Custom_DualOff,
        Custom_DualRotaryOn,
        Custom_DualPushButtonOn,
        Custom_DualOn,
        Custom_DualPush_Push,
        Custom_DualPush_Push_RotaryOn,
        Custom_DualPush_Tap_Push,
        Custom_DualPush_Tap_Push_RotaryOn,
        Custom_RotaryOff,
        Custom_RotaryOn,
        BTE_Sweep,
        BTE_Sweep_Tap,
        BTE_Tap_Push,
        BTE_Tap_Off,
        BTE_Tap_On,
        BTE_Push,
        Ric_Off,
        Ric_On,
        Ric_Tap_Push,
        Ric_Push,
        Rocker_Off,
        Rocker_On,
        Rocker_Dual,
        /// <summary>
        /// None is the last member.
        /// </summary>
        None
    }
}
