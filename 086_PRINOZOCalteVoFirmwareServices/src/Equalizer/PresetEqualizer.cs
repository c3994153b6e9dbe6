/*
 * Keeps per-product-channel equalizer positions on top of three 24-entry DSP gain arrays (GTK1 to
 * GTK3), stored as ints. Positions are derived from GTK1 alone: each DSP gain maps to 30 minus
 * half its distance below the maximum digital gain, and a product channel reads its first firmware
 * channel. Setting positions turns each step into 2 dB and adds that delta to all three arrays on
 * every DSP channel mapped to the product channel. Unmapped channels are left unchanged.
 * CreateAsync builds the instance and writes the arrays to RAM; NonVolatileParameterValues exposes
 * the same arrays under the NVM identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.CalteVo.FirmwareServices.Equalizer
{
    public class PresetEqualizer : IPresetEqualizer
    {
        /// <summary>
        /// Position reported when a DSP gain equals the maximum digital gain; it is also the upper
        /// position when dynamic volume control is unsupported.
        /// </summary>
        private const int MaximumFittingPosition = 30;
        /// <summary>
        /// Number of entries read from and written to each GTK array; input lists must hold at
        /// least this many values.
        /// </summary>
        private const int DspChannelCount = 24;

        private readonly int _maximumDigitalGain;
        private readonly IReadOnlyList<IProductChannel> _productChannelMapping;
        private readonly IDigitalParameterAccess _dpa;
        private readonly int[] _gtk1Values;
        private readonly int[] _gtk2Values;
        private readonly int[] _gtk3Values;
        private readonly ParameterIdentifier _ramGtk1Identifier;
        private readonly ParameterIdentifier _ramGtk2Identifier;
        private readonly ParameterIdentifier _ramGtk3Identifier;
        private readonly ParameterIdentifier _nvmGtk1Identifier;
        private readonly ParameterIdentifier _nvmGtk2Identifier;
        private readonly ParameterIdentifier _nvmGtk3Identifier;
        /// <summary>
        /// Inverse of the product channel mapping, from DSP channel index to product channel index;
        /// if a DSP channel is listed under several product channels, the highest product index
        /// wins.
        /// </summary>
        private readonly Dictionary<int, int> _dspChannelToProductChannelMap;

        /// <summary>
        /// A constructor cannot await, so the RAM write is done here after construction. This puts
        /// the arrays, including any clamping done by the constructor, on the device before the
        /// instance is returned.
        /// </summary>
        public static async Task<IPresetEqualizer> CreateAsync(int maximumDigitalGain,
                                                IReadOnlyList<IProductChannel> productChannelMapping,
                                                IDigitalParameterAccess digitalParameterAccess,
                                                IList<double> gtk1Values,
                                                IList<double> gtk2Values,
                                                IList<double> gtk3Values,
                                                ParameterIdentifier ramGtk1Identifier,
                                                ParameterIdentifier ramGtk2Identifier,
                                                ParameterIdentifier ramGtk3Identifier,
                                                ParameterIdentifier nvmGtk1Identifier,
                                                ParameterIdentifier nvmGtk2Identifier,
                                                ParameterIdentifier nvmGtk3Identifier,
                                                bool aidSupportsDynamicVolumeControl)
        {
            var presetEqualizer = new PresetEqualizer(
                                        maximumDigitalGain,
                                        productChannelMapping, 
                                        digitalParameterAccess, 
                                        gtk1Values, 
                                        gtk2Values,
                                        gtk3Values,
                                        ramGtk1Identifier, 
                                        ramGtk2Identifier,
                                        ramGtk3Identifier,
                                        nvmGtk1Identifier, 
                                        nvmGtk2Identifier,
                                        nvmGtk3Identifier,
                                        aidSupportsDynamicVolumeControl);
            await presetEqualizer.CommitPositionsToRamAsync().ConfigureAwait(false);
            return presetEqualizer;
        }

        private PresetEqualizer(int maximumDigitalGain,
                                IReadOnlyList<IProductChannel> productChannelMapping,
                                IDigitalParameterAccess digitalParameterAccess,
                                IList<double> gtk1Values,
                                IList<double> gtk2Values,
                                IList<double> gtk3Values,
                                ParameterIdentifier ramGtk1Identifier,
                                ParameterIdentifier ramGtk2Identifier,
                                ParameterIdentifier ramGtk3Identifier,
                                ParameterIdentifier nvmGtk1Identifier,
                                ParameterIdentifier nvmGtk2Identifier,
                                ParameterIdentifier nvmGtk3Identifier,
                                bool aidSupportsDynamicVolumeControl)
        {
            _maximumDigitalGain = maximumDigitalGain;
            _productChannelMapping = productChannelMapping.ThrowIfNull(nameof(productChannelMapping));
            _dpa = digitalParameterAccess.ThrowIfNull(nameof(digitalParameterAccess));
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2
            // and 3.5 becomes 4; the arrays are new copies, independent of the caller's lists.
            _gtk1Values = ConvertToArrayOfInts(gtk1Values.ThrowIfNull(nameof(gtk1Values)));
            _gtk2Values = ConvertToArrayOfInts(gtk2Values.ThrowIfNull(nameof(gtk2Values)));
            _gtk3Values = ConvertToArrayOfInts(gtk3Values.ThrowIfNull(nameof(gtk3Values)));
            _ramGtk1Identifier = ramGtk1Identifier;
            _ramGtk2Identifier = ramGtk2Identifier;
            _ramGtk3Identifier = ramGtk3Identifier;
            _nvmGtk1Identifier = nvmGtk1Identifier;
            _nvmGtk2Identifier = nvmGtk2Identifier;
            _nvmGtk3Identifier = nvmGtk3Identifier;
            ProductChannelCount = productChannelMapping.Count;

            _dspChannelToProductChannelMap = new Dictionary<int, int>();
            for (int i = 0; i < ProductChannelCount; ++i)
            {
                foreach (int dspChannel in _productChannelMapping[i].FirmwareChannelIndexes)
                {
                    _dspChannelToProductChannelMap[dspChannel] = i;
                }
            }

            // Without dynamic volume control, positions keep their range up to 30 and no gains are
            // changed.
            if (!aidSupportsDynamicVolumeControl)
            {
                MaximumPosition = MaximumFittingPosition;
                return;
            }

            // With dynamic volume control the ceiling drops to 28 and higher channels are lowered
            // through the setter. For example, a channel at 30 moves to 28, which subtracts 4 from
            // its gains in all three arrays.
            MaximumPosition = 28;
            var equalizerPositions = new List<int>(EqualizerPositions);
            for (int i = 0; i < ProductChannelCount; ++i)
            {
                equalizerPositions[i] = Math.Min(equalizerPositions[i], MaximumPosition);
            }
            EqualizerPositions = equalizerPositions;
        }

        public IList<int> EqualizerPositions
        {
            // Recomputed from GTK1 on every read; GTK2 and GTK3 only follow the deltas applied by
            // the setter.
            get => ConvertGtkValuesToEqualizerPositions(_gtk1Values);
            set
            {
                // Each position step is 2 dB. For example, current 25 and new 27 give +4, while
                // new 24 gives -2; Zip stops at the shorter sequence.
                int[] deltaInDb = value.Zip(EqualizerPositions, (newPos, currentPos) => (newPos - currentPos) * 2)
                                       .ToArray(ProductChannelCount);

                // Spreads each product channel's delta onto all of its DSP channels, so unmapped
                // DSP channels receive 0.
                int[] deltaInDbWithUnmappedChannels = ConvertProductChannelsToDspChannels(deltaInDb);

                // No range check is made here; the gains move by whatever delta results, and
                // nothing reaches the device until CommitPositionsToRamAsync runs.
                for (int i = 0; i < DspChannelCount; ++i)
                {
                    _gtk1Values[i] += deltaInDbWithUnmappedChannels[i];
                    _gtk2Values[i] += deltaInDbWithUnmappedChannels[i];
                    _gtk3Values[i] += deltaInDbWithUnmappedChannels[i];
                }
            }
        }

        public int ProductChannelCount { get; }

        public int MinimumPosition => 0;

        public int MaximumPosition { get; }

        /// <summary>
        /// Writes the three arrays to their RAM parameters with mirroring and then commits, so
        /// changes made through EqualizerPositions take effect only after this call.
        /// </summary>
        public async Task CommitPositionsToRamAsync()
        {
            DigitalInstrumentValues ramValues = new DigitalInstrumentValues
            {
                [_ramGtk1Identifier] = ConvertToListOfDoubles(_gtk1Values), 
                [_ramGtk2Identifier] = ConvertToListOfDoubles(_gtk2Values), 
                [_ramGtk3Identifier] = ConvertToListOfDoubles(_gtk3Values)
            };
            _dpa.WriteValues(ramValues, MirroredParameterOption.Mirror, true);
            await _dpa.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a new object on each access from the current arrays; nothing is written to the
        /// device here.
        /// </summary>
        public DigitalInstrumentValues NonVolatileParameterValues => 
            new DigitalInstrumentValues
            {
                [_nvmGtk1Identifier] = ConvertToListOfDoubles(_gtk1Values),
                [_nvmGtk2Identifier] = ConvertToListOfDoubles(_gtk2Values),
                [_nvmGtk3Identifier] = ConvertToListOfDoubles(_gtk3Values)
            };

        private int[] ConvertGtkValuesToEqualizerPositions(int[] gtk1Values)
        {
            // Integer division truncates toward zero. With a maximum of 40 and gain 35, 5 / 2 = 2
            // gives position 28; with gain 43, -3 / 2 = -1 gives 31.
            int[] dspChannelValues = gtk1Values.Select(gain => MaximumFittingPosition - (_maximumDigitalGain - gain) / 2)
                                               .ToArray(DspChannelCount);
            return ConvertDspChannelsToProductChannels(dspChannelValues);
        }

        private int[] ConvertDspChannelsToProductChannels(int[] dspChannelValues)
        {
            int[] productChannelValues = new int[ProductChannelCount];
            for (int i = 0; i < ProductChannelCount; ++i)
            {
                // Reads only the first firmware channel of each product channel; First throws if
                // that channel list is empty.
                int channelIndex = _productChannelMapping[i].FirmwareChannelIndexes.First();
                productChannelValues[i] = dspChannelValues[channelIndex];
            }

            return productChannelValues;
        }

        private int[] ConvertProductChannelsToDspChannels(IList<int> productChannelValues)
        {
            int[] dspChannelValues = new int[DspChannelCount];
            for (int i = 0; i < DspChannelCount; ++i)
            {
                if (_dspChannelToProductChannelMap.TryGetValue(i, out int productChannel))
                {
                    // Product channel values are looked up by index, so the list passed in must
                    // hold at least ProductChannelCount entries.
                    dspChannelValues[i] = productChannelValues[productChannel];
                }
            }

            return dspChannelValues;
        }

        private static int[] ConvertToArrayOfInts(IList<double> gtkValues)
        {
            int[] values = new int[DspChannelCount];
            for (int i = 0; i < DspChannelCount; ++i)
            {
                // Throws if the list has fewer than 24 entries; any extra entries are ignored.
                values[i] = Convert.ToInt32(gtkValues[i]);
            }

            return values;
        }

        private static List<double> ConvertToListOfDoubles(int[] gtkValues)
        {
            List<double> values = new List<double>();
            for (int i = 0; i < DspChannelCount; ++i)
            {
                // Each int widens to double exactly, so a round trip through the int arrays keeps
                // whole-number gains unchanged.
                values.Add(gtkValues[i]);
            }

            return values;
        }
    }
}
