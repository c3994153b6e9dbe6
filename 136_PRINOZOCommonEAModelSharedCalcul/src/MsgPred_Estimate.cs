/*
 * Estimates a feedback-path bulk delay and maximum stable gain curves for an omni-directional and
 * a directional filter from raw coefficient rows, and packages the results with sixteen validity
 * flags. The constructor does all the work in a fixed order. It splits each row into four firmware
 * error values and taps, then grades the firmware values. Only when the input and all eight
 * firmware flags pass does it estimate the bulk delay, hand off to MsgPred_EstimateMSG, and copy
 * the reordered adaptive filters and 78 display bins back into the caller's arrays. Erle and
 * ErledB later read the ERLE values kept from that run.
 */
using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
    /// <summary>
    /// Class for MSG predictions.
    /// </summary>
    public class MsgPred_Estimate
    {
        /// <summary>
        /// Number of inputs filters.
        /// </summary>
        public const int NUMBER_OF_INPUT_FILTERS = 2;

        /// <summary>
        /// Index of omni-directional filter
        /// </summary>
        public const int INDEX_OF_OMNI_FILTER = 0;

        /// <summary>
        /// Index of directional filter.
        /// </summary>
        public const int INDEX_OF_DIRECTIONAL_FILTER = 1;

        /// <summary>
        /// Number of firmware error values.
        /// </summary>
        public const uint NUMBER_OF_FIRMWARE_ERROR_VALUES = 4;

        /// <summary>
        /// Total number of MSG bins.
        /// </summary>
        public const uint N_MSG_TOTAL_BINS = 82;

        /// <summary>
        /// Index of the first of the 82 internal MSG bins that is copied out; with N_MSG_BINS of 78
        /// the caller receives bins 1 to 78, while bin 0 and bins 79 to 81 are dropped.
        /// </summary>
        private const uint LC_FIRST_DISPLAY_INDEX = 1;

        /// <summary>
        /// Number of MSG bins.
        /// </summary>
        public const uint N_MSG_BINS = 78;

        /// <summary>
        /// Number of entries for receiver linearity curve.
        /// </summary>
        public const uint N_RECEIVER_LINEARITY = 16;
        /// <summary>
        /// Window settings for LF_EstimateBulkDelay: each sum starts two taps into its window and
        /// covers 10 taps. LC_SET_LENGTH times NUMBER_OF_INPUT_FILTERS also gives the 20-tap window
        /// used by the centroid method.
        /// </summary>
        private const int LC_LEADING_OFFSET = 2;
        private const int LC_SET_LENGTH = 10;

        /// <summary>
        /// Added to the reported bulk delay as the constructor's last step; the centroid estimate
        /// and MsgPred_EstimateMSG work with the value before this offset.
        /// </summary>
        private const uint LC_BULKDELAY_OFFSET = 8;
        /// <summary>
        /// Inclusive range of an accepted bulk delay before the offset; 7 is also the default
        /// written when estimation fails.
        /// </summary>
        private const uint LC_MIN_BULKDELAY = 7;
        private const uint LC_MAX_BULKDELAY = 37;

        /// <summary>
        /// Slots of the four firmware error values, both in the leading elements of each input row
        /// and in the detector array. LC_FIRMWARE_FLAGS doubles as the row index where the feedback
        /// taps begin.
        /// </summary>
        private const uint LC_FIRMWARE_P1FINAL_POS = 0;
        private const uint LC_FIRMWARE_P2MINIMUM_POS = 1;
        private const uint LC_FIRMWARE_P3MAXIMUM_POS = 2;
        private const uint LC_FIRMWARE_P4INITIAL_POS = 3;
        private const uint LC_FIRMWARE_FLAGS = 4;

        /// <summary>
        /// Omni flag slots 0 to 3 in the sixteen-flag array; directional flags use the same slots
        /// plus NUMBER_OF_FIRMWARE_ERROR_VALUES, giving 4 to 7.
        /// </summary>
        private const uint LC_FIRMWARE1 = 0;
        private const uint LC_FIRMWARE2 = 1;
        private const uint LC_FIRMWARE3 = 2;
        private const uint LC_FIRMWARE4 = 3;

        /// <summary>
        /// WOLAFDAF_EXTENDED_LENGTH is the only filter length LF_ReshuffleWOLAFDAFcoefs acts on,
        /// and it equals LC_N_PARTITIONS times twice LC_N_BLOCK_PLANT, 2 × 32 = 64.
        /// </summary>
        private const uint LC_N_TAPS_MAX = 128;
        private const uint WOLAFDAF_EXTENDED_LENGTH = 64;
        private const uint LC_N_PARTITIONS = 2;
        private const uint LC_N_BLOCK_PLANT = 16;

        /// <summary>
        /// MSGPred_EstimateMSGData exists only after LF_Estimate has run, and msgHasBeenEstimated
        /// tells Erle whether it may read it. OverallSuccessData collects the firmware flags and,
        /// later, the eight estimation flags.
        /// </summary>
        private MsgPred_EstimateMSG MSGPred_EstimateMSGData;
        private OverallSuccess OverallSuccessData;
        private bool msgHasBeenEstimated = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="h"> Feedback Path of hearing aid.</param>
        /// <param name="receiverLinearitydB">Receiver linearity curve.</param>
        /// <param name="msgOnalwaysBetterThanMSGOff">Indicator if MSG On is always better than MSG Off.</param>
        /// <param name="nBulkdelay">Output of bulkdelay estimation.</param>
        /// <param name="hF">WOLA-FDAF estimation of feedback path.</param>
        /// <param name="MSGomniOff">Maximum stable gain with MSG off for omni-directional processing.</param>
        /// <param name="MSGomniOn">Maximum stable gain with MSG on for omni-directional processing.</param>
        /// <param name="MSGdirOff">Maximum stable gain with MSG off for directional processing.</param>
        /// <param name="MSGdirOn">Maximum stable gain with MSG on for directional processing.</param>
        /// <param name="frequencyHz">The frequencies for which the gains are determined.</param>
        /// <param name="overallSuccessValue">Indicator for the success of the individual calculations.</param>
        public MsgPred_Estimate(
            double[][] h,
            double[] receiverLinearitydB,
            bool msgOnalwaysBetterThanMSGOff,
            ref uint nBulkdelay,
            ref double[][] hF,
            ref double[] MSGomniOff,
            ref double[] MSGomniOn,
            ref double[] MSGdirOff,
            ref double[] MSGdirOn,
            ref double[] frequencyHz,
            ref bool[] overallSuccessValue)
        {
            // Zero-filled, so a missing or too short input row leaves its set at zero, and the
            // detectors then grade those zeros.
            float[] firmwareErrorPomni = new float[NUMBER_OF_FIRMWARE_ERROR_VALUES];
            float[] firmwareErrorPdir = new float[NUMBER_OF_FIRMWARE_ERROR_VALUES];

            // Taps are read into 128-element vectors, the adaptive filters come back as 64 values,
            // and every MSG curve has all 82 internal bins.
            Vecfun hOmni = new Vecfun(128);
            Vecfun hDir = new Vecfun(128);

            Vecfun receiverLinearitydBv = new Vecfun((uint)receiverLinearitydB.Length, receiverLinearitydB);

            Vecfun hFomni = new Vecfun(64);
            Vecfun hFdir = new Vecfun(64);

            Vecfun MSGomniOffv = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun MSGomniOnv = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun MSGdirOffv = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun MSGdirOnv = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun frequencyHzv = new Vecfun(N_MSG_TOTAL_BINS);

            OverallSuccessData = new OverallSuccess();
            msgHasBeenEstimated = false;

            // The non-short-circuit & makes LF_ConvertInput run even when the linearity curve does
            // not have 16 entries, so the firmware error values are always filled in before they
            // are graded next.
            bool isValidInput =
               (receiverLinearitydBv.GetLength == N_RECEIVER_LINEARITY) &
               LF_ConvertInput(h, ref hOmni, ref hDir, ref firmwareErrorPomni, ref firmwareErrorPdir);

            // Writes a full 16-flag array, so slots 8 to 15 are false from here until an
            // estimation run overwrites them.
            LF_CheckFirmwareResult(firmwareErrorPomni, firmwareErrorPdir);

            bool validFirmware = false;
            OverallSuccessData.ValidFirmware(ref validFirmware);

            // When either check fails, the caller's hF, MSG and frequency arrays are left as
            // passed in, and the returned flags 8 to 15 stay false.
            if (isValidInput & validFirmware)
            {
                // Eight flags in the order bulk delay, WOLA-FDAF omni, WOLA-FDAF dir, MSG off
                // omni, MSG on omni, MSG off dir, MSG on dir, frequency.
                bool[] successValue = new bool[8];
                LF_Estimate(hOmni, hDir, receiverLinearitydBv, ref nBulkdelay, ref hFomni, ref hFdir, ref MSGomniOffv,
                    ref MSGomniOnv, ref MSGdirOffv, ref MSGdirOnv, ref frequencyHzv, ref successValue);

                LF_ConvertOutput(hFomni, hFdir, MSGomniOffv, MSGomniOnv, MSGdirOffv, MSGdirOnv, frequencyHzv,
                    msgOnalwaysBetterThanMSGOff, ref hF, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff, ref MSGdirOn,
                    ref frequencyHz, ref successValue);

                // An 8-element array goes to slots 8 to 15 through the setter, so the firmware
                // flags in slots 0 to 7 are kept.
                OverallSuccessData.GetSetOverallSuccessValue = successValue;
            }

            // The getter hands out a fresh copy of all sixteen flags. The bulk delay offset that
            // follows is added on every path, including when estimation was skipped and nBulkdelay
            // still holds the caller's value.
            overallSuccessValue = OverallSuccessData.GetSetOverallSuccessValue;

            //Compensate for first bulkdelay indices
            nBulkdelay = nBulkdelay + LC_BULKDELAY_OFFSET;
        }

        /// <summary>
        /// ERLE value for omni-directional and directional processing for WOLA-FDAF and NLMS-MR in [dB].
        /// </summary>
        public double[] ErledB
        {
            // Converts each ERLE ratio to decibels as 10·log10, so a ratio of 100 gives 20 dB.
            // Zero or negative ratios, for which the logarithm is undefined, get -200 dB instead.
            // Before estimation all four ratios are 1, so all read 0 dB.
            get
            {
                double LC_MIN_ERLE = -200.0;
                // Erle builds a new array on each call, so overwriting it in place changes no
                // stored state.
                double[] ErleDouble = Erle;
                for (uint i = 0; i < ErleDouble.Length; i++)
                {
                    if (ErleDouble[i] > 0)
                    {
                        ErleDouble[i] = 10 * Math.Log10(ErleDouble[i]);
                    }
                    else
                    {
                        ErleDouble[i] = LC_MIN_ERLE;
                    }
                }

                return ErleDouble;
            }
        }

        /// <summary>
        /// ERLE value for omni-directional and directional processing for WOLA-FDAF and NLMS-MR.
        /// </summary>
        public double[] Erle
        {
            // Four ratios in the order omni WOLA-FDAF, omni NLMS-MR, directional WOLA-FDAF,
            // directional NLMS-MR, as MsgPred_EstimateMSG.Erle lists them. Without a completed
            // estimation every entry is 1.
            get
            {
                double[] erle = new double[NUMBER_OF_FIRMWARE_ERROR_VALUES];
                double erleMin = 1;

                if (msgHasBeenEstimated)
                {
                    float[] erleFloat = MSGPred_EstimateMSGData.Erle;
                    for (uint i = 0; i < erle.Length; i++)
                    {
                        erle[i] = erleFloat[i];
                    }
                }
                else
                {
                    for (uint i = 0; i < erle.Length; i++)
                    {
                        erle[i] = erleMin;
                    }
                }

                return erle;
            }
        }

        /// <summary>
        /// Picks one bulk delay for both paths, then constructs MsgPred_EstimateMSG, which fills
        /// the Vecfun outputs and the eight flags. Only the omni delay and its validity are passed
        /// on, so both paths share one delay.
        /// </summary>
        private void LF_Estimate(
            Vecfun hOmni,
            Vecfun hDir,
            Vecfun receiverLinearitydB,
            ref uint nBulkdelay,
            ref Vecfun hFomni,
            ref Vecfun hFdir,
            ref Vecfun MSGomniOff,
            ref Vecfun MSGomniOn,
            ref Vecfun MSGdirOff,
            ref Vecfun MSGdirOn,
            ref Vecfun frequencyHz,
            ref bool[] successValue)
        {
            //--------- estimate bulkdelay
            bool validBulkdelayOmni = false;
            bool validBulkdelayDir = false;

            // Uses the same zero threshold as MsgPred_EstimateMSG.LC_NONZERO_VALUE.
            bool allZeroOmni = hOmni.FloatCheckAllZeroVector(hOmni.GetLength, 3.8146973e-6f);


            uint nBulkdelayDir = 0;
            validBulkdelayOmni = LF_EstimateBulkDelayCentroid(hOmni, ref nBulkdelay);
            validBulkdelayDir = LF_EstimateBulkDelayCentroid(hDir, ref nBulkdelayDir);
            // The directional delay replaces the omni one only when the omni estimate failed, the
            // directional one succeeded and the omni path is all zeros. In every other case the
            // omni result stands, whether it failed or not.
            if ((!validBulkdelayOmni) && (validBulkdelayDir != false) && (allZeroOmni!=false))
            {
                nBulkdelay = nBulkdelayDir;
                validBulkdelayOmni = validBulkdelayDir;
            }
            else
            {
                nBulkdelayDir = nBulkdelay;
                validBulkdelayDir = validBulkdelayOmni;
            }

            MSGPred_EstimateMSGData = new MsgPred_EstimateMSG(
                hOmni, hDir, nBulkdelay, validBulkdelayOmni, receiverLinearitydB,
                ref hFomni, ref hFdir, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff,
                ref MSGdirOn, ref frequencyHz, ref successValue);

            // Set only after the constructor above returns, so Erle never reads a missing object.
            msgHasBeenEstimated = true;
        }

        /// <summary>
        /// Estimates the bulk delay as the centroid of the 20-tap window with the largest mean
        /// absolute value, returned as a 1-based tap index. For example, a lone peak at tap 15 lies
        /// in windows starting at 0 to 15, and the first of them, start 0, wins. bulkdelayMaritz
        /// becomes 1, the tap gets weight 16, the centroid is 16, and bulkDelay is 16 + 1 - 1 = 16.
        /// It fails when the vector check fails, the window is near zero, or the result lies
        /// outside 7 to 37.
        /// </summary>
        private bool LF_EstimateBulkDelayCentroid(Vecfun feedbackPath, ref uint bulkDelay)
        {

            uint LC_NTAPS = feedbackPath.GetLength;
            uint LC_LENGTH_MOVINGAVERAGE = NUMBER_OF_INPUT_FILTERS * LC_SET_LENGTH;

            // One past the last window start; for 128 taps this is 108, so windows begin at 0 to
            // 107.
            uint LC_LASTSETSTARTINDEX = LC_NTAPS - LC_LENGTH_MOVINGAVERAGE;

            // find delay 20 consecutive coefficients with peak/maximum value
            float movingAverageMax = 0.0f;
            uint bulkdelayMaritz = 0;
            // Written first, so a failing vector check still leaves the minimum delay.
            bulkDelay = LC_MIN_BULKDELAY;
            bool success = false;

            // Checks the first 128 taps against the 0.125 magnitude limit and the zero threshold
            // shared with MsgPred_EstimateMSG; estimation runs only if this check passes.
            success = feedbackPath.FloatCheckVector(LC_N_TAPS_MAX, MsgPred_EstimateMSG.LC_MAX_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
            if (success)
            {
                Vecfun abc = new Vecfun(LC_LASTSETSTARTINDEX);

                for (uint i = 0; i < LC_LASTSETSTARTINDEX; i++)
                {
                    abc.FloatSetValue(0, i);
                    for (uint k = i; k < (i + LC_LENGTH_MOVINGAVERAGE); k++)
                    {
                        abc.FloatSetValue(abc.array[i] + Math.Abs(feedbackPath.array[k]), i);
                    }

                    abc.FloatSetValue(abc.array[i] / LC_LENGTH_MOVINGAVERAGE, i);

                    // The strict comparison keeps the earliest of equal maxima; if every window
                    // averages zero, start 0 is kept.
                    if (movingAverageMax < abc.array[i])
                    {
                        bulkdelayMaritz = i;
                        movingAverageMax = abc.array[i];
                    }
                }

                bulkdelayMaritz = bulkdelayMaritz + 1; //This will result in a maximum of LC_LASTSETSTARTINDEX in the estimated bulk delay
                float bulkdelayCentroid;

                float sumTNormElement = 0.0f;
                float sumNormElement = 0.0f;
                float normElement = 0.0f;
                // The window is re-read from the tap array. Each tap gets weight i -
                // (bulkdelayMaritz - 1) + 1, which runs from 1 to 20 across the window.
                for (uint i = bulkdelayMaritz - 1; i < bulkdelayMaritz - 1 + LC_LENGTH_MOVINGAVERAGE; i++)
                {
                    normElement = Math.Abs(feedbackPath.array[i]);
                    sumTNormElement += normElement * ((float)i + 1 - bulkdelayMaritz + 1);
                    sumNormElement += normElement;
                }

                // A window whose absolute sum is at or below the zero threshold gives no usable
                // centroid, so the minimum delay is returned with failure.
                if (sumNormElement > 3.8146973e-6f)
                {
                    bulkdelayCentroid = sumTNormElement / sumNormElement;
                    // The floor of the 1-to-20 centroid is shifted by the window start, which
                    // turns it into a 1-based tap index.
                    bulkDelay = (uint)Math.Floor(bulkdelayCentroid) + bulkdelayMaritz - 1;
                }
                else
                {
                    bulkDelay = LC_MIN_BULKDELAY;
                    success=false;
                }

                if ((bulkDelay < LC_MIN_BULKDELAY) || (bulkDelay > LC_MAX_BULKDELAY))
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Alternative estimator: finds the 10-tap window, started LC_LEADING_OFFSET taps in, with
        /// the largest absolute sum, and returns its start index without adding that offset. With
        /// 128 taps and nFBCTaps of 64, starts run from 0 to 61, and each window covers taps i + 2
        /// to i + 11. It fails on a length mismatch, a failed vector check, an all-zero maximum, or
        /// a start outside 7 to 37; nBulkDelay is still written in the last two cases.
        /// </summary>
        private bool LF_EstimateBulkDelay(Vecfun h, uint nTaps, uint nFBCTaps, ref uint nBulkDelay)
        {
            // find delay 20 consecutive coefficients with peak/maximum value
            float movingAverage;
            float movingAverageMax = 0.0f;
            uint i;

            uint j;
            uint bulkdelayMaritz = 0;
            bool success = false;

            success = h.FloatCheckVector(LC_N_TAPS_MAX, MsgPred_EstimateMSG.LC_MAX_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);

            if (h.GetLength != nTaps)
            {
                success = false;
            }
            else if (success)
            {
                Vecfun abc = new Vecfun(nTaps);
                abc.FloatZero(nTaps);
                movingAverageMax = 0.0f;
                bulkdelayMaritz = 0;

                for (i = 0; i < nTaps - (nFBCTaps + LC_LEADING_OFFSET); i++)
                {
                    movingAverage = 0.0f;

                    for (j = 0; j < LC_SET_LENGTH; j++)
                    {
                        movingAverage += (float)Math.Abs(h.array[i + j + LC_LEADING_OFFSET]);
                    }

                    abc.FloatSetValue(movingAverage, i);
                    // The strict comparison keeps the earliest window among equal sums.
                    if (movingAverage > movingAverageMax)
                    {
                        movingAverageMax = movingAverage;
                        bulkdelayMaritz = i;
                    }
                }

                // valid bulk delay candidate?
                nBulkDelay = bulkdelayMaritz;
                if ((movingAverageMax > 0.0) && (nBulkDelay >= LC_MIN_BULKDELAY) && (nBulkDelay <= LC_MAX_BULKDELAY))
                {
                    success = true;
                }
                else
                {
                    // no bulk delay candidate found, do not process dependent HA settings
                    success=false;
                }
            }

            return success;
        }

        /// <summary>
        /// Row 0 feeds the omni vectors and row 1 the directional vectors; a missing row leaves its
        /// vectors untouched. The result is true if either row converts, so one valid row is enough
        /// to pass the input check.
        /// </summary>
        private bool LF_ConvertInput(double[][] input, ref Vecfun hOmniv, ref Vecfun hDirv, ref float[] firmwareErrorPomni, ref float[] firmwareErrorPdir)
        {
            bool validOmni = false;
            bool validDir = false;
            
            if (input.GetLength(0) > 0)
            {
                validOmni = LF_ConvertInputVector(input[0], ref hOmniv, ref firmwareErrorPomni);
            }
            if (input.GetLength(0) > 1)
            {
                validDir = LF_ConvertInputVector(input[1], ref hDirv, ref firmwareErrorPdir);
            }

            return validOmni | validDir;
        }

        /// <summary>
        /// Splits one row into the four firmware error values at indices 0 to 3 and the feedback
        /// taps from index 4 on. Rows with four or fewer elements are rejected with nothing
        /// written.
        /// </summary>
        private bool LF_ConvertInputVector(double[] coefficientIn, ref Vecfun feedbackPath, ref float[] firmwareErrorP)
        {
            bool valid = false;

            if (coefficientIn.Length > LC_FIRMWARE_FLAGS)
            {
                firmwareErrorP[LC_FIRMWARE_P1FINAL_POS] = (float)coefficientIn[0];
                firmwareErrorP[LC_FIRMWARE_P2MINIMUM_POS] = (float)coefficientIn[1];
                firmwareErrorP[LC_FIRMWARE_P3MAXIMUM_POS] = (float)coefficientIn[2];
                firmwareErrorP[LC_FIRMWARE_P4INITIAL_POS] = (float)coefficientIn[3];

                // The tap count is the number available after the four leading values, capped at
                // 128 and then raised to at least 88. A 100-element row yields 96 taps and a
                // 300-element row yields 128. A 60-element row asks for 88 even though only 56
                // follow.
                uint numberOfFeedbackPath = (uint)Math.Min(2 * 64, coefficientIn.Length - LC_FIRMWARE_FLAGS);
                numberOfFeedbackPath = Math.Max(88u, numberOfFeedbackPath);
                UInt32 feedbackIndexOut = 0;
                feedbackPath.DoubleSet(coefficientIn, numberOfFeedbackPath, LC_FIRMWARE_FLAGS, ref feedbackIndexOut);

                // The row is valid only when DoubleSet reports exactly the requested number of
                // values as written.
                if (numberOfFeedbackPath == feedbackIndexOut)
                {
                    valid = true;
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Reorders both adaptive filters and copies them and the display bins into the caller's
        /// arrays. It then ANDs eight copy-success flags into the flags from the estimation.
        /// </summary>
        private void LF_ConvertOutput(Vecfun hFomniv, Vecfun hFdirv, Vecfun MSGomniOffv, Vecfun MSGomniOnv, Vecfun MSGdirOffv, Vecfun MSGdirOnv,
            Vecfun frequencyHzv, bool MSGOnalwaysBetterThanMSGOff, ref double[][] hF, ref double[] MSGomniOff, ref double[] MSGomniOn, ref double[] MSGdirOff,
            ref double[] MSGdirOn, ref double[] frequencyHz, ref bool[] successValue)
        {
            // All hF comparisons use the omni filter's length, which is 64 for the vectors the
            // constructor builds, so the directional filter must have that same length to count as
            // complete.
            uint length = hFomniv.GetLength;
            uint noOfCoef = 0;
            uint dirNoOfCoef = 0;
            uint MSGomniOffNoOfBins = 0;
            uint MSGomniOnNoOfBins = 0;
            uint MSGdirOffNoOfBins = 0;
            uint MSGdirOnNoOfBins = 0;
            uint hzNoOfBins = 0;

            bool hFomniv64 = false;
            bool hFdirv64 = false;
            bool MSGomniOff78 = false;
            bool MSGomniOn78 = false;
            bool MSGdirOff78 = false;
            bool MSGdirOn78 = false;
            bool hz78 = false;

            // Each filter is passed as both source and destination, so it is reordered in place
            // before it is copied out.
            LF_ReshuffleWOLAFDAFcoefs(hFomniv, ref hFomniv);
            LF_ReshuffleWOLAFDAFcoefs(hFdirv, ref hFdirv);
            // Indexing hF[0] and hF[1] requires the caller's hF to have at least two rows. Each
            // copy counts as complete only if all length values came back.
            hFomniv.DoubleGet(ref hF[INDEX_OF_OMNI_FILTER], length, 0, ref noOfCoef);

            if (noOfCoef == length)
            {
                hFomniv64 = true;
            }

            hFdirv.DoubleGet(ref hF[INDEX_OF_DIRECTIONAL_FILTER], length, 0, ref dirNoOfCoef);

            if (dirNoOfCoef == length)
            {
                hFdirv64 = true;
            }

            // The On curves are passed through FloatMaximum with the matching Off curves only when
            // the caller requests it. The directional call uses the omni On length, which matches
            // because every MSG vector is built with 82 bins. The max output is not read
            // afterwards.
            if (MSGOnalwaysBetterThanMSGOff)
            {
                uint max = 0;
                MSGomniOnv.FloatMaximum(MSGomniOnv, MSGomniOnv.GetLength, MSGomniOffv, ref max);
                MSGdirOnv.FloatMaximum(MSGdirOnv, MSGomniOnv.GetLength, MSGdirOffv, ref max);
            }

            // Each MSG curve and the frequency axis are copied from bin LC_FIRST_DISPLAY_INDEX for
            // 78 bins, and each flag is set only if all 78 arrived.
            MSGomniOffv.DoubleGet(ref MSGomniOff, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref MSGomniOffNoOfBins);

            if (MSGomniOffNoOfBins == N_MSG_BINS)
            {
                MSGomniOff78 = true;
            }

            MSGomniOnv.DoubleGet(ref MSGomniOn, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref MSGomniOnNoOfBins);

            if (MSGomniOnNoOfBins == N_MSG_BINS)
            {
                MSGomniOn78 = true;
            }

            MSGdirOffv.DoubleGet(ref MSGdirOff, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref MSGdirOffNoOfBins);

            if (MSGdirOffNoOfBins == N_MSG_BINS)
            {
                MSGdirOff78 = true;
            }

            MSGdirOnv.DoubleGet(ref MSGdirOn, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref MSGdirOnNoOfBins);

            if (MSGdirOnNoOfBins == N_MSG_BINS)
            {
                MSGdirOn78 = true;
            }

            frequencyHzv.DoubleGet(ref frequencyHz, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref hzNoOfBins);

            if (hzNoOfBins == N_MSG_BINS)
            {
                hz78 = true;
            }

            //Combine successValues
            bool[] individualSuccessValues = new bool[8];
            // The first argument is fixed to true, so this stage never clears the bulk delay flag.
            // And combines these eight flags with those already in successValue.
            MaxStableGainSuccess stableGainSuccessful = new MaxStableGainSuccess(true, hFomniv64, hFdirv64,
                MSGomniOff78, MSGomniOn78, MSGdirOff78, MSGdirOn78, hz78, ref individualSuccessValues);
            stableGainSuccessful.And(ref successValue, individualSuccessValues);
        }

        /// <summary>
        /// Grades each path's four firmware error values: a flag is true when its detector value is
        /// below zero. Omni flags go to slots 0 to 3 and directional flags to slots 4 to 7. The
        /// full 16-element array is stored, which clears slots 8 to 15.
        /// </summary>
        private void LF_CheckFirmwareResult(float[] firmwareErrorPomni, float[] firmwareErrorPdir)
        {
            // determine quality criterion:
            float[] detectorValues = new float[NUMBER_OF_FIRMWARE_ERROR_VALUES];
            bool[] successValue = new bool[OverallSuccess.VALIDITY_FLAGS];

            LF_CalculateDetectorValues(firmwareErrorPomni, ref detectorValues);
            successValue[LC_FIRMWARE1] = (detectorValues[LC_FIRMWARE_P1FINAL_POS] < 0);
            successValue[LC_FIRMWARE2] = (detectorValues[LC_FIRMWARE_P2MINIMUM_POS] < 0);
            successValue[LC_FIRMWARE3] = (detectorValues[LC_FIRMWARE_P3MAXIMUM_POS] < 0);
            successValue[LC_FIRMWARE4] = (detectorValues[LC_FIRMWARE_P4INITIAL_POS] < 0);

            LF_CalculateDetectorValues(firmwareErrorPdir, ref detectorValues);
            successValue[LC_FIRMWARE1 + NUMBER_OF_FIRMWARE_ERROR_VALUES] = (detectorValues[LC_FIRMWARE_P1FINAL_POS] < 0);
            successValue[LC_FIRMWARE2 + NUMBER_OF_FIRMWARE_ERROR_VALUES] = (detectorValues[LC_FIRMWARE_P2MINIMUM_POS] < 0);
            successValue[LC_FIRMWARE3 + NUMBER_OF_FIRMWARE_ERROR_VALUES] = (detectorValues[LC_FIRMWARE_P3MAXIMUM_POS] < 0);
            successValue[LC_FIRMWARE4 + NUMBER_OF_FIRMWARE_ERROR_VALUES] = (detectorValues[LC_FIRMWARE_P4INITIAL_POS] < 0);

            OverallSuccessData.GetSetOverallSuccessValue = successValue;
        }

        /// <summary>
        /// Computes four detector values, each negative when its condition holds: P3 below the
        /// midpoint of P2 and P4; P1 below P2 plus a sixth of P4 - P2; P1 below 0.005; P1 below a
        /// quarter of P4. With P1 = 0.004, P2 = 0.002, P3 = 0.01 and P4 = 0.02, all four come out
        /// at -0.001, so all pass. Subtracting 1.0e-12 turns an exact tie at zero into a pass.
        /// </summary>
        private void LF_CalculateDetectorValues(float[] firmwareErrorP, ref float[] detectorValues)
        {
            detectorValues[LC_FIRMWARE_P1FINAL_POS] =
                firmwareErrorP[LC_FIRMWARE_P3MAXIMUM_POS] -
                ((firmwareErrorP[LC_FIRMWARE_P4INITIAL_POS] - firmwareErrorP[LC_FIRMWARE_P2MINIMUM_POS]) / 2 + firmwareErrorP[LC_FIRMWARE_P2MINIMUM_POS]) - 1.0e-12f;
            detectorValues[LC_FIRMWARE_P2MINIMUM_POS] =
                firmwareErrorP[LC_FIRMWARE_P1FINAL_POS]
                - ((firmwareErrorP[LC_FIRMWARE_P4INITIAL_POS] -
                firmwareErrorP[LC_FIRMWARE_P2MINIMUM_POS]) / 6 +
                firmwareErrorP[LC_FIRMWARE_P2MINIMUM_POS]) - 1.0e-12f;
            detectorValues[LC_FIRMWARE_P3MAXIMUM_POS] =
                firmwareErrorP[LC_FIRMWARE_P1FINAL_POS] - 0.005f - 1.0e-12f;
            detectorValues[LC_FIRMWARE_P4INITIAL_POS] =
                firmwareErrorP[LC_FIRMWARE_P1FINAL_POS] - firmwareErrorP[LC_FIRMWARE_P4INITIAL_POS] / 4 - 1.0e-12f;
        }

        /// <summary>
        /// Reorders coefficient pairs within each of two 32-value partitions. The first pair stays
        /// in place and pairs 1 to 15 are reversed, so positions 2,3 take 30,31 and positions 30,31
        /// take 2,3. The second partition is handled the same way, offset by 32. Vectors of any
        /// length other than 64 are left unchanged.
        /// </summary>
        private void LF_ReshuffleWOLAFDAFcoefs(Vecfun h, ref Vecfun hReshuffled)
        {
            //get h
            if ((h.GetLength == WOLAFDAF_EXTENDED_LENGTH) && (hReshuffled.GetLength == WOLAFDAF_EXTENDED_LENGTH))
            {
                Vecfun aBlock = new Vecfun(h);

                for (uint iP1 = 0; iP1 < LC_N_PARTITIONS; iP1++)
                {
                    uint startIndexP1 = iP1 * (2 * LC_N_BLOCK_PLANT);
                    hReshuffled.FloatSetValue(aBlock.array[startIndexP1], startIndexP1);
                    hReshuffled.FloatSetValue(aBlock.array[startIndexP1 + 1], startIndexP1 + 1);

                    for (uint iP2 = 2; iP2 < 2 * LC_N_BLOCK_PLANT; iP2 += 2)
                    {
                        hReshuffled.FloatSetValue(aBlock.array[2 * LC_N_BLOCK_PLANT - iP2 + startIndexP1], iP2 + startIndexP1);
                        hReshuffled.FloatSetValue(aBlock.array[2 * LC_N_BLOCK_PLANT - iP2 + 1 + startIndexP1], iP2 + 1 + startIndexP1);
                    }
                }
            }
        }
    }
}
