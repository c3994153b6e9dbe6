using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// Definition of the volume control of one hearing aid: the gain the wearer changes, the reserve gain and
    /// attenuation limit around it and the step size between its positions.
    /// </summary>
    public interface IVolumeControlFeature : IHasFeaturePresets<IVolumeControlFeaturePreset>, IFeature, IModelInputVolumeControl,
        IVolumeControlTransactionAccess, IDynamicReserveGainAccess, IDependencyResolutionListener, IBinauralDependencyResolutionListener
    {
        /// <summary>
        /// Raised when a change of step size, reserve gain or attenuation limit is complete.
        /// </summary>
        event EventHandler<AdjustmentChangedEventArgs> VolumeControlPositionChangesComplete;

        /// <summary>
        /// Raised when <see cref="CanAnythingControlVolume"/> changes.
        /// </summary>
        event EventHandler<IsControllingVolumeChangedEventArgs> CanAnythingControlVolumeChanged;

        IAdjustment<int> Gain { get; }

        IAdjustment<int> ReserveGain { get; }

        IAdjustment<int> AttenuationLimit { get; }

        IAdjustment<int> StepSize { get; }

        IAdjustment<int> DigitalVolumeControlRange { get; }

        IAdjustment<bool> IsResetVolumeOnPresetChangeEnabled { get; }

        IAdjustment<bool> FunctionsLikeDigitalRotary { get; }

        /// <summary>
        /// Gain left above the current volume control position, dynamic reserve gain included.
        /// </summary>
        int RemainingReserveGain { get; }

        IReadOnlyList<double> VolumeControlTable { get; }

        int MaximumReserveGainPositionNotAffectingGlobalResponse { get; }

        int GetMaximumReserveGainPositionNotAffectingResponse(int remainingMecoGain);

        int CurrentStepSize { get; }

        int NumberOfUsableStepsUpward { get; }

        int NumberOfUsableStepsDownward { get; }

        bool AllowsSevenVolumeControlGainPositions { get; }

        bool HasFixedVolumeControlRange { get; }

        bool AllowsReserveGainAdjustment { get; }

        /// <summary>
        /// True when a control, an accessory or the other side can change the volume of this hearing aid.
        /// </summary>
        bool CanAnythingControlVolume { get; }

        bool ShouldUpdateGainForTargetMatch { get; }

        bool ShouldFollowDigitalRotaryRules { get; }

        int GetGainParameterValueForPosition(int position);

        int GetDefaultAttenuationLimit();

        int GetNewReserveGain();

        int GetNewStepSize();

        int GetDefaultReserveGain();

        ReadOnlyModeledInstrumentValues SerializeForTargetMatch();

        bool CanControlBinauralVolumeWithBluetooth();
    }
}
