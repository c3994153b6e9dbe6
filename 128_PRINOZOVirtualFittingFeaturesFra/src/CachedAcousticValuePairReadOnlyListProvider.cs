/*
 * Projects each acoustic-value pair from a provider collection to a double and caches the
 * resulting list until the provider reports a change. The list is built on the first read of
 * ReadOnlyList and dropped by the change handler, so the next read rebuilds it from the current
 * parameter value.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
// ReSharper disable CheckNamespace

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public class CachedAcousticValuePairReadOnlyListProvider<T> : ICachedReadOnlyListProvider
    {
        /// <summary>
        /// Applied to each pair in order, so positions in the cached list match positions in the
        /// provider's value.
        /// </summary>
        private Func<IAcousticValuePair<T>, double> _selector;
        private IReadOnlyList<double> _cachedReadOnlyList;
        private readonly IParameterValueProviderCollection<IAcousticValuePair<T>> _acousticValuePairsParameterProvider;

        public CachedAcousticValuePairReadOnlyListProvider(
            IParameterValueProviderCollection<IAcousticValuePair<T>> acousticValuePairsParameterProvider,
            Func<IAcousticValuePair<T>, double> selector
        )
        {
            _acousticValuePairsParameterProvider =
                acousticValuePairsParameterProvider.ThrowIfNull(nameof(acousticValuePairsParameterProvider));
            _selector = selector.ThrowIfNull(nameof(selector));
            // Subscribed once here and not removed anywhere in this class, so the provider's event
            // keeps a reference to this instance.
            _acousticValuePairsParameterProvider.ParameterValueChanged +=
                AcousticValuesParameterProviderChanged;
        }

        public IReadOnlyList<double> ReadOnlyList
        {
            get
            {
                // Null marks an empty cache. After a change only the next read pays for the
                // projection.
                if (_cachedReadOnlyList == null)
                {
                    _cachedReadOnlyList = _acousticValuePairsParameterProvider.ParameterValue.SelectToReadOnlyList(_selector);
                }

                return _cachedReadOnlyList;
            }
        }

        private void AcousticValuesParameterProviderChanged(object sender, ParameterValueChangedEventArgs e)
        {
            // Only invalidates. Several changes between two reads cost a single rebuild.
            _cachedReadOnlyList = null;
        }
    }
}
