/*
 * Builds the shaded graph regions for the four curve input levels. Each region pairs a fixed RGB
 * colour with the caller's alpha, a translated legend label and a numeric descriptor tag.
 */
using System;
using Zenrovio.Graphing.GraphControl;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.GraphDecorators
{
    /// <summary>
    /// Creates and returns regions for use on the graphs.
    /// </summary>
    public static class AdjustmentRegionFactory
    {
        /// <summary>
        /// alpha is passed straight to Color.FromArgb, which throws ArgumentException for values
        /// outside 0–255. For example, 128 gives a half-transparent fill.
        /// </summary>
        public static Region CreateRegion(CurveInputLevel inputLevel, int alpha)
        {
            switch (inputLevel)
            {
                case CurveInputLevel.SoftResponse:
                    return CreateSoftResponseRegion(alpha);
                case CurveInputLevel.AverageResponse:
                    return CreateAverageResponseRegion(alpha);
                case CurveInputLevel.LoudResponse:
                    return CreateLoudResponseRegion(alpha);
                case CurveInputLevel.MaxOutput:
                    return CreateMaxOutputRegion(alpha);
                default:
                    // Any enum value without a case here, including one cast from an unlisted
                    // integer, ends in this exception instead of a default region.
                    throw new ArgumentException("Unknown CurveInputLevel: " + inputLevel);
            }
        }

        static Region CreateSoftResponseRegion(int alpha)
        {
            // Sky-blue fill. The tags fall in steps of ten, from 220 for soft down to 190 for max
            // output, so each level gets a distinct descriptor value.
            return new Region
            {
                RegionStyle = new RegionStyle(System.Drawing.Color.FromArgb(alpha, 135, 206, 235), FillGradientType.NotGraduated, System.Drawing.SystemColors.Window, true),
                LegendText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_soft),
                Tag = new GraphObjectDescriptor(220)
            };
        }

        /// <summary>
        /// Lime-green fill tagged 210.
        /// </summary>
        static Region CreateAverageResponseRegion(int alpha)
        {
            return new Region
            {
                RegionStyle = new RegionStyle(System.Drawing.Color.FromArgb(alpha, 50, 205, 50), FillGradientType.NotGraduated, System.Drawing.SystemColors.Window, true),
                LegendText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_average),
                Tag = new GraphObjectDescriptor(210)
            };
        }

        /// <summary>
        /// Violet fill tagged 200.
        /// </summary>
        static Region CreateLoudResponseRegion(int alpha)
        {
            return new Region
            {
                RegionStyle = new RegionStyle(System.Drawing.Color.FromArgb(alpha, 238, 130, 238), FillGradientType.NotGraduated, System.Drawing.SystemColors.Window, true),
                LegendText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_loud),
                Tag = new GraphObjectDescriptor(200)
            };
        }

        /// <summary>
        /// Black fill, so visibility depends entirely on alpha. An alpha of 0 makes this region
        /// fully transparent.
        /// </summary>
        static Region CreateMaxOutputRegion(int alpha)
        {
            return new Region
            {
                RegionStyle = new RegionStyle(System.Drawing.Color.FromArgb(alpha, 0, 0, 0), FillGradientType.NotGraduated, System.Drawing.SystemColors.Window, true),
                LegendText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_maxOutput),
                Tag = new GraphObjectDescriptor(190)
            };
        }
    }
}
