/*
 * Brings a stored custom preset up to date for one side of a hearing aid that is connected in a
 * fitting. It takes the preset's stored values and interface version for that side, reads the
 * matching parameters from the live device, and asks the virtual aid's upgrade service whether an
 * upgrade is needed and, if so, for the upgraded values. The results are exposed two ways:
 * UpdatedCustomPresetInfo, which carries only the changed side or null, and CustomPreset, whose
 * value object has that side's fields overwritten. The preset's type string selects the upgrade
 * variant and which optional arguments reach the service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using ProFit.RemoteProgramming.Data;
using Common = PRINOZO.Common;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskUpdateCustomPreset : CommunicationsTask
    {
        #region Constructor

        public TaskUpdateCustomPreset(KeyValuePair<string, CustomPresetGetInfo> customPreset, FirmwareVersion firmwareVersion, PRINOZO.Common.ComponentFramework.Data.Side side)
            : base(side)
        {
            // The firmware version is checked at construction, before the task runs, because both
            // result builders record it.
            _firmwareVersion = firmwareVersion.ThrowIfNull(nameof(firmwareVersion));
            // Stored as given; when an upgrade happens the task changes the referenced
            // CustomPresetGetInfo in place.
            CustomPreset = customPreset;
        }

        #endregion

        #region Public properties

        public override bool IsWriteTask => true;

        public KeyValuePair<string, CustomPresetGetInfo> CustomPreset { get; private set; }

        /// <summary>
        /// Stays null when no upgrade is needed or when Side is neither Left nor Right.
        /// </summary>
        public CustomPresetUpdateInfo UpdatedCustomPresetInfo { get; private set; }

        #endregion

        #region Overrides

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider,
            CancellationToken cancellationToken)
        {

            var deviceModel = taskDataProvider.GetDeviceModel(Side);

            // Only a live fitting connection is accepted, because the parameters read below come
            // from the device itself.
            if(deviceModel.FittingConnectionStatusProvider.FittingConnectionStatus != FittingConnectionStatus.ConnectedInFitting)
            {
                throw new Exception("Cannot execute TaskUpdateCustomPreset on a device that is not live and connected.");
            }    
            PRINOZO.App.HearingAid.IMarketedHearingAidController mhac = deviceModel.MarketedHearingAidController;

            LogicalParameterInterfaceVersion customPresetLpiv = null;
            DigitalInstrumentValues customPresetDiv = null;

            // Both locals stay null when Side is neither Left nor Right, for example Both, and are
            // then passed to the service as null.
            if (Side == Common.ComponentFramework.Data.Side.Left)
            {
                // The stored version is a string; it is wrapped in a
                // LogicalParameterInterfaceVersion for the upgrade service.
                customPresetLpiv = new LogicalParameterInterfaceVersion(CustomPreset.Value.LeftLogicalParameterInterfaceVersion);
                customPresetDiv = CustomPreset.Value.LeftDigitalInstrumentValues;
            }

            if (Side == Common.ComponentFramework.Data.Side.Right)
            {
                customPresetLpiv = new LogicalParameterInterfaceVersion(CustomPreset.Value.RightLogicalParameterInterfaceVersion);
                customPresetDiv = CustomPreset.Value.RightDigitalInstrumentValues;
            }

            var customPresetUpgradeService = 
                mhac.HearingAidController.VirtualHearingAid.GetComponent<CustomPresetUpgradeService>();

            var liveAidParameterAccess = mhac.HearingAidController.FirmwareControl.GetComponent<IDigitalParameterAccess>();

            var mhacKey = mhac.MarketedHearingAidConfigurationKey;


            // The parameter set depends on the aid's configuration key, so only the parameters the
            // preset check needs are read from the device.
            var paramIds = customPresetUpgradeService.GetRequiredPresetParameterIdentifiers(mhacKey);

            var liveAidDiv = await liveAidParameterAccess.ReadValuesAsync(paramIds,true,true).ConfigureAwait(false);

            DigitalInstrumentValues upgradedDiv = null;

            // The live values are the reference that the stored preset values are checked against.
            var isUpgradeRequired = IsCustomPresetUpgradeRequired(CustomPreset.Value.Type,
                customPresetUpgradeService, customPresetLpiv, customPresetDiv, liveAidDiv, mhacKey,
                CustomPreset.Value.Environment, CustomPreset.Value.ParentMemoryIndex, CustomPreset.Value.Intent, CustomPreset.Value.AcousticEnvironmentId);

            if (isUpgradeRequired)
            {
                // Completes before the next line runs, because the helper blocks on the service's
                // task.
                upgradedDiv = UpgradeCustomPresetAsync(CustomPreset.Value.Type, customPresetUpgradeService,
                    customPresetLpiv, customPresetDiv, liveAidDiv, mhacKey, CustomPreset.Value.Environment,
                    CustomPreset.Value.ParentMemoryIndex, CustomPreset.Value.Intent, CustomPreset.Value.AcousticEnvironmentId);
            }

            // The virtual aid's current interface version, not the preset's stored one, is
            // recorded for the upgraded side.
            var logicalParameterInterfaceVersion = mhac.HearingAidController.VirtualHearingAid.LogicalParameterInterfaceVersion.ToString();

            UpdatedCustomPresetInfo = CreateCustomPresetGetInfo(isUpgradeRequired, CustomPreset.Value.Identifier, upgradedDiv, logicalParameterInterfaceVersion);
            
            // CustomPresetGetInfo is changed through its reference, so the fields update on the
            // object the caller passed in; the reassigned pair keeps the same key.
            CustomPreset = UpdateCustomPresetGetInfoIfNeeded(isUpgradeRequired,upgradedDiv, CustomPreset, logicalParameterInterfaceVersion);
        }

        /// <summary>
        /// Overwrites the values, firmware version and interface version for the current side only;
        /// the other side's fields stay untouched, and nothing changes when no upgrade was
        /// required.
        /// </summary>
        private KeyValuePair<string ,CustomPresetGetInfo> UpdateCustomPresetGetInfoIfNeeded(
            bool customPresetUpgradeRequired, DigitalInstrumentValues upgradedDiv,
            KeyValuePair<string ,CustomPresetGetInfo> customPreset, string logicalParameterInterfaceVersion)
        {
            if (customPresetUpgradeRequired && Side == Common.ComponentFramework.Data.Side.Left)
            {
                customPreset.Value.LeftDigitalInstrumentValues = upgradedDiv;
                customPreset.Value.LeftFirmwareVersion = _firmwareVersion?.ToString();
                customPreset.Value.LeftLogicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            }
            else if (customPresetUpgradeRequired && Side == Common.ComponentFramework.Data.Side.Right)
            {
                customPreset.Value.RightDigitalInstrumentValues = upgradedDiv;
                customPreset.Value.RightFirmwareVersion = _firmwareVersion?.ToString();
                customPreset.Value.RightLogicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            }

            return customPreset;
        }

        /// <summary>
        /// Builds a record that names the preset by identifier and carries only the current side's
        /// new values and versions, or returns null when nothing changed.
        /// </summary>
        private CustomPresetUpdateInfo CreateCustomPresetGetInfo(
            bool customPresetUpgradeRequired, string Identifier, DigitalInstrumentValues upgradedDiv, string logicalParameterInterfaceVersion)
        {
            if (customPresetUpgradeRequired && Side == Common.ComponentFramework.Data.Side.Left)
            {
                return new CustomPresetUpdateInfo()
                {
                    Identifier = Identifier,
                    LeftInstrumentValues = upgradedDiv,
                    LeftFirmwareVersion = _firmwareVersion.ToString(),
                    LeftLogicalParameterInterfaceVersion = logicalParameterInterfaceVersion
                };

            }

            if (customPresetUpgradeRequired && Side == Common.ComponentFramework.Data.Side.Right)
            {
                return new CustomPresetUpdateInfo()
                {
                    Identifier = Identifier,
                    RightInstrumentValues = upgradedDiv,
                    RightFirmwareVersion = _firmwareVersion.ToString(),
                    RightLogicalParameterInterfaceVersion = logicalParameterInterfaceVersion
                };
            }

            return null;

        }

        private bool IsCustomPresetUpgradeRequired(string type, CustomPresetUpgradeService customPresetUpgradeService,
            LogicalParameterInterfaceVersion lpiv, DigitalInstrumentValues customPresetDiv,
            DigitalInstrumentValues liveAidDiv, IMarketedHearingAidConfigurationKey mhacKey, int? environment, int? parentmemoryindex, int? intent, int? acousticEnvironmentId)
        {
            // Type strings match exactly and case-sensitively; an unknown type means no upgrade,
            // so both results stay null and the preset is left unchanged.
            switch (type)
            {
                case "standard":
                    // Standard presets pass environment and parent memory index, edge mode passes
                    // neither but adds intent and acoustic environment, and environmental presets
                    // pass only environment.
                    return customPresetUpgradeService.IsCustomPresetUpgradeRequired(lpiv,
                        customPresetDiv, CustomPresetType.Standard, liveAidDiv, mhacKey, environment, parentmemoryindex);
                case "edgeMode":
                    return customPresetUpgradeService.IsCustomPresetUpgradeRequired(lpiv,
                        customPresetDiv, CustomPresetType.EdgeMode, liveAidDiv, mhacKey, null, null, intent, acousticEnvironmentId);
                case "environmental":
                    return customPresetUpgradeService.IsCustomPresetUpgradeRequired(lpiv,
                        customPresetDiv, CustomPresetType.Environmental, liveAidDiv, mhacKey, environment, null);
                default: return false;
            }
        }

        private DigitalInstrumentValues UpgradeCustomPresetAsync(string type, CustomPresetUpgradeService customPresetUpgradeService,
            LogicalParameterInterfaceVersion lpiv, DigitalInstrumentValues customPresetDiv,
            DigitalInstrumentValues liveAidDiv, IMarketedHearingAidConfigurationKey mhacKey, int? environment, int? parentmemoryindex, int? intent, int? acousticEnvironmentId)
        {
            // Must stay in step with the switch above, so the same type string and arguments pick
            // the same variant for the check and the upgrade.
            switch (type)
            {
                case "standard":
                    return customPresetUpgradeService.UpgradeCustomPresetAsync(lpiv,
                        customPresetDiv, CustomPresetType.Standard, liveAidDiv, mhacKey, environment, parentmemoryindex).AwaitSynchronously();
                case "edgeMode":
                    return customPresetUpgradeService.UpgradeCustomPresetAsync(lpiv,
                        customPresetDiv, CustomPresetType.EdgeMode, liveAidDiv, mhacKey, null, null, intent, acousticEnvironmentId).AwaitSynchronously();
                case "environmental":
                    return customPresetUpgradeService.UpgradeCustomPresetAsync(lpiv,
                        customPresetDiv, CustomPresetType.Environmental, liveAidDiv, mhacKey, environment, null).AwaitSynchronously();
                default: return null;
            }
        }

        #endregion
#nullable enable
        #region Private data

        /// <summary>
        /// Set once in the constructor after the ThrowIfNull check.
        /// </summary>
        private readonly FirmwareVersion? _firmwareVersion;
#nullable disable
        #endregion
    }
}
