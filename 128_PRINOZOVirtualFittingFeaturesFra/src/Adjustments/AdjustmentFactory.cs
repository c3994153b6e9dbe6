/*
 * Builds adjustments and adjustment collections from position maps and parameter value providers.
 * It wires each one to the serialization transaction factory, deserialization notifier and two
 * event suppressors it was given. Each single adjustment is an Adjustment or a
 * PositionTranslatingAdjustment, named through AdjustmentBase.CreateName and wrapped in
 * TransactionAwareIndexedAdjustmentWrapper before it is returned. The overloads without explicit
 * providers derive them from the map's parameter identifiers and then call the main
 * CreateAdjustment. A collection is built as one provider collection plus one single-provider
 * adjustment per item. New event batchers share the same deserialization notifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
  public class AdjustmentFactory : IAdjustmentFactory
  {
    #region Private data

    private readonly ISerializationTransactionFactory _serializationTransactionFactory;

    private readonly IParameterValueProviderFactory _parameterValueProviderFactory;

    private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;

    private readonly ITargetChangedEventSuppressor _targetChangedEventSuppressor;
    #endregion Private data

    #region Public properties

    /// <summary>
    /// Exposed so that the same notifier instance reaches every adjustment and batcher created by
    /// this factory.
    /// </summary>
    public IDeserializationNotifier AdjustmentDeserializationNotifier { get; }

    #endregion Public properties

    #region Constructors

    public AdjustmentFactory(
      ISerializationTransactionFactory serializationTransactionFactory,
      IDeserializationNotifier deserializationNotifier,
      IParameterValueProviderFactory parameterValueProviderFactory,
      IModelChangedEventSuppressor modelChangedEventSuppressor,
      ITargetChangedEventSuppressor targetChangedEventSuppressor)
    {
      // Each dependency is null-checked. ThrowIfNull returns its argument, so the check and the
      // assignment happen in one step.
      _serializationTransactionFactory = serializationTransactionFactory.ThrowIfNull(nameof(serializationTransactionFactory));
      AdjustmentDeserializationNotifier = deserializationNotifier.ThrowIfNull(nameof(deserializationNotifier));
      _parameterValueProviderFactory = parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
      _modelChangedEventSuppressor = modelChangedEventSuppressor.ThrowIfNull(nameof(modelChangedEventSuppressor));
      _targetChangedEventSuppressor = targetChangedEventSuppressor.ThrowIfNull(nameof(targetChangedEventSuppressor));
    }

    #endregion Constructors

    #region Public methods

    public IIndexedAdjustment<TPosition> CreateAdjustment<TPosition>(
      IEnumerable<IParameterValueProvider> parameterValueProviders,
      IPositionMap<TPosition> positionMap,
      string interfaceName,
      string adjustmentName,
      int? presetIndex,
      ICategorizedLogger logger = null)
      where TPosition : IComparable<TPosition>
    {
      // With interface "Ear", adjustment "Level" and preset 2, the name is "Ear[2].Level"; with a
      // null preset it is "Ear.Level".
      var fullAdjustmentName = AdjustmentBase<TPosition>.CreateName(interfaceName, adjustmentName, presetIndex);
      var adjustment = new Adjustment<TPosition>(
        parameterValueProviders,
        positionMap,
        _serializationTransactionFactory,
        AdjustmentDeserializationNotifier,
        fullAdjustmentName,
        logger);

      // Callers receive the wrapper, which is built with the model- and target-changed
      // suppressors, not the bare Adjustment.
      return new TransactionAwareIndexedAdjustmentWrapper<TPosition>(adjustment,
        _modelChangedEventSuppressor,
        _targetChangedEventSuppressor);
    }
    
    public IIndexedAdjustment<TPosition> CreateAdjustment<TPosition>(
        IPositionMap<TPosition> positionMap,
        string interfaceName,
        string adjustmentName,
        int? presetIndex,
        ICategorizedLogger logger = null)
        where TPosition : IComparable<TPosition>
    {
      // Providers come from the map's own parameter identifiers, so callers need only supply the
      // map.
      var parameterValueProviders = CreateParameterValueProviderListFromPositionMap(positionMap);

      return CreateAdjustment(
        parameterValueProviders, 
        positionMap, 
        interfaceName, 
        adjustmentName, 
        presetIndex,
        logger);
    }

    /// <summary>
    /// Builds one provider per parameter identifier, in the same order. Provider i therefore lines
    /// up with identifier i and with ParameterValues[i] of each position item.
    /// </summary>
    public List<IParameterValueProvider> CreateParameterValueProviderListFromPositionMap<TPosition>(
      IPositionMap<TPosition> positionMap)
      where TPosition : IComparable<TPosition>
    {
      var parameterValueProviders = 
        new List<IParameterValueProvider>();
        
      for (int i = 0; i < positionMap.ParameterIdentifiers.Count; i++)
      {
        var parameterIdentifier =
          positionMap.ParameterIdentifiers[i];
            
        // A name starting with "#" gets an unregistered provider seeded from the first ordered
        // position item. This path needs the map to have at least one position item.
        if (parameterIdentifier.Name.StartsWith("#", StringComparison.Ordinal))
        {
          var parameterValueProvider = 
            _parameterValueProviderFactory.CreateUnregisteredParameterValueProvider<object>(
            parameterIdentifier.Name, ParameterPermission.Unrestricted);
          parameterValueProvider.ParameterValue = 
            positionMap.OrderedPositionItems[0].ParameterValues[i];

          parameterValueProviders.Add(parameterValueProvider);

          continue;
        }

        // Every other identifier gets a provider created through the factory from the full
        // identifier, with unrestricted permission.
        parameterValueProviders.Add(
          _parameterValueProviderFactory.CreateParameterValueProvider<object>(
            parameterIdentifier, ParameterPermission.Unrestricted, false)
          );
      }

      return parameterValueProviders;
    }

    public IIndexedAdjustment<TPosition> CreateAdjustmentWithAcousticParameters<TPosition>(
      IPositionMap<TPosition> positionMap,
      string interfaceName,
      string adjustmentName,
      int? presetIndex,
      ICategorizedLogger logger = null)
      where TPosition : IComparable<TPosition>
    {
      // Select is deferred, so the acoustic providers are created only when the sequence is
      // enumerated, not on this line.
      var parameterValueProviders = positionMap.ParameterIdentifiers
          .Select(_parameterValueProviderFactory.CreateAcousticParameterValueProvider<object>);

      return CreateAdjustment(
        parameterValueProviders, 
        positionMap, 
        interfaceName, 
        adjustmentName, 
        presetIndex, 
        logger);
    }

    public IIndexedAdjustment<TPosition> CreatePositionTranslatingAdjustment<TPrimaryPosition, TPosition>(
      IAdjustment<TPrimaryPosition> primaryAdjustment,
      IPositionMap<TPosition> positionMap,
      IValueTranslator<TPrimaryPosition, TPosition> positionTranslator,
      string interfaceName,
      string adjustmentName,
      int? presetIndex)
    {
      // Built the same way as in CreateAdjustment, so translated adjustments follow the same
      // naming pattern.
      var fullAdjustmentName = AdjustmentBase<TPosition>.CreateName(interfaceName,
        adjustmentName, presetIndex);

      // Positions of the primary adjustment are mapped onto this map's positions through
      // positionTranslator.
      var primaryPositionedAdjustmentWrapper = new PositionTranslatingAdjustment<TPrimaryPosition, TPosition>(
        primaryAdjustment, positionMap, positionTranslator, _serializationTransactionFactory, fullAdjustmentName);

      return new TransactionAwareIndexedAdjustmentWrapper<TPosition>(
        primaryPositionedAdjustmentWrapper,
        _modelChangedEventSuppressor,
        _targetChangedEventSuppressor);
    }

    #endregion Public methods

    #region Protected and private methods

    /// <summary>
    /// Creates one adjustment per provider. Item i gets only provider i, the map from
    /// createPositionMapFunc(i) and the name suffix "[i]". For collection "Bands" with preset 0 and
    /// interface "Ear", item 2 becomes "Ear[0].Bands[2]". Because the adjustments come from the
    /// provider collection, their count always matches the check in AdjustmentCollection.
    /// </summary>
    private IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(
      IParameterValueProviderCollection<TParameterValue> parameterValueProviderCollection,
      Func<int, IPositionMap<TPosition>> createPositionMapFunc,
      string interfaceName,
      string adjustmentCollectionName,
      int? presetIndex,
      ICategorizedLogger logger = null) 
      
      where TPosition : IComparable<TPosition>
      where TParameterValue : IConvertible
    {
      return new AdjustmentCollection<TPosition, TParameterValue>(
        parameterValueProviderCollection
          .Select((pvp, i) => CreateAdjustment(
            new[] {pvp},
            createPositionMapFunc(i),
            interfaceName,
            adjustmentCollectionName + '[' + i + ']',
            presetIndex,
            logger)),
        parameterValueProviderCollection);
    }

    #endregion Protected and private methods

    #region Public methods

    public IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(
      ParameterIdentifier parameterIdentifier,
      int numberOfItems,
      IPositionMap<TPosition> positionMap,
      IValueTranslator<object, IReadOnlyList<TParameterValue>> parameterToValueTranslator,
      IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> valueToParameterTranslator,
      string interfaceName,
      string adjustmentCollectionName,
      int? presetIndex,
      bool snapToNearestQuantizedValues = false, 
      ICategorizedLogger logger = null)
      
      where TPosition : IComparable<TPosition>
      where TParameterValue : IConvertible
    {
      // Each item gets positionMap.Clone() rather than the positionMap instance itself.
      return CreateAdjustmentCollection(parameterIdentifier, numberOfItems,
        i => positionMap.Clone(), parameterToValueTranslator, valueToParameterTranslator, interfaceName,
        adjustmentCollectionName, presetIndex, snapToNearestQuantizedValues, logger);
    }

    public IAdjustmentCollection<TPosition, TParameterValue> CreateAdjustmentCollection<TPosition, TParameterValue>(
      ParameterIdentifier parameterIdentifier,
      int numberOfItems,
      Func<int, IPositionMap<TPosition>> createPositionMapFunc,
      IValueTranslator<object, IReadOnlyList<TParameterValue>> parameterToValueTranslator,
      IValueTranslator<IReadOnlyList<TParameterValue>, IReadOnlyList<TParameterValue>> valueToParameterTranslator,
      string interfaceName,
      string adjustmentCollectionName,
      int? presetIndex,
      bool snapToNearestQuantizedValues = false, 
      ICategorizedLogger logger = null)
      where TPosition : IComparable<TPosition>
      where TParameterValue : IConvertible
    {
      // Negative counts throw here; zero passes on to the provider collection factory.
      numberOfItems.ThrowIfNegative(nameof(numberOfItems));

      // The translators convert between the single parameter's raw value and the list of per-item
      // values.
      var parameterCollection = _parameterValueProviderFactory.CreateParameterValueProviderCollection(
        parameterIdentifier, 
        numberOfItems, 
        parameterToValueTranslator, 
        valueToParameterTranslator,
        snapToNearestQuantizedValues);
      return CreateAdjustmentCollection(parameterCollection,
        createPositionMapFunc, interfaceName, adjustmentCollectionName, presetIndex, logger);
    }

    public IAdjustmentEventBatcher CreateNewEventBatcher()
    {
      // Each call returns a separate batcher with its own queue and scope counter but the shared
      // deserialization notifier.
      return new AdjustmentEventBatcher(AdjustmentDeserializationNotifier);
    }

    #endregion Public methods
  }
}
