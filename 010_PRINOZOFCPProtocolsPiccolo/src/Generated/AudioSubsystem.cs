/*
 * Holds the audio subsystem's state and one property per audio command. Each property passes its
 * backing field by ref, together with a factory, to ThreadSafe.LazyInit and returns the result.
 * Most factories give the command the shared command processor, the audio capability set and the
 * logger. GetAudioAppletCapabilitiesV1 is the exception: it receives the device capability set.
 * The two internal start-tone properties provide the objects that public wrappers such as
 * StartToneV1A in the other part are built on.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Proc:      000 - Class: AudioSubsystem
    /// </summary>
    internal partial class AudioSubsystem
    {
        #region Private Fields

        /// <summary>
        /// Set by the constructor in the other part.
        /// </summary>
        private readonly Version _protocolVersion;
        /// <summary>
        /// Each command property passes this one processor to its command, so every audio command
        /// goes through it.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Given only to the GetAudioAppletCapabilitiesV1 command.
        /// </summary>
        private readonly ISet<int> _deviceCapabilities;
        /// <summary>
        /// Given to every other command created here, including the two internal start-tone
        /// commands.
        /// </summary>
        private readonly ISet<int> _audioCapabilities;
        /// <summary>
        /// Passed on to every command as well.
        /// </summary>
        private readonly ICategorizedLogger _logger;


        #endregion


        #region IAudioSubSystem Proc000 Interface properties
        /// <summary>
        /// One backing field per property below, each holding that property's command for
        /// ThreadSafe.LazyInit.
        /// </summary>
        private IAudGetAppletsV1Command _getAppletsV1Command;
        private IAudGetAudioAppletCapabilitiesV1Command _getAudioAppletCapabilitiesV1Command;
        private IAudGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IAudGetControlFlagsV1Command _getControlFlagsV1Command;
        private IAudGetStatusV1Command _getStatusV1Command;
        private IAudNoOpV1Command _noOpV1Command;
        private IAudSetControlFlagsV1Command _setControlFlagsV1Command;
        private IAudStartAdcCalibrationV1Command _startAdcCalibrationV1Command;
        /// <summary>
        /// The V1, V2 and V3 ADC calibration commands each have their own field and property, so
        /// each version is a separate object.
        /// </summary>
        private IAudStartAdcCalibrationV2Command _startAdcCalibrationV2Command;
        private IAudStartAdcCalibrationV3Command _startAdcCalibrationV3Command;
        private IAudStartAppletV1Command _startAppletV1Command;
        private IAudStartIndicatorV1Command _startIndicatorV1Command;
        private IAudStartRealTimeDataV1Command _startRealTimeDataV1Command;
        private IAudStartStreamV1Command _startStreamV1Command;
        private IAudStopAppletV1Command _stopAppletV1Command;
        private IAudStopIndicatorV1Command _stopIndicatorV1Command;
        private IAudStopRealTimeDataV1Command _stopRealTimeDataV1Command;
        private IAudStopStreamV1Command _stopStreamV1Command;
        private IAudStopToneV1Command _stopToneV1Command;
        /// <summary>
        /// Backing fields for the internal start-tone commands, which are reached through the
        /// internal properties at the bottom.
        /// </summary>
        private IInternalAudStartToneV1Command _internalStartToneV1Command;
        private IInternalAudStartToneV1aCommand _internalStartToneV1aCommand;
        
        public IAudGetAppletsV1Command GetAppletsV1 => ThreadSafe.LazyInit(ref _getAppletsV1Command, () => new AudGetAppletsV1Command(_commandProcessor, _audioCapabilities, _logger));
        /// <summary>
        /// Unlike its neighbours, this command is built with _deviceCapabilities, not
        /// _audioCapabilities.
        /// </summary>
        public IAudGetAudioAppletCapabilitiesV1Command GetAudioAppletCapabilitiesV1 => ThreadSafe.LazyInit(ref _getAudioAppletCapabilitiesV1Command, () => new AudGetAudioAppletCapabilitiesV1Command(_commandProcessor,_deviceCapabilities, _logger));
        /// <summary>
        /// The remaining properties repeat the same pattern: processor, audio capabilities, logger.
        /// </summary>
        public IAudGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new AudGetCapabilitiesV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () => new AudGetControlFlagsV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new AudGetStatusV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, () => new AudNoOpV1Command(_commandProcessor,_audioCapabilities, _logger));
        public IAudSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () => new AudSetControlFlagsV1Command(_commandProcessor,  _audioCapabilities, _logger));
        public IAudStartAdcCalibrationV1Command StartAdcCalibrationV1 => ThreadSafe.LazyInit(ref _startAdcCalibrationV1Command, () => new AudStartAdcCalibrationV1Command(_commandProcessor,  _audioCapabilities, _logger));
        public IAudStartAdcCalibrationV2Command StartAdcCalibrationV2 => ThreadSafe.LazyInit(ref _startAdcCalibrationV2Command, () => new AudStartAdcCalibrationV2Command(_commandProcessor,  _audioCapabilities, _logger));
        public IAudStartAdcCalibrationV3Command StartAdcCalibrationV3 => ThreadSafe.LazyInit(ref _startAdcCalibrationV3Command, () => new AudStartAdcCalibrationV3Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStartAppletV1Command StartAppletV1 => ThreadSafe.LazyInit(ref _startAppletV1Command, () => new AudStartAppletV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStartIndicatorV1Command StartIndicatorV1 => ThreadSafe.LazyInit(ref _startIndicatorV1Command, () => new AudStartIndicatorV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStartRealTimeDataV1Command StartRealTimeDataV1 => ThreadSafe.LazyInit(ref _startRealTimeDataV1Command, () => new AudStartRealTimeDataV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStartStreamV1Command StartStreamV1 => ThreadSafe.LazyInit(ref _startStreamV1Command, () => new AudStartStreamV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStopAppletV1Command StopAppletV1 => ThreadSafe.LazyInit(ref _stopAppletV1Command, () => new AudStopAppletV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStopIndicatorV1Command StopIndicatorV1 => ThreadSafe.LazyInit(ref _stopIndicatorV1Command, () => new AudStopIndicatorV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStopRealTimeDataV1Command StopRealTimeDataV1 => ThreadSafe.LazyInit(ref _stopRealTimeDataV1Command, () => new AudStopRealTimeDataV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStopStreamV1Command StopStreamV1 => ThreadSafe.LazyInit(ref _stopStreamV1Command, () => new AudStopStreamV1Command(_commandProcessor, _audioCapabilities, _logger));
        public IAudStopToneV1Command StopToneV1 => ThreadSafe.LazyInit(ref _stopToneV1Command, () => new AudStopToneV1Command(_commandProcessor, _audioCapabilities, _logger));
        
        /// <summary>
        /// Exposed as internal command types; the public start-tone wrapper builds on the V1a
        /// variant below.
        /// </summary>
        public IInternalAudStartToneV1Command InternalStartToneV1 => ThreadSafe.LazyInit(ref _internalStartToneV1Command, () => new InternalAudStartToneV1Command(_commandProcessor, _audioCapabilities, _logger));
        /// <summary>
        /// Read by StartToneV1A in the other part, which wraps this object in the public V1a
        /// command.
        /// </summary>
        public IInternalAudStartToneV1aCommand InternalStartToneV1a => ThreadSafe.LazyInit(ref _internalStartToneV1aCommand, () => new InternalAudStartToneV1aCommand(_commandProcessor, _audioCapabilities, _logger));


        #endregion
    }
}
