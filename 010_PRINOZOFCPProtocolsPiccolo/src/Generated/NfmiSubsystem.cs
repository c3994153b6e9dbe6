/*
 * Exposes the NFMI command objects of one Piccolo connection as properties, each built on first
 * read rather than in the constructor. The constructor only stores the processor, the two
 * capability sets and the logger. Each getter passes its backing field by reference to
 * ThreadSafe.LazyInit, together with a factory that feeds those stored values into the matching
 * command class. Every command except the end-to-end command capabilities query receives the NFMI
 * capability set; that one receives the device capability set instead.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class NfmiSubsystem: INfmiSubsystem
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Capability set handed only to the end-to-end command capabilities query; no other
        /// command in this subsystem is given it.
        /// </summary>
        private readonly ISet<int> _deviceCapabilities;
        /// <summary>
        /// Capability set given to all the other commands; the subsystem passes on the stored
        /// reference without copying it.
        /// </summary>
        private readonly ISet<int> _nfmiCapabilities;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Backing fields for the lazily built commands; none is assigned in the constructor, so
        /// each stays null until its property is first read.
        /// </summary>
        private INfmiGetAudioQualityTestResultsV1Command _getAudioQualityTestResultsV1Command;
        private INfmiGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private INfmiGetControlFlagsV1Command _getControlFlagsV1Command;
        private INfmiGetE2eCommandCapabilitiesV1Command _getE2eCommandCapabilitiesV1Command;
        private INfmiGetRadioInfoV1Command _getRadioInfoV1Command;
        private INfmiGetRssiTestResultsV1Command _getRssiTestResultsV1Command;
        private INfmiGetStatusV1Command _getStatusV1Command;
        private INfmiInjectMessageV1Command _injectMessageV1Command;
        private INfmiInjectMessageV2Command _injectMessageV2Command;
        private INfmiNoOpV1Command _noOpV1Command;
        private INfmiSetControlFlagsV1Command _setControlFlagsV1Command;
        private INfmiSetSwmOutputValueV1Command _setSwmOutputValueV1Command;
        private INfmiStartAudioQualityTestV1Command _startAudioQualityTestV1Command;
        private INfmiStartAudioStreamTestV1Command _startAudioStreamTestV1Command;
        private INfmiStartRssiTestV1Command _startRssiTestV1Command;
        private INfmiStopAudioStreamTestV1Command _stopAudioStreamTestV1Command;

        /// <summary>
        /// Stores its arguments without checking them, so a null processor, set or logger is not
        /// rejected here and only reaches a command when that command's property is first read.
        /// </summary>
        public NfmiSubsystem(Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor, ISet<int> deviceCapabilities,
            ISet<int> nfmiCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _deviceCapabilities = deviceCapabilities;
            _nfmiCapabilities = nfmiCapabilities;
            _logger = logger;
        }

        public INfmiGetAudioQualityTestResultsV1Command GetAudioQualityTestResultsV1
        {
            get
            {
                // The lambda defers construction, so no command object exists until this getter
                // runs. The field is passed by ref so the helper can store the new instance in it
                // for later reads.
                return ThreadSafe.LazyInit(ref _getAudioQualityTestResultsV1Command, () =>
                    new NfmiGetAudioQualityTestResultsV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiGetCapabilitiesV1Command GetCapabilitiesV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () =>
                    new NfmiGetCapabilitiesV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiGetControlFlagsV1Command GetControlFlagsV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () =>
                    new NfmiGetControlFlagsV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiGetE2eCommandCapabilitiesV1Command GetE2eCommandCapabilitiesV1
        {
            get
            {
                // Unlike every other getter here, this one passes _deviceCapabilities, so whatever
                // capability checks the command makes are against the device set, not the NFMI
                // set.
                return ThreadSafe.LazyInit(ref _getE2eCommandCapabilitiesV1Command, () =>
                    new NfmiGetE2eCommandCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
            }
        }

        public INfmiGetRadioInfoV1Command GetRadioInfoV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getRadioInfoV1Command, () =>
                    new NfmiGetRadioInfoV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiGetRssiTestResultsV1Command GetRssiTestResultsV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getRssiTestResultsV1Command, () =>
                    new NfmiGetRssiTestResultsV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiGetStatusV1Command GetStatusV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _getStatusV1Command, () =>
                    new NfmiGetStatusV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiInjectMessageV1Command InjectMessageV1
        {
            get
            {
                // V1 and V2 of message injection are separate properties with separate backing
                // fields; reading one does not build the other.
                return ThreadSafe.LazyInit(ref _injectMessageV1Command, () =>
                    new NfmiInjectMessageV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiInjectMessageV2Command InjectMessageV2
        {
            get
            {
                return ThreadSafe.LazyInit(ref _injectMessageV2Command, () =>
                    new NfmiInjectMessageV2Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiNoOpV1Command NoOpV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _noOpV1Command, () =>
                    new NfmiNoOpV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiSetControlFlagsV1Command SetControlFlagsV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () =>
                    new NfmiSetControlFlagsV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiSetSwmOutputValueV1Command SetSwmOutputValueV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _setSwmOutputValueV1Command, () =>
                    new NfmiSetSwmOutputValueV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiStartAudioQualityTestV1Command StartAudioQualityTestV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _startAudioQualityTestV1Command, () =>
                    new NfmiStartAudioQualityTestV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiStartAudioStreamTestV1Command StartAudioStreamTestV1
        {
            get
            {
                // Start and stop of the audio stream test are independent objects, and nothing in
                // this subsystem enforces that start is called before stop.
                return ThreadSafe.LazyInit(ref _startAudioStreamTestV1Command, () =>
                    new NfmiStartAudioStreamTestV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiStartRssiTestV1Command StartRssiTestV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _startRssiTestV1Command, () =>
                    new NfmiStartRssiTestV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }

        public INfmiStopAudioStreamTestV1Command StopAudioStreamTestV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _stopAudioStreamTestV1Command, () =>
                    new NfmiStopAudioStreamTestV1Command(_commandProcessor, _nfmiCapabilities, _logger));
            }
        }
    }
}
