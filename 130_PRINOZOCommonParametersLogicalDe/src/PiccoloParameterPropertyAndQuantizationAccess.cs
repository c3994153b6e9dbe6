/*
 * Answers parameter metadata queries for Piccolo parameters by forwarding to an element definition
 * store and a logical parameter codec. The constructor subscribes to the codec's out-of-range
 * event, and each report is logged as an error with the parameter name looked up in the store. Min
 * and max lookups go through TryGetMemberValue, which turns a missing parameter, a throwing lookup
 * or a type mismatch into a false result instead of an exception.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
   public class PiccoloParameterPropertyAndQuantizationAccess : IParameterPropertyAndQuantizationAccess
   {
      private IElementDefinitionStorage _definitionStorage;
      private ILogicalParameterCodec    _logicalParameterCodec;
      private readonly ICategorizedLogger _logger;

      public PiccoloParameterPropertyAndQuantizationAccess(IElementDefinitionStorage definitionStorage, ILogicalParameterCodec logicalParameterCodec, Logger logger)
      {
         _definitionStorage    = definitionStorage.ThrowIfNull(nameof(definitionStorage));

         _logicalParameterCodec = logicalParameterCodec.ThrowIfNull(nameof(logicalParameterCodec));
         // From here on, every out-of-range report the codec raises is handled by
         // LogicalParameterCodec_ElementValueIsOutOfRange.
         _logicalParameterCodec.ElementValueIsOutOfRange += LogicalParameterCodec_ElementValueIsOutOfRange;

         // Log entries are tagged with the runtime type of this instance.
         _logger = logger.ThrowIfNull(nameof(logger)).BindCategory(GetType());
      }

      public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => _definitionStorage.AvailableSimpleParameterNames;

      public bool Contains(ParameterIdentifier parameterId)
      {
         return _definitionStorage.Contains(parameterId);
      }

      public int ElementCount(ParameterIdentifier parameterName)
      {
         // The element count is the number of element keys the store holds for the parameter.
         return _definitionStorage.GetElementKeys(parameterName).Length;
      }



      public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
      {
         var quantumValues = new DigitalInstrumentValues();

         foreach(var parameterIdentifier in parameterIdentifiers)
         {
            // Every requested identifier receives a one-item list holding 0.5; the store is not
            // consulted.
            quantumValues.Add(parameterIdentifier, new List<double>{0.5});
         }

         return quantumValues;
      }

      public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier)
      {
         // Quantizability is just membership in the definition store.
         return Contains(parameterIdentifier);
      }

      public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues)
      {
         return _logicalParameterCodec.QuantizeValues(parameterValues, _definitionStorage);
      }

      public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value) => _definitionStorage.TryGetDefaultValue(parameterName, out value);

      public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
      {
         Func<ParameterIdentifier, object> maxValueRetriever = identifier => _definitionStorage.GetDefinitionFor(parameterName).RawMaxValue;

         return TryGetMemberValue(parameterName, maxValueRetriever, out value);
      }

      public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
      {
         Func<ParameterIdentifier, object> untypedValueRetriever = identifier => _definitionStorage.GetDefinitionFor(identifier).RawMinValue;

         return TryGetMemberValue(parameterName, untypedValueRetriever, out value);
      }

      /// <summary>
      /// Returns false with value left at default in three cases: the store lacks the parameter,
      /// the retriever throws, or the stored object is not a T. Because a boxed value only matches
      /// its exact type, a uint stored there fails when T is int.
      /// </summary>
      private bool TryGetMemberValue<T>(ParameterIdentifier parameterName, Func<ParameterIdentifier, object> untypedValueRetriever, out T value)
      {
         value = default;

         if(Contains(parameterName) == false) return false;

         // A single-item array, so the loop runs exactly once and fills exactly the key that is
         // read back afterwards.
         var parameterIdentifiers = new[] { parameterName };
         var instrumentValues = new DigitalInstrumentValues();

         foreach(var parameterIdentifier in parameterIdentifiers)
         {
            object value2;

            try
            {
               value2 = untypedValueRetriever(parameterIdentifier);
            }
            catch
            {
               return false;
            }

            instrumentValues.Add(parameterIdentifier, value2);
         }

         var untypedValue = instrumentValues[parameterName];

         if(untypedValue is T temp)
         {
            value = temp;
         }
         else
         {
            return false;
         }

         return true;
      }

      private void LogicalParameterCodec_ElementValueIsOutOfRange(object sender, ElementValueIsOutOfRangeEventArgs e)
      {
         // Any IsSetOperation other than true is reported as a Read.
         var operation = e.IsSetOperation == true ? "Set" : "Read";
         // Maps the element key from the event back to its parameter so the log names the
         // parameter rather than the raw key.
         var parameterName = _definitionStorage.GetParameterIdentifier(e.ElementKey);

         _logger.Error(FormattableString.Invariant($"The element value '{e.Value}' of the parameter '{parameterName}' is out of range. MinValue: {e.MinValue}, MaxValue: {e.MaxValue}, Operation: {operation}."));
      }
   }
}
