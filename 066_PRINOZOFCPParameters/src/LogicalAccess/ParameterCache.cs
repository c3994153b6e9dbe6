/*
 * Keeps a per-element cache in front of a logical element access, holding a pending value and a
 * device value for each element key. Reads fetch missing elements from the device, store them when
 * their context group is cacheable, and decode multi-element parameters from their element values.
 * Writes stage only values that differ from the current ones. CommitWritesAsync sends all staged
 * values to the device and then clears them, while Rollback discards them. An element's current
 * value is its pending value if set, otherwise its device value.
 */
namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalDefinitions;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.FCP.Parameters.Interfaces;

    public class ParameterCache : IParameterCache, IReadOnlyParameterCache
    {
        private readonly IElementDefinitionStorage _definitions;
        private readonly IContextPropertyProvider _propertyProvider;
        /// <summary>
        /// Holds one entry per element key known to the definition storage, all created in the
        /// constructor, so indexing with any other key throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<ElementKey, ElementValue> _cache;
        private readonly ILogicalElementAccess _logicalElementAccess;

        public ParameterCache(ILogicalElementAccess logicalElementAccess, IContextPropertyProvider propertyProvider, IElementDefinitionStorage elementDefinitions)
        {
            _logicalElementAccess = logicalElementAccess.ThrowIfNull(nameof(logicalElementAccess));
            _definitions = elementDefinitions.ThrowIfNull(nameof(elementDefinitions));
            _propertyProvider = propertyProvider.ThrowIfNull(nameof(propertyProvider));
            
            _cache = new Dictionary<ElementKey, ElementValue>(_definitions.AvailableParameterElementCount);
            foreach ((ElementKey key, IElementDefinition definition) in _definitions.ElementToDefinitionMap)
            {
                _cache[key] = new ElementValue
                {
                    Definition = definition,
                };
            }
        }

        public event EventHandler ParameterValuesCommittedToDevice;
        public event EventHandler<DigitalInstrumentValues> ParameterValuesWrittenToCache;

        public async Task<DigitalInstrumentValues> GetParameterValuesAsync(ICollection<ParameterIdentifier> parameters, bool forceRead = false)
        {
            var digitalInstrumentValues = new DigitalInstrumentValues(parameters.Count);

            // Get elements that are inside the storage system and don't yet have a cached value.
            IDictionary<ElementKey, object> elementValuesFromAid = await ReadUnknownParameterElementsFromAidAsync(parameters, forceRead).ConfigureAwait(false);

            // Update cache by writing the newly read element values into it.
            foreach ((ElementKey elementKey, object elementValue) in elementValuesFromAid)
            {
                // Don't cache the values of parameters for which caching is disabled.
                if (this.IsCacheable(elementKey))
                {
                    // Non-cacheable elements keep no device value, so every later read fetches
                    // them again.
                    _cache[elementKey].Device = elementValue;
                }
            }

            // Add requested parameters to result.
            foreach (ParameterIdentifier parameter in parameters)
            {
                object parameterValue;
                ElementKey[] elementKeys = _definitions.GetElementKeys(parameter);

                if (elementKeys.Length == 1)
                {
                    // The cached value wins, including a pending value not yet committed; the
                    // freshly read value is used only when the cache holds nothing, as for
                    // non-cacheable elements.
                    parameterValue = _cache[elementKeys[0]].CurrentValue ?? elementValuesFromAid[elementKeys[0]];
                }
                else
                {
                    // Element values are gathered in GetElementKeys order, each taken from the
                    // cache or the fresh read, and then decoded into one parameter value.
                    object[] elementValues = elementKeys.SelectToArray(key => _cache[key].CurrentValue ?? elementValuesFromAid[key]);
                    IMultiElementDefinition multiElementDefinition = (IMultiElementDefinition)_definitions.GetDefinitionFor(parameter);
                    parameterValue = multiElementDefinition.DecodeElementValues(elementValues);
                }

                digitalInstrumentValues.Add(parameter, parameterValue);
            }

            return digitalInstrumentValues;
        }

        /// <summary>
        /// Stages values in the cache without touching the device. The event receives only
        /// parameters whose staged value changed, and it is raised even when none did.
        /// </summary>
        public void WriteValues(DigitalInstrumentValues parameterValues)
        {
            var writtenParameters = new DigitalInstrumentValues();
            foreach (var pari in parameterValues)
            {
                try
                {
                    var parameter = pari.Key;
                    ElementKey[] elementKeys = _definitions.GetElementKeys(parameter);
                    if (elementKeys.Length == 1)
                    {
                        if (TrySetPendingValueIfDifferent(elementKeys[0], pari.Value, _cache))
                        {
                            writtenParameters[pari.Key] = pari.Value;
                        }
                    }
                    else
                    {
                        // Encoded element values are matched to elementKeys by position, so the
                        // encoding has to yield them in the same order as GetElementKeys.
                        IEnumerable<object> pendingElementValues = ((IMultiElementDefinition)_definitions.GetDefinitionFor(parameter)).EncodeMultiElementParameterValue(pari.Value).Cast<object>();
                        var parameterWritten = false;
                        int index = 0;
                        foreach (object pendingElementValue in pendingElementValues)
                        {
                            // Using |= keeps staging every element after the first change, and a
                            // single changed element is enough to report the whole parameter.
                            parameterWritten |= TrySetPendingValueIfDifferent(elementKeys[index], pendingElementValue, _cache);
                            ++index;
                        }

                        if (parameterWritten && !writtenParameters.Keys.Contains(parameter))
                        {
                            writtenParameters[parameter] = pari.Value;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure stops the loop: elements staged earlier stay pending, and the
                    // event is not raised.
                    throw new InvalidOperationException($"Error setting parameter {pari.Key} to the following value: {pari.Value}.", exception);
                }
            }

            this.ParameterValuesWrittenToCache?.Invoke(this, writtenParameters);
        }

        /// <summary>
        /// Sends every pending element in one write. The event fires before the write, so it is
        /// raised even if the write fails, and in that case the pending values stay in place.
        /// </summary>
        public async Task CommitWritesAsync()
        {
            IDictionary<ElementKey, object> pendingChanges = GetPendingChanges(_cache);
            if (pendingChanges.Any())
            {
                this.ParameterValuesCommittedToDevice?.Invoke(this, EventArgs.Empty);
                await _logicalElementAccess.WriteElementValuesAsync(pendingChanges).ConfigureAwait(false);
                foreach ((ElementKey elementKey, object elementValue) in pendingChanges)
                {
                    ElementValue cacheValue = _cache[elementKey];
                    // Once pending is cleared, the committed value survives only through Device,
                    // so non-cacheable elements have no current value and are read again next
                    // time.
                    cacheValue.Pending = null;
                    if (this.IsCacheable(elementKey))
                    {
                        cacheValue.Device = elementValue;
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the parameter that owns elementKey from either pending or current values. A
        /// multi-element parameter is decoded as a whole only when all of its elements have a value
        /// of the chosen kind. Otherwise this element alone is returned, under an identifier that
        /// carries its element index.
        /// </summary>
        private KeyValuePair<ParameterIdentifier, object> DecodeCachedParameter(ElementKey elementKey, bool pendingOnly)
        {
            ParameterIdentifier parameterIdentifier = _definitions.GetParameterIdentifier(elementKey);

            var multiDef = _definitions.GetDefinitionFor(parameterIdentifier) as IMultiElementDefinition;
            object singleDeviceValue = pendingOnly ? _cache[elementKey].Pending : _cache[elementKey].CurrentValue;
            if (multiDef != null)
            {
                ElementKey[] elementKeys = _definitions.GetElementKeys(parameterIdentifier);
                if (!pendingOnly && elementKeys.All(key => _cache[key].CurrentValue != null))
                {
                    // Special case multi-valued params and decode values.
                    object[] elementValues = elementKeys.Select(key => _cache[key].CurrentValue).AsArray();
                    return new KeyValuePair<ParameterIdentifier, object>(parameterIdentifier, multiDef.DecodeElementValues(elementValues));
                }
                else if (pendingOnly && elementKeys.All(key => _cache[key].Pending != null))
                {
                    // Special case multi-valued params and decode values.
                    object[] elementValues = elementKeys.Select(key => _cache[key].Pending).AsArray();
                    return new KeyValuePair<ParameterIdentifier, object>(parameterIdentifier, multiDef.DecodeElementValues(elementValues));
                }
                else
                {
                    // Cannot decode because some element values are missing, pass element values up to caller.
                    return new KeyValuePair<ParameterIdentifier, object>(new ParameterIdentifier(parameterIdentifier.Context, parameterIdentifier.Name, elementKey.ElementIndex), singleDeviceValue);
                }
            }

            return new KeyValuePair<ParameterIdentifier, object>(parameterIdentifier, singleDeviceValue);
        }

        /// <summary>
        /// Drops every staged value, so each element's current value reverts to its device value.
        /// </summary>
        public void Rollback()
        {
            foreach (ElementValue elementValue in _cache.Values)
            {
                elementValue.Pending = null;
            }
        }

        /// <summary>
        /// Returns an empty dictionary without contacting the device when no parameters are given
        /// or when every element already has a current value.
        /// </summary>
        private async Task<IDictionary<ElementKey, object>> ReadUnknownParameterElementsFromAidAsync(ICollection<ParameterIdentifier> parameters, bool forceRead)
        {
            // Get all parameter's element indexes and collect information about uncached values.
            if (!parameters.Any())
            {
                return new Dictionary<ElementKey, object>();
            }

            ElementKey[] elementKeys;
            if (forceRead)
            {
                // Forced reads request one key per parameter, the definition's DefinitionKey,
                // whether or not that element is cached.
                elementKeys = parameters.Select(x => _definitions.GetDefinitionFor(x).DefinitionKey).ToArray(parameters.Count);
            }

            // Uncached elements.
            else
            {
                // Pending values count as known here, so an element with a staged write is not
                // read from the device.
                IReadOnlyCollection<ElementKey> uncachedElementKeys =
                    parameters
                        .Select(x => _definitions.GetElementKeys(x))
                        .Flatten()
                        .Where(key => this._cache[key].CurrentValue == null)
                        .ToList();

                if (!uncachedElementKeys.Any())
                {
                    // Nothing to read from AID.
                    return new Dictionary<ElementKey, object>();
                }

                elementKeys = uncachedElementKeys.ToArray();
            }

            return await _logicalElementAccess.ReadElementValuesAsync(elementKeys).ConfigureAwait(false);
        }

        /// <summary>
        /// Cacheability is decided per group within the element's context, not per element.
        /// </summary>
        private bool IsCacheable(ElementKey elementKey)
        {
            IContextProperties contextProperties = _propertyProvider.GetProperties((int)elementKey.ContextIndex);
            return contextProperties.IsGroupCacheable((int)elementKey.GroupIndex);
        }

        /// <summary>
        /// Normalizes the value through the element definition before comparing. It returns false
        /// and leaves any pending value untouched when the current value already equals it, or
        /// approximately equals it for doubles; e.g. device 5 with nothing pending ignores 5 but
        /// stages 6. When there is no current value, the value is always staged.
        /// </summary>
        private static bool TrySetPendingValueIfDifferent(ElementKey elementKey, object elementValue, IDictionary<ElementKey, ElementValue> cache)
        {
            ElementValue cacheElementValue = cache[elementKey];
            elementValue = cacheElementValue.Definition.CastAsObject(elementValue);

            if (cacheElementValue.CurrentValue != null)
            {
                if (cacheElementValue.CurrentValue.Equals(elementValue) || (elementValue is double d && d.ApproximatelyEquals((double)cacheElementValue.CurrentValue)))
                {
                    return false;
                }
            }

            cacheElementValue.Pending = elementValue;
            return true;
        }

        /// <summary>
        /// Copies the pending values into a new dictionary, so the commit loop can clear them on
        /// the cache while iterating the copy.
        /// </summary>
        private static IDictionary<ElementKey, object> GetPendingChanges(IDictionary<ElementKey, ElementValue> cache)
        {
            var pendingChanges = new Dictionary<ElementKey, object>();
            foreach ((ElementKey elementKey, ElementValue elementValue) in cache.Where(x => x.Value.Pending != null))
            {
                pendingChanges[elementKey] = elementValue.Pending;
            }

            return pendingChanges;
        }

        /// <summary>
        /// Returns every parameter that has a current value in at least one element. A fully known
        /// multi-element parameter is added once under its plain identifier, and its other elements
        /// are then skipped. A partly known one is added element by element under indexed
        /// identifiers, because its plain identifier never enters the result.
        /// </summary>
        public DigitalInstrumentValues GetCachedParameterValues()
        {
            var digitalInstrumentValues = new DigitalInstrumentValues();
            foreach (KeyValuePair<ElementKey, ElementValue> elementKeyValue in _cache.Where(x => x.Value.CurrentValue != null))
            {
                ParameterIdentifier parameter = _definitions.GetParameterIdentifier(elementKeyValue.Key);
                if (!digitalInstrumentValues.ContainsKey(parameter))
                {
                    digitalInstrumentValues.Add(DecodeCachedParameter(elementKeyValue.Key, false));
                }
            }

            return digitalInstrumentValues;
        }

        /// <summary>
        /// Built like GetCachedParameterValues but from pending values only, giving the set of
        /// changes a commit would send.
        /// </summary>
        public DigitalInstrumentValues GetPendingParameterValues()
        {
            var digitalInstrumentValues = new DigitalInstrumentValues();
            foreach (KeyValuePair<ElementKey, ElementValue> elementKeyValue in _cache.Where(x => x.Value.Pending != null))
            {
                ParameterIdentifier parameter = _definitions.GetParameterIdentifier(elementKeyValue.Key);
                if (!digitalInstrumentValues.ContainsKey(parameter))
                {
                    digitalInstrumentValues.Add(DecodeCachedParameter(elementKeyValue.Key, true));
                }
            }

            return digitalInstrumentValues;
        }

        private class ElementValue
        {
            public object Pending { get; set; }

            public object Device { get; set; }

            public IElementDefinition Definition { get; set; }

            /// <summary>
            /// A staged write shadows the device value until it is committed or rolled back.
            /// </summary>
            public object CurrentValue => this.Pending ?? this.Device;
        }
    }
}
