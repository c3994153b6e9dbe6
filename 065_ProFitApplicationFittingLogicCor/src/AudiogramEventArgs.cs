using ProFit.OfficeSystem;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Event args for the AudiogramChange event.
    /// Allows to provide additional details about the action that initiated the change.
    /// </summary>
    public class AudiogramEventArgs : EventArgs
    {
        /// <summary>
        /// The ChangeType allows to subscribe and filter for a type of change.
        /// For example, update only, or remove.
        /// </summary>
        public ActionChangedType ChangeType { get; }

        /// <summary>
        /// This is the audiogram that was just added or updated.
        /// If the current ChangeType is Remove or RemoveAll, this is null.
        /// </summary>
        public IAudiogram NewLeftAudiogram { get; }

        /// <summary>
        /// This is the audiogram that was just added or updated.
        /// If the current ChangeType is Remove or RemoveAll, this is null.
        /// </summary>
        public IAudiogram NewRightAudiogram { get; }

        /// <summary>
        /// The side of the audiogram the change applies to.
        /// </summary>
        public FittingSide Side { get; }

        /// <summary>
        /// When this instance is true (default), notification will be shown
        /// </summary>
        public bool ShowAlertDialog { get; } = true;

        /// <summary>
        /// Both audiograms are passed even when Side names a single ear; for removals they are
        /// expected to be null.
        /// </summary>
        public AudiogramEventArgs(ActionChangedType changeType, IAudiogram newLeftAudiogram, IAudiogram newRightAudiogram, FittingSide side)
        {
            ChangeType = changeType;
            NewLeftAudiogram = newLeftAudiogram;
            NewRightAudiogram = newRightAudiogram;
            Side = side;
        }

        /// <summary>
        /// Use this overload to suppress the notification dialog; ShowAlertDialog otherwise
        /// defaults to true.
        /// </summary>
        public AudiogramEventArgs(ActionChangedType changeType, IAudiogram newLeftAudiogram, IAudiogram newRightAudiogram, FittingSide side, bool showAlertDialog)
            : this(changeType, newLeftAudiogram, newRightAudiogram, side)
        {
            ShowAlertDialog = showAlertDialog;
        }
    }
}
