// ReSharper disable CheckNamespace
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// Same lazy caching as the acoustic-pair provider, but here the provider's value is itself a
    /// list of T, which is projected element by element to doubles.
    /// </summary>
    public class CachedReadOnlyListProvider<T> : ICachedReadOnlyListProvider
    {
        private readonly Func<T, double> _selector;
        private IReadOnlyList<double> _cachedReadOnlyList;
        private readonly IParameterValueProvider<IReadOnlyList<T>> _parameterProviderCollection;

        public CachedReadOnlyListProvider(
            IParameterValueProvider<IReadOnlyList<T>> parameterProviderCollection,
            Func<T, double> selector
        )
        {
            _parameterProviderCollection = parameterProviderCollection.ThrowIfNull(nameof(parameterProviderCollection));
            _selector = selector.ThrowIfNull(nameof(selector));
            // Any change to the provider's value clears the cache. The handler ignores its sender
            // and arguments.
            _parameterProviderCollection.ParameterValueChanged +=
                ParameterProviderValuesChanged;
        }

        public IReadOnlyList<double> ReadOnlyList
        {
            get
            {
                // Rebuilds only when the cache has been cleared or never filled, reading the
                // provider's current value at that moment.
                if (_cachedReadOnlyList == null)
                {
                    _cachedReadOnlyList = _parameterProviderCollection.ParameterValue.SelectToReadOnlyList(_selector);
                }

                return _cachedReadOnlyList;
            }
        }

        private void ParameterProviderValuesChanged(object sender, ParameterValueChangedEventArgs e)
        {
            // The recomputation is deferred to the next ReadOnlyList read.
            _cachedReadOnlyList = null;
        }
    }
}
