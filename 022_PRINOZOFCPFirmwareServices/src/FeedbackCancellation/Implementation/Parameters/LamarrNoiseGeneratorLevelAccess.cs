/*
 * Gives Lamarr devices a noise level access that stores the level under
 * FbcCalibration/FbcStimulusScalar with the opposite sign to the public NoiseGeneratorLevel. Its
 * initialization makes a single integer read and skips the base's comparison with a second read
 * and its write-back. Every committed write is followed by a refresh of all device contexts.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public class LamarrNoiseGeneratorLevelAccess : NoiseGeneratorLevelAccessBase
    {
        private readonly ILpiRefreshContextsV1Command _refreshContextsCommand;

        public LamarrNoiseGeneratorLevelAccess(
            double noiseGeneratorLevelIncrement,
            ILpiRefreshContextsV1Command refreshContextsCommand)
            : base(noiseGeneratorLevelIncrement)
        {
            _refreshContextsCommand = refreshContextsCommand.ThrowIfNull(nameof(refreshContextsCommand));
        }

        public override async Task InitializeFromAidAsync()
        {
            if (_initialNoiseGeneratorLevel.HasValue)
            {
                throw new System.InvalidOperationException("Class has already been initialized");
            }

            ParameterIdentifier identifier = NoiseGeneratorParameterIdentifier;
            // The read is typed int, whereas the base reads double; the value goes into the double
            // field unchanged, and the sign flip happens only in the NoiseGeneratorLevel property.
            int volatileInitialNoiseGeneratorLevel = await _digitalParameterAccess.RefreshCachedValueAsync<int>(identifier, true).ConfigureAwait(false);

            _initialNoiseGeneratorLevel = volatileInitialNoiseGeneratorLevel;
            _noiseGeneratorLevel = _initialNoiseGeneratorLevel.Value;
        }

        public override double NoiseGeneratorLevel
        {
            // The stored value is the negation of the public level. A stored 12 reads as -12, and
            // IncreaseNoiseLevel with an increment of 5 sets the public level to -7, which is
            // stored as 7. Because the base caps the public level at 0.0, increases drive the
            // stored value down toward 0.
            get => -_noiseGeneratorLevel;
            protected set => _noiseGeneratorLevel = -value;
        }

        /// <summary>
        /// Only a committed write triggers RefreshAllContextsAsync. With commitWrite false, only
        /// WriteValues runs and no refresh follows.
        /// </summary>
        public override async Task WriteCurrentValueAsync(bool commitWrite = true)
        {
            await base.WriteCurrentValueAsync(commitWrite).ConfigureAwait(false);
            if (commitWrite)
            {
                await _refreshContextsCommand.RefreshAllContextsAsync().ConfigureAwait(false);
            }
        }

        protected override ParameterIdentifier NoiseGeneratorParameterIdentifier => new ParameterIdentifier("FbcCalibration", "FbcStimulusScalar");
    }
}
