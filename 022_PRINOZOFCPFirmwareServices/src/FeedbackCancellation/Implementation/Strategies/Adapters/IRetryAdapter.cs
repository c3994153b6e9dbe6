/*
 * Gives a retry strategy a serializer factory, a retry delegate, parameter access, noise-level
 * access, the initial parameters and a settable second-attempt flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;

public interface IRetryAdapter<T>
{
    /// <summary>
    /// The serializer is exposed as a factory delegate rather than as an instance.
    /// </summary>
    Func<IParameterSerializer<T>> Serializer { get; }

    Func<bool, CancellationToken, Task<FeedbackCancellationResult>> Retry { get; }

    IDigitalParameterAccess ParameterAccess { get; }

    bool SecondAttempt { get; set; }

    INoiseGeneratorLevelAccess NoiseGeneratorLevelAccess { get; }

    T InitialParameters { get; }
}
