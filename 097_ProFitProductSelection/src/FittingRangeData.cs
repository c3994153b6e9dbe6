/*
 * Produces a fitting range, an upper and a lower Spectrum, for a device style, receiver type and
 * gain. GetFittingRange maps the style to one of five rule categories; for receiver-in-canal
 * styles the receiver type is also used. It then rounds the gain down to the nearest step that
 * category defines and returns hard-coded spectra for that category and step. Gains below a
 * category's lowest step get a broadband 100 spectrum for both curves. The most recent table
 * lookup is kept in a single static tuple and returned again when the next call resolves to the
 * same category and step.
 */
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;


namespace ProFit.ProductSelection
{
    /// <summary>
    /// This class looks up the FittingRange for a given item definition as found in the Fitting Range Rule Excel Spreadsheet.
    /// </summary>
    public class FittingRangeData
    {
        /// <summary>
        /// Worked example: style BTE with matrix gain 62 gives category BTE, and the gain tapers to
        /// 59. The lookup returns an upper curve of 85, 85, 90, 95, 95, 95 at the six points from
        /// 250 to 8000, over a lower curve of zeros.
        /// </summary>
        public static FittingRange GetFittingRange(Style style, RICReceiverType ricReceiverType, Matrix matrix)
        {
            // Only RIC styles consult ricReceiverType, and any unlisted style throws here before
            // the gain is read.
            FittingRangeRuleCategory fittingRangeCategory = GetFittingRangeRuleCategoryFromStyle(style, ricReceiverType);
            // A result of -1 marks a gain below the category's lowest step.
            Int32 taperedGain = TaperGainForFittingRangeRuleCategory(matrix.Gain, fittingRangeCategory);

            // This branch neither reads nor replaces the cached tuple, so a later call with a
            // standard gain can still hit the cache.
            if (taperedGain == -1)
            {
                return new FittingRange(new Spectrum(SpectrumDefinition.Broadband100), new Spectrum(SpectrumDefinition.Broadband100));
            }
            else if (_LastStandardFittingRangeRetrieved.Item1 == (Int32)fittingRangeCategory && 
                     _LastStandardFittingRangeRetrieved.Item2 == taperedGain && 
                     _LastStandardFittingRangeRetrieved.Item3.UpperCurve != null && _LastStandardFittingRangeRetrieved.Item3.LowerCurve != null)
            {
                // Reached only when both the category and the tapered gain match the previous
                // lookup and its curves are non-null. The initial (0, 0, null) tuple fails the
                // null check, so the first call always goes to the table. The same FittingRange
                // instance is handed to every caller that hits.
                return _LastStandardFittingRangeRetrieved.Item3;
            }
            else
            {
                var fitRange = LookupFittingRangeFromData(fittingRangeCategory, taperedGain);
                // The category is stored as its integer value, and all three values are replaced
                // together as one new tuple.
                _LastStandardFittingRangeRetrieved = Tuple.Create((Int32)fittingRangeCategory, taperedGain, fitRange);

                return _LastStandardFittingRangeRetrieved.Item3;
            }
        }

        /// <summary>
        /// Single-entry cache: only the last category, tapered gain and result are kept, so
        /// alternating between two inputs looks up the table on every call.
        /// </summary>
        private static Tuple<Int32, Int32, FittingRange> _LastStandardFittingRangeRetrieved = Tuple.Create(0, 0, (FittingRange)null);

        /// <summary>
        /// This function taper the gain relative target to go inside the gain range according to the Fitting Range Rule Excel Spreadsheet.
        /// </summary>
        private static Int32 TaperGainForFittingRangeRuleCategory(Int32 gain, FittingRangeRuleCategory fittingRangeCategory)
        {
            // Stays 0 only for a category not handled below. GetFittingRangeRuleCategoryFromStyle
            // returns only the five handled categories, so GetFittingRange never sees 0.
            Int32 tapered = 0;

            if (fittingRangeCategory == FittingRangeRuleCategory.Custom)
            {
                // Steps of 5 run from 30 to 55, then 60 covers 60 to 69 and 70 covers 70 and
                // above. For example, gain 37 tapers to 35, gain 64 to 60, and gain 29 returns -1.
                if (gain < 30) { tapered = -1; }
                else if (gain < 35) { tapered = 30; }
                else if (gain < 40) { tapered = 35; }
                else if (gain < 45) { tapered = 40; }
                else if (gain < 50) { tapered = 45; }
                else if (gain < 55) { tapered = 50; }
                else if (gain < 60) { tapered = 55; }
                else if (gain < 70) { tapered = 60; }
                else { tapered = 70; }
            }

            else if (fittingRangeCategory == FittingRangeRuleCategory.IIC)
            {
                // Three steps: 35 to 39 gives 35, 40 to 49 gives 40, and 50 or more gives 50. For
                // example, gain 45 tapers to 40.
                if (gain < 35) { tapered = -1; }
                else if (gain < 40) { tapered = 35; }
                else if (gain < 50) { tapered = 40; }
                else { tapered = 50; }
            }

            else if (fittingRangeCategory == FittingRangeRuleCategory.BTE)
            {
                // The steps are uneven: 56 tapers to 55, 58 to 57, 62 to 59 and 75 to 70. Anything
                // under 49 returns -1.
                if (gain < 49) { tapered = -1; }
                else if (gain < 55) { tapered = 49; }
                else if (gain < 57) { tapered = 55; }
                else if (gain < 59) { tapered = 57; }
                else if (gain < 65) { tapered = 59; }
                else if (gain < 70) { tapered = 65; }
                else if (gain < 80) { tapered = 70; }
                else { tapered = 80; }
            }

            else if (fittingRangeCategory == FittingRangeRuleCategory.RIC_AP)
            {
                // Ten-unit steps start at 40, with 70 as the ceiling; gain 65 tapers to 60.
                if (gain < 40) { tapered = -1; }
                else if (gain < 50) { tapered = 40; }
                else if (gain < 60) { tapered = 50; }
                else if (gain < 70) { tapered = 60; }
                else { tapered = 70; }
            }

            else if (fittingRangeCategory == FittingRangeRuleCategory.RIC_Earbud)
            {
                // Same steps as RIC_AP but capped at 60, so gain 75 tapers to 60 here, where
                // RIC_AP would give 70.
                if (gain < 40) { tapered = -1; }
                else if (gain < 50) { tapered = 40; }
                else if (gain < 60) { tapered = 50; }
                else { tapered = 60; }
            }

            // Each non-negative value produced above must have a matching case in
            // LookupFittingRangeFromData, or GetFittingRange throws.
            return tapered;
        }

        /// <summary>
        /// The receiver type falls back to its default value when omitted, and it only decides
        /// between the two RIC categories.
        /// </summary>
        private static FittingRangeRuleCategory GetFittingRangeRuleCategoryFromStyle(
            Style style, RICReceiverType ricReceiverType = default(RICReceiverType))
        {
            switch (style)
            {
                case Style.RIC_UF:
                case Style.RIC_MM:
                case Style.RIC_FM:
                case Style.RIC_RITE:
                    // Only RITE_ClosedFit selects RIC_AP; every other receiver type, including the
                    // default, falls to RIC_Earbud.
                    return ricReceiverType == RICReceiverType.RITE_ClosedFit ? FittingRangeRuleCategory.RIC_AP : FittingRangeRuleCategory.RIC_Earbud;

                case Style.BTE:
                // RIC_BTE is grouped with BTE rather than the other RIC styles, so its receiver
                // type is ignored.
                case Style.RIC_BTE:
                    return FittingRangeRuleCategory.BTE;

                case Style.IIC:
                    return FittingRangeRuleCategory.IIC;

                case Style.ITC:
                case Style.ITE:
                case Style.CIC:
                // All the shell and in-ear styles listed here share the Custom gain steps and
                // spectra.
                case Style.Custom:
                case Style.Implant:
                case Style.ITCSlim:
                case Style.PH:
                case Style.FSTC:
                case Style.CICEar:
                case Style.HalfShell:
                case Style.FullShell:
                case Style.Canal:
                case Style.MiniCanal:
                    return FittingRangeRuleCategory.Custom;

                // Any Style value not listed above ends up here, which makes GetFittingRange throw
                // before any gain is read.
                default:
                    throw new ArgumentException("Unable to determine FittingRangeRuleCategory, unknown Style.");
            }
        }

        /// <summary>
        /// The lower curve is all zeros in every case; only the upper curve varies with category
        /// and gain. Every value the taper method can produce has a case here, so the inner
        /// defaults fire only if a step is added to one method and not the other.
        /// </summary>
        private static FittingRange LookupFittingRangeFromData(FittingRangeRuleCategory fittingRangeCategory, Int32 gain)
        {
            switch (fittingRangeCategory)
            {
                // The upper curve rises by 10 per step, and the 2000 to 8000 points sit 10 above
                // the lower three: 40 gives 60 and 70, 50 gives 70 and 80, 60 gives 80 and 90.
                case FittingRangeRuleCategory.RIC_Earbud:
                    switch (gain)
                    {
                        case 40:
                            return new FittingRange(new Spectrum(new Double[] { 60, 60, 60, 70, 70, 70 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {  0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        case 50:
                            return new FittingRange(new Spectrum(new Double[] { 70, 70, 70, 80, 80, 80 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {  0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 60:
                            return new FittingRange(new Spectrum(new Double[] { 80, 80, 80, 90, 90, 90 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {  0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        default:
                            throw new ArgumentException("LookupFittingRangeFromData cannot handle RIC_Earbud with Gain of " + gain);
                    }

                // At each shared gain these curves sit 10 above RIC_Earbud; for example, gain 40
                // gives 70 and 80 here against 60 and 70 for earbud.
                case FittingRangeRuleCategory.RIC_AP:
                    switch (gain)
                    {
                        case 40:
                            return new FittingRange(new Spectrum(new Double[] {  70, 70, 70, 80, 80, 80 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {   0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 50:
                            return new FittingRange(new Spectrum(new Double[] {  80, 80, 80, 90, 90, 90 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {   0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 60:
                            return new FittingRange(new Spectrum(new Double[] {  90, 90, 90, 100, 100, 100 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {   0,  0,  0,   0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 70:
                            return new FittingRange(new Spectrum(new Double[] {   100, 100, 100, 110, 110, 110 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,   0,   0,   0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        default:
                            throw new ArgumentException("LookupFittingRangeFromData cannot handle RIC_AP with Gain of " + gain);
                    }
                    

                // Values are taken step by step from the table rather than from one slope. For
                // instance, 57 gives 85 at 2000 while 55 gives 95, so neighbouring steps should
                // not be assumed to rise at every point.
                case FittingRangeRuleCategory.BTE:
                    switch (gain)
                    {
                        case 49:
                            return new FittingRange(new Spectrum(new Double[] {   80, 80, 80, 90,  90,  90 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        case 55:
                            return new FittingRange(new Spectrum(new Double[] {   85, 85, 85, 95, 95, 95 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        case 57:
                            return new FittingRange(new Spectrum(new Double[] {   85, 85, 85, 85, 90,  90 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        case 59:
                            return new FittingRange(new Spectrum(new Double[] {   85, 85, 90, 95, 95, 95 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        case 65:
                            return new FittingRange(new Spectrum(new Double[] {   90, 90, 95, 100, 100, 100 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        case 70:
                            return new FittingRange(new Spectrum(new Double[] {  95, 95, 105, 105, 105, 105 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {   0,  0,   0,   0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 80:
                            return new FittingRange(new Spectrum(new Double[] {  115, 115, 120, 120, 120, 120 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,   0,   0,   0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        default:
                            throw new ArgumentException("LookupFittingRangeFromData cannot handle BTE with Gain of " + gain);
                    }
                    
                // Steps 30 and 35 are the only ones whose 4000 and 8000 points sit above the 2000
                // point. From 40 to 60 each step adds 5 at every point, and 70 adds 10 over 60.
                case FittingRangeRuleCategory.Custom:
                    switch (gain)
                    {
                        case 30:
                            return new FittingRange(new Spectrum(new Double[] {   60, 60, 60, 70, 75,  75 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 35:
                            return new FittingRange(new Spectrum(new Double[] {   65, 65, 65, 75, 80, 80 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 40:
                            return new FittingRange(new Spectrum(new Double[] {   70, 70, 70, 80, 80, 80 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 45:
                            return new FittingRange(new Spectrum(new Double[] {   75, 75, 75, 85, 85, 85 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 50:
                            return new FittingRange(new Spectrum(new Double[] {   80, 80, 80, 90, 90, 90 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 55:
                            return new FittingRange(new Spectrum(new Double[] {   85, 85, 85, 95, 95, 95 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 60:
                            return new FittingRange(new Spectrum(new Double[] {   90, 90, 90, 100, 100, 100 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,   0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));
                        case 70:
                            return new FittingRange(new Spectrum(new Double[] {  100, 100, 100, 110, 110, 110 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })),
                                                    new Spectrum(new Double[] {    0,   0,   0,   0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 4000, 8000 })));

                        default:
                            throw new ArgumentException("LookupFittingRangeFromData cannot handle Custom with Gain of " + gain);
                    }
                    
                // IIC spectra use five points with no 4000 entry, unlike the six-point grid of the
                // other categories, so callers receive a different SpectrumDefinition for IIC.
                case FittingRangeRuleCategory.IIC:
                    switch (gain)
                    {
                        case 35:
                            return new FittingRange(new Spectrum(new Double[] {   65, 65, 65, 85, 85 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 8000 })));
                        case 40:
                            return new FittingRange(new Spectrum(new Double[] {   70, 70, 70, 90, 90 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,  0,  0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 8000 })));
                        case 50:
                            return new FittingRange(new Spectrum(new Double[] {   80, 80, 80,  100, 100 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 8000 })),
                                                    new Spectrum(new Double[] {    0,  0,  0,   0,   0 }, new SpectrumDefinition(new Int32[] { 250, 500, 1000, 2000, 8000 })));
                        default:
                            throw new ArgumentException("LookupFittingRangeFromData cannot handle IIC with Gain of " + gain);
                    }
                    
                // Not reachable from GetFittingRange, since the style mapping yields only the five
                // categories handled above.
                default:
                    throw new ArgumentException("LookupFittingRangeFromData cannot handle Category of " + fittingRangeCategory);
            }

        }
    }
}
