/*
 * Sorts fitting view types into dialogs, by numeric value, and into fine-tuning, acoustic-options,
 * streaming and user-control groups, by fixed case lists. IsEquivalentTo treats two views as the
 * same when they are equal or share the streaming, fine-tuning or user-control group.
 * IsNavigationallyEquivalentTo builds on it with added QuickFit rules.
 */
namespace ProFit.Application.MVC
{
    public static class FittingViewTypeExtensions
    {
        public static bool IsDialog(this FittingViewType viewType)
        {
            // Only the underlying integer counts: a value of 43 is a dialog and 42 is not, so
            // renumbering the enum changes the result.
            return (int)viewType > 42;
        }

        public static bool IsEquivalentTo(this FittingViewType viewType, FittingViewType otherViewType)
        {
            if (viewType == otherViewType)
            {
                return true;
            }

            // Example: Streaming and StreamingTvConnector are equivalent, as are UserControlsRight
            // and UserControlsLeft. AcousticOptions and AcousticOptionsMusic are not, because no
            // acoustic-options check is made here.
            if (viewType.IsStreamingView() && otherViewType.IsStreamingView())
            {
                return true;
            }

            if (viewType.IsFineTuningView() && otherViewType.IsFineTuningView())
            {
                return true;
            }

            if (viewType.IsUserControlView() && otherViewType.IsUserControlView())
            {
                return true;
            }

            return false;
        }

        public static bool IsNavigationallyEquivalentTo(this FittingViewType viewType, FittingViewType otherViewType)
        {
            // Every pair that is equivalent is also navigationally equivalent; the checks below
            // only add pairs involving QuickFit.
            if (viewType.IsEquivalentTo(otherViewType))
            {
                return true;
            }

            if (viewType.IsFineTuningView() && otherViewType == FittingViewType.QuickFit)
            {
                return true;
            }

            if (viewType == FittingViewType.QuickFit && otherViewType.IsFineTuningView())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A view type added to the enum joins no group until its case is listed here, and then
        /// both equivalence methods pick it up.
        /// </summary>
        public static bool IsFineTuningView(this FittingViewType view)
        {
            switch (view)
            {
                case FittingViewType.NoahLinkPairing:
                case FittingViewType.MusicFineTuning:
                case FittingViewType.QuickFit:
                case FittingViewType.RefineFitting:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Neither equivalence method in this class uses this group.
        /// </summary>
        public static bool IsAcousticOptionsView(this FittingViewType view)
        {
            switch (view)
            {
                case FittingViewType.AcousticOptions:
                case FittingViewType.AcousticOptionsSpeechInNoise:
                case FittingViewType.AcousticOptionsMemory:
                case FittingViewType.AcousticOptionsFocus:
                case FittingViewType.AcousticOptionsMusic:
                    return true;
            }
            return false;
        }

        public static bool IsStreamingView(this FittingViewType view)
        {
            switch (view)
            {
                case FittingViewType.Streaming:
                case FittingViewType.StreamingTvConnector:
                case FittingViewType.StreamingRemoteMicrophone:
                case FittingViewType.StreamingTableMicrophone:
                    return true;
            }
            return false;
        }

        public static bool IsUserControlView(this FittingViewType view)
        {
            switch (view)
            {
                case FittingViewType.UserControlsRight:
                case FittingViewType.UserControlsLeft:
                    return true;
            }
            return false;
        }
    }
}
