/*
 * Reverse of FirmwareToProductChannelsValueTranslator. Each product channel's value is copied to
 * every firmware index that channel owns. Then the values saved for unmapped firmware channels are
 * written back from the shared holder. That holder is filled by the forward translation, so
 * calling this first throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using static PRINOZO.Common.Extensions.System.IntExtensions;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    /// <summary>
    /// This translator should be attached to a parameter with the product channels as elements
    /// as opposed to the firmware channels, which are what must be translated.
    /// </summary>
    public class ProductToFirmwareChannelsValueTranslator<TElement> : IValueTranslator<IReadOnlyList<TElement>, IReadOnlyList<TElement>>
    {
        private readonly IReadOnlyList<IProductChannel> _productChannels;
        private readonly int _numberOfFirmwareChannels;
        private readonly INullable<IDictionary<int, TElement>> _unmappedFirmwareChannelValues;

        public ProductToFirmwareChannelsValueTranslator(IEnumerable<IProductChannel> productChannels,
                                                        int numberOfFirmwareChannels, 
                                                        INullable<IDictionary<int, TElement>> unmappedFirmwareChannelValues)
        {
            _productChannels = productChannels.ThrowIfNull(nameof(productChannels)).AsReadOnlyList();
            _numberOfFirmwareChannels = numberOfFirmwareChannels.ThrowIfNegative(nameof(numberOfFirmwareChannels));
            _unmappedFirmwareChannelValues = unmappedFirmwareChannelValues.ThrowIfNull(nameof(unmappedFirmwareChannelValues));
        }

        public IReadOnlyList<TElement> Translate(IReadOnlyList<TElement> value)
        {
            value.ThrowIfNull(nameof(value));
            if (!_unmappedFirmwareChannelValues.HasValue)
            {
                throw new InvalidOperationException("The dictionary of unmapped firmware channel values is null. This can happen if Translate is called on " + nameof(ProductToFirmwareChannelsValueTranslator<TElement>) + " before " + nameof(FirmwareToProductChannelsValueTranslator<int, TElement>) + ".");
            }

            // The input is indexed by product channel.
            if (value.Count != _productChannels.Count)
            {
                throw new ArgumentException(FormattableString.Invariant($"Value list must have {_productChannels.Count} elements"), nameof(value));
            }

            // Any firmware index not covered by a product channel or a saved value keeps
            // default(TElement). An index at or above the firmware channel count throws.
            var result = new TElement[_numberOfFirmwareChannels];

            for (var i = 0; i < _productChannels.Count; i++)
            {
                foreach (var firmwareChannelIndex in _productChannels[i].FirmwareChannelIndexes)
                {
                    result[firmwareChannelIndex] = value[i];
                }
            }

            // Saved values are written last, so they win if a key is also owned by a product
            // channel. Example: product channels [0,1] and [3] with values [a,b], saved values
            // {2:x, 4:y} and five firmware channels give [a,a,x,b,y].
            foreach (var unmappedFirmwareChannelValue in _unmappedFirmwareChannelValues.Value)
            {
                result[unmappedFirmwareChannelValue.Key] = unmappedFirmwareChannelValue.Value;
            }

            return result;
        }

        /// <summary>
        /// Never raised.
        /// </summary>
        public event EventHandler TranslationChanged
        {
            add { }
            remove { }
        }
    }
}
