namespace PRINOZO.Fitting.Services.AsynchronousRemoteProgramming
{
  using Common.ComponentFramework.Data;
  using Common.Parameters.LogicalModel;
  using Framework;
  using System.Threading.Tasks;

  /// <summary>
  /// Accepts the adjustments from the remote programmer for cases of missed appointment or service on the go.
  /// </summary>
  public interface IAsyncRemoteProgrammingAcceptAdjustmentService : IFittingService
  {
    /// <summary>
    /// Aggregates the necessary parameters, commits them, and then applies some database operations afterwards.
    /// </summary>
    /// <param name="demoableAndNonDemoableParameterValues">The demoable and non-demoable parameter values.</param>
    /// <param name="presetIndex">Used for committing the appropriate custom or core preset adjustments.</param>
    /// <param name="indicatorId">Used in the adjustment payload to send back to the cloud.</param>
    /// <returns>A task when complete.</returns>
    Task CommitAsyncRemoteProgrammingAdjustmentAsync(DigitalInstrumentValues demoableAndNonDemoableParameterValues, int presetIndex, int indicatorId);
  }
}
