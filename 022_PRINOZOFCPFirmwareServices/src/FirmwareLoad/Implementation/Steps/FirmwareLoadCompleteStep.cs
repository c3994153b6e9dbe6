namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
  using System.Threading.Tasks;
  using PRINOZO.Common.ComponentFramework;
  using PRINOZO.Common.Logging;

  /// <summary>
  ///   A step to indicate that the firmware load is complete.
  /// </summary>
  public class FirmwareLoadCompleteStep : IFirmwareLoadStep
  {
    /// <summary>
    /// Injected by dependency resolution before the step runs.
    /// </summary>
    [NeedsDependency]
    private readonly ICategorizedLogger _logger;

    /// <summary>
    ///   A step to indicate that the firmware load is complete.
    /// </summary>
    public FirmwareLoadCompleteStep(string description)
    {
      // A null description becomes empty so progress logging never prints null.
      Description = description ?? string.Empty;
    }

    /// <inheritdoc />
    public FirmwareLoadAction Action => FirmwareLoadAction.Complete;

    /// <inheritdoc />
    public string Description { get; private set; }

    /// <inheritdoc />
    public Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
    {
      // No device work; this step only marks the end of the sequence.
      _logger.Debug("Firmware load is complete.");
      return Task.CompletedTask;
    }
  }
}
