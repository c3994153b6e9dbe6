/*
 * Converts a list indexed by firmware channel into a list indexed by product channel. For each
 * product channel, every firmware value belonging to it is mapped to a position, and the position
 * hit most often supplies the single output value. Firmware channels that belong to no product
 * channel keep their raw values in the shared unmapped-values holder.
 * ProductToFirmwareChannelsValueTranslator reads that holder to restore them, so this translation
 * has to run before the reverse one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using static PRINOZO.Common.Extensions.System.IntExtensions;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    /// <summary>
    /// This translator should be attached to a parameter with the product channels as elements
    /// as opposed to the firmware channels, which are what must be translated.
    /// </summary>
    public class FirmwareToProductChannelsValueTranslator<TPosition, TElement> : IValueTranslator<IReadOnlyList<TElement>, IReadOnlyList<TElement>>
    {
        private readonly IPositionMap<TPosition> _positionMap;
        private readonly IReadOnlyList<IProductChannel> _productChannels;
        private readonly int _numberOfFirmwareChannels;
        private readonly INullable<IDictionary<int, TElement>> _unmappedFirmwareChannelValues;

        public FirmwareToProductChannelsValueTranslator(IEnumerable<IProductChannel> productChannels, 
                                                        IPositionMap<TPosition> positionMap, 
                                                        int numberOfFirmwareChannels, 
                                                        INullable<IDictionary<int, TElement>> unmappedFirmwareChannelValues)
        {
            _positionMap = positionMap.ThrowIfNull(nameof(positionMap));
            // Requires exactly one value per position item, and that every item's first value is a
            // TElement, so the cast in Translate cannot fail for any position in the map.
            if (positionMap.NumberOfValuesPerItem > 1 || !positionMap.OrderedPositionItems.All(item => item.ParameterValues[0] is TElement))
            {
                throw new ArgumentException("Must have only one value per item all of which should be of type " + typeof(TElement).Name, nameof(positionMap));
            }

            _productChannels = productChannels.ThrowIfNull(nameof(productChannels)).AsReadOnlyList();

            _numberOfFirmwareChannels = numberOfFirmwareChannels.ThrowIfNegative(nameof(numberOfFirmwareChannels));
            _unmappedFirmwareChannelValues = unmappedFirmwareChannelValues.ThrowIfNull(nameof(unmappedFirmwareChannelValues));
        }

        public IReadOnlyList<TElement> Translate(IReadOnlyList<TElement> value)
        {
            value.ThrowIfNull(nameof(value));
            // The input must have exactly one element per firmware channel.
            if (value.Count != _numberOfFirmwareChannels)
            {
                throw new ArgumentException(FormattableString.Invariant($"Value list must have {_numberOfFirmwareChannels} elements, but has {value.Count} instead."), nameof(value));
            }

            var currentlyMappedFirmwareChannelIndex = 0;

            var result = new List<TElement>(_productChannels.Count);

            // The dictionary is created on the first translation and is never cleared here. Later
            // calls overwrite entries by key.
            if (!_unmappedFirmwareChannelValues.HasValue)
            {
                _unmappedFirmwareChannelValues.Value = new Dictionary<int, TElement>();
            }

            foreach (var productChannel in _productChannels)
            {
                var firmwareChannelIndexes = productChannel.FirmwareChannelIndexes;

                // GroupBy keeps groups in order of first appearance, and OrderByDescending is
                // stable, so a tie goes to the position of the earliest firmware channel. For
                // example, positions A, B, B choose B, while A, B choose A. A product channel with
                // no firmware indexes makes First throw.
                var bestPosition = firmwareChannelIndexes
                    .GroupBy(firmwareChannel => _positionMap.FindBestPositionForValues(new object[] { value[firmwareChannel] }))
                    .OrderByDescending(g => g.Count())
                    .First()
                    .Key;

                result.Add((TElement)_positionMap[bestPosition].ParameterValues[0]);

                // This treats firmware indexes as strictly ascending across all product channels.
                // Example with product channels [0,1] and [3] and five firmware channels: 0 and 1
                // are skipped, 2 is stored, 3 is skipped, and 4 is stored by the loop after this
                // one.
                foreach (var mappedFirmwareChannelIndex in firmwareChannelIndexes)
                {
                    for (; currentlyMappedFirmwareChannelIndex < mappedFirmwareChannelIndex; currentlyMappedFirmwareChannelIndex++)
                    {
                        _unmappedFirmwareChannelValues.Value[currentlyMappedFirmwareChannelIndex] = value[currentlyMappedFirmwareChannelIndex];
                    }
                    currentlyMappedFirmwareChannelIndex++;
                }
            }

            // Stores the firmware channels after the last mapped index.
            for (; currentlyMappedFirmwareChannelIndex < _numberOfFirmwareChannels; currentlyMappedFirmwareChannelIndex++)
            {
                _unmappedFirmwareChannelValues.Value[currentlyMappedFirmwareChannelIndex] = value[currentlyMappedFirmwareChannelIndex];
            }

            return result;
        }

        /// <summary>
        /// Never raised, because adding or removing a handler does nothing.
        /// </summary>
        public event EventHandler TranslationChanged
        {
            add { }
            remove { }
        }
    }
}
