/*
 * Estimates feedback paths from a calibration stimulus and measured responses, finds their bulk
 * delay and passes them to MsgPred_EstimateMSG to compute MSG curves, then copies filters and MSG
 * curves into the caller's arrays. All three constructors funnel into thisConstructor, which
 * learns which one ran only from the fields it set: JMA_OmniWeights selects the JMA model with
 * omni, front and rear dipole paths, and steeringVector selects the steered Galteto calculation.
 * LF_ConvertInput validates and loads the data, LF_FeedbackPathEstimate deconvolves each response
 * into a path and an ERLE, LF_Estimate finds the bulk delay and runs the MSG step, and
 * LF_ConvertOutput reshuffles and copies the results. Each step runs only if the one before
 * passed. An eight-entry flag array in OverallSuccess carries pass results to the caller, and the
 * properties serve the stored paths, ERLEs and NLMS coefficients afterwards.
 */
using System;
using PRINOZO.Common.EAModel.SharedCalculations;

#pragma warning disable RS0042 // Do not copy value 
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    /// <summary>
    /// An instance does all of its work inside the constructor; afterwards it only hands out
    /// results through its properties, so there is no separate call to run the estimate.
    /// </summary>
    public class MsgPred_Estimate
    {
        /// <summary>
        /// Sets the row count of hF and of the TimeDomainFilter result, the length of the Galteto
        /// ERLE array and the row count of the zero NLMS fallback.
        /// </summary>
        public const int NUMBER_OF_INPUT_FILTERS = 2;
        /// <summary>
        /// Each stimulus and response row is loaded only if it has exactly this many samples; a
        /// zero-length stimulus row is replaced by the built-in default, and a row of any other
        /// length leaves its vector unloaded.
        /// </summary>
        public const int N_MAX_MEASURED_RESPONSE = 320;

        // Index for calibration input signals
        public const int INDEX_OF_STIMULUS = 0;
        /// <summary>
        /// Row indices into stimulusAndMeasuredResponse for the Galteto layout; the GetLength(0)
        /// tests in LF_ConvertInput require at least 2 rows for the omni response and 3 for the
        /// directional one.
        /// </summary>
        public const int INDEX_OF_OMNI_RESPONSE = 1;
        public const int INDEX_OF_DIR_RESPONSE = 2;

        // Index for JMA input signals
        public const int INDEX_OF_FRONT_DIPOLE_RESPONSE = 2;
        /// <summary>
        /// In the JMA layout the front dipole takes row 2, the slot the Galteto layout gives to the
        /// directional response, and the rear dipole adds row 3, so a JMA caller must pass four
        /// rows.
        /// </summary>
        public const int INDEX_OF_REAR_DIPOLE_RESPONSE = 3;

        // Index for Calibration data - NOTE: DO NOT CHANGE THESE VALUES
        public const uint INDEX_OF_OUTPUTCALIBRATION = 0;
        /// <summary>
        /// LF_ConvertInput reads row 0 of calibrationResponsedB through INDEX_OF_OUTPUTCALIBRATION
        /// and reads its second row by the literal index 1.
        /// </summary>
        public const uint INDEX_OF_MICCALIBRATION = 1;
        public const uint INDEX_OF_STEERINGVECTOR = 2;
        public const uint INDEX_OF_GAINCOMPENSATION = 3;

        // Index for filters
        public const int INDEX_OF_OMNI_FILTER = 0;
        /// <summary>
        /// Select the rows of hF and of the TimeDomainFilter result; in the Galteto model they also
        /// select the ERLE slots written by LF_FeedbackPathEstimate.
        /// </summary>
        public const int INDEX_OF_DIRECTIONAL_FILTER = 1;

        // Index for ERLE
        public const int OMNI_FEEDBACK_PATH_ERLE = 4;
        /// <summary>
        /// In the Galteto model ErledB puts the omni and directional path ERLEs after the four MSG
        /// ERLEs, at positions 4 and 5 of six entries; in the JMA model it returns seven.
        /// </summary>
        public const int DIR_FEEDBACK_PATH_ERLE = 5;
        public const int NUMBER_OF_ERLES = 6;

        /// <summary>
        /// The MSG vectors are allocated with 80 bins, but LF_ConvertOutput copies out only
        /// N_MSG_BINS of them, starting at LC_FIRST_DISPLAY_INDEX, so bins 1 to 76 reach the
        /// caller.
        /// </summary>
        private const uint N_MSG_TOTAL_BINS = 80;
        public const uint N_MSG_BINS = 76;  // Do not change this value because most of the algorithm code granted to it
        public const uint NUMBER_OF_CALIBRATIONS = 4;
        public const uint NUMBER_OF_INPUT_SIGNALS = 3;
        public const uint NUMBER_OF_JMA_INPUT_SIGNALS = 4;
        /// <summary>
        /// Length of each calibration row and of the gain compensation vector; a steering vector or
        /// JMA weight set holds this many complex values, so twice as many doubles.
        /// </summary>
        public const uint N_CALIBRATION_DATA = 16;

        /// <summary>
        /// Upper bound passed to FloatCheckVector for the stimulus and every response; the stimulus
        /// is checked against it before the level scaling is applied.
        /// </summary>
        private const float LC_MAX_STIMULUS_VALUE = 1.0f;
        /// <summary>
        /// The stimulus level is raised by 20·log10(1 &lt;&lt; 6) = 20·log10(64) ≈ 36.12 dB before
        /// it is turned into a linear scale.
        /// </summary>
        private const int LC_BITSHIFT_STIMULUS = 6;
        /// <summary>
        /// A stimulus level above this leaves isSignalLevelScaled false, and LF_ConvertInput then
        /// fails the whole input check.
        /// </summary>
        private const float LC_MAX_STIMULUS_LEVEL_DBFS = 48.0f;  // Need for cliping stimulus
        /// <summary>
        /// Both calibration rows must lie within 0 to this value to pass.
        /// </summary>
        private const float LC_MAX_CALIBRATION_VALUE = 12.0f;
        /// <summary>
        /// A deconvolved path is valid only when its ERLE is strictly greater than this value;
        /// exactly 5 dB fails.
        /// </summary>
        private const float LC_MIN_ERLE_DB_FEEDBACK_ESTIMATE = 5.0f;    // Take from GALTETO code

        private const int LC_LEADING_OFFSET = 2;                        // Take from GALTETO code
        /// <summary>
        /// Window length used by LF_EstimateBulkDelay when summing pulse amplitudes.
        /// </summary>
        private const int LC_SET_LENGTH = 10;                           // Take from GALTETO code
        /// <summary>
        /// Added to nBulkdelay at the end of thisConstructor and subtracted again in LF_Estimate.
        /// For example, a caller value of 30 becomes 38 for the MSG step and 30 again on return.
        /// </summary>
        private const int LC_BULKDELAY_OFFSET = -8;                    // To convert bulkdelay from Galteto scheme
        /// <summary>
        /// Subtracted from the centroid-based delay in LF_EstimateBulkDelayCentroid, after the
        /// centroid is computed.
        /// </summary>
        private const int LC_BULK_DELAY_BIAS = -4;

        /// <summary>
        /// Estimated bulk delays outside 23 to 53 count as not found; 23 is also the value returned
        /// when the search fails early.
        /// </summary>
        private const uint LC_MIN_BULKDELAY = 23;
        private const uint LC_MAX_BULKDELAY = 53;

        private const uint LC_FIRST_DISPLAY_INDEX = 1;                  // Index for fist display group

        /// <summary>
        /// Created by LF_Estimate; Erle and GetNlmsCoefficient read it only when
        /// msgHasBeenEstimated is true.
        /// </summary>
        private MsgPred_EstimateMSG MSGPred_EstimateMSGData;
        /// <summary>
        /// Replaced in every thisConstructor run; its flag array is filled by LF_ConvertInput
        /// (flags 0 to 5) and LF_FeedbackPathEstimate (flags 6 and 7), then replaced by the MSG
        /// step's array when that step runs.
        /// </summary>
        OverallSuccess OverallSuccessData;

        /// <summary>
        /// Set only by LF_Estimate; while false, Erle returns defaults and GetNlmsCoefficient
        /// returns zero arrays.
        /// </summary>
        private bool msgHasBeenEstimated = false;

        /// <summary>
        /// Sized after the input check passes and filled by deconvolution. When the input check
        /// fails, omni and directional become zero-length while the dipole vectors stay null.
        /// </summary>
        private Vecfun _hOmniv = null;   // Temporary storage space for _hOmni
        private Vecfun _hDirv = null;    // Temporary storage space for _hDir
        private Vecfun _hFrontDipolev = null;
        private Vecfun _hRearDipolev = null;
        /// <summary>
        /// Three entries in the JMA model (omni, front, rear) and two in the Galteto model; ErledB
        /// appends them after the four MSG ERLEs.
        /// </summary>
        private float[] _erleFeedbackPathdB;                      // Single precision storage space for _erleFeedbackPathdB

        /// <summary>
        /// Non-null only after the steering constructor; LF_Estimate then picks the
        /// MsgPred_EstimateMSG overload that takes steeringVector, gainCompVector and betaInit.
        /// </summary>
        private Vecfun steeringVector = null;
        private Vecfun gainCompVector = null;
        private double betaInit = 0;

        /// <summary>
        /// Non-null only after the JMA constructor; JMA_OmniWeights != null is the test that
        /// switches thisConstructor and its helpers into the JMA model.
        /// </summary>
        private Vecfun JMA_OmniWeights = null;
        private Vecfun JMA_FrontDipoleWeights = null;
        private Vecfun JMA_RearDipoleWeights = null;

        /// <summary>
        /// Returns the stored Vecfun itself rather than a copy, so changes made through it show up
        /// in the object.
        /// </summary>
        public Vecfun OmniFeedbackPathVector
        {
            get
            {
                return _hOmniv;
            }
        }

        public Vecfun DirectionalFeedbackPathVector
        {
            get
            {
                return _hDirv;
            }
        }

        /// <summary>
        /// Allocated in both models but filled by deconvolution only in the JMA model; null if the
        /// input check failed.
        /// </summary>
        public Vecfun FrontFeedbackPathVector
        {
            get
            {
                return _hFrontDipolev;
            }
        }

        public Vecfun RearFeedbackPathVector
        {
            get
            {
                return _hRearDipolev;
            }
        }

        /// <summary>
        /// Galteto constructor with a steering vector and gain compensation. Both arrays are passed
        /// in Galteto interleaved layout and need at least 2 × 16 and 16 values. The caller's
        /// SteeringVector array is rewritten in place into blocked layout.
        /// </summary>
        public MsgPred_Estimate(double[][] stimulusAndMeasuredResponse, double[][] calibrationResponsedB, double[] SteeringVector, double[] GainCompVector, double BetaInit, double stimulusLeveldBFS, bool msgOnalwaysBetterThanMSGOff, ref uint nBulkdelay, ref double[][] hF, ref double[] MSGomniOff, ref double[] MSGomniOn, ref double[] MSGdirOff, ref double[] MSGdirOn, ref double[] frequencyHz, ref bool[] overallSuccessValue)
        {
            // Convert Steering vector to JMA vector style because Galteto code and JMA code use different layout
            double[] SteeringVectorTemp = new double[N_CALIBRATION_DATA * 2];
            // Ex: Galteto: real/imag/real/imag, etc; JMA: real/real/real/..../imag/imag/imag
            // Convert from Galteto style to JMA style
            for (int n = 0; n < N_CALIBRATION_DATA; n++)
            {
                // Complex value n sits at 2n (real) and 2n+1 (imaginary) in the input and moves to
                // n and 16+n, so [r0,i0,r1,i1,…] becomes [r0,…,r15,i0,…,i15].
                SteeringVectorTemp[n + 0 * N_CALIBRATION_DATA] = SteeringVector[n * 2 + 0];                 // real part
                SteeringVectorTemp[n + 1 * N_CALIBRATION_DATA] = SteeringVector[n * 2 + 1];                 // imaginary part    
            }
            // The blocked layout is written back into the caller's array; passing that same array
            // into the constructor again would treat blocked data as interleaved.
            for (int n = 0; n < N_CALIBRATION_DATA * 2; n++)
            {
                SteeringVector[n] = SteeringVectorTemp[n];
            }
            // Local parameters
            uint lcIndex = 0;
            // lcIndex serves as both start offset and ref output; the gain vector below starts
            // from an explicit 0, so whatever DoubleSet writes back here does not shift it.
            steeringVector = new Vecfun(N_CALIBRATION_DATA * 2);
            steeringVector.DoubleSet(SteeringVector, steeringVector.GetLength, lcIndex,
                 ref lcIndex);

            // The gain compensation values are taken unchanged, 16 values from offset 0 of
            // GainCompVector.
            gainCompVector = new Vecfun(N_CALIBRATION_DATA);
            gainCompVector.DoubleSet(GainCompVector, gainCompVector.GetLength, 0,
                 ref lcIndex);

            // betaInit reaches MsgPred_EstimateMSG only on the steering overload chosen in
            // LF_Estimate.
            betaInit = BetaInit;

            // Must run after the fields above are set, because thisConstructor and LF_Estimate
            // choose their path by testing steeringVector for null.
            thisConstructor(stimulusAndMeasuredResponse, calibrationResponsedB, stimulusLeveldBFS, msgOnalwaysBetterThanMSGOff,
                ref nBulkdelay, ref hF, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff, ref MSGdirOn, ref frequencyHz, ref overallSuccessValue);
        }

        /// <summary>
        /// JMA constructor. Each of the three weight arrays needs at least 2 × 16 values in
        /// interleaved layout and is rewritten in place into blocked layout; storing them switches
        /// every later step into the JMA model.
        /// </summary>
        public MsgPred_Estimate(double[][] stimulusAndMeasuredResponse, double[][] calibrationResponsedB, double[] jma_Omni_Weights, double[] jma_Front_Weights, double[] jma_Rear_Dipole_Weights, double stimulusLeveldBFS, bool msgOnalwaysBetterThanMSGOff, ref uint nBulkdelay, ref double[][] hF, ref double[] MSGomniOff, ref double[] MSGomniOn, ref double[] MSGdirOff, ref double[] MSGdirOn, ref double[] frequencyHz, ref bool[] overallSuccessValue)
        {
            // Convert Steering vector to JMA vector style because Galteto code and JMA code use different layout
            double[] JMA_OmniWeightsTemp = new double[N_CALIBRATION_DATA * 2];
            double[] JMA_FrontDipoleWeightsTemp = new double[N_CALIBRATION_DATA * 2];
            double[] JMA_RearDipoleWeightsTemp = new double[N_CALIBRATION_DATA * 2];
            // Ex: Galteto: real/imag/real/imag, etc; JMA: real/real/real/..../imag/imag/imag
            // Convert from Galteto style to JMA style
            for (int n = 0; n < N_CALIBRATION_DATA; n++)
            {
                // Same mapping as the steering constructor: complex value n moves from positions
                // 2n and 2n+1 to positions n and 16+n.
                JMA_OmniWeightsTemp[n + 0 * N_CALIBRATION_DATA] = jma_Omni_Weights[n * 2 + 0];                 // real part
                JMA_OmniWeightsTemp[n + 1 * N_CALIBRATION_DATA] = jma_Omni_Weights[n * 2 + 1];                 // imaginary part    

                JMA_FrontDipoleWeightsTemp[n + 0 * N_CALIBRATION_DATA] = jma_Front_Weights[n * 2 + 0];         // real part
                JMA_FrontDipoleWeightsTemp[n + 1 * N_CALIBRATION_DATA] = jma_Front_Weights[n * 2 + 1];         // imaginary part        

                JMA_RearDipoleWeightsTemp[n + 0 * N_CALIBRATION_DATA] = jma_Rear_Dipole_Weights[n * 2 + 0];     // real part
                JMA_RearDipoleWeightsTemp[n + 1 * N_CALIBRATION_DATA] = jma_Rear_Dipole_Weights[n * 2 + 1];     // imaginary part                
            }
            // As with the steering vector, all three caller arrays are left in blocked layout.
            for (int n = 0; n < N_CALIBRATION_DATA * 2; n++)
            {
                jma_Omni_Weights[n] = JMA_OmniWeightsTemp[n];
                jma_Front_Weights[n] = JMA_FrontDipoleWeightsTemp[n];
                jma_Rear_Dipole_Weights[n] = JMA_RearDipoleWeightsTemp[n];
            }
            // Local parameters
            uint lcIndex = 0;
            // Each weight vector holds 16 complex values as 32 entries, real parts first.
            JMA_OmniWeights = new Vecfun(N_CALIBRATION_DATA * 2);
            JMA_FrontDipoleWeights = new Vecfun(N_CALIBRATION_DATA * 2);
            JMA_RearDipoleWeights = new Vecfun(N_CALIBRATION_DATA * 2);
            JMA_OmniWeights.DoubleSet(jma_Omni_Weights, JMA_OmniWeights.GetLength, lcIndex,
                 ref lcIndex);
            JMA_FrontDipoleWeights.DoubleSet(jma_Front_Weights, JMA_FrontDipoleWeights.GetLength, 0,
                 ref lcIndex);
            JMA_RearDipoleWeights.DoubleSet(jma_Rear_Dipole_Weights, JMA_RearDipoleWeights.GetLength, 0,
                 ref lcIndex);

            thisConstructor(stimulusAndMeasuredResponse, calibrationResponsedB, stimulusLeveldBFS, msgOnalwaysBetterThanMSGOff,
                ref nBulkdelay, ref hF, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff, ref MSGdirOn, ref frequencyHz, ref overallSuccessValue);
        }

        /// <summary>
        /// Constructor without steering or JMA data. It runs the Galteto path with the MSG
        /// calculation that takes no steering vector.
        /// </summary>
        public MsgPred_Estimate(double[][] stimulusAndMeasuredResponse, double[][] calibrationResponsedB, double stimulusLeveldBFS, bool msgOnalwaysBetterThanMSGOff, ref uint nBulkdelay, ref double[][] hF, ref double[] MSGomniOff, ref double[] MSGomniOn, ref double[] MSGdirOff, ref double[] MSGdirOn, ref double[] frequencyHz, ref bool[] overallSuccessValue)
        {
            // With steeringVector and JMA_OmniWeights both null, thisConstructor runs the Galteto
            // path and LF_Estimate picks the MSG overload without steering.
            thisConstructor(stimulusAndMeasuredResponse, calibrationResponsedB, stimulusLeveldBFS, msgOnalwaysBetterThanMSGOff,
                ref nBulkdelay, ref hF, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff, ref MSGdirOn, ref frequencyHz, ref overallSuccessValue);
        }

        /// <summary>
        /// hF rows 0 and 1 are read as 96 values each. The caller's hF and MSG arrays are written
        /// only when both the input check and every path estimate pass; overallSuccessValue and
        /// nBulkdelay are written on every run.
        /// </summary>
        private void thisConstructor(double[][] stimulusAndMeasuredResponse, double[][] calibrationResponsedB, double stimulusLeveldBFS, bool msgOnalwaysBetterThanMSGOff, ref uint nBulkdelay, ref double[][] hF, ref double[] MSGomniOff, ref double[] MSGomniOn, ref double[] MSGdirOff, ref double[] MSGdirOn, ref double[] frequencyHz, ref bool[] overallSuccessValue)
        {
            // Local variables
            Vecfun stimulus = new Vecfun(N_MAX_MEASURED_RESPONSE);
            // Both Galteto responses get 320-sample buffers; in the JMA model dirResponse is
            // allocated but never loaded.
            Vecfun omniResponse = new Vecfun(N_MAX_MEASURED_RESPONSE);
            Vecfun dirResponse = new Vecfun(N_MAX_MEASURED_RESPONSE);
            Vecfun frontDipoleResponse = null;
            Vecfun rearDipoleResponse = null;            

            if (JMA_OmniWeights != null)  // For JMA model
            {
                // One ERLE per measured response: omni plus two dipoles for JMA, omni plus
                // directional for Galteto.
                _erleFeedbackPathdB = new float[NUMBER_OF_JMA_INPUT_SIGNALS - 1];
                // The dipole buffers exist only in the JMA model; in the Galteto model they stay
                // null and are never used.
                frontDipoleResponse = new Vecfun(N_MAX_MEASURED_RESPONSE);
                rearDipoleResponse = new Vecfun(N_MAX_MEASURED_RESPONSE);
            }
            else  // For Galteto model
            {
                _erleFeedbackPathdB = new float[NUMBER_OF_INPUT_FILTERS];
            }

            // Receives calibration row 0, with row 1 accumulated into it when present and in
            // range.
            Vecfun calibrationResponsedBv = new Vecfun(N_CALIBRATION_DATA);
            // Buffers for the four MSG curves and their frequencies, filled by MsgPred_EstimateMSG
            // and trimmed to 76 bins on output.
            Vecfun msg_omni_off = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun msg_omni_on = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun msg_dir_off = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun msg_dir_on = new Vecfun(N_MSG_TOTAL_BINS);
            Vecfun freq_Hz = new Vecfun(N_MSG_TOTAL_BINS);
            // Holds whether every feedback path estimate passed its ERLE test, and gates the MSG
            // step.
            bool enableSignalLevelProtection = false;

            // Working copies of the omni and directional filters, passed by ref to
            // MsgPred_EstimateMSG and reshuffled by LF_ConvertOutput before they are copied back
            // into hF.
            Vecfun hFvector = new Vecfun(96);
            uint ridx = 0;
            hFvector.DoubleSet(hF[INDEX_OF_OMNI_FILTER], 96, 0, ref ridx);

            Vecfun hFvectorDir = new Vecfun(96);
            uint ridxDir = 0;
            hFvectorDir.DoubleSet(hF[INDEX_OF_DIRECTIONAL_FILTER], 96, 0, ref ridxDir);

            // A fresh flag holder each run; the input check writes flags 0 to 5 and the path
            // estimate flags 6 and 7.
            OverallSuccessData = new OverallSuccess();

            // Verify call
            msgHasBeenEstimated = false;
            // The two LF_ConvertInput overloads differ in which response rows they load and how
            // they combine the checks.
            bool callIsOK;
            if (JMA_OmniWeights != null)
            {
                callIsOK = LF_ConvertInput(stimulusAndMeasuredResponse, calibrationResponsedB, stimulusLeveldBFS, ref stimulus, ref omniResponse,
                                           ref frontDipoleResponse, ref rearDipoleResponse, ref calibrationResponsedBv, ref OverallSuccessData);
            }
            else
            {
                callIsOK = LF_ConvertInput(stimulusAndMeasuredResponse, calibrationResponsedB, stimulusLeveldBFS, ref stimulus, ref omniResponse, ref dirResponse,
                                           ref calibrationResponsedBv, ref OverallSuccessData);
            }

            if (callIsOK)
            {
                // Local calculation
                uint tmpLength = Math.Min(160u, (uint)((float)stimulus.GetLength / 1.68f)); //Estimate n_Hx
                // The stimulus vector always has 320 samples, so 320 / 1.68 ≈ 190.5 truncates to
                // 190, the min gives 160 and this max leaves 160; the 88 floor would only matter
                // below 148 samples.
                tmpLength = Math.Max(88u, tmpLength); // Limit n_Hx length from 88 to 160
                // All four path vectors are allocated in both models, so the dipole vectors exist
                // even in the Galteto model.
                _hOmniv = new Vecfun(tmpLength);
                _hDirv = new Vecfun(tmpLength);
                _hFrontDipolev = new Vecfun(tmpLength);
                _hRearDipolev = new Vecfun(tmpLength);

                if (JMA_OmniWeights != null)
                {
                    // JMA: deconvolves omni, front and rear dipole responses and fills ERLE slots
                    // 0 to 2.
                    enableSignalLevelProtection = LF_FeedbackPathEstimate(stimulus, omniResponse, frontDipoleResponse, rearDipoleResponse, ref _erleFeedbackPathdB, ref OverallSuccessData);
                }
                else
                {
                    enableSignalLevelProtection = LF_FeedbackPathEstimate(stimulus, omniResponse, dirResponse, ref _erleFeedbackPathdB, ref OverallSuccessData);
                }

                // The MSG step runs only if every deconvolved path passed; otherwise
                // msgHasBeenEstimated stays false and the caller's output arrays are left as they
                // were.
                if (enableSignalLevelProtection)
                {
                    // Filled by MsgPred_EstimateMSG and then ANDed with the output copy results,
                    // this array then replaces the whole flag array, so the earlier input and path
                    // flags are no longer returned once this step runs.
                    bool[] MSG_OverallSuccessValue = new bool[8];

                    // Perform estimate
                    if (JMA_OmniWeights != null)
                    {
                        LF_Estimate(_hOmniv, _hFrontDipolev, _hRearDipolev, calibrationResponsedBv, ref nBulkdelay, ref hFvector, ref hFvectorDir, ref msg_omni_off,
                            ref msg_omni_on, ref msg_dir_off, ref msg_dir_on, ref freq_Hz, ref MSG_OverallSuccessValue);
                    }
                    else
                    {
                        LF_Estimate(_hOmniv, _hDirv, calibrationResponsedBv, ref nBulkdelay, ref hFvector, ref hFvectorDir, ref msg_omni_off, ref msg_omni_on, ref msg_dir_off, ref msg_dir_on,
                            ref freq_Hz, ref MSG_OverallSuccessValue);
                    }
                    

                    // Convert output
                    LF_ConvertOutput(hFvector, hFvectorDir, msg_omni_off, msg_omni_on, msg_dir_off, msg_dir_on, freq_Hz, msgOnalwaysBetterThanMSGOff, ref hF, ref MSGomniOff,
                        ref MSGomniOn, ref MSGdirOff, ref MSGdirOn, ref frequencyHz, ref MSG_OverallSuccessValue);

                    OverallSuccessData.GetSetOverallSuccessValue = MSG_OverallSuccessValue; // Update Overall success result array
                }
            }
            else
            {
                // A failed input check leaves zero-length omni and directional paths, so
                // TimeDomainFilter returns two empty rows.
                _hOmniv = new Vecfun(0);
                _hDirv = new Vecfun(0);
            }

            // Always written. When the input passed but a path estimate failed, the caller gets
            // the flags from LF_ConvertInput and LF_FeedbackPathEstimate; the bulk-delay offset
            // below is applied whether or not estimation ran.
            overallSuccessValue = OverallSuccessData.GetSetOverallSuccessValue;

            // To convert bulkdelay from GALTETO units into MSG units
            nBulkdelay = (uint)(nBulkdelay + LC_BULKDELAY_OFFSET);
        }

        /// <summary>
        /// Copies the omni and directional paths into new arrays sized from the stored vectors.
        /// </summary>
        public double[][] TimeDomainFilter
        {
            get
            {
                uint idx = 0;
                double[][] result = new double[NUMBER_OF_INPUT_FILTERS][];
                result[INDEX_OF_OMNI_FILTER] = new double[_hOmniv.GetLength];
                result[INDEX_OF_DIRECTIONAL_FILTER] = new double[_hDirv.GetLength];
                _hOmniv.DoubleGet(ref result[INDEX_OF_OMNI_FILTER], _hOmniv.GetLength, 0, ref idx);
                _hDirv.DoubleGet(ref result[INDEX_OF_DIRECTIONAL_FILTER], _hOmniv.GetLength, 0, ref idx);

                return result;
            }
        }

        /// <summary>
        /// Returns the four MSG ERLEs converted to dB, then the path ERLEs, which are already in
        /// dB. For example a linear ERLE of 100 becomes 20 dB, the default 1.0 becomes 0 dB, and
        /// zero or negative becomes -200 dB.
        /// </summary>
        public double[] ErledB
        {
            get
            {
                double[] erleFeedbackPath;

                // Convert linear ERLEs to dB
                double[] result = Erle;
                // Floor stands in for the logarithm of non-positive values, which would otherwise
                // give negative infinity or NaN.
                double dBfloor = -200;
                for (uint n = 0; n < result.Length; n++)
                {
                    if (result[n] > 0)
                    {
                        result[n] = 10.0 * Math.Log10(result[n]);
                    }
                    else
                    {
                        result[n] = dBfloor;
                    }
                }
                // Join ERLE and erleFeedbackPath -> full erle!
                erleFeedbackPath = new double[result.Length + _erleFeedbackPathdB.Length];
                // Erle returns a new array each call, so converting it in place does not touch the
                // stored MSG data.
                result.CopyTo(erleFeedbackPath, 0);
                for (uint n = 0; n < _erleFeedbackPathdB.Length; n++)
                {
                    erleFeedbackPath[n + result.Length] = _erleFeedbackPathdB[n];
                }
                return erleFeedbackPath;
            }
        }
        /// <summary>
        /// Always four values: the first four MSG ERLEs when the MSG step ran, otherwise 1.0 each,
        /// which ErledB turns into 0 dB.
        /// </summary>
        public double[] Erle
        {
            get
            {

                double[] result = new double[4];
                double defaultErle = 1.0;               // Assume zero Erls
                if (msgHasBeenEstimated)  // MSG estimate was successful
                {
                    // The MSG data must provide at least four ERLE values, since result has four
                    // entries.
                    float[] tmp = MSGPred_EstimateMSGData.Erle;
                    for (uint n = 0; n < result.Length; n++)
                    {
                        result[n] = tmp[n];
                    }
                }
                else
                {
                    for (uint n = 0; n < result.Length; n++)
                    {
                        result[n] = defaultErle;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the MSG object's coefficient arrays when the MSG step ran; otherwise two
        /// zero-filled arrays of 224 entries.
        /// </summary>
        public double[][] GetNlmsCoefficient
        {
            get
            {
                double[][] nlms_coeff = null;
                if (msgHasBeenEstimated)  // MSG estimate was successful
                {
                    nlms_coeff = MSGPred_EstimateMSGData.GetNlmsCoefficient;
                }
                else  // MSG estimate wasn't successful
                {
                    nlms_coeff = new double[NUMBER_OF_INPUT_FILTERS][];
                    for (uint iIdx = 0; iIdx < NUMBER_OF_INPUT_FILTERS; iIdx++)
                    {
                        nlms_coeff[iIdx] = new double[224];
                    }
                }

                return nlms_coeff;
            }
        }

        /// <summary>
        /// Galteto: decides the bulk delay from the caller's value or from both measured paths,
        /// makes both paths use one delay, then builds MsgPred_EstimateMSG, which fills the filter,
        /// MSG and flag outputs.
        /// </summary>
        private void LF_Estimate(Vecfun hOmni, Vecfun hDir, Vecfun receiverLinearitydB, ref uint nBulkdelay, ref Vecfun hFomni, ref Vecfun hFdir,
                                 ref Vecfun MSGomniOff, ref Vecfun MSGomniOn, ref Vecfun MSGdirOff, ref Vecfun MSGdirOn, ref Vecfun frequencyHz, ref bool[] successValue)
        {
            // Estimate the bulk delay
            bool BD_foundOmni = false, BD_foundDir = false, omniIsZero = false;

            // Get bulk delay
            omniIsZero = hOmni.FloatCheckAllZeroVector(hOmni.GetLength, 6.1035156e-05f);

            // Directional delay estimate; after the merge below it is not passed on, only
            // nBulkdelay and BD_foundOmni are.
            uint nBulkdelayDir = 0;
            // A caller delay in 15..45 is taken as already known and only shifted back to Galteto
            // units, reversing the offset applied at the end of thisConstructor. Any other value
            // triggers estimation from the measured paths.
            if (nBulkdelay < 15 || nBulkdelay > 45)
            {
                // Each path gets its own centroid estimate; a failed estimate comes back as 23
                // with its flag false.
                BD_foundOmni = LF_EstimateBulkDelayCentroid(hOmni, ref nBulkdelay);   // Estimate bulk delays
                BD_foundDir = LF_EstimateBulkDelayCentroid(hDir, ref nBulkdelayDir);
            }
            else
            {
                // Use bulk delay from Matlab code
                nBulkdelay = (uint)(nBulkdelay - LC_BULKDELAY_OFFSET);

                // Help from Matlab code to estimate "BD_found", "BD_foundDir"
                BD_foundDir = true;
                // A caller-supplied delay is trusted for both paths.
                BD_foundOmni = true;
                nBulkdelayDir = nBulkdelay;
            }

            // Use omni bulk delay for omni and direc path if omni BD estimation succeeded. If omni BD estimation failed, use direc BD estimation result for both paths 
            // Modification to prevent false estimation of Bulk Delay in dirty measured impulse response (contains with reverberation) 
            if (BD_foundOmni == false && BD_foundDir != false && omniIsZero != false)
            {
                // Taken only when the omni estimate failed, the directional one succeeded and the
                // omni path is all zero; a nonzero omni path with a failed estimate keeps the omni
                // result.
                nBulkdelay = nBulkdelayDir;
                BD_foundOmni = BD_foundDir;
            }
            else
            {
                // In every other case the omni result wins for both paths, including its failure
                // flag.
                nBulkdelayDir = nBulkdelay;
                BD_foundDir = BD_foundOmni;
            }

            // Both overloads fill hFomni, hFdir, the four MSG curves, frequencyHz and successValue
            // through their ref parameters.
            if (steeringVector != null)
                MSGPred_EstimateMSGData = new MsgPred_EstimateMSG(hOmni, hDir, nBulkdelay, BD_foundOmni, receiverLinearitydB, ref hFomni, ref hFdir, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff,
                                  ref MSGdirOn, ref frequencyHz, ref successValue, steeringVector, gainCompVector, betaInit);
            else
                MSGPred_EstimateMSGData = new MsgPred_EstimateMSG(hOmni, hDir, nBulkdelay, BD_foundOmni, receiverLinearitydB, ref hFomni, ref hFdir, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff,
                                      ref MSGdirOn, ref frequencyHz, ref successValue);
            // Set once the MSG object exists, whatever its own success flags say, so Erle and
            // GetNlmsCoefficient then read from it.
            msgHasBeenEstimated = true;
        }

        /// <summary>
        /// JMA: the bulk delay comes from the omni path alone; the dipole paths and the three
        /// weight sets go straight to MsgPred_EstimateMSG, with the front dipole result written to
        /// hFdir and the directional MSG outputs.
        /// </summary>
        private void LF_Estimate(Vecfun hOmni, Vecfun hFrontDipole, Vecfun hRearDipole, Vecfun receiverLinearitydB, ref uint nBulkdelay, ref Vecfun hFomni, ref Vecfun hFdir,
                                ref Vecfun MSGomniOff, ref Vecfun MSGomniOn, ref Vecfun MSGdirOff, ref Vecfun MSGdirOn, ref Vecfun frequencyHz, ref bool[] successValue)
        {
            // Estimate the bulk delay
            bool BD_foundOmni = false;

            // Get bulk delay
            hOmni.FloatCheckAllZeroVector(hOmni.GetLength, 6.1035156e-05f);

            // Same caller-delay rule as the Galteto version: a value in 15 to 45 is reused after
            // shifting back to Galteto units.
            if (nBulkdelay < 15 || nBulkdelay > 45)
            {
                BD_foundOmni = LF_EstimateBulkDelayCentroid(hOmni, ref nBulkdelay);   // Estimate bulk delays
            }
            else
            {
                // Use bulk delay from Matlab code
                nBulkdelay = (uint)(nBulkdelay - LC_BULKDELAY_OFFSET);

                // Help from Matlab code to estimate "BD_found", "BD_foundDir"
                BD_foundOmni = true;
            }

            // Unlike the Galteto overload, this one never uses steeringVector, gainCompVector or
            // betaInit.
            MSGPred_EstimateMSGData = new MsgPred_EstimateMSG(hOmni, hFrontDipole, hRearDipole, JMA_OmniWeights, JMA_FrontDipoleWeights,
                                    JMA_RearDipoleWeights, nBulkdelay, BD_foundOmni, receiverLinearitydB, ref hFomni, ref hFdir, ref MSGomniOff,
                                    ref MSGomniOn, ref MSGdirOff, ref MSGdirOn, ref frequencyHz, ref successValue);
            msgHasBeenEstimated = true;
        }

        // C# implementation of bulk delay estimator
        private static bool LF_EstimateBulkDelayCentroid(Vecfun feedbackPath, ref uint bulkDelay)
        {
            // A 20-tap sliding window; a 160-tap path gives 140 window positions.
            uint setLength = 20;
            uint numSets = feedbackPath.GetLength - setLength;
            uint delayIdx = 0;
            float maxtmp = 0;
            bool foundBD = false;

            // Preset so every failure path returns 23 unless overwritten below.
            bulkDelay = LC_MIN_BULKDELAY;
            // The path must pass FloatCheckVector with bound 2.0 before any search is done;
            // otherwise the result is false with delay 23.
            foundBD = feedbackPath.FloatCheckVector(feedbackPath.GetLength, 2.0f, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
            if (foundBD)
            {
                // Estimate the max index and value
                Vecfun tmpH = new Vecfun(numSets);
                // Mean absolute value of each 20-tap window; the strict comparison keeps the first
                // window when several share the maximum.
                for (uint n = 0; n < numSets; n++)
                {
                    tmpH.FloatSetValue(0.0f, n);
                    for (uint k = n; k < n + setLength; k++)
                    {
                        tmpH.FloatSetValue(tmpH.array[n] + Math.Abs(feedbackPath.array[k]), n);
                    }
                    tmpH.FloatSetValue(tmpH.array[n] / setLength, n);

                    if (maxtmp < tmpH.array[n])
                    {
                        delayIdx = n;
                        maxtmp = tmpH.array[n];
                    }
                }
                // Converts the best window start to a 1-based tap index.
                delayIdx = delayIdx + 1;

                // Computes bulkdelay adjustments from centroid estimate
                // to get the right adjustment need to calculate centroid on shifted vec so it aligns
                // with bulk delay estimate i.e. instead of calculating the bulkdelay value from a linear
                // approximation on the function, we estimate it from the max estimate and then calculate
                // a centroid based on the delay estimate.
                float ave = 0.0f; float aveUnscaled = 0.0f; float tmpb = 0.0f;

                // Covers the 20 taps of the window, starting at the window start.
                for (uint n = delayIdx - 1; n < delayIdx - 1 + setLength; n++)
                {
                    tmpb = Math.Abs(feedbackPath.array[n]);
                    // Weights run from 1 at the window start to 20 at its end, so ave /
                    // aveUnscaled is the window's amplitude centroid on that 1-based scale.
                    ave += tmpb * (n + 1 - (float)delayIdx + 1);  // Shift origin to w_k!
                    aveUnscaled += tmpb;
                }

                // Track deviation between estimated bulkdelay and the true value when pulse is not well localised (noise interference)
                if (aveUnscaled > 0.000061035156) // "epsF_BD_ON"
                {
                    // Example: best window starting at index 29 gives delayIdx 30; with all energy
                    // at index 33 the weight is 33 + 2 − 30 = 5, so the delay is 5 + 30 − 1 = 34,
                    // and the bias below makes it 30, within range.
                    bulkDelay = (uint)Math.Floor(ave / aveUnscaled) + delayIdx - 1;

                    // To convert bulkdelay from GALTETO scheme
                    // Ex. 24.5 to 20.5
                    bulkDelay = (uint)(bulkDelay + LC_BULK_DELAY_BIAS);                    
                }
                else
                {
                    // A window with no measurable energy gives no usable centroid, so the default
                    // delay is kept and the search fails.
                    bulkDelay = LC_MIN_BULKDELAY;
                    foundBD = false;
                }
                // Safety check
                if (bulkDelay < LC_MIN_BULKDELAY || bulkDelay > LC_MAX_BULKDELAY)
                {
                    foundBD = false;
                }
            }
            return foundBD;
        }

        /// <summary>
        /// Finds the start of the 10-tap window with the largest amplitude sum, reading 2 taps
        /// ahead of each start; h must have exactly nTaps entries and the result must lie in 23 to
        /// 53.
        /// </summary>
        private bool LF_EstimateBulkDelay(Vecfun h, uint nTaps, uint nFBCTaps, ref uint nBulkDelay)
        {
            float maxh, tmph;
            uint tauDelay;
            Vecfun sumh;
            bool BD_found = false;

            // The vector check covers the first 160 taps, whatever nTaps is.
            BD_found = h.FloatCheckVector(160, 2.0f, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
            // Check that Filters have a length - ie incomplete microphone measurements can occur
            if (h.GetLength != nTaps)
            {
                BD_found = false;
            }
            // check the vector's values are finite
            else if (BD_found)
            {                
                sumh = new Vecfun(nTaps);
                sumh.FloatZero(nTaps);
                // restrict any pulse detections to an existing area in the vector that does not include any
                // of the post pulses
                maxh = 0.0f;
                tauDelay = 0;
                // Window starts stop nFBCTaps + 2 taps before the end; with nTaps 160 and nFBCTaps
                // 96 the starts run from 0 to 61.
                for (uint n = 0; n < nTaps - (nFBCTaps + 2); n++)
                {
                    tmph = 0.0f;
                    // calculate sum of pulse amplitudes (and start being flexible about starting point of pulse)
                    for (uint s = 0; s < LC_SET_LENGTH; s++)
                    {
                        tmph += (float)Math.Abs(h.array[n + s + 2]);  // Shift 2 samples forwrad to become more robust since Omnni path always starting at tap 2-4
                    }
                    // store results locally
                    sumh.FloatSetValue(tmph, n);
                    // Find the tap index of the maximum pulse (bulk delay)
                    if (tmph > maxh)
                    {
                        maxh = tmph;
                        tauDelay = n;
                    }
                }
                // stores the bulk delay value for future comparison
                nBulkDelay = tauDelay;

                // Besides the range, a zero maximum (a silent path) also fails.
                if (BD_found && maxh > 0.0f && nBulkDelay >= LC_MIN_BULKDELAY && nBulkDelay <= LC_MAX_BULKDELAY)
                {
                    BD_found = true;
                }
                else
                {
                    BD_found = false;
                }
            }
            return BD_found;
        }

        /// <summary>
        /// Galteto input check. Loads the stimulus, the omni and directional responses and the
        /// calibration, applies the stimulus gain, and writes flags 0 to 5. Returns true only when
        /// every check passed.
        /// </summary>
        private static bool LF_ConvertInput(double[][] stimulusAndMeasuredResponse, double[][] calibrationResponsedB, double stimulusLeveldBFS, ref Vecfun stimulus,
                                            ref Vecfun omniResponse, ref Vecfun dirResponse, ref Vecfun calibrationResponsedBv, ref OverallSuccess OverallSuccessData)
        {
            // Local parameters
            uint lcIndex = 0;
            // Start as true so a missing response row counts as all zero, which lets the other
            // response carry it in the outcome below.
            bool lcOmniResponseZero = true;
            bool lcDirResponseZero = true;
            bool lcStimulusIsOK = false;
            bool lcOmniResponseIsOK = false;
            bool lcDirResponseIsOK = false;
            bool lcCalibrationResponseIsOK = false;

            // Convert input arrays into ARM-EM formats AND perform safety checks
            if (stimulusAndMeasuredResponse.GetLength(INDEX_OF_STIMULUS) > 0)
            {
                // A stimulus row of any other length leaves the buffer unloaded, and the range
                // check below then runs on the buffer as allocated.
                if (stimulusAndMeasuredResponse[INDEX_OF_STIMULUS].Length == N_MAX_MEASURED_RESPONSE)
                {
                    stimulus.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_STIMULUS], (uint)(stimulusAndMeasuredResponse[INDEX_OF_STIMULUS].Length),
                        lcIndex, ref lcIndex);
                }
                else if (stimulusAndMeasuredResponse[INDEX_OF_STIMULUS].Length == 0)
                {
                    LF_GetDefaultStimulus(ref stimulus);
                }

                // Safety checks
                lcStimulusIsOK = stimulus.FloatCheckVector(stimulus.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
            }
            // Scale stimulus if signal is too low (Ref: Summit - Design Specification)
            bool isSignalLevelScaled = false;
            // Example: 10 dBFS becomes 10 + 36.12 = 46.12 dB, giving a linear scale of about 202.4
            // (3.162 × 64). The scaling is applied only if the stimulus passed its check.
            if (stimulusLeveldBFS <= LC_MAX_STIMULUS_LEVEL_DBFS)   //normal operating stim
            {
                isSignalLevelScaled = true;
                if (isSignalLevelScaled)
                {
                    if (lcStimulusIsOK)
                    {
                        stimulusLeveldBFS = (float)(stimulusLeveldBFS + 20 * Math.Log10(1 << LC_BITSHIFT_STIMULUS));
                        float scale = (float)Math.Pow(10.0, stimulusLeveldBFS / 20.0f);
                        stimulus.FloatScale(stimulus.GetLength, 0, scale);
                    }
                }
            }

            // GetLength(0) on a jagged array is its row count, so these tests guard against
            // missing rows rather than short ones.
            if (stimulusAndMeasuredResponse.GetLength(0) > 1)
            {
                if (stimulusAndMeasuredResponse[INDEX_OF_OMNI_RESPONSE].Length == N_MAX_MEASURED_RESPONSE)
                {
                    omniResponse.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_OMNI_RESPONSE], (uint)(stimulusAndMeasuredResponse[INDEX_OF_OMNI_RESPONSE].Length),
                        0, ref lcIndex);

                    // Safety checks
                    lcOmniResponseIsOK = omniResponse.FloatCheckVector(omniResponse.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    // Recorded only for the fallback rule under "Determine outcome".
                    lcOmniResponseZero = omniResponse.FloatCheckAllZeroVector(omniResponse.GetLength, 6.1035156e-05f);
                }
            }

            if (stimulusAndMeasuredResponse.GetLength(0) > 2)
            {
                if (stimulusAndMeasuredResponse[INDEX_OF_DIR_RESPONSE].Length == N_MAX_MEASURED_RESPONSE)
                {
                    dirResponse.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_DIR_RESPONSE], (uint)(stimulusAndMeasuredResponse[INDEX_OF_DIR_RESPONSE].Length),
                        0, ref lcIndex);

                    // Safety checks
                    lcDirResponseIsOK = dirResponse.FloatCheckVector(dirResponse.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    lcDirResponseZero = dirResponse.FloatCheckAllZeroVector(dirResponse.GetLength, 6.1035156e-05f);
                }
            }

            // Row 0 must hold 16 values in 0 to 12; without it the calibration check fails.
            if (calibrationResponsedB.GetLength(0) > 0)
            {
                if (calibrationResponsedB[0].Length == N_CALIBRATION_DATA)
                {
                    calibrationResponsedBv.DoubleSet(calibrationResponsedB[INDEX_OF_OUTPUTCALIBRATION], N_CALIBRATION_DATA, 0, ref lcIndex);

                    // Safety checks
                    lcCalibrationResponseIsOK = calibrationResponsedBv.FloatCheckVector(N_CALIBRATION_DATA, LC_MAX_CALIBRATION_VALUE, stimulusMin: 0.0f, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    // A missing or wrong-length second row is skipped and row 0 is used alone.
                    if ((lcCalibrationResponseIsOK) && (calibrationResponsedB.GetLength(0) > 1))
                    {
                        if (calibrationResponsedB[1].Length == N_CALIBRATION_DATA)
                        {
                            Vecfun calibrationResponsedB2v = new Vecfun(N_CALIBRATION_DATA, calibrationResponsedB[1]);

                            lcCalibrationResponseIsOK &= calibrationResponsedB2v.FloatCheckVector(N_CALIBRATION_DATA, LC_MAX_CALIBRATION_VALUE, 0.0f);

                            if (lcCalibrationResponseIsOK)
                            {
                                // Runs only when both rows pass, accumulating row 1 into row 0
                                // element by element.
                                calibrationResponsedBv.FloatAccumulation(N_CALIBRATION_DATA, 0, 0, calibrationResponsedB2v);
                            }
                        }
                    }
                }
            }
            // Determine outcome
            lcOmniResponseIsOK = (lcOmniResponseIsOK || ((lcDirResponseIsOK) && (lcOmniResponseZero)));
            lcDirResponseIsOK = (lcDirResponseIsOK || ((lcOmniResponseIsOK) && (lcDirResponseZero)));
            // Non-short-circuit & evaluates every flag; any single failure, including a level
            // above 48 dBFS, fails the call.
            bool isPass = (isSignalLevelScaled & lcOmniResponseIsOK & lcDirResponseIsOK & lcStimulusIsOK & lcCalibrationResponseIsOK);

            // Write output
            bool[] overallSuccessData = OverallSuccessData.GetSetOverallSuccessValue;
            // Flags 0 to 4 mirror the individual checks; LF_FeedbackPathEstimate later fills flags
            // 6 and 7.
            overallSuccessData[0] = lcStimulusIsOK;
            overallSuccessData[1] = lcOmniResponseIsOK;
            overallSuccessData[2] = lcDirResponseIsOK;
            overallSuccessData[3] = lcCalibrationResponseIsOK;
            overallSuccessData[4] = isSignalLevelScaled;
            overallSuccessData[5] = true;              // MSG estimation has not been executed, so the returned value is TRUE. Updated later during MSG estimation.
            OverallSuccessData.GetSetOverallSuccessValue = overallSuccessData;                                   // Save to data

            return isPass;
        }

        /// <summary>
        /// JMA input check. Like the Galteto version, but all three responses must pass their range
        /// checks, since no all-zero fallback applies here; the zero checks have no effect on the
        /// result.
        /// </summary>
        private static bool LF_ConvertInput(double[][] stimulusAndMeasuredResponse, double[][] calibrationResponsedB, double stimulusLeveldBFS, ref Vecfun stimulus,
            ref Vecfun omniResponse, ref Vecfun frontDipoleResponse, ref Vecfun rearDipoleResponse, ref Vecfun calibrationResponsedBv, ref OverallSuccess OverallSuccessData)
        {
            // Local parameters
            uint lcIndex = 0;
            bool lcStimulusIsOK = false;
            bool lcOmniResponseIsOK = false;
            bool lcFrontDipoleOK = false;
            bool lcRearDipoleOK = false;
            bool lcCalibrationResponseIsOK = false;

            // Convert input arrays into ARM-EM formats AND perform safety checks
            if (stimulusAndMeasuredResponse.GetLength(INDEX_OF_STIMULUS) > 0)
            {
                if (stimulusAndMeasuredResponse[INDEX_OF_STIMULUS].Length == N_MAX_MEASURED_RESPONSE)
                {
                    stimulus.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_STIMULUS], (uint)(stimulusAndMeasuredResponse[INDEX_OF_STIMULUS].Length),
                        lcIndex, ref lcIndex);
                }
                else if (stimulusAndMeasuredResponse[INDEX_OF_STIMULUS].Length == 0)
                {
                    LF_GetDefaultStimulus(ref stimulus);
                }

                // Safety checks
                lcStimulusIsOK = stimulus.FloatCheckVector(stimulus.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
            }
            // Scale stimulus if signal is too low (Ref: Summit - Design Specification)
            bool isSignalLevelScaled = false;
            if (stimulusLeveldBFS <= LC_MAX_STIMULUS_LEVEL_DBFS)   //normal operating stim
            {
                isSignalLevelScaled = true;
                if (isSignalLevelScaled)
                {
                    if (lcStimulusIsOK)
                    {
                        stimulusLeveldBFS = (float)(stimulusLeveldBFS + 20 * Math.Log10(1 << LC_BITSHIFT_STIMULUS));
                        float scale = (float)Math.Pow(10.0, stimulusLeveldBFS / 20.0f);
                        stimulus.FloatScale(stimulus.GetLength, 0, scale);
                    }
                }
            }

            // Rows 1, 2 and 3 carry omni, front and rear dipole; a missing or short row leaves its
            // flag false and fails the call.
            if (stimulusAndMeasuredResponse.GetLength(0) > 1)
            {
                if (stimulusAndMeasuredResponse[INDEX_OF_OMNI_RESPONSE].Length == N_MAX_MEASURED_RESPONSE)
                {
                    omniResponse.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_OMNI_RESPONSE], (uint)(stimulusAndMeasuredResponse[INDEX_OF_OMNI_RESPONSE].Length),
                        0, ref lcIndex);

                    // Safety checks
                    lcOmniResponseIsOK = omniResponse.FloatCheckVector(omniResponse.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    // The zero-check result is discarded here.
                    omniResponse.FloatCheckAllZeroVector(omniResponse.GetLength, 6.1035156e-05f);
                }
            }

            if (stimulusAndMeasuredResponse.GetLength(0) > 2)
            {
                if (stimulusAndMeasuredResponse[INDEX_OF_FRONT_DIPOLE_RESPONSE].Length == N_MAX_MEASURED_RESPONSE)
                {
                    frontDipoleResponse.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_FRONT_DIPOLE_RESPONSE],
                                                  (uint)(stimulusAndMeasuredResponse[INDEX_OF_FRONT_DIPOLE_RESPONSE].Length), 0, ref lcIndex);

                    // Safety checks
                    lcFrontDipoleOK = frontDipoleResponse.FloatCheckVector(frontDipoleResponse.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    frontDipoleResponse.FloatCheckAllZeroVector(frontDipoleResponse.GetLength, 6.1035156e-05f);
                }
            }

            if (stimulusAndMeasuredResponse.GetLength(0) > 3)
            {
                if (stimulusAndMeasuredResponse[INDEX_OF_REAR_DIPOLE_RESPONSE].Length == N_MAX_MEASURED_RESPONSE)
                {
                    rearDipoleResponse.DoubleSet(stimulusAndMeasuredResponse[INDEX_OF_REAR_DIPOLE_RESPONSE],
                                              (uint)(stimulusAndMeasuredResponse[INDEX_OF_REAR_DIPOLE_RESPONSE].Length), 0, ref lcIndex);

                    // Safety checks
                    lcRearDipoleOK = rearDipoleResponse.FloatCheckVector(rearDipoleResponse.GetLength, LC_MAX_STIMULUS_VALUE, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    rearDipoleResponse.FloatCheckAllZeroVector(rearDipoleResponse.GetLength, 6.1035156e-05f);
                }
            }

            if (calibrationResponsedB.GetLength(0) > 0)
            {
                if (calibrationResponsedB[0].Length == N_CALIBRATION_DATA)
                {
                    calibrationResponsedBv.DoubleSet(calibrationResponsedB[INDEX_OF_OUTPUTCALIBRATION], N_CALIBRATION_DATA, 0, ref lcIndex);

                    // Safety checks
                    lcCalibrationResponseIsOK = calibrationResponsedBv.FloatCheckVector(N_CALIBRATION_DATA, LC_MAX_CALIBRATION_VALUE, stimulusMin: 0.0f, MsgPred_EstimateMSG.LC_NONZERO_VALUE);
                    // Uses non-short-circuit &, but both operands are plain booleans, so the
                    // outcome matches the && used in the Galteto version.
                    if ((lcCalibrationResponseIsOK) & (calibrationResponsedB.GetLength(0) > 1))
                    {
                        if (calibrationResponsedB[1].Length == N_CALIBRATION_DATA)
                        {
                            Vecfun calibrationResponsedB2v = new Vecfun(N_CALIBRATION_DATA, calibrationResponsedB[1]);

                            lcCalibrationResponseIsOK &= calibrationResponsedB2v.FloatCheckVector(N_CALIBRATION_DATA, LC_MAX_CALIBRATION_VALUE, 0.0f);

                            if (lcCalibrationResponseIsOK)
                            {
                                calibrationResponsedBv.FloatAccumulation(N_CALIBRATION_DATA, 0, 0, calibrationResponsedB2v);
                            }
                        }
                    }
                }
            }
            // Determine outcome
            bool isPass = (isSignalLevelScaled & lcOmniResponseIsOK & lcFrontDipoleOK & lcRearDipoleOK & lcStimulusIsOK & lcCalibrationResponseIsOK);

            // Write output
            bool[] overallSuccessData = OverallSuccessData.GetSetOverallSuccessValue;
            overallSuccessData[0] = lcStimulusIsOK;
            overallSuccessData[1] = lcOmniResponseIsOK;
            // One flag covers both dipoles, so the result array keeps the same layout as in the
            // Galteto model.
            overallSuccessData[2] = lcFrontDipoleOK & lcRearDipoleOK;
            overallSuccessData[3] = lcCalibrationResponseIsOK;
            overallSuccessData[4] = isSignalLevelScaled;
            overallSuccessData[5] = true;              // MSG estimation has not been executed, so the returned value is TRUE. Updated later during MSG estimation.
            OverallSuccessData.GetSetOverallSuccessValue = overallSuccessData;                                   // Save to data

            return isPass;
        }

        /// <summary>
        /// Copies the built-in table into the stimulus only when their lengths match; otherwise the
        /// stimulus is left as allocated.
        /// </summary>
        private static void LF_GetDefaultStimulus(ref Vecfun stimulus)
        {
            float[] defaultStimulus =  new float[] { // SPEECH NOISE - 
                -9.5367432e-07f, 2.3365021e-05f, -1.4305115e-06f, 1.9073486e-06f, -9.5367432e-07f,
                -6.6757202e-06f, -1.4305115e-06f, -1.5258789e-05f, 0, -3.7670135e-05f, -4.7683716e-07f,
                7.6293945e-06f, -4.7683716e-07f, -1.3351440e-05f, -9.5367432e-07f, -2.1934509e-05f,
                -9.5367432e-07f, -3.0517578e-05f, -1.4305115e-06f, -5.1498413e-05f, -1.9073486e-06f,
                -6.1988831e-06f, -1.9073486e-06f, -2.7656555e-05f, -2.3841858e-06f, -3.8623810e-05f,
                4.7683716e-07f, -4.7206879e-05f, 0, -6.8664551e-05f, 0, -2.3841858e-05f, -4.7683716e-07f,
                -4.4822693e-05f, -9.5367432e-07f, -5.3882599e-05f, -9.5367432e-07f, -6.2465668e-05f,
                -1.4305115e-06f, -8.3923340e-05f, -1.4305115e-06f, -3.9100647e-05f, -1.9073486e-06f,
                -6.2465668e-05f, -4.7683716e-07f, -7.1525574e-05f, -9.5367432e-07f, -8.0585480e-05f,
                -1.4305115e-06f, -0.00010252f, -1.4305115e-06f, -5.7697296e-05f, -1.9073486e-06f,
                -7.9631805e-05f, -4.7683716e-07f, -9.0599060e-05f, -9.5367432e-07f, -0.00010013580f,
                -9.5367432e-07f, -0.00012254715f, 0, -7.9631805e-05f, -4.7683716e-07f, -0.00010252f,
                -4.7683716e-07f, -0.00011205673f, -9.5367432e-07f, -0.00012254715f, -9.5367432e-07f,
                -0.00014543533f, -1.4305115e-06f, -0.00010204315f, -1.4305115e-06f, -0.00012540817f,
                -1.9073486e-06f, -0.00013589859f, -1.9073486e-06f, -0.00014686584f, -9.5367432e-07f,
                -0.00017213821f, -1.4305115e-06f, -0.00012969971f, 0, -0.00015544891f,
                -4.7683716e-07f, -0.0001673698f, -4.7683716e-07f, -0.00017929077f, -9.5367432e-07f,
                -0.00020456314f, -9.5367432e-07f, -0.00016355515f, -1.4305115e-06f, -0.00018978119f,
                -1.9073486e-06f, -0.00020313263f, -4.7683716e-07f, -0.00021886826f, -9.5367432e-07f,
                -0.00024604797f, -9.5367432e-07f, -0.00020694733f, -1.4305115e-06f, -0.00023555756f,
                -1.4305115e-06f, -0.00025176999f, -1.9073486e-06f, -0.00026893616f, -2.3841858e-06f,
                -0.00029945374f, -2.3841858e-06f, -0.00026607513f, -1.4305115e-06f, -0.00029993057f,
                0, -0.00032091141f, -4.7683716e-07f, -0.00034332275f, -4.7683716e-07f, -0.00038003922f,
                -9.5367432e-07f, -0.00035238266f, -1.4305115e-06f, -0.00039291382f, -1.4305115e-06f,
                -0.00042295456f, -1.9073486e-06f, -0.00045633316f, -1.9073486e-06f, -0.00050544739f,
                -2.3841858e-06f, -0.00049400330f, -9.5367432e-07f, -0.00055265427f, -1.4305115e-06f,
                -0.00060510635f, -1.9073486e-06f, -0.00066518784f, -1.9073486e-06f, -0.00074958801f,
                -9.5367432e-07f, -0.00077962875f, -9.5367432e-07f, -0.00089454651f, -1.4305115e-06f,
                -0.0010223389f, -1.4305115e-06f, -0.0011873245f, -4.7683716e-07f, -0.0014243126f,
                -9.5367432e-07f, -0.0016889572f, -9.5367432e-07f, -0.0021991730f, -1.4305115e-06f,
                -0.0030894279f, -1.4305115e-06f, -0.0051574707f, -1.9073486e-06f, -0.015486240f,
                -1.9073486e-06f, 0.015489578f, -2.3841858e-06f, 0.0051608086f, -2.3841858e-06f, 0.0030927658f,
                -1.4305115e-06f, 0.0022025108f, -1.9073486e-06f, 0.0016899109f, -1.9073486e-06f, 0.0014247894f,
                -2.3841858e-06f, 0.0011892319f, -2.3841858e-06f, 0.0010242462f, 0, 0.00089693069f,
                -4.7683716e-07f, 0.00078201294f, -4.7683716e-07f, 0.00075149536f, -9.5367432e-07f,
                0.00066852570f, -9.5367432e-07f, 0.00060844421f, -1.4305115e-06f, 0.00055599213f,
                -1.4305115e-06f, 0.00049734116f, -1.9073486e-06f, 0.00051069260f, -1.9073486e-06f,
                0.00045824051f, -2.3841858e-06f, 0.00042486191f, -2.8610229e-06f, 0.00039482117f,
                -2.8610229e-06f, 0.00035429f, -3.3378601e-06f, 0.00038242340f, -3.3378601e-06f,
                0.00034570694f, -3.8146973e-06f, 0.00032329559f, -3.8146973e-06f, 0.00030183792f,
                -4.2915344e-06f, 0.00026941299f, 9.5367432e-07f, 0.00030136108f, 9.5367432e-07f,
                0.00027084351f, 4.7683716e-07f, 0.00025415421f, 4.7683716e-07f, 0.00023746490f, 0,
                0.00020933151f, 0, 0.00024795532f, -4.7683716e-07f, 0.00022077560f, -9.5367432e-07f,
                0.00020647049f, -9.5367432e-07f, 0.00019025803f, -1.4305115e-06f, 0.00016450882f,
                -1.4305115e-06f, 0.00020551682f, -1.9073486e-06f, 0.00018024445f, -1.9073486e-06f,
                0.00016784668f, -2.3841858e-06f, 0.00015592575f, -2.8610229e-06f, 0.00013160706f,
                -2.8610229e-06f, 0.00017404556f, -3.3378601e-06f, 0.00015020370f, -3.3378601e-06f,
                0.00013923645f, -9.5367432e-07f, 0.00012874603f, -9.5367432e-07f, 0.00010538101f,
                -1.4305115e-06f, 0.00014877319f, -1.9073486e-06f, 0.00012588501f, -1.9073486e-06f,
                0.00011587143f, -2.3841858e-06f, 0.00010585785f, -2.3841858e-06f, 8.3446503e-05f,
                -2.8610229e-06f, 0.00012731552f, -2.8610229e-06f, 0.00010204315f, -3.3378601e-06f,
                9.2506409e-05f, -3.3378601e-06f, 8.0585480e-05f, -9.5367432e-07f, 5.8174133e-05f,
                -1.4305115e-06f, 0.00010299683f, -1.4305115e-06f, 8.1062317e-05f, -1.9073486e-06f,
                7.2002411e-05f, -1.9073486e-06f, 6.2942505e-05f, -2.3841858e-06f, 4.1484833e-05f, 0,
                8.6307526e-05f, 0, 6.4849854e-05f, -4.7683716e-07f, 5.5789948e-05f, -4.7683716e-07f,
                4.7206879e-05f, -9.5367432e-07f, 2.5749207e-05f, -9.5367432e-07f, 7.1048737e-05f,
                -1.4305115e-06f, 4.9591064e-05f, -1.4305115e-06f, 4.1008000e-05f, -1.9073486e-06f,
                3.2424927e-05f, -2.3841858e-06f, 8.1062317e-06f, -2.3841858e-06f, 5.3405762e-05f,
                -2.8610229e-06f, 3.2424927e-05f, -2.8610229e-06f, 2.3841858e-05f, -3.3378601e-06f,
                1.5258789e-05f, -3.3378601e-06f, -5.7220459e-06f, -3.8146973e-06f, 3.9577484e-05f,
                -4.2915344e-06f, 1.8596649e-05f, -4.2915344e-06f, 1.0013580e-05f, -1.9073486e-06f,
                1.9073486e-06f, -1.9073486e-06f, -1.9073486e-05f };

            // The stimulus buffer is allocated with 320 samples, so the table is used only if it
            // holds exactly that many values.
            if ((int)stimulus.GetLength == defaultStimulus.Length)
            {
                uint xIndex = 0;
                stimulus.FloatSet(defaultStimulus, stimulus.GetLength, ref xIndex);
            }
        }

        /// <summary>
        /// Galteto: deconvolves omni into _hOmniv and ERLE slot 0, and directional into _hDirv and
        /// slot 1, then writes their validity to flags 6 and 7.
        /// </summary>
        private bool LF_FeedbackPathEstimate(Vecfun stimulus, Vecfun omniResponse, Vecfun dirResponse, ref float[] erledB, ref OverallSuccess OverallSuccessData)
        {
            // Local parameters
            bool lcOmniIsOk = false;
            bool lcDirIsOk = false;

            // Feedback path estimate: Omni
            LF_FeedbackEstimateOneMode(stimulus, omniResponse, ref _hOmniv, ref erledB[INDEX_OF_OMNI_FILTER], ref lcOmniIsOk);

            // Feedback path estimate: Dir
            LF_FeedbackEstimateOneMode(stimulus, dirResponse, ref _hDirv, ref erledB[INDEX_OF_DIRECTIONAL_FILTER], ref lcDirIsOk);

            // Write output
            bool[] overallSuccessData = OverallSuccessData.GetSetOverallSuccessValue;
            overallSuccessData[6] = lcOmniIsOk;
            overallSuccessData[7] = lcDirIsOk;
            OverallSuccessData.GetSetOverallSuccessValue = overallSuccessData;

            // Both paths must be valid for the MSG step to run.
            return lcOmniIsOk & lcDirIsOk;
        }

        /// <summary>
        /// JMA: ERLE slots 0 to 2 hold omni, front and rear; flag 7 becomes true only if both
        /// dipole paths are valid, keeping the Galteto flag layout.
        /// </summary>
        private bool LF_FeedbackPathEstimate(Vecfun stimulus, Vecfun omniResponse, Vecfun frontDipoleResponse, Vecfun rearDipoleResponse, ref float[] erledB, ref OverallSuccess OverallSuccessData)
        {
            // Local parameters
            bool lcOmniIsOk = false;
            bool lcFrontDipoleIsOk = false;
            bool lcRearDipoleIsOk = false;
            bool lcAllDipoleIsOk = false;

            // Feedback path estimate: Omni
            LF_FeedbackEstimateOneMode(stimulus, omniResponse, ref _hOmniv, ref erledB[0], ref lcOmniIsOk);

            // Feedback path estimate: Front Dipole
            LF_FeedbackEstimateOneMode(stimulus, frontDipoleResponse, ref _hFrontDipolev, ref erledB[1], ref lcFrontDipoleIsOk);

            // Feedback path estimate: Rear Dipole
            LF_FeedbackEstimateOneMode(stimulus, rearDipoleResponse, ref _hRearDipolev, ref erledB[2], ref lcRearDipoleIsOk);

            lcAllDipoleIsOk = lcFrontDipoleIsOk & lcRearDipoleIsOk;

            // Write output
            bool[] overallSuccessData = OverallSuccessData.GetSetOverallSuccessValue;
            overallSuccessData[6] = lcOmniIsOk;
            overallSuccessData[7] = lcAllDipoleIsOk;
            OverallSuccessData.GetSetOverallSuccessValue = overallSuccessData;

            return (lcOmniIsOk & lcAllDipoleIsOk);
        }

        private static void LF_FeedbackEstimateOneMode(Vecfun stimulus, Vecfun response, ref Vecfun hCoef, ref float erledB, ref bool validFeedbackPath)
        {
            // An all-zero response is not deconvolved; its path is zeroed and counted as valid.
            bool lcResponseIsZero = response.FloatCheckAllZeroVector(response.GetLength, 6.1035156e-05f);

            // Feedback path estimate
            Deconvolve deconv = new Deconvolve();
            if (!lcResponseIsZero)
            {
                // Subtracts the mean, removing any DC offset before deconvolution; for example, a
                // response averaging 0.01 has 0.01 taken from every sample. The caller's response
                // vector is changed in place.
                float offset = 0;
                response.FloatSum(response.GetLength, 0, ref offset);
                response.FloatAddValue(response.GetLength, 0, -offset / response.GetLength);

                // Deconvolve writes the path coefficients into hCoef, whose length was set by
                // thisConstructor, and the achieved ERLE in dB into erledB.
                deconv.Calculate(stimulus, response, ref hCoef, ref erledB);

                if (erledB > LC_MIN_ERLE_DB_FEEDBACK_ESTIMATE)
                {
                    validFeedbackPath = true;
                }
                else
                {
                    validFeedbackPath = false;
                }
            }
            else
            {
                // erledB is not written here, so for a fresh ERLE array that slot stays 0 dB.
                validFeedbackPath = true;
                hCoef.FloatZero(hCoef.GetLength);
            }
        }

        private static void LF_ConvertOutput(Vecfun hFomniv, Vecfun hFdirv, Vecfun MSGomniOffv, Vecfun MSGomniOnv, Vecfun MSGdirOffv, Vecfun MSGdirOnv, Vecfun frequencyHzv,
                                      bool MSGOnalwaysBetterThanMSGOff, ref double[][] hF, ref double[] MSGomniOff, ref double[] MSGomniOn, ref double[] MSGdirOff, ref double[] MSGdirOn,
                                      ref double[] frequencyHz, ref bool[] successValue)
        {
            // Both filters are copied with the omni filter's length, 96 taps as allocated in
            // thisConstructor.
            uint nTaps = hFomniv.GetLength;
            // Local parameters
            uint wIdxOmni = 0, wIdxDir = 0, wIdxMsg0 = 0, wIdxMsg1 = 0, wIdxMsg2 = 0, wIdxMsg3 = 0, wIdxFreq = 0;
            bool isOK_hF0, isOK_hF1, isOK_MSG0, isOK_MSG1, isOK_MSG2, isOK_MSG3, isOK_MSG4;
            isOK_hF0 = isOK_hF1 = isOK_MSG0 = isOK_MSG1 = isOK_MSG2 = isOK_MSG3 = isOK_MSG4 = false;

            // Write output
            LF_ReshuffleWOLAFDAFcoefs(hFomniv, 1.0f, ref hFomniv);
            LF_ReshuffleWOLAFDAFcoefs(hFdirv, 1.0f, ref hFdirv);
            hFomniv.DoubleGet(ref hF[INDEX_OF_OMNI_FILTER], nTaps, 0, ref wIdxOmni);
            // A copy counts as successful only if the write index reached the full tap count.
            if (wIdxOmni == nTaps) { isOK_hF0 = true; }  // Check copy success!
            hFdirv.DoubleGet(ref hF[INDEX_OF_DIRECTIONAL_FILTER], nTaps, 0, ref wIdxDir);
            if (wIdxDir == nTaps) { isOK_hF1 = true; }  // Check copy success!

            // MSG results
            if (MSGOnalwaysBetterThanMSGOff)
            {
                // Robust solution to always return MSG-ON >= MSG_OFF. This is to counteract unexpected changes to the input data (e.g. steering vector, beamformer, etc)
                uint zeroLenValue = 0;    // dummy value
                // Element-wise maximum against the matching MSG-off curve, so every returned
                // MSG-on bin is at least the MSG-off value.
                MSGomniOnv.FloatMaximum(MSGomniOnv, MSGomniOnv.GetLength, MSGomniOffv, ref zeroLenValue);
                MSGdirOnv.FloatMaximum(MSGdirOnv, MSGomniOnv.GetLength, MSGdirOffv, ref zeroLenValue);
            }

            // Copies bins 1 to 76 of the 80 computed, skipping bin 0 and the last three.
            MSGomniOffv.DoubleGet(ref MSGomniOff, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref wIdxMsg0);
            if (wIdxMsg0 == N_MSG_BINS) { isOK_MSG0 = true; }  // Check copy success!
            MSGomniOnv.DoubleGet(ref MSGomniOn, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref wIdxMsg1);
            if (wIdxMsg1 == N_MSG_BINS) { isOK_MSG1 = true; }  // Check copy success!
            MSGdirOffv.DoubleGet(ref MSGdirOff, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref wIdxMsg2);
            if (wIdxMsg2 == N_MSG_BINS) { isOK_MSG2 = true; }  // Check copy success!
            MSGdirOnv.DoubleGet(ref MSGdirOn, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref wIdxMsg3);
            if (wIdxMsg3 == N_MSG_BINS) { isOK_MSG3 = true; }  // Check copy success!
            frequencyHzv.DoubleGet(ref frequencyHz, N_MSG_BINS, LC_FIRST_DISPLAY_INDEX, ref wIdxFreq);
            if (wIdxFreq == N_MSG_BINS) { isOK_MSG4 = true; }  // Check copy success!

            // Calculate outcome
            bool[] lcValues = new bool[8];
            // The first argument is fixed to true, followed by the seven copy flags; together they
            // fill the eight-entry lcValues.
            MaxStableGainSuccess overallSuccessValue = new MaxStableGainSuccess(true, isOK_hF0, isOK_hF1, isOK_MSG0, isOK_MSG1, isOK_MSG2,
                isOK_MSG3, isOK_MSG4, ref lcValues);

            // Write output
            overallSuccessValue.And(ref successValue, lcValues);
        }

        /// <summary>
        /// Interleaves three equal blocks in pairs. For 96 taps, nIterations is 32 and 16 passes
        /// each write six values; pass i = 1 reads indices 2, 3, 34, 35, 66 and 67.
        /// </summary>
        private static void LF_ReshuffleWOLAFDAFcoefs(Vecfun hFin, float wolaFDAFScale, ref Vecfun hFout)
        {
            // Reads come from this copy, so hFin and hFout may be the same vector, as
            // LF_ConvertOutput passes them.
            Vecfun hFBufferTmp = new Vecfun(hFin);

            uint nIterations = hFin.GetLength / 3;
            uint j = 0;

            // Each pass writes six outputs, so when the length is not a multiple of 6 the trailing
            // taps of hFout stay unchanged.
            for (uint i = 0; i < nIterations / 2; ++i)
            {
                hFout.array[j++] = wolaFDAFScale * hFBufferTmp.array[2 * i + 0 * nIterations + 0];
                hFout.array[j++] = wolaFDAFScale * hFBufferTmp.array[2 * i + 0 * nIterations + 1];
                hFout.array[j++] = wolaFDAFScale * hFBufferTmp.array[2 * i + 1 * nIterations + 0];
                hFout.array[j++] = wolaFDAFScale * hFBufferTmp.array[2 * i + 1 * nIterations + 1];
                hFout.array[j++] = wolaFDAFScale * hFBufferTmp.array[2 * i + 2 * nIterations + 0];
                hFout.array[j++] = wolaFDAFScale * hFBufferTmp.array[2 * i + 2 * nIterations + 1];
            }
        }
    }
}
