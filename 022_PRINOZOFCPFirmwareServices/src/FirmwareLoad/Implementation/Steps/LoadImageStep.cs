namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
  using System;
  using System.Threading.Tasks;
  using Common.ComponentFramework;
  using Common.Extensions.System;
  using Common.Logging;
  using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

  /// <summary>
  ///   Handles loading firmware onto the device.
  /// </summary>
  public class LoadImageStep : IFirmwareLoadStep
  {
    [NeedsDependency]
    private readonly ICategorizedLogger _logger;

    private readonly IConditionalImageFactory _conditionalImageFactory;

    /// <summary>
    ///   Handles loading firmware onto the device.
    /// </summary>
    public LoadImageStep(string description, IConditionalImageFactory conditionalImageFactory)
    {
      Description = description ?? string.Empty;
      _conditionalImageFactory = conditionalImageFactory.ThrowIfNull(nameof(conditionalImageFactory));
    }

    /// <inheritdoc />
    public FirmwareLoadAction Action => FirmwareLoadAction.LoadImage;

    /// <inheritdoc />
    public string Description { get; private set; }

    /// <inheritdoc />
    public async Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
    {
      // Every segment is written with this single write-memory command.
      var systemWriteMemoryCommand = sharedData.ActiveProtocolInstance.GetComponent<ISystemWriteMemoryCommand>();

      // Create the active conditions we need to obtain our conditional image
      var activeconditions = new System.Collections.Generic.List<Condition>
      {
        new Condition("build", sharedData.Build),
        new Condition("style", sharedData.Style),
        new Condition("ble-radio-in-use-image", sharedData.MainRadioImageActive == true ? "0" : "1"),
      };
      // Complex string building, use a lambda to delay it until it's needed (only if logging Info events)
      _logger.Info(() =>
        {
          var stringBuilder = new System.Text.StringBuilder();
          stringBuilder.AppendLine("The following active conditions will be applied to " + _conditionalImageFactory.Id + ":");
          foreach (var condition in activeconditions)
          {
            stringBuilder.AppendLine(String.Format("\t{0}", condition));
          }
          return stringBuilder.ToString();
        } );

      // The conditional image factory is setup to return us a list of image segments for our given conditions
      var imageSegmentDefinitions = await _conditionalImageFactory.GetImageSegmentDefinitionsForProvidedConditionsAsync(activeconditions).ConfigureAwait(false);

      // Now get the image data associated with each image segment
      foreach (var segment in imageSegmentDefinitions)
      {
        // Segments are read and written one at a time in the order the factory returns them; a
        // missing file throws after earlier segments are already written.
        var data = await segment.GetImageDataAsync().ConfigureAwait(false);

        // Now write data to the device
        await systemWriteMemoryCommand.WriteDataToMemoryAsync(segment.TargetMemory, segment.StartingOffset, data).ConfigureAwait(false);
      }
    }
  }
}
