namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

    /// <summary>
    /// Registry of parameter value providers that batches value changes into transactions and
    /// raises SerializationTransactionCompleted once, when the outermost transaction ends, with
    /// every value changed during it.
    /// </summary>
    public class SerializationOrchestrator : DeserializationNotifierBase, ISerializationOrchestrator, IReadOnlyParameterRegistry, IParameterRegistry
    {
        /// <summary>
        /// Nesting depth of open transactions; changes are only flushed to listeners when this is
        /// zero.
        /// </summary>
        uint _serializationScopeCounter = 0;
        private readonly ICategorizedLogger _categorizedLogger;
        /// <summary>
        /// Both maps are kept in step by RegisterParameter, so each provider maps to exactly one
        /// identifier and back.
        /// </summary>
        private readonly Dictionary<IParameterValueProvider, ParameterIdentifier> _parameterIdentifiersMap = new Dictionary<IParameterValueProvider, ParameterIdentifier>();
        private readonly Dictionary<ParameterIdentifier, IParameterValueProvider> _parameterValuesMap = new Dictionary<ParameterIdentifier, IParameterValueProvider>();
        /// <summary>
        /// Values changed since the last flush, plus which of them are excluded from device writes;
        /// emptied each time a batch is finalized.
        /// </summary>
        private readonly (ModeledInstrumentValues values, HashSet<ParameterIdentifier> identifiersThatShouldNotBeAddedToAid) _accumulatedSerializedValues = (new ModeledInstrumentValues(), new HashSet<ParameterIdentifier>());
        // Parameters that aren't marked to be written to the aid. It is better to do this at the component SWC level,
        // but development decided on this mechanism for typing help and to enable things like Smart Mic being writable
        // from Field Trials features but not writable from features in standard or working views.
        private readonly HashSet<ParameterIdentifier> _parametersToExcludeFromLiveDeviceWrites = new HashSet<ParameterIdentifier>();
        readonly object _classFieldLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationOrchestrator"/> class.
        /// </summary>
        public SerializationOrchestrator(Logger logger)
        {
            _categorizedLogger = logger.BindCategory(this);
        }

        /// <summary>
        /// Gets the registered Parameter Identifiers.
        /// </summary>
        public IReadOnlyCollection<ParameterIdentifier> RegisteredParameters
        {
            get
            {
                return _parameterValuesMap.Keys;
            }
        }

        /// <summary>
        /// Raised outside the lock, so handlers may call back into this instance without
        /// deadlocking.
        /// </summary>
        public override event EventHandler<SerializationEventArgs> SerializationTransactionCompleted;

        private ReadOnlyModeledInstrumentValues SerializeSpecific(IEnumerable<IParameterValueProvider> parameterValuesToSerialize)
        {
            lock (_classFieldLock)
            {
                // Only providers that are registered are serialized; unknown providers in the
                // input are dropped by the intersection. Values are cloned so later edits to a
                // provider do not alter the returned set.
                var readOnlyValues = new ReadOnlyModeledInstrumentValues(_parameterIdentifiersMap.Keys
                                                               .Intersect(parameterValuesToSerialize)
                                                               .ToDictionary(
                                                                            p => _parameterIdentifiersMap[p],
                                                                            p => CloneIfPossible(p.ParameterValue)));
                return readOnlyValues;
            }
        }

        /// <summary>
        /// Returns a copy of list and acoustic pair values, and returns primitives, strings and
        /// other types as they are. A null value is returned as null.
        /// </summary>
        public virtual object CloneIfPossible(object parameterValue)
        {
            if (parameterValue == null)
            {
                return null;
            }
            Type objType = parameterValue.GetType();
            if (objType.IsPrimitive || parameterValue is string)
            {
                return parameterValue;
            }
            if (parameterValue is IAcousticValuePair acousticValuePair)
            {
                return acousticValuePair.ToReadOnly();
            }
            if (typeof(IEnumerable).IsAssignableFrom(objType))
            {
                // The element type of the first item sets the type of the new list, so all items
                // are assumed to share it. An empty collection becomes an empty list of its own
                // element type.
                var objList = ((IEnumerable)parameterValue).OfType<object>().ToList();
                if (objList.Count == 0)
                {
                    var enumerableType = objType.GetInterfaces().Append(objType).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                    return Activator.CreateInstance(typeof(List<>).MakeGenericType(enumerableType?.GenericTypeArguments[0] ?? typeof(object)));
                }
                var firstType = objList[0].GetType();
                Type listType;
                // Acoustic pairs become read-only pairs, so the list is typed on
                // ReadOnlyAcousticValuePair of the pair's first generic argument rather than on
                // the source type.
                if (typeof(IAcousticValuePair).IsAssignableFrom(firstType))
                {
                    var typeParm = firstType.GenericTypeArguments[0];
                    var newType = typeof(ReadOnlyAcousticValuePair<>).MakeGenericType(typeParm);
                    listType = typeof(List<>).MakeGenericType(newType);
                }
                else
                {
                    listType = typeof(List<>).MakeGenericType(firstType);
                }

                IList clonedList = ((IList)Activator.CreateInstance(listType)!);
                foreach (var element in objList)
                {
                    clonedList.Add(CloneIfPossible(element));
                }
                return clonedList;
            }
            return parameterValue;
        }

        /// <summary>
        /// Convert the values in this instance to the values in an instance of <c>InstrumentValues</c>.
        /// </summary>
        /// <param name="includeValuesNotToBeWrittenToAnAid">
        /// Indicates if writable values used only by Field Trials or other special views should be included.
        /// </param>
        /// <returns>An <c>InstrumentValues</c> instance holding the values in this instance.</returns>
        public ReadOnlyModeledInstrumentValues Serialize(bool includeValuesNotToBeWrittenToAnAid = false)
        {
            lock (_classFieldLock)
            {
                if (includeValuesNotToBeWrittenToAnAid)
                {
                    return SerializeSpecific(_parameterIdentifiersMap.Keys);
                }

                // By default only Unrestricted parameters are returned, which leaves out
                // DoNotWriteToAid and ReadOnly ones as well as any other permission.
                var parameterValues = _parameterIdentifiersMap.Keys
                    .Where(p => p.ParameterPermission == ParameterPermission.Unrestricted);
                return SerializeSpecific(parameterValues);
            }
        }

        /// <summary>
        /// Serializes the specific preset provided, as well as some more general FF parameters, into a ReadOnlyModeledInstrumentValues instance.
        /// </summary>
        /// <param name="preset">The preset (starting at 0) to serialize values for.</param>
        /// <returns>A ReadOnlyModeledInstrumentValues instance holding the values in this instance.</returns>
        // i.e., this effectively assumes that the preset counter starts at 0-ish
        public ReadOnlyModeledInstrumentValues SerializePreset(int preset)
        {
            // Memory contexts are numbered from 1 while presets are numbered from 0, so preset 0
            // maps to "Memory1" and preset 2 to "Memory3".
            var piccoloContext = ("Memory" + (preset + 1).ToString(CultureInfo.InvariantCulture));

            lock (_classFieldLock)
            {
                /* note it is NOT "LastSetPresetNumber".*/
                var parameterValues = _parameterValuesMap
                    .Where(kvp => IsPresetRelatedParameterIdentifierSsi(kvp.Key, preset) ||
                                  IsPresetRelatedParameterIdentifierPiccolo(kvp.Key, piccoloContext, preset))
                    .Select(kvp => kvp.Value);
                return SerializeSpecific(parameterValues);
            }
        }

        /// <summary>
        /// Serializes general streaming parameters os SSI into a ReadOnlyModeledInstrumentValues instance.
        /// </summary>
        /// <returns>A ReadOnlyModeledInstrumentValues instance holding the values in this instance.</returns>
        public ReadOnlyModeledInstrumentValues SerializeStreaming()
        {
            var streamingContext = "StreamingGeneral";

            lock (_classFieldLock)
            {
                var parameterValues = _parameterValuesMap.Where(kvp => kvp.Key.Context == streamingContext)
                    .Select(kvp => kvp.Value);
                return SerializeSpecific(parameterValues);
            }
        }

        /// <summary>
        /// Updates the value of all registered Parameters
        /// </summary>
        /// <param name="instrumentValues">Values to update the parameters under feature control with</param>
        protected override void DeserializeProtected(InstrumentValues instrumentValues)
        {
            // Entries with no registered provider are ignored. Each assignment may raise
            // ParameterValueChanged, which feeds the pending batch.
            foreach (var element in instrumentValues)
            {
                if (_parameterValuesMap.TryGetValue(element.Key, out var parameterProvider))
                {
                    parameterProvider.ParameterValue = element.Value;
                }
            }
        }

        /// <summary>
        /// Validates the deserialization against the parameters.
        /// </summary>
        /// <param name="instrumentValues">The Instrument values.</param>
        protected override void ValidateDeserialization(InstrumentValues instrumentValues)
        {
            base.ValidateDeserialization(instrumentValues);
            instrumentValues.ThrowIfNull(nameof(instrumentValues));
        }

        /// <summary>
        /// Indicates if a parameter has been registered as one that should not be written to a live device.
        /// </summary>
        /// <param name="parameterIdentifier">The Parameter Identifier</param>
        /// <returns>A value indicating whether or not the parameter should not be written to a device.</returns>
        public bool GetIsParameterRegisteredAsReadOnly(ParameterIdentifier parameterIdentifier)
        {
            lock (_classFieldLock)
            {
                return _parametersToExcludeFromLiveDeviceWrites.Contains(parameterIdentifier);
            }
        }

        /// <summary>
        /// Adds to the correlation dictionary between Parameter Identifiers and Adjustments.
        /// </summary>
        /// <param name="parameterIdentifier">The Parameter Identifier.</param>
        /// <param name="parameterValueProvider">The Parameter Value Provider.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="parameterValueProvider" /> is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown if you try to register the same parameter identifier twice.</exception>
        public void RegisterParameter(
            ParameterIdentifier parameterIdentifier,
            IParameterValueProvider parameterValueProvider)
        {
            if (parameterValueProvider == null)
            {
                throw new ArgumentNullException(nameof(parameterValueProvider));
            }

            lock (_classFieldLock)
            {
                try
                {
                    // Adding to a Dictionary throws on a duplicate key; the failure is rethrown
                    // here as an ArgumentException. If the first add succeeds and the second
                    // fails, the provider stays in the first map.
                    _parameterIdentifiersMap.Add(parameterValueProvider, parameterIdentifier);
                }
                catch
                {
                    throw new ArgumentException(
                        "There should be a 1-to-1 relationship between adjustments and parameters.",
                        nameof(parameterValueProvider));
                }

                try
                {
                    _parameterValuesMap.Add(parameterIdentifier, parameterValueProvider);
                }
                catch
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The parameter identifier {0} has already been registered. The Parameter Value Provider given is {1}", parameterIdentifier, parameterValueProvider));
                }
                // DoNotWriteToAid and ReadOnly parameters are recorded so that their changes are
                // flagged in transaction events and GetIsParameterRegisteredAsReadOnly reports
                // them.
                switch (parameterValueProvider.ParameterPermission)
                {
                    case ParameterPermission.DoNotWriteToAid:
                    case ParameterPermission.ReadOnly:
                        _parametersToExcludeFromLiveDeviceWrites.Add(parameterIdentifier);
                        break;
                }
            }

            // Subscribed after the maps are filled, so the handler's dictionary lookup finds the
            // provider.
            parameterValueProvider.ParameterValueChanged += OnParameterValueChanged;
        }

        private void OnParameterValueChanged(object sender, EventArgs e)
        {
            if (sender is not IParameterValueProvider parameterValueProvider)
            {
                return;
            }

            SerializationEventArgs result = null;
            lock (_classFieldLock)
            {
                // A later change to the same parameter overwrites the earlier one, so a batch
                // carries only the latest value per identifier.
                var parameterIdentifier = _parameterIdentifiersMap[parameterValueProvider];
                var ShouldNotBeWritten = _parametersToExcludeFromLiveDeviceWrites.Contains(parameterIdentifier);
                _accumulatedSerializedValues.values[parameterIdentifier] = parameterValueProvider.ParameterValue;
                if (ShouldNotBeWritten)
                {
                    _accumulatedSerializedValues.identifiersThatShouldNotBeAddedToAid.Add(parameterIdentifier);
                }
                // With no transaction open this flushes at once, so each change outside a
                // transaction produces its own event.
                result = FinalizeSerializationIfNeccesary();
            }

            if (result != null)
            {
                SerializationTransactionCompleted?.Invoke(this, result);
            }
        }

        /// <inheritdoc />   
        public override IDisposable BeginSerializationTransaction()
        {
            lock (_classFieldLock)
            {
                _serializationScopeCounter++;
            }
            // Disposing the returned object ends this scope; nested Begin calls need matching
            // disposals before the batch is flushed.
            return new DisposableTransaction(EndSerializationScope);
        }

        /// <summary>
        /// Ends serialization scope in a thread safe way.
        /// </summary>
        private void EndSerializationScope()
        {
            SerializationEventArgs result = null;
            lock (_classFieldLock)
            {
                // Guarded so that extra disposals cannot wrap the unsigned counter below zero.
                if (_serializationScopeCounter > 0)
                {
                    _serializationScopeCounter--;
                }
                result = FinalizeSerializationIfNeccesary();
            }

            if (result != null)
            {
                SerializationTransactionCompleted?.Invoke(this, result);
            }
        }

        /// <summary>
        /// Finalizes serialization if the serialization ref count has reached zero.
        /// </summary>
        /// <returns>Serialization event data with the accumulated serialized values.</returns>
        private SerializationEventArgs FinalizeSerializationIfNeccesary()
        {
            // Nothing is raised while a transaction is still open or when no values changed.
            if (_serializationScopeCounter > 0 || !_accumulatedSerializedValues.values.Any())
            {
                return null;
            }
            var s = this.BuildChangedParametersLog();
            _categorizedLogger.Debug(()=>s);

            SerializationEventArgs result = null;
            // The event arguments are built only when there is a subscriber, but the pending
            // values are cleared either way, so changes made with no listener are discarded.
            if (SerializationTransactionCompleted != null)
            {
                result = new SerializationEventArgs(
                    _accumulatedSerializedValues.values.ToReadOnlyModeledInstrumentValues(),
                    new ReadOnlyCollection<ParameterIdentifier>(_accumulatedSerializedValues.identifiersThatShouldNotBeAddedToAid.ToList()));
            }
            _accumulatedSerializedValues.values.Clear();
            _accumulatedSerializedValues.identifiersThatShouldNotBeAddedToAid.Clear();
            return result;
        }

        static bool IsPresetRelatedParameterIdentifierSsi(ParameterIdentifier pi, int presetIndex)
        {
            return pi.Preset == presetIndex;
        }

        static bool IsPresetRelatedParameterIdentifierPiccolo(ParameterIdentifier pi, string piccoloContext, int presetIndex)
        {
            if (pi.Context == piccoloContext)
            {
                return true;
            }
            if (_piccoloContextsWithElementsAsPreset.Contains(pi.Context))
            {
                return pi.Element == presetIndex;
            }
            return false;
        }
        /// <summary>
        /// In these contexts the Element index, not the Preset field, selects the memory.
        /// </summary>
        static HashSet<string> _piccoloContextsWithElementsAsPreset = new HashSet<string>(StringComparer.InvariantCulture) {
            "UserInterface",
            "BleConfiguration",
            "Manufacturer",
        };

        private string BuildChangedParametersLog()
        {
            var stb = new StringBuilder();
            stb.Append("Parameters Changed from Features");
            foreach (var pair in _accumulatedSerializedValues.values)
            {
                // Sequence values are written out item by item so that the log shows their
                // contents. Strings are sequences too, so they are written character by character
                // with commas between them.
                if (!(pair.Value is System.Collections.IEnumerable pevList))
                {
                    stb.Append(System.Environment.NewLine + "    " + pair.Key.ToString() + " = " + pair.Value?.ToString());
                }
                else
                {
                    stb.Append(System.Environment.NewLine + "    " + pair.Key.ToString() + " = " + string.Join(",", pevList.OfType<object>().Select(x => x.ToString())));
                }
            }

            return stb.ToString();
        }
    }
}
