/*
 * Records a spectrum computation as a tree. Each node holds a description, a current result and a
 * list of child steps, and each tracking call appends a child. The WithResult overloads add an
 * intermediate node, labelled by operation and description, that wraps the operand; they then
 * replace this node's result, so GetResult returns the latest result set. TrackCalculation only
 * appends, while SetResult appends a leaf and then replaces the result. The static factories
 * create a root whose label comes from the input level category.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using static System.FormattableString;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class SpectrumCalculation : ISpectrumCalculation
    {
        /// <summary>
        /// SubCalculations exposes this same list as a read-only view, so callers see later
        /// additions.
        /// </summary>
        private List<ISpectrumCalculation> _subCalculations = new List<ISpectrumCalculation>();

        private Spectrum _result;

        public SpectrumCalculation(Spectrum spectrum, string description)
        {
            _result = spectrum.ThrowIfNull(nameof(spectrum));
            Description = description.ThrowIfNull(nameof(description));
        }

        #region Implementation of ISpectrumCalculation

        public string Description { get; }

        public Spectrum GetResult()
        {
            return _result;
        }

        public IReadOnlyList<ISpectrumCalculation> SubCalculations => _subCalculations;

        public void TrackCalculationWithResult(string description, string operation, Spectrum operand, Spectrum result)
        {
            var currentCalculation = new SpectrumCalculation(operand, description);
            // For example, operation "+" with description "gain" labels the new node "+ gain", and
            // the operand becomes its only child.
            TrackCalculationWithResultInternal(Invariant($"{operation} {description}"), currentCalculation, result);
        }

        public void TrackCalculationWithResult(string description, string operation, double operand, Spectrum result)
        {
            // A scalar operand is wrapped as a one-point spectrum at 1000 so it fits the same node
            // shape.
            var currentCalculation = new SpectrumCalculation(new Spectrum(new[] { operand }, new SpectrumDefinition(new[] { 1000 })), description);
            TrackCalculationWithResultInternal(Invariant($"{operation} {description}"), currentCalculation, result);
        }

        /// <summary>
        /// Unlike the other overloads, this one uses the operation string unchanged as the label.
        /// </summary>
        public void TrackCalculationWithResult(string operation, ISpectrumCalculation spectrumCalculation, Spectrum result)
        {
            TrackCalculationWithResultInternal(operation, spectrumCalculation, result);
        }

        public void SetResult(Spectrum result, string description)
        {
            // The result is recorded as a leaf before it replaces the current one, so the tree
            // keeps a node for it.
            TrackCalculation(result, description);
            _result = result;
        }

        private void TrackCalculationWithResultInternal(string operation, ISpectrumCalculation operand, Spectrum result)
        {
            var currentCalculation = new SpectrumCalculation(result, operation);
            // The new node's private list can be written directly because the node is an instance
            // of the same class.
            currentCalculation._subCalculations.Add(operand);
            _subCalculations.Add(currentCalculation);
            _result = result;
        }		

        public void TrackCalculation(Spectrum input, string description)
        {
            _subCalculations.Add(new SpectrumCalculation(input, description));
        }

        public void TrackCalculation(ISpectrumCalculation spectrumCalculation)
        {
            _subCalculations.Add(spectrumCalculation);
        }

        #endregion

        #region Static Members

        public static ISpectrumCalculation CreateTarget(int inputLevel, InputStimulusType inputStimulusType)
        {
            var category = FittingSpectrum.GetInputLevelCategory(inputLevel);

            // Any category other than Max gets a target label. Max always gets a sinusoid output
            // label, whatever stimulus type is passed in.
            if (category != InputLevelCategory.Max)
            {
                return Create(Invariant($"{category} Target {inputLevel} dB {inputStimulusType}"));
            }
            return Create(Invariant($"Max Output {inputLevel} dB Sinusoid"));
        }

        public static ISpectrumCalculation Create(int inputLevel, InputStimulusType inputStimulusType)
        {
            var category = FittingSpectrum.GetInputLevelCategory(inputLevel);

            if (category != InputLevelCategory.Max)
            {
                return Create(Invariant($"{category} Response {inputLevel} dB {inputStimulusType}"));
            }
            return Create(Invariant($"Max Output {inputLevel} dB Sinusoid"));
        }

        public static ISpectrumCalculation Create(string description)
        {
            // A one-point zero spectrum at 100 is the root's result until SetResult or a
            // WithResult call replaces it.
            return new SpectrumCalculation(new Spectrum(new double[1], new SpectrumDefinition(new[] { 100 })), description);
        }

        #endregion
    }
}
