namespace PRINOZO.Fitting.Services.CustomPresetCreation.Implementation
{
  using System.Collections.Generic;
  using Common.ComponentFramework.Data;

  /// <summary>
  /// Provides the functionality to retrieve contextual information surrounding parameter identifiers.
  /// </summary>
  public interface ICustomPresetParameterIdentifierProvider
  {
    /// <summary>
    /// Gets the custom preset context name.
    /// </summary>
    string CustomPresetContextName { get; }

    /// <summary>
    /// Gets the name of the active logical memory monitor context.
    /// </summary>
    string ActiveMemoryMonitorContextName { get; }

    /// <summary>
    /// Gets the volume control step size parameter.
    /// </summary>
    ParameterIdentifier VolumeControlStepSizeParameter { get; }

    /// <summary>
    /// Gets the volume control maximum index parameter.
    /// </summary>
    ParameterIdentifier VolumeMaxIndexParameter { get; }

    /// <summary>
    /// Gets the volume control minimum index parameter.
    /// </summary>
    ParameterIdentifier VolumeMinIndexParameter { get; }

    /// <summary>
    /// Gets the volume control default index parameter.
    /// </summary>
    ParameterIdentifier VolumeDefaultIndexParameter { get; }

    /// <summary>
    /// Gets the balance default index parameter.
    /// </summary>
    ParameterIdentifier WiCrosBalanceDefaultIndexParameter { get; }

    /// <summary>
    /// Gets the tinnitus therapy default index parameter.
    /// </summary>
    ParameterIdentifier TinnitusTherapyDefaultIndexParameter { get; }

    /// <summary>
    /// Gets the maximum applied volume control index parameter.
    /// </summary>
    ParameterIdentifier MaximumAppliedVolumeParameter { get; }

    /// <summary>
    /// Gets the custom preset parameter exclusions.  
    /// </summary>
    IList<ParameterIdentifier> CustomPresetParameterExclusions { get; }

    /// <summary>
    /// Gets the global volume control parameters.
    /// </summary>
    IList<ParameterIdentifier> GlobalVolumeControlParameters { get; }

    /// <summary>
    /// Gets the custom preset parameter identifier given a generic source and preset index parameter.
    /// </summary>
    /// <param name="sourceIdentifier">The generic source parameter identifier.</param>
    /// <param name="sourcePresetIndex">The preset index parameter.</param>
    /// <returns>
    /// A <see cref="ParameterIdentifier"/>.
    /// </returns>
    ParameterIdentifier GetCustomPresetParameterIdentifier(ParameterIdentifier sourceIdentifier, int sourcePresetIndex);
  }
}
