using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
	/// <summary>
	/// Offers a mapping from a set of named positions to a collection of parameter values that are associated with a position object.
	/// </summary>
	/// <remarks>
	/// This class is thread safe.
	/// </remarks>
	public sealed class Adjustment<TPosition> : AdjustmentBase<TPosition>
	{
		#region Fields

		private readonly ICategorizedLogger _categorizedLogger;
		private readonly object _lockObject = new object();
		private readonly IReadOnlyList<IParameterValueProvider> _parameterValueProviders;
		private readonly ISerializationTransactionFactory _serializationTransactionFactory;
		private readonly IDeserializationNotifier _deserializationNotifier;
		private bool _enabled = true;
		private TPosition _positionValue;
		private bool _hasSuspendedChanges;
		private TPosition _lastNotifiedPosition;
		private bool _isPositionBeingSet;
		private bool _isParameterBeingSet;
		private bool _deserializingAndForcingParameterValues;

		#endregion
		#region Constructors & Destructors

		public Adjustment(IEnumerable<IParameterValueProvider> parameterValueProviders, IPositionMap<TPosition> positionMap, ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, string name, ICategorizedLogger logger = null)
			: base(positionMap, name)
		{
			parameterValueProviders.ThrowIfNull(nameof(parameterValueProviders));
			serializationTransactionFactory.ThrowIfNull(nameof(serializationTransactionFactory));
			deserializationNotifier.ThrowIfNull(nameof(deserializationNotifier));
			// At least one enabled position is required because the adjustment starts on the first
			// enabled position and that position can never be disabled while active.
			if (!PositionMap.OrderedPositionItems.Any(i => i.Enabled))
			{
				throw new ArgumentException($"Position map must contain at least one enabled position. Adjustment: {Name}", nameof(positionMap));
			}
			_categorizedLogger = logger ?? Logger.Common().BindCategory(this);

			// Copy the list, so that the order is guaranteed to match that in the collection of position items.
			_parameterValueProviders = parameterValueProviders.AsReadOnlyList();

			// Providers and position item values are matched by index, so their counts must agree.
			if (_parameterValueProviders.Count != PositionMap.NumberOfValuesPerItem)
			{
				throw new ArgumentException(
					$"Must have the same number of items as the number of values per item in the position map. Adjustment: {Name}", nameof(parameterValueProviders));
			}

			// Register for notifications on item changed.
			foreach (var parameterValueProvider in _parameterValueProviders)
			{
				parameterValueProvider.ParameterValueChanged += OnParameterValueProviderParameterValueChanged;
			}

			_serializationTransactionFactory = serializationTransactionFactory;
			_deserializationNotifier = deserializationNotifier;
			_deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;

			// The start position is set first so a fallback exists; it is then replaced by the
			// position that best matches the current parameter values.
			InitializeWithPositionMap();
		    UpdatePositionBasedOnParameterValues();

			// Any change made during construction is held back and only reported once
			// deserialization completes.
			if (_parameterValueProviders.Count > 0)
			{
				SuspendPositionChangedEvent(Position);
			}
		}

		private void InitializeWithPositionMap()
		{
			var firstEnabledPositionFound = false;

			// Initialize with the first VALID position item.
			foreach (var positionMapKvp in PositionMap.ToOrderedEnumerable())
			{
				if (firstEnabledPositionFound == false && positionMapKvp.Value.Enabled)
				{
					_positionValue = positionMapKvp.Key;
					firstEnabledPositionFound = true;
				}

				// Register for disabling so we can throw if we need to
				positionMapKvp.Value.Changed += (sender, e) =>
				{
					if (Equals(Position, positionMapKvp.Key) && !positionMapKvp.Value.Enabled)
					{
						throw new InvalidOperationException(
							$"You cannot disable Position {Position} on this Adjustment because it is currently the active Position. Adjustment: {Name}");
					}
				};
			}
		}
		#endregion

		#region Properties
		
		public override bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
				{
					return;
				}
				_enabled = value;
				EnabledChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override event EventHandler EnabledChanged;
		public override event EventHandler<PositionIndexChangedEventArgs> PositionIndexChanged;

		public override TPosition Position
		{
			get { return PositionValue; }
			set
			{
				// While a session loads, disabled adjustments and disabled positions may still be
				// set so saved state can be restored.
				if (!Enabled && !_deserializationNotifier.IsDeserializing)
				{
					throw new InvalidOperationException("Cannot set the Position property of a disabled adjustment: " + Name);
				}
				var originalPosition = Position;
				if (Equals(Position, value))
				{
					return;
				}
				if (!PositionMap.ContainsPosition(value))
				{
					var validValueString = string.Join(", ", PositionMap.OrderedPositions);
					throw new InvalidOperationException($"Cannot set the position of adjustment '{Name}' because '{value}' is not in the position map. Valid positions are: {validValueString}.");
				}
				if (!PositionMap[value].Enabled && !_deserializationNotifier.IsDeserializing)
				{
					throw new ArgumentException($"Position {value} is currently disabled and therefore cannot be set. Adjustment: {Name}", nameof(value));
				}

				_categorizedLogger.Debug($"Adjustment {Name} changing from {originalPosition} to {value}");

				using (_serializationTransactionFactory.BeginSerializationTransaction())
				{
					PositionValue = value;
					// During deserialization the notification is deferred instead of raised;
					// OnDeserializationCompleted raises it later.
					if (_deserializationNotifier.IsDeserializing)
					{
						SuspendPositionChangedEvent(originalPosition);
						return;
					}
					NotifyPositionChanged(originalPosition);
				}
			}
		}

		public override event EventHandler<PositionChangedEventArgs<TPosition>> PositionChanged;

		private TPosition PositionValue
		{
			get { return _positionValue; }
			set
			{
				lock (_lockObject)
				{
					_positionValue = value;
					// When the change comes from a parameter update, only the stored position
					// changes; writing the item back to the parameters would loop.
					if (_isParameterBeingSet)
					{
						return;
					}
					var positionItem = PositionMap[value];
					try
					{
						// This flag stops the provider change events caused below from
						// recalculating the position.
						_isPositionBeingSet = true;
						SetParameterValuesFromPositionItem(positionItem);
					}
					finally
					{
						_isPositionBeingSet = false;
					}
				}
			}
		}

		private void SetParameterValuesFromPositionItem(IPositionItem positionItem)
		{
			// ReSharper disable PossibleMultipleEnumeration

			foreach (var combined in _parameterValueProviders.ZipToArray(positionItem.ParameterValues, (parameterValueProvider, v) => new { ParameterValueProvider = parameterValueProvider, Value = v }))
			{
				var value = combined.Value;
				var parameterValueProvider = combined.ParameterValueProvider;

				if (parameterValueProvider.ParameterValue == null)
				{
					throw new InvalidOperationException("Adjustment " + Name +
					                                    " has not been initialized yet.  The following parameter needs to be deserialized before you can set the Position:  " + parameterValueProvider);
				}
				// Values are assigned directly when the type already matches, converted for
				// IConvertible targets, and element-wise for enumerables.
				if (parameterValueProvider.ParameterValue.GetType().IsInstanceOfType(value))
				{
					parameterValueProvider.ParameterValue = value;
				}
				else if (parameterValueProvider.ParameterValue is IConvertible)
				{
					// ReSharper disable once SuspiciousTypeConversion.Global
					var convertibleValue = value as IConvertible;
					if (convertibleValue == null)
					{
						throw new InvalidOperationException("For Adjustment " + Name +
						                                    ", cannot assign parameter value of type " + value.GetType() + " to IConvertible type " + parameterValueProvider.ParameterValue.GetType());
					}
					parameterValueProvider.ParameterValue = convertibleValue.ToType(parameterValueProvider.ParameterValue.GetType(), CultureInfo.InvariantCulture);
				}
				else if (parameterValueProvider.ParameterValue is IAcousticValuePair)
				{
					parameterValueProvider.ParameterValue = value;
				}
				else if (parameterValueProvider.ParameterValue is IEnumerable)
				{
					SetEnumerableParameterValue(parameterValueProvider, value);
				}
				else
				{
					throw new InvalidOperationException("For Adjustment " + Name +
					                                    ", cannot assign parameter value of type " + value.GetType() + " to type " + parameterValueProvider.ParameterValue.GetType());
				}
			}
			// ReSharper restore PossibleMultipleEnumeration
		}

		private void SetEnumerableParameterValue(IParameterValueProvider targetPvp, object valueFromPositionItem)
		{
			var valueAsEnumerable = valueFromPositionItem as IEnumerable;
			if (valueAsEnumerable == null)
			{
				throw new InvalidOperationException("For Adjustment " + Name +
				                                    ", cannot assign parameter value of type " + valueFromPositionItem.GetType() + " to Enumerable type " + targetPvp.ParameterValue.GetType());
			}
			// I hate it; but this is actually much faster than other options, such as:
			// -Using reflection to get the generic type of the target PVP type, then converting the PositionItems value to that type with LINQ's CAST, then using reflection (again) to call ZipToArray with the correct generic types.
			// -Using reflection to get the generic type of both PVP and PositionItems, then convert the PositionItems value into a List of the appropriate type, zipping them into an array using reflection, and finally using reflection to cast the result to the correct target type.
			if (SetEnumerableParameterValue<double>(targetPvp, valueAsEnumerable))
			{
				return;
			}
			if (SetEnumerableParameterValue<bool>(targetPvp, valueAsEnumerable))
			{
				return;
			}
			if (SetEnumerableParameterValue<int>(targetPvp, valueAsEnumerable))
			{
				return;
			}
			if (SetEnumerableParameterValue<byte>(targetPvp, valueAsEnumerable))
			{
				return;
			}
			if (SetEnumerableParameterValue<string>(targetPvp, valueAsEnumerable))
			{
				return;
			}
			// ReSharper disable once AssignNullToNotNullAttribute
			throw new InvalidOperationException("For Adjustment " + Name +
			                                    ", cannot assign parameter value of type " + valueFromPositionItem.GetType() + " to Enumerable type " + targetPvp.ParameterValue.GetType());
		}

		private static bool SetEnumerableParameterValue<T>(IParameterValueProvider targetPvp, IEnumerable valueAsEnumerable)
		{
			// NOTE: Do NOT compare the type of targetPvp.ParameterValue and valueAsEnumerable.GetType()! Indicator parameters are a special case of a converted array that fails this check.
			if (!(targetPvp.ParameterValue is IEnumerable<T> targetValue))
			{
				return false;
			}
			var targetValueAsList = targetValue.AsReadOnlyList();
			var valueAsList = valueAsEnumerable.Cast<object>().AsReadOnlyList();
			if (valueAsList.Count != targetValueAsList.Count)
			{
				throw new InvalidOperationException(
					"The position item must contain the same number of elements as the current parameter value");
			}
			targetPvp.ParameterValue = valueAsList.ZipToArray(targetValueAsList,
				(value, target) => (T)Convert.ChangeType(value ?? target, typeof(T), CultureInfo.InvariantCulture));
			return true;
		}

		public IReadOnlyList<object> ParameterValues => _parameterValueProviders.Select(p => p.ParameterValue).AsReadOnlyList();

		#endregion

		#region Callbacks

		private void OnParameterValueProviderParameterValueChanged(object sender, EventArgs eventArgs)
		{
			if (_deserializingAndForcingParameterValues)
			{
				return;
			}
			UpdatePositionBasedOnParameterValues();
		}

		private void UpdatePositionBasedOnParameterValues()
		{
			lock (_lockObject)
			{
				if (_isPositionBeingSet)
				{
					return;
				}

				try
				{
					_isParameterBeingSet = true;

					// Ignore deserialization and other events as long as there are no value in the parameter value providers
					if (ParameterValues.Count == 0 || ParameterValues.Any(v => v == null))
					{
						return;
					}

					var parametersToUse = new List<object>();
					foreach (var parameter in ParameterValues)
					{
						var anchoredValue = parameter as IAcousticValuePair;
						if (anchoredValue != null)
						{
							// For acoustic value pairs the anchored value is what the position map
							// is matched against.
							parametersToUse.Add(anchoredValue.AnchoredValue);
						}
						else
						{
							parametersToUse.Add(parameter);
						}

					}

					Position = PositionMap.FindBestPositionForValues(parametersToUse);
					// During deserialization the parameters are then forced to the exact values of
					// the chosen position, with change events suppressed so this does not recurse.
					if (_deserializationNotifier.IsDeserializing)
					{
						_deserializingAndForcingParameterValues = true;
						try
						{
							var positionItem = PositionMap[Position];
							SetParameterValuesFromPositionItem(positionItem);
						}
						finally
						{
							_deserializingAndForcingParameterValues = false;
						}
					}
				}
				catch (CorruptMultiToneSerializationException e)
				{
					_categorizedLogger?.Error("A corrupt saved session or an aid with corrupt Indicator parameters was encountered; we could not deserialize the MultiTone-backed adjustment " + e.Name + ".", e);
					throw;
				}
				catch (Exception exception)
				{
					throw new InvalidOperationException("Exception from Adjustment " + Name + ": " + exception.Message, exception);
				}
				finally
				{
					_isParameterBeingSet = false;
				}
			}
		}

		private void SuspendPositionChangedEvent(TPosition originalPosition)
		{
			_hasSuspendedChanges = true;
			_lastNotifiedPosition = originalPosition;
		}

		private void NotifyPositionChanged(TPosition originalPosition)
		{
			var isDeserializing = (_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted);

			PositionIndexChanged?.Invoke(this, new PositionIndexChangedEventArgs(GetIndexOfPosition(originalPosition), PositionIndex, isDeserializing));
			PositionChanged?.Invoke(this, new PositionChangedEventArgs<TPosition>(originalPosition, Position, isDeserializing));
		}

		private void OnDeserializationCompleted(object sender, EventArgs eventArgs)
		{
			if (!_hasSuspendedChanges)
			{
				return;
			}

			// Check if we have deserialized all our parameters. As of now we can only hold one _lastNotifiedPosition, so
			// if we have more events than one parameter provider, the position and parameter values might not be in sync, when we notify.
			foreach (var parameterValueProvider in _parameterValueProviders)
			{
				if (!parameterValueProvider.IsInitialized)
				{
					return;
				}
			}

			try
			{
				using (_serializationTransactionFactory.BeginSerializationTransaction())
				{
					// Notify the position change that has been suspended.
					NotifyPositionChanged(_lastNotifiedPosition);
				}
			}
			finally
			{
				// Cleared even when a handler throws so a stale suspended change is never reported
				// twice.
				_hasSuspendedChanges = false;
			}
		}

		#endregion
	}
}
