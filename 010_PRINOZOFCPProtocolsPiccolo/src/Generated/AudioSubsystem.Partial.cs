/*
 * Holds the audio subsystem's constructor state and exposes the V1a start-tone command as a public
 * wrapper around the internal V1a command.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Proc:      000
    /// </summary>
    internal partial class AudioSubsystem : IAudioSubsystem, IInternalAudioSubsystem
    {
        #region Constructors and Destructors

        /// <summary>
        /// Only stores its arguments; every command object is created later, when its property is
        /// first read.
        /// </summary>
        public AudioSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor,
            ISet<int> deviceCapabilities, ISet<int> audioCapabilities, ICategorizedLogger logger)
        {
            this._protocolVersion = protocolVersion;
            this._commandProcessor = commandProcessor;
            _deviceCapabilities = deviceCapabilities;
            _audioCapabilities = audioCapabilities;
            _logger = logger;
        }

        #endregion

        #region IAudioSubSystem Proc000 Interface properties
        private IAudStartToneV1aCommand _startToneCommand;

        /// <summary>
        /// The wrapper is given the InternalStartToneV1a property rather than a new internal
        /// command, so both share the same internal instance held by the other part.
        /// </summary>
        public IAudStartToneV1aCommand StartToneV1A => ThreadSafe.LazyInit(ref _startToneCommand, () => new AudStartToneV1ACommand(InternalStartToneV1a, _commandProcessor));
        
        #endregion
    }
}
