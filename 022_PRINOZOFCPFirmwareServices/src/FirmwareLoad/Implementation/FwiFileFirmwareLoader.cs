namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using PRINOZO.Common.ComponentFramework;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.Common.Logging;
  using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps;
  using PRINOZO.FCP.Programmers;

  /// <summary>
  ///   An implementation of <see cref="IFwiFirmwareLoader" /> that uses a
  ///   <see cref="IFwiFirmwareImageFactory" /> to create firmware load
  ///   steps to load a <see cref="IFwiFirmwareImage" />.
  /// </summary>
  public class FwiFileFirmwareLoader : IFwiFirmwareLoader
  {
    /// <summary>
    /// Builds the firmware image once; the result is cached in _cachedFirmwareImage.
    /// </summary>
    private readonly IFwiFirmwareImageFactory _fwiFirmwareImageFactory;

    /// <summary>
    /// Turns the image into the ordered list of load steps.
    /// </summary>
    private readonly IFwiStepFactory _fwiStepFactory;

    /// <summary>
    ///   A logger.
    /// </summary>
    private readonly ICategorizedLogger _logger;

    /// <summary>
    ///   The context used to create <see cref="IFirmwareLoadStep" />.
    /// </summary>
    private readonly ILoadFirmwareStepCreationContext _stepCreationContext;

    /// <summary>
    ///   The cached firmware image.
    /// </summary>
    private IFwiFirmwareImage _cachedFirmwareImage;

    /// <summary>
    ///   Cached firmware load steps.
    /// </summary>
    private IReadOnlyList<IFirmwareLoadStep> _cachedFirmwareLoadStepList;

    /// <summary>
    ///   Construction logic.
    /// </summary>
    /// <param name="fwiFirmwareImageFactory">The firmware image factory.</param>
    /// <param name="logger">A logger.</param>
    /// <param name="stepCreationContext">A step creation context</param>
    /// <param name="firmwareLoadSharedData">The firmware load shared data.</param>
    /// <param name="fwiStepFactory">A <see cref="IFwiStepFactory" />.</param>
    public FwiFileFirmwareLoader(IFwiFirmwareImageFactory fwiFirmwareImageFactory, ICategorizedLogger logger, ILoadFirmwareStepCreationContext stepCreationContext, IFirmwareLoadSharedData firmwareLoadSharedData, IFwiStepFactory fwiStepFactory)
    {
      _fwiFirmwareImageFactory = fwiFirmwareImageFactory.ThrowIfNull(nameof(fwiFirmwareImageFactory));
      _logger = logger.ThrowIfNull(nameof(logger));
      _stepCreationContext = stepCreationContext.ThrowIfNull(nameof(stepCreationContext));
      FirmwareLoadSharedData = firmwareLoadSharedData.ThrowIfNull(nameof(firmwareLoadSharedData));
      _fwiStepFactory = fwiStepFactory.ThrowIfNull(nameof(fwiStepFactory));
    }

    /// <inheritdoc />
    public event EventHandler<FirmwareLoadProgressEventArgs> ProgressChanged;

    /// <inheritdoc />
    public async Task<IFwiFirmwareImage> GetFwiFirmwareImageAsync()
    {
      // The image is fetched once per loader; concurrent first calls may each reach the factory.
      if (_cachedFirmwareImage == null)
      {
        var firmwareImage = await _fwiFirmwareImageFactory.GetFwiFirmwareImageAsync().ConfigureAwait(false);
        _cachedFirmwareImage = firmwareImage;
      }

      return _cachedFirmwareImage;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<IFirmwareLoadStep>> GetProgressStepsAsync()
    {
      // Steps are built and resolved only once, so the same step instances are reused by every
      // later load with this loader.
      if (_cachedFirmwareLoadStepList == null)
      {
        var fwiFirmwareImage = await GetFwiFirmwareImageAsync().ConfigureAwait(false);
        var firmwareLoadSteps = await _fwiStepFactory.GetFirmwareLoadStepsAsync(fwiFirmwareImage).ConfigureAwait(false);
        _cachedFirmwareLoadStepList = firmwareLoadSteps;

        // Resolve any dependencies
        DependencyResolver.Resolve(_cachedFirmwareLoadStepList, _stepCreationContext.StepDependencies);
      }

      return _cachedFirmwareLoadStepList;
    }

    /// <inheritdoc />
    public async Task LoadFirmwareAsync(IProgrammerConnection programmerConnection, IProgrammableDevice programmableDevice, Common.ComponentFramework.Data.DigitalInstrumentValues targetParameterValues)
    {
      // Device and connection are stored in shared data before the steps are fetched, because
      // steps read them from there when they execute.
      FirmwareLoadSharedData.ProgrammableDevice = programmableDevice.ThrowIfNull(nameof(programmableDevice));
      FirmwareLoadSharedData.ProgrammerConnection = programmerConnection.ThrowIfNull(nameof(programmerConnection));
      // Target values are stored as given, null included.
      FirmwareLoadSharedData.TargetParameterValuesToWrite = targetParameterValues;

      var progressSteps = await GetProgressStepsAsync().ConfigureAwait(false);

      // Using monotonic time is better for measuring method execution.
      var timer = new System.Diagnostics.Stopwatch();

      // Steps run strictly in list order and one at a time; a failing step throws out of the loop
      // and the later steps are skipped.
      for (var i = 0; i < progressSteps.Count(); i++)
      {
        var loadStep = progressSteps[i];
        // Progress is raised with the step index before the step runs, so index 0 means the first
        // step has started.
        ProgressChanged?.Invoke(this, new FirmwareLoadProgressEventArgs(i));

        _logger.Debug(FormattableString.Invariant($"Progress step: {i} - {loadStep.GetType().Name}. {loadStep.Description}."));

        timer.Restart();

        await loadStep.ExecuteAsync(FirmwareLoadSharedData).ConfigureAwait(false);

        timer.Stop();

        // Only minutes and seconds are logged, so a step taking 1h 2m 5s appears as "2m 5s".
        _logger.Debug(FormattableString.Invariant($"{loadStep.GetType().Name} -- took {timer.Elapsed.Minutes}m {timer.Elapsed.Seconds}s."));
      }
    }

    /// <inheritdoc />
    public IFirmwareLoadSharedData FirmwareLoadSharedData { get; private set; }
  }
}
