/*
 * Presents calibration and weight values read back after a feedback-cancellation calculation as a
 * read-only interface. Every property calls its delegate on each access, so values are not cached
 * and reflect whatever the owner holds at that moment. Arrays are returned as
 * IReadOnlyList<double>, with no copying or length check in the adapter. A shorter constructor
 * omits the reserved values and forwards to the full one.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters
{
    public class ReadCalculationResultAdapter : IReadCalculationResultAdapter
    {
        /// <summary>
        /// None of these delegate fields is checked for null, so a missing one fails only when its
        /// property is read.
        /// </summary>
        private readonly Func<int> calFBCStaticFilterNormalization;
        private readonly Func<double[]> calFBCStaticFilter;
        private readonly Func<int> calDirFBCStaticFilterNormalization;
        private readonly Func<double[]> calDirFBCStaticFilter;
        private readonly Func<int> calDir2FBCStaticFilterNormalization;
        private readonly Func<double[]> calDir2FBCStaticFilter;
        private readonly Func<double[]> calReceiverLinearity;
        private readonly Func<double[]> calMicrophoneLinearity;
        private readonly Func<double> noiseGeneratorLevel;
        private readonly Func<bool> fBCTwoTapFilterEnable;
        private readonly Func<double[]> jMA_Rear_Dipole_Weights;
        private readonly Func<double[]> jMA_Front_Dipole_Weights;
        private readonly Func<double> jMA_WeightShift;
        private readonly Func<double[]> jMA_Omni_Weights;
        private readonly Func<double[]> fbcReserved;

        /// <summary>
        /// Forwards with a fbcReserved delegate that builds a new empty array on each call, so
        /// FBCReserved then has Count 0 instead of throwing.
        /// </summary>
        public ReadCalculationResultAdapter(Func<int> calFBCStaticFilterNormalization, Func<double[]> calFBCStaticFilter, Func<int> calDirFBCStaticFilterNormalization, Func<double[]> calDirFBCStaticFilter, Func<int> calDir2FBCStaticFilterNormalization, Func<double[]> calDir2FBCStaticFilter, Func<double[]> jMARearDipoleWeights, Func<double[]> jMAFrontDipoleWeights, Func<double> jMAWeightShift, Func<double[]> jMAOmniWeights, Func<double[]> calReceiverLinearity, Func<double[]> calMicrophoneLinearity, Func<double> noiseGeneratorLevel, Func<bool> fBCTwoTapFilterEnable)
            : this(calFBCStaticFilterNormalization,calFBCStaticFilter,calDirFBCStaticFilterNormalization,calDirFBCStaticFilter,calDir2FBCStaticFilterNormalization, calDir2FBCStaticFilter,jMARearDipoleWeights,jMAFrontDipoleWeights,jMAWeightShift,jMAOmniWeights,calReceiverLinearity,calMicrophoneLinearity,noiseGeneratorLevel,fBCTwoTapFilterEnable, () => new double[]{})
        {
            
        }
        /// <summary>
        /// Parameter order is not the field order: the JMA weights and shift come between the
        /// static filters and the receiver linearity. Most parameters share a type (nine
        /// Func&lt;double[]&gt; and three Func&lt;int&gt; here), so arguments swapped by position
        /// still compile.
        /// </summary>
        public ReadCalculationResultAdapter(Func<int> calFBCStaticFilterNormalization, Func<double[]> calFBCStaticFilter, Func<int> calDirFBCStaticFilterNormalization, Func<double[]> calDirFBCStaticFilter, Func<int> calDir2FBCStaticFilterNormalization, Func<double[]> calDir2FBCStaticFilter, Func<double[]> jMARearDipoleWeights, Func<double[]> jMAFrontDipoleWeights, Func<double> jMAWeightShift, Func<double[]> jMAOmniWeights, Func<double[]> calReceiverLinearity, Func<double[]> calMicrophoneLinearity, Func<double> noiseGeneratorLevel, Func<bool> fBCTwoTapFilterEnable, Func<double[]> fbcReserved)
        {
            this.calFBCStaticFilterNormalization = calFBCStaticFilterNormalization;
            this.calFBCStaticFilter = calFBCStaticFilter;
            this.calDirFBCStaticFilterNormalization = calDirFBCStaticFilterNormalization;
            this.calDirFBCStaticFilter = calDirFBCStaticFilter;
            this.calDir2FBCStaticFilterNormalization = calDir2FBCStaticFilterNormalization;
            this.calDir2FBCStaticFilter = calDir2FBCStaticFilter;
            jMA_Rear_Dipole_Weights = jMARearDipoleWeights;
            jMA_Front_Dipole_Weights = jMAFrontDipoleWeights;
            jMA_WeightShift = jMAWeightShift;
            jMA_Omni_Weights = jMAOmniWeights;
            this.calReceiverLinearity = calReceiverLinearity;
            this.calMicrophoneLinearity = calMicrophoneLinearity;
            this.noiseGeneratorLevel = noiseGeneratorLevel;
            this.fBCTwoTapFilterEnable = fBCTwoTapFilterEnable;
            this.fbcReserved = fbcReserved;
        }
        /// <summary>
        /// These properties are expression-bodied calls, so two reads of the same property may
        /// return different arrays if the source changed in between.
        /// </summary>
        public int CalFBCStaticFilterNormalization => calFBCStaticFilterNormalization();
        public IReadOnlyList<double> CalFBCStaticFilter => calFBCStaticFilter();
        public int CalDirFBCStaticFilterNormalization => calDirFBCStaticFilterNormalization();
        public IReadOnlyList<double> CalDirFBCStaticFilter => calDirFBCStaticFilter();
        public IReadOnlyList<double> CalReceiverLinearity => calReceiverLinearity();
        public IReadOnlyList<double> CalMicrophoneLinearity => calMicrophoneLinearity();
        public double NoiseGeneratorLevel => noiseGeneratorLevel();
        public bool FBCTwoTapFilterEnable => fBCTwoTapFilterEnable();
        public int CalDir2FBCStaticFilterNormalization => calDir2FBCStaticFilterNormalization();
        public IReadOnlyList<double> CalDir2FBCStaticFilter => calDir2FBCStaticFilter();
        /// <summary>
        /// The JMA properties read fields named with underscores; JMAWeightShift reads
        /// jMA_WeightShift, a Func&lt;double&gt;, so it yields a double rather than an integer.
        /// </summary>
        public double JMAWeightShift => jMA_WeightShift();
        public IReadOnlyList<double> JMAOmniWeights => jMA_Omni_Weights();
        public IReadOnlyList<double> JMAFrontDipoleWeights => jMA_Front_Dipole_Weights();
        public IReadOnlyList<double> JMARearDipoleWeights => jMA_Rear_Dipole_Weights();
        /// <summary>
        /// This is empty when the object is built through the shorter constructor; otherwise it is
        /// whatever the supplied delegate returns.
        /// </summary>
        public IReadOnlyList<double> FBCReserved => fbcReserved();
    }
}
