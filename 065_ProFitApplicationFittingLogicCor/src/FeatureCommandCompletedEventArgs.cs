using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Delivered when a feature command completes to identify which command completed,
    /// the status of the completion, and which sides the command was performed on.
    /// </summary>
    public class FeatureCommandCompletedEventArgs : EventArgs
    {
        private FeatureCommandCompletionInfo _FeatureCommandCompletedInfo;
        private FeatureCommandCompletionInfo _LeftCompletedInfo;
        private FeatureCommandCompletionInfo _RightCompletedInfo;

        /// <summary>Create an instance of this classs.</summary>
        /// <param name="status">Provides the current status of the command..</param>
        /// <param name="description">Provides a human-readable explanation of why (if it did) the command failed.</param>
        public FeatureCommandCompletedEventArgs(FeatureCommandCompletedStatus status, string description) : this(new FeatureCommandCompletionInfo(status, description))
        {
        }

        /// <summary>Create an instance of this classs.</summary>
        /// <param name="leftStatus">Provides the current status of the command for the left side.</param>
        /// <param name="leftDescription">Provides a human-readable description of the current state for the left side.</param>
        /// <param name="rightStatus">Provides the current status of the command for the right side.</param>
        /// <param name="rightDescription">Provides a human-readable description of the current state for the right side.</param>
        public FeatureCommandCompletedEventArgs(FeatureCommandCompletedStatus leftStatus, string leftDescription, FeatureCommandCompletedStatus rightStatus, string rightDescription) : this(new FeatureCommandCompletionInfo(leftStatus, leftDescription), new FeatureCommandCompletionInfo(rightStatus, rightDescription))
        {
        }

        internal FeatureCommandCompletedEventArgs(FeatureCommandCompletionInfo completedInfo)
        {
            _FeatureCommandCompletedInfo = completedInfo;
            // One info object is shared by the overall result and by both sides.
            _LeftCompletedInfo = completedInfo;
            _RightCompletedInfo = completedInfo;
        }

        internal FeatureCommandCompletedEventArgs(FeatureCommandCompletionInfo completedInfo, FittingSide side)
        {
            _FeatureCommandCompletedInfo = completedInfo;
            // Only the named side is filled; for Unspecified or any other value both side infos
            // stay null, and GetCompletedInfo then returns null.
            switch (side)
            {
                case FittingSide.Left:
                    _LeftCompletedInfo = completedInfo;
                    break;
                case FittingSide.Right:
                    _RightCompletedInfo = completedInfo;
                    break;
            }
        }

        internal FeatureCommandCompletedEventArgs(FeatureCommandCompletionInfo leftCompletedInfo, FeatureCommandCompletionInfo rightCompletedInfo)
        {
            // Equal side infos make the right one the overall result; otherwise the overall status
            // is VariesBetweenSides with an empty description. This throws if leftCompletedInfo is
            // null.
            if (leftCompletedInfo.Equals(rightCompletedInfo))
            {
                _FeatureCommandCompletedInfo = rightCompletedInfo;
            }
            else
            {
                _FeatureCommandCompletedInfo = new FeatureCommandCompletionInfo();
                _FeatureCommandCompletedInfo.CompletedStatus = FeatureCommandCompletedStatus.VariesBetweenSides;
            }
            _LeftCompletedInfo = leftCompletedInfo;
            _RightCompletedInfo = rightCompletedInfo;
        }

        internal FeatureCommandCompletedEventArgs(FeatureCommandCompletionInfo completedInfo, FeatureCommandCompletionInfo leftCompletedInfo, FeatureCommandCompletionInfo rightCompletedInfo)
        {
            _FeatureCommandCompletedInfo = completedInfo;
            _LeftCompletedInfo = leftCompletedInfo;
            _RightCompletedInfo = rightCompletedInfo;
        }

        /// <summary>Provides the current status of the command.</summary>
        /// <remarks>Provided for convenience.  If checking the completion info for both sides, see <see cref="FeatureCommandCompletedInfo"/>.</remarks>
        public FeatureCommandCompletedStatus FeatureCommandCompletedStatus { get { return FeatureCommandCompletedInfo.CompletedStatus; } }
        /// <summary>Provides the current status and description of the command for both sides.</summary>
        public FeatureCommandCompletionInfo FeatureCommandCompletedInfo { get { return _FeatureCommandCompletedInfo; } }
        /// <summary>Provides the completion info for the command for the left side.</summary>
        public FeatureCommandCompletionInfo LeftCompletedInfo { get { return _LeftCompletedInfo; } internal set { _LeftCompletedInfo = value; } }
        /// <summary>Provides the completion info for the command for the right side.</summary>
        public FeatureCommandCompletionInfo RightCompletedInfo { get { return _RightCompletedInfo; } internal set { _RightCompletedInfo = value; } }

        /// <summary>Returns the completed info for the specified <see cref="FittingSide"/>.</summary>
        /// <param name="side">Either left or right.</param>
        /// <returns>The completion info for the specified side; defaults to left.</returns>
        public FeatureCommandCompletionInfo GetCompletedInfo(FittingSide side)
        {
            switch(side)
            {
                case FittingSide.Left:
                    return LeftCompletedInfo;
                case FittingSide.Right:
                    return RightCompletedInfo;
                // Any side other than Right, including Unspecified, returns the left info.
                default:
                    return LeftCompletedInfo;
            }
        }
    }
}
