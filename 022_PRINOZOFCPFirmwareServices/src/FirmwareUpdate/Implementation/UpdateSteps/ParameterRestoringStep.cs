/*
 * Reconciles saved parameter values with the element counts of a target parameter layout, editing
 * one DigitalInstrumentValues in place. ResolveMismatchedParameterElements runs two passes over
 * it. The first drops single values whose target parameter now has more than one element. The
 * second resizes collection values whose element count differs from the target. Resizing keeps the
 * source elements that fit and pads from the target's default values. It collapses to a plain
 * value when the target has one element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using PRINOZO.Common.ComponentFramework;

    /// <summary>
    /// Abstract base that gives restoring steps the shared element-count reconciliation through its
    /// one protected method.
    /// </summary>
    public abstract class ParameterRestoringStep
            : FirmwareUpdateStepBase
    {
        /// <summary>
        /// Required dependency, used here only for the warnings about dropped and resized
        /// parameters.
        /// </summary>
        [NeedsDependency]
        protected readonly ICategorizedLogger Logger = null;

        /// <summary>
        /// The passes split entries by whether the value is an ICollection, so each entry is
        /// handled by at most one of them. A single value whose target has zero or one element
        /// passes through untouched, as does a collection whose count already matches.
        /// </summary>
        protected void ResolveMismatchedParameterElements(
            DigitalInstrumentValues sourceParameters,
            IDigitalParameterAccess targetParameterAccess)
        {
            this.RemoveParametersChangingFromSingleToMultiElement(sourceParameters, targetParameterAccess);
            this.ConvertMultiElementParameterValues(sourceParameters, targetParameterAccess);
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Validated in callers.")]
        private void RemoveParametersChangingFromSingleToMultiElement(
            DigitalInstrumentValues sourceParameters,
            IDigitalParameterAccess targetParameterAccess)
        {
            // Identifiers are gathered first and removed after the loop. The Where query
            // enumerates sourceParameters lazily, so removing inside the loop would modify the
            // collection while it is being enumerated.
            var parametersUnableToBeConverted = new List<ParameterIdentifier>();

            foreach (var parameter in sourceParameters.Where(kvp => !(kvp.Value is ICollection)))
            {
                var parameterIdentifier = parameter.Key;

                // Example: a saved scalar 3 for a parameter the target now declares with 4
                // elements is listed for removal instead of being placed into one of the slots.
                if (targetParameterAccess.ElementCount(parameterIdentifier) > 1)
                {
                    parametersUnableToBeConverted.Add(parameterIdentifier);
                }
            }

            if (parametersUnableToBeConverted.Any())
            {
                var failedParameters = String.Join(", ", parametersUnableToBeConverted);
                Logger.Warn(
                    "The following parameter values cannot be preserved because the parameter has changed from single to multi-element: " +
                    failedParameters);

                foreach (var parameterId in parametersUnableToBeConverted)
                {
                    sourceParameters.Remove(parameterId);
                }
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Validated in callers.")]
        private void ConvertMultiElementParameterValues(
            DigitalInstrumentValues sourceParameters,
            IDigitalParameterAccess targetParameterAccess)
        {
            // ToArray takes a snapshot because the loop writes new values back into
            // sourceParameters for each mismatched entry.
            foreach (var parameter in sourceParameters.Where(kvp => kvp.Value is ICollection).ToArray())
            {
                var parameterIdentifier = parameter.Key;
                var sourceValues = (ICollection)parameter.Value;
                var targetElementCount = targetParameterAccess.ElementCount(parameterIdentifier);

                if (sourceValues.Count != targetElementCount)
                {
                    Logger.Warn(
                        "Converting parameter {0} from {1} to {2} elements",
                        parameterIdentifier,
                        sourceValues.Count,
                        targetElementCount);

                    // Defaults are fetched per mismatched parameter; they supply both the element
                    // type and the padding used when the target is longer.
                    var defaultValues =
                        targetParameterAccess.GetDefaultValuesFor(new[] { parameterIdentifier })[parameterIdentifier];

                    // The type of the first default element picks the typed resolver, and a
                    // non-collection default stands for its own type. The fallback after ?? only
                    // applies in that non-collection case, since GetType never returns null.
                    var elementsType =
                        (defaultValues is ICollection defaultCollection
                            ? defaultCollection.OfType<object>().First().GetType()
                            : null)
                        ?? defaultValues.GetType();

                    // Only these six element types are handled. Any other type throws
                    // InvalidOperationException partway through the pass, leaving entries already
                    // converted in it changed.
                    Func<ICollection, int, object, object> resolverFunc;

                    if (elementsType == typeof(Int32))
                    {
                        resolverFunc = ResolveMismatchedElements<int>;
                    }
                    else if (elementsType == typeof(double))
                    {
                        resolverFunc = ResolveMismatchedElements<double>;
                    }
                    else if (elementsType == typeof(bool))
                    {
                        resolverFunc = ResolveMismatchedElements<bool>;
                    }
                    else if (elementsType == typeof(byte))
                    {
                        resolverFunc = ResolveMismatchedElements<byte>;
                    }
                    else if (elementsType == typeof(UInt32))
                    {
                        resolverFunc = ResolveMismatchedElements<uint>;
                    }
                    else if (elementsType == typeof(UInt64))
                    {
                        resolverFunc = ResolveMismatchedElements<ulong>;
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            FormattableString.Invariant($"Unhandled element type, {elementsType}."));
                    }

                    // The resolved value replaces the old entry; for a one-element target it is a
                    // plain T, not a list.
                    sourceParameters[parameterIdentifier] =
                        resolverFunc(sourceValues, targetElementCount, defaultValues);
                }
            }
        }

        /// <summary>
        /// Example with source [1, 2, 3]: target 1 gives 1, and target 2 gives [1, 2]. Target 5
        /// with defaults [0, 0, 0, 7, 8] gives [1, 2, 3, 7, 8], taking defaults from the index
        /// where the source ends. A target count of 0 yields an empty list.
        /// </summary>
        private static object ResolveMismatchedElements<T>(
            ICollection sourceValues,
            int targetElementCount,
            object defaultValues)
        {
            var typedList = sourceValues.Cast<T>().ToList();

            if (targetElementCount == 1)
            {
                // If target is single element, just take first value from source
                return typedList.First();
            }

            var defaultArray = ((ICollection)defaultValues).Cast<T>().ToArray();

            if (targetElementCount <= sourceValues.Count)
            {
                // if source has more elements, then trim it
                return typedList.Take(targetElementCount).ToList();
            }

            // if source has fewer elements, pad it from the defaults
            return typedList.Concat(defaultArray.Skip(sourceValues.Count)).ToList();
        }
    }
}
