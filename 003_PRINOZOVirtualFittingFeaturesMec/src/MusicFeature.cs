using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.Common.Extensions.System.ThreadSafe;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Framework.FeatureWithPresetsBase{PRINOZO.VirtualFitting.Features.Meco.IMusicFeaturePreset}" />
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Meco.IMusicFeature" />
    public class MusicFeature : FeatureWithPresetsBase<IMusicFeaturePreset>, IMusicFeature
    {
        private IHearingAidConfiguration _hearingAidConfiguration;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;

        [NeedsDependency(Required = false)] private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;
        [NeedsDependency(Required = false)] private readonly ISerializationOrchestrator _serializationOrchestrator;

        [NeedsDependency(Required = false)] private readonly PRINOZO.VirtualFitting.ComponentFramework.Data.IPatientData _patientData;
        [NeedsDependency(Required = false)] private readonly PRINOZO.VirtualFitting.ComponentFramework.Data.ITargetPreferences _targetPreferences;

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicFeature"/> class.
        /// </summary>
        /// <param name="featurePresets">The feature presets.</param>
        /// <param name="parameterValueProviderFactory">The parameter value provider factory.</param>
        /// <param name="adjustmentFactory">The adjustment factory.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version.</param>
        /// <param name="logicalParameterInterfaceVersion">The logical parameter interface version.</param>
        /// <param name="supportsFineTuning">if set to <c>true</c> [supports fine tuning].</param>
        /// <exception cref="ArgumentNullException">
        /// adjustmentFactory
        /// or
        /// parameterValueProviderFactory
        /// </exception>
        public MusicFeature(IEnumerable<IMusicFeaturePreset> featurePresets, IParameterValueProviderFactory parameterValueProviderFactory, IAdjustmentFactory adjustmentFactory, IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, bool supportsFineTuning) : base(featurePresets)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            // Unlike the other arguments, this version may be null.
            this._logicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            this.SupportsFineTuning = supportsFineTuning;
        }

        /// <summary>
        /// Gets a value indicating whether [music oof fine tuning feature].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [music oof fine tuning feature]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsFineTuning { get; }

        private IVirtualHearingAid _clonedVha;

        /// <summary>
        /// Gets the cloned VHA that has no MECO constraints applied.
        /// </summary>
        /// <value>
        /// The cloned VHA.
        /// </value>
        public IVirtualHearingAid ClonedVHA
        {
            get
            {
                // Created on first access from the optional dependencies, which must be resolved
                // by then. The clone is cached until AfterMatrixChanged resets it.
                return LazyInit(ref _clonedVha, () => MecoVirtualHearingAidFactory.CreateClonedVhaWithNoMecoConstraints(_virtualHearingAidCreationData, _targetPreferences, _patientData, _hearingAidConfiguration, _firmwareConfigurationVersion, _logicalParameterInterfaceVersion, _serializationOrchestrator, GetType().Name));
            }
        }

        /// <summary>
        /// Occurs when [cloned VHA changed].
        /// </summary>
        public event EventHandler ClonedVhaChanged;

        /// <summary>
        /// Begins the feature preset movement transaction.
        /// </summary>
        /// <param name="presetIndex">Index of the preset about to be moved.</param>
        /// <param name="isExternal">if set to <c>true</c> [is external].</param>
        /// <returns>
        /// Disposable transaction instance
        /// </returns>
        public IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            // Only a preset that listens for movements and has a matching index gets its own
            // transaction; otherwise just the flags change.
            IDisposable presetTransaction = FeaturePresets.OfType<IPresetMovementListenerPreset>().FirstOrDefault(p => p.PresetIndex == presetIndex)?.BeginPresetMovementTransaction();
            // The previous values are saved so that nested transactions restore the outer state on
            // dispose instead of clearing it.
            var previousIsPresetMovementInProgress = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;
            var previousIsCopyFromExternal = IsCopyFromExternal;
            IsCopyFromExternal = isExternal;
            // Disposing closes the preset transaction first and then restores both flags. The
            // transaction should be disposed exactly once, in reverse order of nesting.
            return new DisposableTransaction(() =>
            {
                presetTransaction?.Dispose();
                this.IsPresetMovementInProgress = previousIsPresetMovementInProgress;
                this.IsCopyFromExternal = previousIsCopyFromExternal;
            });
        }

        /// <summary>
        /// Determines whether changes to the feature that as a result of a matrix change are in progress.
        /// Changes to the Meco Feature as a result of a presets moving are also in progress if this value is true
        /// </summary>
        /// A Feature can use this flag if they would like to opt out of certain behavior. An example would be opting out of Transducer warming on inbetween presets.
        /// <value>
        ///   <c>true</c> if presets movement is in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsPresetMovementInProgress { get; private set; }

        /// <summary>
        /// This value is true only if a feature has their presets moved as a result of a Copy From External.
        /// Its value will be determined from the most recent Begin Transaction.
        /// </summary>
        public bool IsCopyFromExternal { get; private set; }

        /// <summary>
        /// Notifies listeners that the matrix of Melverex parameters has changed.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            // The clone reflects the old configuration, so it is dropped and rebuilt from the new
            // one on the next ClonedVHA access.
            this._hearingAidConfiguration = newHearingAidConfiguration;
            this._clonedVha = null;
            // Raised after the reset so that handlers reading ClonedVHA get a fresh clone.
            this.ClonedVhaChanged?.Invoke(this, new EventArgs());
        }
    }
}
