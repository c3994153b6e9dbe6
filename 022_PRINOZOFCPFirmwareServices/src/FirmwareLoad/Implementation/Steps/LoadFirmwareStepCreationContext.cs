namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
  using System.Collections.Generic;
  using PRINOZO.Common.Extensions.System;

  /// <summary>
  ///   Creation context used by the tools.firmwareload
  /// </summary>
  public class LoadFirmwareStepCreationContext : ILoadFirmwareStepCreationContext
  {
    /// <summary>
    ///   Creates the <see cref="LoadFirmwareStepCreationContext" />
    /// </summary>
    /// <param name="stepDependencies">The dependencies needed by the step.</param>
    public LoadFirmwareStepCreationContext(ICollection<object> stepDependencies)
    {
      // The same collection is kept, not copied, so later changes by the caller reach the
      // dependency resolution.
      StepDependencies = stepDependencies.ThrowIfNull(nameof(stepDependencies));
    }

    /// <inheritdoc />
    public ICollection<object> StepDependencies { get; }
  }
}
