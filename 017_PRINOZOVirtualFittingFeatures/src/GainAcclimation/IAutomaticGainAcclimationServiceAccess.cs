using System;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// Service methods to access parameters for Automatic Gain Acclimation. 
    /// </summary>
    /// <seealso cref="PRINOZO.Common.EAModel.Inputs.IModelInputGainAcclimationReduction" />
    /// <seealso cref="PRINOZO.Common.EAModel.IModelChangeNotifier" />
    public interface IAutomaticGainAcclimationServiceAccess : IModelInputGainAcclimationReduction, IModelChangeNotifier, IGainAcclimationSerialization
    {
        /// <summary>
        /// Gets a value indicating whether this feature is enabled.
        /// </summary>
        IAdjustment<bool> IsEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether Automatic Gain Acclimation is paused.
        /// </summary>
        IAdjustment<bool> IsPaused { get; }

        /// <summary>
        /// Gets the starting gain.
        /// </summary>
        IAdjustment<int> StartingLevel { get; }

        /// <summary>
        /// Gets the acclimation duration.
        /// </summary>
        IAdjustment<AcclimationDuration> Duration { get; }

        /// <summary>
        /// Gets a value indicating how many step parameters are supported by the underlying General Parameters.
        /// </summary>
        /// <value>
        /// The number of step parameters.
        /// </value>
        int StepParameterCount { get; }

        /// <summary>
        /// Sets the gain offset parameter values.
        /// </summary>
        /// <param name="value">The values.</param>
        void SetGainOffsetParameterValue(double[] value);

        /// <summary>
        /// Sets the vector step parameter value at the specified channel.
        /// </summary>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <param name="value">The values.</param>
        void SetVectorStepParameterValue(int parameterIndex, bool[] value);

        /// <summary>
        /// Gets a value indicating whether the feature is resetting.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is resetting; otherwise, <c>false</c>.
        /// </value>
        bool IsResetting { get; }

        /// <summary>
        /// Gets how long the user has until Gain Acclimation ends.
        /// </summary>
        double TotalTimeRemainingInHours { get; }

        /// <summary>
        /// Gets the total time elapsed in hours.
        /// </summary>
        double TotalTimeElapsedInHours { get; }

        /// <summary>
        /// Gets the step counter from the instrument.
        /// </summary>
        int StepCounter { get; }

        /// <summary>
        /// Gets the elapsed step time as parsed from the General Parameter table.
        /// </summary>
        TimeSpan StepTimeSpan { get; }

        /// <summary>
        /// Announces to listeners that a change occurred to the model.
        /// </summary>
        void FireModelChanged();

        /// <summary>
        /// Occurs when the time parameter values have been synced from the other side.
        /// </summary>
        event EventHandler TimeParametersSyncedFromOtherSide;
    }
}
