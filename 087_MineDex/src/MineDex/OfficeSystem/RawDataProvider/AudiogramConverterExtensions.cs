/*
 * Copies audiogram records from the Audiological data types into the matching Audiological200
 * types, field by field and with no value conversion. Each audiogram overload first copies its
 * measurement conditions through SetFrom2. It then walks its Curve array and copies each point
 * through the point overload that matches the element type. Every target is taken by ref, so the
 * caller's own struct is changed in place, and the source is only read. Fields a copier does not
 * name keep whatever the target already held.
 */
using Zenrovio.AudiogramModule.Data;
using Audiological = Zenrovio.AudiogramModule.Data.Audiological;
using Audiological200 = Zenrovio.AudiogramModule.Data.Audiological200;

namespace MineDex.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// Holds only extension methods with a ref receiver. C# allows that only on value types, so the
    /// target must be an assignable variable, field or array element, not a property result or
    /// other temporary.
    /// </summary>
    internal static class AudiogramConverterExtensions
    {
        /// <summary>
        /// Copies the 34 measurement-condition fields one to one. The settings come in pairs
        /// suffixed 1 and 2, and each pair is copied side by side without being swapped or merged.
        /// </summary>
        public static void SetFrom2(this ref Audiological200.TMeasCond p200, Audiological.TMeasCond p100)
        {
            p200.SignalType1 = p100.SignalType1;
            p200.SignalType2 = p100.SignalType2;
            p200.WarbleModFreq1 = p100.WarbleModFreq1;
            p200.WarbleModFreq2 = p100.WarbleModFreq2;
            p200.WarbleModSize1 = p100.WarbleModSize1;
            p200.WarbleModSize2 = p100.WarbleModSize2;
            p200.AUXParm1 = p100.AUXParm1;
            p200.AUXParm2 = p100.AUXParm2;
            p200.SignalOutput1 = p100.SignalOutput1;
            p200.SignalOutput2 = p100.SignalOutput2;
            p200.PresentType1 = p100.PresentType1;
            p200.PresentType2 = p100.PresentType2;
            p200.PulseModFreq1 = p100.PulseModFreq1;
            p200.PulseModFreq2 = p100.PulseModFreq2;
            p200.PulseDutyCycle1 = p100.PulseDutyCycle1;
            p200.PulseDutyCycle2 = p100.PulseDutyCycle2;
            p200.AMModSize1 = p100.AMModSize1;
            p200.AMModSize2 = p100.AMModSize2;
            p200.FMModSize1 = p100.FMModSize1;
            p200.FMModSize2 = p100.FMModSize2;
            p200.OnTime1 = p100.OnTime1;
            p200.OnTime2 = p100.OnTime2;
            p200.OffTime1 = p100.OffTime1;
            p200.OffTime2 = p100.OffTime2;
            p200.SiSiParm1 = p100.SiSiParm1;
            p200.SiSiParm2 = p100.SiSiParm2;
            p200.TransType1 = p100.TransType1;
            p200.TransType2 = p100.TransType2;
            p200.TransCalStand1 = p100.TransCalStand1;
            p200.TransCalStand2 = p100.TransCalStand2;
            p200.dBWeighting1 = p100.dBWeighting1;
            p200.dBWeighting2 = p100.dBWeighting2;
            p200.Condition1 = p100.Condition1;
            p200.Condition2 = p100.Condition2;
        }

        /// <summary>
        /// Copies frequency, intensity and status for both halves of the point. The audiogram
        /// overloads choose among the point overloads by the element type of their Curve arrays.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TTonePoint p200, Audiological.TTonePoint p100)
        {
            p200.Freq1 = p100.Freq1;
            p200.Intensity1 = p100.Intensity1;
            p200.Freq2 = p100.Freq2;
            p200.Intensity2 = p100.Intensity2;
            p200.Status = p100.Status;
        }

        /// <summary>
        /// The conditions and the curve are separate fields, so copying conditions first does not
        /// change the result.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TToneTHRAudiogram p200, Audiological.TToneTHRAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            // The loop stops at the shorter array. For a target of 20 points and a source of 15,
            // indexes 0 to 14 are copied and 15 to 19 keep their old values. A longer source has
            // its extra points dropped.
            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                // Passing the array element by ref writes straight into the target's Curve array
                // rather than into a copy of the point.
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Uses the same steps as the TToneTHRAudiogram overload: conditions first, then points up
        /// to the shorter Curve length.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TToneMCLAudiogram p200, Audiological.TToneMCLAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Differs from the two overloads above only in the source and target types.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TToneUCLAudiogram p200, Audiological.TToneUCLAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Copies conditions, then as many points as both Curve arrays hold.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TABLBAudiogram p200, Audiological.TABLBAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Uses the same two steps; only the audiogram types change.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TStengerAudiogram p200, Audiological.TStengerAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Copies the same fields as the tone point plus ModSize.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TDLIPoint p200, Audiological.TDLIPoint p100)
        {
            p200.Freq1 = p100.Freq1;
            p200.Intensity1 = p100.Intensity1;
            p200.Freq2 = p100.Freq2;
            p200.Intensity2 = p100.Intensity2;
            p200.ModSize = p100.ModSize;
            p200.Status = p100.Status;
        }

        /// <summary>
        /// Copies conditions, then each point through the TDLIPoint copier above, up to the shorter
        /// Curve length.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TDLIAudiogram p200, Audiological.TDLIAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// The field list is identical to TDLIPoint's. A separate overload is needed because the
        /// source and target types are distinct.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TDLFPoint p200, Audiological.TDLFPoint p100)
        {
            p200.Freq1 = p100.Freq1;
            p200.Intensity1 = p100.Intensity1;
            p200.Freq2 = p100.Freq2;
            p200.Intensity2 = p100.Intensity2;
            p200.ModSize = p100.ModSize;
            p200.Status = p100.Status;
        }

        /// <summary>
        /// Copies conditions, then points through the TDLFPoint copier, bounded by the shorter
        /// array.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TDLFAudiogram p200, Audiological.TDLFAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Carries the two counters NOFHits and NOFIncrements. Unlike the tone and DLI points, it
        /// has no Status to copy.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TSiSiPoint p200, Audiological.TSiSiPoint p100)
        {
            p200.Freq1 = p100.Freq1;
            p200.Intensity1 = p100.Intensity1;
            p200.Freq2 = p100.Freq2;
            p200.Intensity2 = p100.Intensity2;
            p200.ModSize = p100.ModSize;
            p200.NOFHits = p100.NOFHits;
            p200.NOFIncrements = p100.NOFIncrements;
        }

        /// <summary>
        /// Copies conditions, then each point through the TSiSiPoint copier above.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TSiSiAudiogram p200, Audiological.TSiSiAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Copies the start and end times where other points hold a status. The values are assigned
        /// as they are, with no unit change.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TDecayPoint p200, Audiological.TDecayPoint p100)
        {
            p200.Freq1 = p100.Freq1;
            p200.Intensity1 = p100.Intensity1;
            p200.Freq2 = p100.Freq2;
            p200.Intensity2 = p100.Intensity2;
            p200.StartTimeSec = p100.StartTimeSec;
            p200.EndTimeSec = p100.EndTimeSec;
        }

        /// <summary>
        /// Copies conditions, then points through the TDecayPoint copier, stopping at the shorter
        /// Curve.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TDecayAudiogram p200, Audiological.TDecayAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// Speech points have no frequency fields, so only the two intensities, the score and Words
        /// are copied.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TSpeechPoint p200, Audiological.TSpeechPoint p100)
        {
            p200.Intensity1 = p100.Intensity1;
            p200.Intensity2 = p100.Intensity2;
            p200.ScorePct = p100.ScorePct;
            p200.Words = p100.Words;
        }

        /// <summary>
        /// The four speech audiogram overloads differ only in their types. Each copies conditions,
        /// then points up to the shorter Curve length.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TSpeechDLAudiogram p200, Audiological.TSpeechDLAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        public static void SetFrom(this ref Audiological200.TSpeechSRTAudiogram p200, Audiological.TSpeechSRTAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        public static void SetFrom(this ref Audiological200.TSpeechMCLAudiogram p200, Audiological.TSpeechMCLAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }

        /// <summary>
        /// If either Curve has length zero, the loop body never runs and only the measurement
        /// conditions are copied.
        /// </summary>
        public static void SetFrom(this ref Audiological200.TSpeechUCLAudiogram p200, Audiological.TSpeechUCLAudiogram p100)
        {
            SetFrom2(ref p200.MeasCond, p100.MeasCond);

            for (int i = 0; i < p200.Curve.Length && i < p100.Curve.Length; i++)
            {
                SetFrom(ref p200.Curve[i], p100.Curve[i]);
            }
        }
    }
}
