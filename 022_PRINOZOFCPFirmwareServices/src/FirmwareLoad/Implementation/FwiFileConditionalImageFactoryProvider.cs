namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
  using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Factory;

  /// <summary>
  ///   Provides a method to get conditional image factories.
  /// </summary>
  public class FwiFileConditionalImageFactoryProvider : IConditionalImageFactoryProvider
  {
    /// <inheritdoc />
    public IConditionalImageFactory GetConditionalImageFactory(string id, System.Collections.Generic.IReadOnlyList<IImageSegmentDefinition> imageSegmentDefinitions)
    {
      // A new factory is built on every call, so nothing is shared between ids or segment lists.
      return new ConditionalImageFactory(id, imageSegmentDefinitions);
    }
  }
}
