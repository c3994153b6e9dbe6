using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    /// <summary> 
    /// Encapsulates the <see cref="IParameterValueProvider" /> interface to provide access to the General Parameters
    /// that the <see cref="ParameterService{TFeature}"/> that the <see cref="SetupParameterIdentifiers"/> method will initialize if possible.
    /// </summary>
    public interface IGainAcclimationFeatureParameterProvider
    {
        /// <summary>
        /// Gets the parameter identifier for the step counter.
        /// </summary>
        ParameterIdentifier StepCounterParameterIdentifier { get; }

        /// <summary>
        /// Gets the parameter identifier for the step timestamp.
        /// </summary>
        ParameterIdentifier StepTimestampParameterIdentifier { get; }

        /// <summary>
        /// Gets or sets additional time to step for the Hearing Aid.
        /// </summary>
        TimeSpan StepTimeSpan { get; set; }

        /// <summary>
        /// Gets the gain offset parameter setter.
        /// </summary>
        ParameterIdentifier GainOffsetParameterIdentifier { get; }

        /// <summary>
        /// Gets an enumerable collection of vector step parameter setters. There will be six items in this collection
        /// unless there is an error in parameter resolution.
        /// </summary>
        IList<ParameterIdentifier> FlagsVectorStepParameterIdentifiers { get; }

        /// <summary>
        /// Gets the step timestamp parameter value to be used in a Target Match.
        /// </summary>
        /// <returns>The step timestamp parameter value.</returns>
        object GetStepTimestampParameterValueForTargetMatch();

        /// <summary>
        /// Gets the identifier for the step duration parameter.
        /// </summary>
        ParameterIdentifier StepDurationParameterIdentifier { get; }
    }
}
