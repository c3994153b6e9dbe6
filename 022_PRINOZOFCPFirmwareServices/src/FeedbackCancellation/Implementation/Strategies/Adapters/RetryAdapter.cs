/*
 * Bundles what a feedback-cancellation retry needs: the Retry delegate, the initial parameters, a
 * serializer factory and noise generator level access. Retry takes a bool and a cancellation token
 * and returns a task of FeedbackCancellationResult. SecondAttempt reads and writes through its
 * delegate pair, so the flag lives with the owner rather than in the adapter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters
{
    public class RetryAdapter<T>: IRetryAdapter<T>
    {
        private readonly Func<bool> _getSecondAttempt;
        private readonly Action<bool> _setSecondAttempt;
        private readonly Func<IDigitalParameterAccess> _parameterAccess;

        public RetryAdapter(Func<bool, CancellationToken, Task<FeedbackCancellationResult>> retry, Func<IDigitalParameterAccess> parameterAccess, Func<IParameterSerializer<T>> serializer, T initialParameters, Func<bool> getSecondAttempt, Action<bool> setSecondAttempt, INoiseGeneratorLevelAccess noiseGeneratorLevelAccess)
        {
            Retry = retry;
            _parameterAccess = parameterAccess;
            Serializer = serializer;
            InitialParameters = initialParameters;
            _getSecondAttempt = getSecondAttempt;
            _setSecondAttempt = setSecondAttempt;
            NoiseGeneratorLevelAccess = noiseGeneratorLevelAccess;
        }

        /// <summary>
        /// The factory itself is exposed here, unlike ParameterAccess, which calls its factory on
        /// every read; callers must invoke Serializer() to get an instance.
        /// </summary>
        public Func<IParameterSerializer<T>> Serializer { get; }

        public Func<bool, CancellationToken, Task<FeedbackCancellationResult>> Retry { get; }
        public IDigitalParameterAccess ParameterAccess => _parameterAccess();

        public bool SecondAttempt
        {
            get => _getSecondAttempt();
            set => _setSecondAttempt(value);
        }

        public INoiseGeneratorLevelAccess NoiseGeneratorLevelAccess { get; }
        public T InitialParameters { get; }
    }
}
