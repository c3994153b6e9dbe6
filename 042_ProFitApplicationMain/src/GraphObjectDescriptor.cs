using System;


namespace ProFit.Application.Main
{
    // This is used to sort graph legend items AND for sorting the z order of data sets displayed on the graph.
    public class GraphObjectDescriptor
    {
        /// <summary>
        /// Lower values sort first in the legend and in draw order.
        /// </summary>
        private int m_legendSortingOrder;

        // Corresponds to a ProFit.Controls.Graphs data set (e.g. a curve or region).
        public GraphObjectDescriptor(int legendSortOrder)
        {
            m_legendSortingOrder = legendSortOrder;
        }

        public int LegendSortingOrder
        {
            get { return m_legendSortingOrder; }
        }

        // NOTE: We should probably stop adding new elsewhere below, and userhe intervals & MAX_VALUE below.
        // If we have several unrelated categories then we can represent them with a nested enum style
        // description for better visibility and readability.
        // So this proper now describe a data set object in a graph, also known as an Figure (in Matlab ways of thinking).
        // In this context, the word data set can describe any collection of (x,y)(x,y,size)(x,y,z) points either as raw data points or a continuous surface.
        public struct LegendSortOrder
        {
            // Fitting
            public const int MaximumOutputCurve = 0;
            public const int LoudTargetCurve = 10;
            public const int LoudResponseCurve = 20;
            public const int AverageTargetCurve = 30;
            public const int AverageResponseCurve = 40;
            public const int SoftTargetCurve = 50;
            public const int SoftResponseCurve = 60;

            /// <summary>
            /// Base value; multilevel curves are placed at offsets from it, which must stay below
            /// 80 to keep clear of the input-stimulus entries.
            /// </summary>
            public const int MultilevelCurveBase = 70;

            public const int LoudInputStimulusCurve = 80;
            public const int AverageInputStimulusCurve = 90;
            public const int SoftInputStimulusCurve = 100;
            public const int MulticurveInputStimulusCurve = 110;

            /// <summary>
            /// Gaps of 10 leave room to add entries without renumbering existing ones.
            /// </summary>
            public const int FrequencyTranslationRange = 130; // FrequencyTranslation Range

            public const int ThresholdCurve = 150;
            public const int UCLCurve = 155;
            public const int UCLPredictedCurve = 156;
            public const int BoneThresholdCurve = 160;
            public const int IndicatorDropPointCurve = 165;
            public const int RealTimeDataCurve = 170; // Real Time

            public const int MaxOutputAdjustmentRegion = 190;
            public const int LoutTargetRegion = 195;
            public const int LoudAdjustmentRegion = 200;
            public const int AverageTargetRegion = 205;
            public const int BandAdjustmentRegion = 210;
            public const int SoftTargetRegion = 215;
            public const int SoftAdjustmentRegion = 220;
            public const int RealTimeDataRegion = 230; // Real Time
            public const int DirectionalityCurve = 240;
            public const int FDAWarningRegion = 250;
            public const int SpeechSpectrumRegion = 260;

            // MSG
            public const int MSG_FullOnGainCurve = 1000;
            public const int MSG_MaxStableGain_OmniCurve = 1010;
            public const int MSG_MaxStableGain_DirectionalCurve = 1020;
            public const int MSG_ThresholdKneepointGainCurve = 1030;

            public const int MSG_MaximumOutputCurve = 1040;
            public const int MSG_LoudResponseCurve = 1050;
            public const int MSG_AverageResponseCurve = 1060;
            public const int MSG_SoftResponseCurve = 1070;

            public const int MSG_PotentialFeedbackRegion = 1200;


            // Real Ear
            public const int RealEarMeasuredCurve = 2000; // Real Ear
            public const int RealEarAverageCurve = 2010; // Real Ear
            public const int RealEarCustomCurve = 2020; // Real Ear
            public const int RealEarFittingAccuracyRegion = 2200;

            // Same as int.MaxValue because there were multiple places where int.MaxValue was used.
            // I decided to keep it for not breaking the existing behavior.
            public const int Exclude = int.MaxValue;
        }
    }
}
