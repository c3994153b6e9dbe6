/*
 * Tracks a noise generator level in memory and writes it to the device through an
 * IDigitalParameterAccess, with each subclass supplying the parameter identifier.
 * InitializeFromAidAsync must run first: it records the device value as the initial level, which
 * ResetAidToInitialValueAsync later restores. Calling it a second time throws until
 * ResetInitialization clears that record. In between, IncreaseNoiseLevel changes only the
 * in-memory level, and WriteCurrentValueAsync sends that level to the device.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public abstract class NoiseGeneratorLevelAccessBase : INoiseGeneratorLevelAccess
    {
        /// <summary>
        /// The constructor does not set this field, so every device read and write depends on it
        /// being supplied through the NeedsDependency attribute.
        /// </summary>
        [NeedsDependency]
        protected IDigitalParameterAccess _digitalParameterAccess;

        protected readonly double _noiseGeneratorLevelIncrement;
        /// <summary>
        /// Null means not initialized; IsInitialized, the double-initialization guard and the reset
        /// guard all test this field.
        /// </summary>
        protected double? _initialNoiseGeneratorLevel;
        protected double _noiseGeneratorLevel;

        public NoiseGeneratorLevelAccessBase(double noiseGeneratorLevelIncrement)
        {
            _noiseGeneratorLevelIncrement = noiseGeneratorLevelIncrement;
        }

        public virtual async Task InitializeFromAidAsync()
        {
            if (_initialNoiseGeneratorLevel.HasValue)
            {
                throw new System.InvalidOperationException("Class has already been initialized");
            }

            ParameterIdentifier identifer = NoiseGeneratorParameterIdentifier;
            double volatileInitialNoiseGeneratorLevel =
                await _digitalParameterAccess.RefreshCachedValueAsync<double>(identifer, true).ConfigureAwait(false);
            // This is a second read of the same parameter with an extra false argument. The code
            // treats this value as the one to keep: it always seeds both the initial and the
            // current level.
            double nonVolatileInitialNoiseGeneratorLevel =
                await _digitalParameterAccess.RefreshCachedValueAsync<double>(identifer, true, false).ConfigureAwait(false);

            // When the two reads differ, the second value is written back and committed so that
            // both copies match before the level is recorded.
            if (!volatileInitialNoiseGeneratorLevel.ApproximatelyEquals(nonVolatileInitialNoiseGeneratorLevel))
            {
                // Sync VNVM with VM
                DigitalInstrumentValues instrumentSettings = new DigitalInstrumentValues
                {
                    [NoiseGeneratorParameterIdentifier] = nonVolatileInitialNoiseGeneratorLevel
                };

                _digitalParameterAccess.WriteValues(instrumentSettings);
                await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }

            _initialNoiseGeneratorLevel = nonVolatileInitialNoiseGeneratorLevel;
            _noiseGeneratorLevel = _initialNoiseGeneratorLevel.Value;
        }

        public async Task ResetAidToInitialValueAsync()
        {
            if (!_initialNoiseGeneratorLevel.HasValue)
            {
                throw new System.InvalidOperationException("Class has not been initialized");
            }

            _noiseGeneratorLevel = _initialNoiseGeneratorLevel.Value;
            // This call uses the default commitWrite of true, so a reset is committed at once, and
            // in the Lamarr subclass it also refreshes contexts.
            await WriteCurrentValueAsync().ConfigureAwait(false);
        }

        public virtual async Task WriteCurrentValueAsync(bool commitWrite = true)
        {
            DigitalInstrumentValues instrumentSettings = new DigitalInstrumentValues
            {
                [NoiseGeneratorParameterIdentifier] = _noiseGeneratorLevel
            };

            _digitalParameterAccess.WriteValues(instrumentSettings);
            // With commitWrite false, only WriteValues runs, and committing is left to a later
            // caller.
            if (commitWrite)
            {
                await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }
        }

        public void IncreaseNoiseLevel()
        {
            // The level is capped at 0.0. With a level of -3 and an increment of 5, the sum of 2
            // is above zero, so the level becomes 0; from -10 it becomes -5. The check goes
            // through the virtual property, so subclasses that change its sign are capped on the
            // public value.
            if (NoiseGeneratorLevel + _noiseGeneratorLevelIncrement > 0.0)
            {
                NoiseGeneratorLevel = 0.0;
            }
            else
            {
                NoiseGeneratorLevel += _noiseGeneratorLevelIncrement;
            }
        }

        public virtual double NoiseGeneratorLevel
        {
            get => _noiseGeneratorLevel;
            protected set => _noiseGeneratorLevel = value;
        }

        public bool IsInitialized => _initialNoiseGeneratorLevel.HasValue;

        /// <summary>
        /// Only the initial-value record is cleared; the current level stays until the next
        /// InitializeFromAidAsync overwrites it.
        /// </summary>
        public void ResetInitialization() => _initialNoiseGeneratorLevel = null;

        protected abstract ParameterIdentifier NoiseGeneratorParameterIdentifier { get; }
    }
}
