/*
 * Builds a Spectrum over a fixed definition (Broadband24 unless one is given) through chained
 * additions to a working spectrum. Build returns the total. Channel-specific offsets are first
 * placed on a definition that holds only those channels' frequencies, then adapted to the full
 * definition and added.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

#endregion

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class SimpleSpectrumBuilder
    {
        private SpectrumDefinition _everywhereSpectrumDef;

        public SimpleSpectrumBuilder(SpectrumDefinition everywhereSpectrumDef = null)
        {
            _everywhereSpectrumDef = everywhereSpectrumDef ?? SpectrumDefinition.Broadband24;
            WorkingSpectrum = new Spectrum(_everywhereSpectrumDef);
        }

        protected Spectrum WorkingSpectrum { get; set; }

        public SimpleSpectrumBuilder AddTargetElsewhere(double target)
        {
            var zeroIndices = new List<int>();

            for (var i = 0; i < WorkingSpectrum.Count; i++)
            {
                // Only channels whose current value is exactly zero receive the target. After
                // other additions, this affects only the channels those additions left at zero.
                if (WorkingSpectrum.GetValue(i) == 0)
                {
                    zeroIndices.Add(i);
                }
            }

            return AddOffsetToChannels(Enumerable.Repeat(target, zeroIndices.Count).ToList(), zeroIndices);
        }

        public SimpleSpectrumBuilder AddOffsetEverywhere(double offset)
        {
            WorkingSpectrum += offset;
            return this;
        }

        public SimpleSpectrumBuilder AddOffsetToChannels(IReadOnlyList<double> offsets, IReadOnlyList<int> offsetIndices)
        {
            // offsets and offsetIndices are paired by position. Each index selects a frequency
            // from the full definition.
            var customSpectrum = new Spectrum(offsets, FilterSpectrumDefinition(offsetIndices));

            WorkingSpectrum += customSpectrum.AdaptTo(_everywhereSpectrumDef);
            return this;
        }

        public SimpleSpectrumBuilder AddOffsetsToMfm(double left, double right)
        {
            // Adds left to channel 3 and right to channel 4.
            return AddOffsetToChannels(new[] { left, right }, new[] { 3, 4 });
        }

        public SimpleSpectrumBuilder AddOffsetsAroundIndex(int centerIndex, double[] offsets)
        {
            const int mfmIdx = 4;

            // The run of indices starts offsets.Length / 2 below 4, clamped at 0. For example,
            // three offsets give a start of 4 - 1 = 3, so they land on channels 3, 4 and 5.
            var indices = Enumerable.Range(Math.Max(0, mfmIdx - (offsets.Length / 2)), offsets.Length).ToArray();

            return AddOffsetToChannels(offsets, indices);
        }

        public Spectrum Build()
        {
            return WorkingSpectrum;
        }

        private SpectrumDefinition FilterSpectrumDefinition(IReadOnlyList<int> spectrumIndices)
        {
            var frequencies = new List<int>();

            foreach (int spectrumIndex in spectrumIndices)
            {
                // Uses the index as a position in the full definition and copies the frequency
                // found there.
                frequencies.Add(_everywhereSpectrumDef[spectrumIndex]);
            }

            return new SpectrumDefinition(frequencies);
        }
    }
}
