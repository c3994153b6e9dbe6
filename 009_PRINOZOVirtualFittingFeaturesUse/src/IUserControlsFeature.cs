using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// Definition of the user controls of one hearing aid: the function of each gesture, the ear-to-ear links and the
    /// remote controls the wearer may use.
    /// </summary>
    public interface IUserControlsFeature : IFeature, ICanControlVolume
    {
        /// <summary>
        /// Raised when a gesture changes from one kind of function to another.
        /// </summary>
        event EventHandler<IntentChangedEventArgs> IntentChanged;

        /// <summary>
        /// Raised when the ear-to-ear setting of a gesture changes.
        /// </summary>
        event EventHandler<E2EAdjustmentChangedEventArgs> EarToEarAdjustmentChanged;

        /// <summary>
        /// Raised when a function is linked to or unlinked from the other side.
        /// </summary>
        event EventHandler<OtherSideE2EFunctionChangedEventArgs> OtherSideE2EFunctionChanged;

        IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> Gestures { get; }

        IReadOnlyDictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> OtherSideE2EFunctionEnableAdjustments { get; }

        IAdjustment<bool> IsTouchToneRemoteControlEnabled { get; }

        IAdjustment<bool> IsPhoneCallContextualUIEnabled { get; }

        IAdjustment<TapSensitivity> TapSensitivity { get; }

        T2RemoteControlType SupportedT2RemoteType { get; }

        bool ForcesMemoryE2EForPhoneStreaming { get; }

        void OverridePositionsWithCatalogDefaults(int catalogId, bool isBinauralFitting);
    }
}
