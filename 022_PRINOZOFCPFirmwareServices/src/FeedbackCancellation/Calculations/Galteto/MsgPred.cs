using System;
using PRINOZO.Common.EAModel.SharedCalculations;
using PRINOZO.Common.ComponentFramework.Data;
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    /// <summary>
    /// Contains test bench infrastructure to predict MSG.
    /// </summary>
    public class MsgPred
    {
        /// <summary>
        /// Debug flag for outputting binary files.
        /// </summary>
        public const bool Write_Debug_Files = false;

        /// <summary>
        /// Maximum supported LC Galteto filter length.
        /// </summary>
        public const int MAXIMUM_TIME_DOMAIN_TAPS = 160;

        /// <summary>
        /// Minimum supported LC Galteto filter length.
        /// </summary>
        public const int MINIMUM_TIME_DOMAIN_TAPS = 88;

        /// <summary>
        /// The derived sizes follow from 32. There are 17 bins (0..16), and 3 taps of 32
        /// interleaved real and imaginary values make a 96-value array.
        /// </summary>
        public const int WOLA_FFT_LENGTH = 32;

        private const int LC_GALTETO_TAPS = 3;

        public const int WOLA_FDAF_TAPS = LC_GALTETO_TAPS;

        public const int WOLA_FDAF_REAL_AND_IMAG_COMPONENTS = WOLA_FFT_LENGTH;

        public const int WOLA_FDAF_COMPLEX_COMPONENTS = WOLA_FDAF_REAL_AND_IMAG_COMPONENTS / 2;

        public const int WOLA_FDAF_ARRAY_LENGTH = WOLA_FDAF_TAPS * WOLA_FDAF_REAL_AND_IMAG_COMPONENTS;

        /// <summary>
        /// The first bin to process
        /// </summary>
        public const int WOLA_FDAF_FIRST_CHANNEL = 2;

        /// <summary>
        /// Offset from the real part to the imaginary part
        /// </summary>
        public const int WOLA_FDAF_IMAG_OFFSET = 1;

        public const int WOLA_FDAF_NUMBER_OF_BINS = (WOLA_FFT_LENGTH / 2) + 1;

        private const float LC_NLMS_ERLE_MIN_DB = 10.0f;
        private const float LC_MAXIMUM_SAMPLE_VALUE = 32767.0f;
        private const int LC_MAX_RUN_TIME = 8; // In seconds, max amount of time the algorithm is allowed to run.
        private const float LC_EPS = 1.001f;

        /// <summary>
        /// Analysis 64, synthesis 32 and block 8 samples. The same four values are used for every
        /// WolaToolbox and WolaAf, so they must stay consistent.
        /// </summary>
        private const uint LC_WOLA_ANALYSIS_LENGTH = 2 * WOLA_FFT_LENGTH;
        private const uint LC_WOLA_SYNTHESIS_LENGTH = WOLA_FFT_LENGTH;
        private const uint LC_WOLA_BLOCK_LENGTH = LC_WOLA_SYNTHESIS_LENGTH / 4;
        private const int LC_WOLA_STACKING = 0;

        // WolaFDAF_InitLMS.WolaFeedbackFilter.AdaptationSpeed
        private const float LC_WOLA_FDAF_ADAPTATION_SPEED = 0.01f;

        // WolaFDAF_InitLMS.WolaFeedbackFilter.EchoReturnLoss
        private const float LC_WOLA_FDAF_ECHO_RETURN_LOSS = 1.0f;

        // WolaFDAF_InitLMS.WolaFeedbackFilter.Delay
        private const uint LC_WOLA_FDAF_DELAY = 40;

        // NLMS_InitLMS.FeedbackNlmsFilter.EchoReturnLoss
        private const float LC_NLMS_ECHO_RETURN_LOSS = 1.0f;

        // NLMS_InitLMS.FeedbackNlmsFilter.AdaptationSpeed
        private const float LC_NLMS_REL_ADAPTATION_SPEED = 0.01f;

        /// <summary>
        /// MSG curves are clamped to 0..100 dB before reduction to bands.
        /// </summary>
        private const float LC_MAX_MAX_STABLE_GAIN_DB = 100.0f;

        private const float LC_MIN_MAX_STABLE_GAIN_DB = 0.0f;

        private const uint LC_RANDOM_SEED = 1;

        // Tuning parameter for sigmoid function,
        // lower value gives more abrupt transition.
        private const float LC_SIGMOID_TAU = 192.0f;

        // ERLE variables
        /// <summary>
        /// Short-term power average reduction for WolaFDAF 
        /// </summary>
        public float wolaFdafERLE;
        /// <summary>
        /// Short-term power average reduction for NLMS
        /// </summary>
        public float nlmsERLE;

        private Nlms NlmsData;

        private WolaAf WolaAfData;

        private Delay DelayWolaData;
        private Delay DelayNlmsData;

        /// <summary>
        /// Entries [1] and [2] stay null unless a directional constructor or CopyImpulseResponse
        /// fills them. Null checks on them pick the processing path.
        /// </summary>
        private TdtFilt[] TdtFiltData = new TdtFilt[3];
        private WolaToolbox inputHandle;
        private WolaToolbox desiredHandle;

        private WolaToolbox desiredOmniHandle;
        private WolaToolbox desiredDirHandle;

        private WolaToolbox desiredFrontDipoleHandle;
        private WolaToolbox desiredRearDipoleHandle;

        private uint blockSize;

        private float wolaFdafEchoReturnLoss;
        private float nlmsEchoReturnLoss;

        private bool wolaFdafupdateYesNo;
        private bool updateNlmsYesNo;

        private uint seed;

        private uint wolaFdafBlockNumber;
        private uint nlmsBlockNumber;
        private uint maximumBlockNumber;

        /// <summary>
        /// Receiver linearity reduction factor (dB).
        /// </summary>
        private Vecfun receiverLinearitydB;

        private Vecfun steeringVector;
        private Vecfun gainCompVector;

        private double betaInit;

        private Vecfun jma_OmniWeights;
        private Vecfun jma_FrontDipoleWeights;
        private Vecfun jma_RearDipoleWeights;

        // Constructor for OMNI only
        public MsgPred(uint numberOfTimeDomainTaps, Vecfun coef, uint bulkDelayIn, uint blockSizeIn, uint fSampleHzIn)
        {

            // The NLMS reference is delayed by one WOLA block, LC_WOLA_BLOCK_LENGTH = 32 / 4 = 8
            // samples.
            const uint nlmsDelay = LC_WOLA_BLOCK_LENGTH;

            blockSize = blockSizeIn;

            wolaFdafERLE = 1.0f;
            nlmsERLE = 1.0f;

            wolaFdafEchoReturnLoss = LC_WOLA_FDAF_ECHO_RETURN_LOSS;
            nlmsEchoReturnLoss = LC_NLMS_ECHO_RETURN_LOSS;

            seed = LC_RANDOM_SEED;

            wolaFdafBlockNumber = 0;
            nlmsBlockNumber = 0;

            updateNlmsYesNo = false;
            wolaFdafupdateYesNo = true;

            // Block budget for LC_MAX_RUN_TIME seconds, shared as the limit for each phase
            // separately. Example: 16000 Hz and 8-sample blocks give 8 * (2000 + 1) = 16008
            // blocks. Integer division truncates, and the +1 rounds the per-second count up.
            maximumBlockNumber = LC_MAX_RUN_TIME * ((fSampleHzIn / blockSizeIn) + 1);

            receiverLinearitydB = new Vecfun(0);

            DelayWolaData = new Delay(bulkDelayIn);
            DelayNlmsData = new Delay(nlmsDelay);

            TdtFiltData[0] = new TdtFilt(numberOfTimeDomainTaps, coef);

            TdtFiltData[1] = null;

            inputHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);

            WolaAfData = new WolaAf(LC_WOLA_ANALYSIS_LENGTH,
                                    LC_WOLA_SYNTHESIS_LENGTH,
                                    LC_WOLA_BLOCK_LENGTH,
                                    LC_WOLA_SYNTHESIS_LENGTH,
                                    LC_WOLA_STACKING,
                                    LC_GALTETO_TAPS,
                                    blockSizeIn,
                                    fSampleHzIn,
                                    LC_WOLA_FDAF_ADAPTATION_SPEED,
                                    wolaFdafEchoReturnLoss,
                                    LC_MAXIMUM_SAMPLE_VALUE);

            // The NLMS length covers the model taps plus the 64-sample WOLA analysis span. For
            // example, 88 taps give 152 coefficients.
            NlmsData = new Nlms(numberOfTimeDomainTaps + LC_WOLA_ANALYSIS_LENGTH,
                                fSampleHzIn,
                                LC_NLMS_REL_ADAPTATION_SPEED,
                                nlmsEchoReturnLoss,
                                LC_MAXIMUM_SAMPLE_VALUE * (float)inputHandle.GetScaleFactor);

            // The coefficients are only seeded when the NLMS length equals the model length.
            if (NlmsData.Length == numberOfTimeDomainTaps)
                NlmsData.Coefficient = coef;

        }

        // Constructor for BTE MVR2
        public MsgPred(uint numberOfTimeDomainTaps, Vecfun coefOmni, Vecfun coefDir, Vecfun SteeringVector, Vecfun GainCompVector,
                       double BetaInit, uint bulkDelayIn, uint blockSizeIn, uint fSampleHzIn)
        {
            steeringVector = SteeringVector;
            betaInit = BetaInit;
            gainCompVector = GainCompVector;

            const uint nlmsDelay = LC_WOLA_BLOCK_LENGTH;

            blockSize = blockSizeIn;

            wolaFdafERLE = 1.0f;
            nlmsERLE = 1.0f;

            wolaFdafEchoReturnLoss = LC_WOLA_FDAF_ECHO_RETURN_LOSS;
            nlmsEchoReturnLoss = LC_NLMS_ECHO_RETURN_LOSS;

            seed = LC_RANDOM_SEED;

            wolaFdafBlockNumber = 0;
            nlmsBlockNumber = 0;

            updateNlmsYesNo = false;
            wolaFdafupdateYesNo = true;

            maximumBlockNumber = LC_MAX_RUN_TIME * ((fSampleHzIn / blockSizeIn) + 1);

            receiverLinearitydB = new Vecfun(0);

            DelayWolaData = new Delay(bulkDelayIn);
            DelayNlmsData = new Delay(nlmsDelay);

            TdtFiltData[0] = new TdtFilt(numberOfTimeDomainTaps, coefOmni);
            TdtFiltData[1] = new TdtFilt(numberOfTimeDomainTaps, coefDir);

            inputHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredOmniHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredDirHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);

            WolaAfData = new WolaAf(LC_WOLA_ANALYSIS_LENGTH,
                                    LC_WOLA_SYNTHESIS_LENGTH,
                                    LC_WOLA_BLOCK_LENGTH,
                                    LC_WOLA_SYNTHESIS_LENGTH,
                                    LC_WOLA_STACKING,
                                    LC_GALTETO_TAPS,
                                    blockSizeIn,
                                    fSampleHzIn,
                                    LC_WOLA_FDAF_ADAPTATION_SPEED,
                                    wolaFdafEchoReturnLoss,
                                    LC_MAXIMUM_SAMPLE_VALUE);

            NlmsData = new Nlms(numberOfTimeDomainTaps + LC_WOLA_ANALYSIS_LENGTH,
                                fSampleHzIn,
                                LC_NLMS_REL_ADAPTATION_SPEED,
                                nlmsEchoReturnLoss,
                                LC_MAXIMUM_SAMPLE_VALUE * (float)inputHandle.GetScaleFactor);

            if (NlmsData.Length == numberOfTimeDomainTaps)
                NlmsData.Coefficient = coefOmni;

        }

        // Constructor for JMA with omni, front dipole and rear dipole
        public MsgPred(uint numberOfTimeDomainTaps, Vecfun coefOmni, Vecfun coefFrontDipole, Vecfun coefRearDipole,
                       Vecfun JMA_OmniWeights, Vecfun JMA_FrontDipoleWeights, Vecfun JMA_RearDipoleWeights,
                       uint bulkDelayIn, uint blockSizeIn, uint fSampleHzIn)
        {
            jma_OmniWeights = JMA_OmniWeights;
            jma_FrontDipoleWeights = JMA_FrontDipoleWeights;
            jma_RearDipoleWeights = JMA_RearDipoleWeights;

            const uint nlmsDelay = LC_WOLA_BLOCK_LENGTH;

            blockSize = blockSizeIn;

            wolaFdafERLE = 1.0f;
            nlmsERLE = 1.0f;

            wolaFdafEchoReturnLoss = LC_WOLA_FDAF_ECHO_RETURN_LOSS;
            nlmsEchoReturnLoss = LC_NLMS_ECHO_RETURN_LOSS;

            seed = LC_RANDOM_SEED;

            wolaFdafBlockNumber = 0;
            nlmsBlockNumber = 0;

            updateNlmsYesNo = false;
            wolaFdafupdateYesNo = true;

            maximumBlockNumber = LC_MAX_RUN_TIME * ((fSampleHzIn / blockSizeIn) + 1);

            receiverLinearitydB = new Vecfun(0);

            DelayWolaData = new Delay(bulkDelayIn);
            DelayNlmsData = new Delay(nlmsDelay);

            TdtFiltData[0] = new TdtFilt(numberOfTimeDomainTaps, coefOmni);
            TdtFiltData[1] = new TdtFilt(numberOfTimeDomainTaps, coefFrontDipole);
            TdtFiltData[2] = new TdtFilt(numberOfTimeDomainTaps, coefRearDipole);

            inputHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredOmniHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredDirHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredFrontDipoleHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredRearDipoleHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);
            desiredHandle = new WolaToolbox(LC_WOLA_ANALYSIS_LENGTH, LC_WOLA_SYNTHESIS_LENGTH, LC_WOLA_BLOCK_LENGTH, LC_WOLA_SYNTHESIS_LENGTH);

            WolaAfData = new WolaAf(LC_WOLA_ANALYSIS_LENGTH,
                                    LC_WOLA_SYNTHESIS_LENGTH,
                                    LC_WOLA_BLOCK_LENGTH,
                                    LC_WOLA_SYNTHESIS_LENGTH,
                                    LC_WOLA_STACKING,
                                    LC_GALTETO_TAPS,
                                    blockSizeIn,
                                    fSampleHzIn,
                                    LC_WOLA_FDAF_ADAPTATION_SPEED,
                                    wolaFdafEchoReturnLoss,
                                    LC_MAXIMUM_SAMPLE_VALUE);

            NlmsData = new Nlms(numberOfTimeDomainTaps + LC_WOLA_ANALYSIS_LENGTH,
                                fSampleHzIn,
                                LC_NLMS_REL_ADAPTATION_SPEED,
                                nlmsEchoReturnLoss,
                                LC_MAXIMUM_SAMPLE_VALUE * (float)inputHandle.GetScaleFactor);

            if (NlmsData.Length == numberOfTimeDomainTaps)
                NlmsData.Coefficient = coefOmni;

        }

        /// <summary>
        /// Runs one block of the convergence test bench. The WOLA-FDAF adapts first; once its block
        /// count passes maximumBlockNumber it stops and the NLMS takes over. The caller should keep
        /// calling while goOn stays true.
        /// </summary>
        public void ProcessBlock(ref bool goOn)
        {
            // The wola and the nlms are run until the output is below a specified ERLE level. 
            // After that both wola and nlms are only run until the specified maximum run time.
            //
            // Delay before coefficients to the wola is in order to allow the bulk delay to go into the coefficients of the wola.
            Vecfun error, WolaDelayOut, NlmsDelayOut, Feedback, SendPureTones;
            float prevNLMSERLE;
            float feedbackScaleFactor;

            error = new Vecfun(blockSize);
            WolaDelayOut = new Vecfun(blockSize);
            NlmsDelayOut = new Vecfun(blockSize);
            Feedback = new Vecfun(blockSize);
            SendPureTones = new Vecfun(blockSize);

            Vecfun FrontDipoleIn = new Vecfun(blockSize);

            Vecfun FrontDipoleRef = new Vecfun(blockSize);
            Vecfun RearDipoleRef = new Vecfun(blockSize);

            Vecfun OmniIn = new Vecfun(blockSize);

            // This while set to deactivate the algorithm when below a certain level of ERLE specified.
            // Also deactivates if it has been running too long. A good robustness parameter for Galteto
            // is also to see if anything is put into the coefficients. If the coefficients are zero NLMS only
            // will run to maximum run time before deactivating. This is a slow process.
            if (!goOn)
            {
                wolaFdafupdateYesNo = false;
                updateNlmsYesNo = false;
            }

            // Create a white noise signal.
            FrontDipoleIn.FloatCreateNoise(blockSize, LC_MAXIMUM_SAMPLE_VALUE, ref seed);

            // Filter the white noise with a transfer function that represents various time delays in the path from omni port to the mic port.
            if (TdtFiltData[1] == null)
                TdtFiltData[0].FilterBlock(FrontDipoleIn, ref SendPureTones);
            else
                if (TdtFiltData[2] == null)
                {
                    TdtFiltData[0].FilterBlock(FrontDipoleIn, ref OmniIn);
                    TdtFiltData[1].FilterBlock(FrontDipoleIn, ref FrontDipoleRef);
                }
                else
                {
                    TdtFiltData[0].FilterBlock(FrontDipoleIn, ref OmniIn);
                    TdtFiltData[1].FilterBlock(FrontDipoleIn, ref FrontDipoleRef);
                    TdtFiltData[2].FilterBlock(FrontDipoleIn, ref RearDipoleRef);
                }

            // Send the original signal to the WOLA delay
            DelayWolaData.ProcessBlock(FrontDipoleIn, ref WolaDelayOut);

            // Send the original signal to the NLMS delay
            DelayNlmsData.ProcessBlock(FrontDipoleIn, ref NlmsDelayOut);

            // Path the second filtered signal and the delayed input signal into the WOLA.
            if (TdtFiltData[1] == null)
            {
                // In the omni setup the filtered noise is the desired signal, and the feedback
                // path is rescaled by the desired handle's WOLA scale factor.
                WolaAfData.ProcessBlockTime(WolaDelayOut, SendPureTones, wolaFdafupdateYesNo, ref inputHandle, ref desiredHandle, ref Feedback);
                feedbackScaleFactor = (float)desiredHandle.GetScaleFactor;
            }
            else
            {
                if (TdtFiltData[2] == null)
                {
                    WolaAfData.ProcessBlockTime(WolaDelayOut, OmniIn, FrontDipoleRef, steeringVector, betaInit, wolaFdafupdateYesNo, 
                                                ref inputHandle, ref desiredOmniHandle, ref desiredDirHandle, ref desiredHandle, ref Feedback, ref SendPureTones);
                }
                // Directional setups compute the desired signal inside WolaAf, so no extra scaling
                // is applied here.
                feedbackScaleFactor = 1.0f;
            }

            // Send the unfiltered signal to the feeback to calculate the ERLE, in this case the NLMS feedback path
            // is just an omni mic i.e. just scale the signal with the scale factor of the feedback path.
            SendPureTones.FloatScale(SendPureTones.GetLength, 0, feedbackScaleFactor);
            // The ERLE is fed back into the echo return loss used by the filter on the next block.
            Feedback.FloatCalculateERLE(blockSize, SendPureTones, ref wolaFdafERLE);

            // Update the ERLE in the WolaFDAF.
            WolaAfData.echoReturnLoss = wolaFdafEchoReturnLoss * wolaFdafERLE;


            // Update the block number and check if the algorithm has been running past
            // the specified maximum time.
            if (wolaFdafupdateYesNo)
            {
                wolaFdafBlockNumber++;
                // The WOLA phase ends only on run time. Clearing wolaFdafupdateYesNo here is the
                // one place that turns the NLMS phase on.
                if (wolaFdafBlockNumber > maximumBlockNumber)
                    wolaFdafupdateYesNo = false;
                // This hand-over fires on the block where the limit is crossed, so the NLMS starts
                // adapting in this same call.
                if (!wolaFdafupdateYesNo)
                    updateNlmsYesNo = true;
            }

            // Scale the NLMS output with the WolaFDAF feedback scale factor.
            NlmsDelayOut.FloatScale(blockSize, 0, feedbackScaleFactor);

            // Save the ERLE in order to check if NLMS improved the ERLE i.e. to see if it is converged.
            prevNLMSERLE = nlmsERLE;

            NlmsData.ProcessBlock(NlmsDelayOut, Feedback, updateNlmsYesNo, ref error);

            // Calculate ERLE of the NLMS
            error.FloatCalculateERLE(blockSize, Feedback, ref nlmsERLE);

            // Update echo return loss in the NLMS.
            NlmsData.echoReturnLoss = nlmsERLE * nlmsEchoReturnLoss;

            // NLMS stop rules, checked only in the NLMS phase: stop after maximumBlockNumber NLMS
            // blocks, or once ERLE has dropped below the previous block by more than LC_EPS while
            // still above 10 dB.
            if (!wolaFdafupdateYesNo && updateNlmsYesNo)
            {
                nlmsBlockNumber++;
                if (nlmsBlockNumber > maximumBlockNumber)
                    updateNlmsYesNo = false;
                // LC_NLMS_ERLE_MIN_DB * log10(erle) > LC_NLMS_ERLE_MIN_DB means erle > 10, since
                // 10*log10(erle) > 10 dB. For example, prev 20.0 and now 19.9 stops, because 20.0
                // > 19.9 * 1.001 = 19.92.
                if (prevNLMSERLE > nlmsERLE * LC_EPS && LC_NLMS_ERLE_MIN_DB * (float)Math.Log10(nlmsERLE) > LC_NLMS_ERLE_MIN_DB)
                    updateNlmsYesNo = false;
            }

            // Deactivates the algorithm if it is not converged and has reached maximum run time.
            if ((!wolaFdafupdateYesNo && !updateNlmsYesNo) || (TdtFiltData[0].GetFilterLength == 0))
                goOn = false;
        }
        /// <summary>
        /// Same state machine as ProcessBlock, but always drives the three-path JMA WOLA model, so
        /// it needs all three TdtFiltData entries, as set by the JMA constructor.
        /// </summary>
        public void ProcessBlock_JMA(ref bool goOn)
        {
            // The wola and the nlms are run until the output is below a specified ERLE level. 
            // After that both wola and nlms are only run until the specified maximum run time.
            //
            // Delay before coefficients to the wola is in order to allow the bulk delay to go into the coefficients of the wola.
            Vecfun error, WolaDelayOut, NlmsDelayOut, Feedback, SendPureTones;
            float prevNLMSERLE;

            error = new Vecfun(blockSize);
            WolaDelayOut = new Vecfun(blockSize);
            NlmsDelayOut = new Vecfun(blockSize);
            Feedback = new Vecfun(blockSize);
            SendPureTones = new Vecfun(blockSize);

            Vecfun FrontDipoleIn = new Vecfun(blockSize);

            Vecfun FrontDipoleRef = new Vecfun(blockSize);
            Vecfun RearDipoleRef = new Vecfun(blockSize);

            Vecfun OmniIn = new Vecfun(blockSize);

            // This while set to deactivate the algorithm when below a certain level of ERLE specified.
            // Also deactivates if it has been running too long. A good robustness parameter for Galteto
            // is also to see if anything is put into the coefficients. If the coefficients are zero NLMS only
            // will run to maximum run time before deactivating. This is a slow process.
            if (!goOn)
            {
                wolaFdafupdateYesNo = false;
                updateNlmsYesNo = false;
            }

            // Create a white noise signal.
            FrontDipoleIn.FloatCreateNoise(blockSize, LC_MAXIMUM_SAMPLE_VALUE, ref seed);

            // Filter the white noise with a transfer function that represents various time delays in the path from omni port to the mic port.
            TdtFiltData[0].FilterBlock(FrontDipoleIn, ref OmniIn);
            TdtFiltData[1].FilterBlock(FrontDipoleIn, ref FrontDipoleRef);
            TdtFiltData[2].FilterBlock(FrontDipoleIn, ref RearDipoleRef);

            // Send the original signal to the WOLA delay
            DelayWolaData.ProcessBlock(FrontDipoleIn, ref WolaDelayOut);

            // Send the original signal to the NLMS delay
            DelayNlmsData.ProcessBlock(FrontDipoleIn, ref NlmsDelayOut);

            WolaAfData.ProcessBlockTime(WolaDelayOut, OmniIn, FrontDipoleRef, RearDipoleRef, jma_OmniWeights, jma_FrontDipoleWeights, jma_RearDipoleWeights,
                                        wolaFdafupdateYesNo, ref inputHandle, ref desiredOmniHandle, ref desiredFrontDipoleHandle, ref desiredRearDipoleHandle, 
                                        ref desiredDirHandle, ref desiredHandle, ref Feedback, ref SendPureTones);

            // The feedback path scale factor is unity for JMA.
            float feedbackScaleFactor = 1.0f;

            // Send the unfiltered signal to the feeback to calculate the ERLE, in this case the NLMS feedback path
            // is just an omni mic i.e. just scale the signal with the scale factor of the feedback path.
            SendPureTones.FloatScale(SendPureTones.GetLength, 0, feedbackScaleFactor);
            Feedback.FloatCalculateERLE(blockSize, SendPureTones, ref wolaFdafERLE);

            // Update the ERLE in the WolaFDAF.
            WolaAfData.echoReturnLoss = wolaFdafEchoReturnLoss * wolaFdafERLE;


            // Update the block number and check if the algorithm has been running past
            // the specified maximum time.
            if (wolaFdafupdateYesNo)
            {
                wolaFdafBlockNumber++;
                if (wolaFdafBlockNumber > maximumBlockNumber)
                    wolaFdafupdateYesNo = false;
                if (!wolaFdafupdateYesNo)
                    updateNlmsYesNo = true;
            }

            // Scale the NLMS output with the WolaFDAF feedback scale factor.
            NlmsDelayOut.FloatScale(blockSize, 0, feedbackScaleFactor);

            // Save the ERLE in order to check if NLMS improved the ERLE i.e. to see if it is converged.
            prevNLMSERLE = nlmsERLE;

            NlmsData.ProcessBlock(NlmsDelayOut, Feedback, updateNlmsYesNo, ref error);

            // Calculate ERLE of the NLMS
            error.FloatCalculateERLE(blockSize, Feedback, ref nlmsERLE);

            // Update echo return loss in the NLMS.
            NlmsData.echoReturnLoss = nlmsERLE * nlmsEchoReturnLoss;

            // NLMS stop rules as in ProcessBlock: the run-time limit, or an ERLE drop of more than
            // LC_EPS while ERLE is still above 10 dB.
            if (!wolaFdafupdateYesNo && updateNlmsYesNo)
            {
                nlmsBlockNumber++;
                if (nlmsBlockNumber > maximumBlockNumber)
                    updateNlmsYesNo = false;
                if (prevNLMSERLE > nlmsERLE * LC_EPS && LC_NLMS_ERLE_MIN_DB * (float)Math.Log10(nlmsERLE) > LC_NLMS_ERLE_MIN_DB)
                    updateNlmsYesNo = false;
            }

            // Deactivates the algorithm if it is not converged and has reached maximum run time.
            if ((!wolaFdafupdateYesNo && !updateNlmsYesNo) || (TdtFiltData[0].GetFilterLength == 0))
                goOn = false;
        }

        /// <summary>
        /// Replaces the second path with a filter built from the given impulse response. In the
        /// omni constructor this also switches ProcessBlock and GetMSG to the directional branches.
        /// </summary>
        public void CopyImpulseResponse(Vecfun DirImpulseResponse)
        {
            TdtFiltData[1] = new TdtFilt(DirImpulseResponse.GetLength, DirImpulseResponse);
        }

        /// <summary>
        /// Produces the model's response to a unit impulse at sample 0 and copies it, scaled by the
        /// desired handle's scale factor, into ImpulseResponse. goOn is not changed here.
        /// </summary>
        public void ProcessBlockImpulseResponse(ref bool goOn, ref Vecfun ImpulseResponse)
        {

            Vecfun input = new Vecfun(blockSize);
            Vecfun delayIn = new Vecfun(blockSize);
            Vecfun modelOut = new Vecfun(blockSize);
            Vecfun OmniModelOut = new Vecfun(blockSize);
            Vecfun DirModelOut = new Vecfun(blockSize);
            Vecfun FeedbackSignal = new Vecfun(blockSize);
            Vecfun FrontDipoleRef = new Vecfun(blockSize);
            Vecfun RearDipoleRef = new Vecfun(blockSize);
            float scaleFactor;

            input.FloatCreateNoise(blockSize, LC_MAXIMUM_SAMPLE_VALUE, ref seed);
            input.FloatSet(input.array, 0, ref seed);
            // The rest of the block comes from FloatSet with the seed. Only sample 0 is forced to
            // the unit impulse.
            input.array[0] = 1;


            if (TdtFiltData[2] == null)
            {
                TdtFiltData[0].FilterBlock(input, ref OmniModelOut);
                TdtFiltData[1].FilterBlock(input, ref DirModelOut);
                // The impulse is cleared after the path filters have consumed it, so the WOLA
                // input block carries no impulse.
                input.array[0] = 0.00f;

                // Adaptation is forced off so this pass reads the model without moving it. The
                // flag stays false for later ProcessBlock calls.
                wolaFdafupdateYesNo = false;

                WolaAfData.ProcessBlockTime(input, OmniModelOut, DirModelOut, steeringVector, betaInit, wolaFdafupdateYesNo, ref inputHandle, ref desiredOmniHandle,
                                            ref desiredDirHandle, ref desiredHandle, ref FeedbackSignal, ref modelOut);

                scaleFactor = (float)desiredHandle.GetScaleFactor;
            }
            else
            {
                TdtFiltData[0].FilterBlock(input, ref OmniModelOut);
                TdtFiltData[1].FilterBlock(input, ref FrontDipoleRef);
                TdtFiltData[2].FilterBlock(input, ref RearDipoleRef);
                input.array[0] = 0.00f;

                wolaFdafupdateYesNo = false;

                // The JMA branch passes delayIn, which was only allocated and never written here,
                // as the WOLA input.
                WolaAfData.ProcessBlockTime(delayIn, OmniModelOut, FrontDipoleRef, RearDipoleRef, jma_OmniWeights, jma_FrontDipoleWeights, jma_RearDipoleWeights, 
                                            wolaFdafupdateYesNo, ref inputHandle, ref desiredOmniHandle, ref desiredFrontDipoleHandle, ref desiredRearDipoleHandle,
                                            ref desiredDirHandle, ref desiredHandle, ref FeedbackSignal, ref modelOut);

                scaleFactor = (float)desiredHandle.GetScaleFactor;
            }
            modelOut.FloatScale(modelOut.GetLength, 0, scaleFactor);
            ImpulseResponse.FloatCopy(modelOut.GetLength, 0, 0, modelOut);
        }

        /// <summary>
        /// Returns the current LC filter coefficients in a Vecfun.
        /// Assumes samples coefficients were sent to the WolaFDAF, not just rounded.
        /// Format is always 32 bit since Roundfixedpoint should have rounded it before sending.
        /// </summary>
        public Vecfun GetWolaFdafCoefficients
        {
            get
            {
                float real, imag;
                uint index = 0;
                // Get an instance of WolaAf Coefficients.
                WolaFunComplexMatrix coefficients = WolaAfData.GetCoefficients;
                // Sized for 3 taps times 16 complex bins, interleaved real then imaginary per bin.
                // Example: tap 1, bin 2 lands at index (1*16 + 2) * 2 = 36.
                Vecfun rtn = new Vecfun(WOLA_FDAF_ARRAY_LENGTH);

                for (uint tap = 0; tap < WolaAfData.GetNumberOfTaps; tap++)
                    for (uint fftBin = 0; fftBin < WolaAfData.GetFftLength / 2; fftBin++)
                    {
                        real = (float)coefficients.complexMatrix[tap].ComplexGetRealValue(fftBin);
                        imag = (float)coefficients.complexMatrix[tap].ComplexGetImagValue(fftBin);

                        rtn.FloatSetValue(real, index++);
                        rtn.FloatSetValue(imag, index++);
                    }
                return rtn;
            }
        }

        /// <summary>
        /// Returns the current NLMS filter coefficient in a Vecfun
        /// Assumes all the samples coefficients are sent to the NLMS and not just rounded.
        /// </summary>
        public Vecfun GetNlmsCoefficient
        {
            get
            {
                return NlmsData.Coefficient;
            }
        }

        /// <summary>
        /// Gets MSG for optimal gain and HIAST.
        /// </summary>
        /// <param name="numberOfMSGbins">
        /// Number of MSG values to calculate, typically 17 or 41.
        /// </param>
        /// <param name="validMSGoff">
        /// True if WolaFDAF coefficients valid.
        /// </param>
        /// <param name="validMSGon">
        /// True if NLMS coefficient valid.
        /// </param>
        /// <param name="msgdBoff">
        /// WolaFDAF MSG values in dB to set.
        /// </param>
        /// <param name="msgdBon">
        /// NLMS MSG values in dB to set.
        /// </param>
        public void GetMSG(uint numberOfMSGbins, bool validMSGoff, bool validMSGon, ref Vecfun msgdBoff, ref Vecfun msgdBon, Vecfun frequencyRel)
        {
            Vecfun coefficients;
            Vecfun msgFulldB;
            Vecfun frequencyRelLong;
            uint fftLength;
            uint firstStage;

            // With a second path present, the off MSG uses TdtFiltData[1], the directional path,
            // instead of the omni one.
            if (TdtFiltData[1] == null)
                firstStage = 0;
            else
                firstStage = 1;

            // Smallest power of two, at least 4, not below the longer of the model filter and the
            // NLMS. Example: max(88, 152) = 152 gives 256.
            fftLength = 4;
            while (fftLength < Math.Max(TdtFiltData[firstStage].GetFilterLength, NlmsData.Length))
            {
                fftLength *= 2;
            }

            coefficients = new Vecfun(fftLength);

            if (validMSGoff)
            {
                uint start = 0;
                // Use TDT filter coefficients to estimate MSG
                Vecfun wolafdafCoefs = TdtFiltData[firstStage].GetCoefficients;
                CalculateMSG(wolafdafCoefs, fftLength, ref coefficients);

                // Saturate at LC_MAX_MAX_STABLE_GAIN_DB, because
                // sigmoid interpolation can increase gain in that
                // area.
                coefficients.FloatMinimum(coefficients, fftLength,
                                          LC_MAX_MAX_STABLE_GAIN_DB,
                                          ref start);
                // Ensure minumum 0dB gain
                coefficients.FloatMaximum(coefficients, fftLength, LC_MIN_MAX_STABLE_GAIN_DB, ref start);
            }
            else
            {
                // When marked invalid the curve is all zero, so the output reflects 0 dB before
                // any adjustment.
                coefficients.FloatSetValue(0, fftLength);
            }

            msgFulldB = new Vecfun(WOLA_FDAF_NUMBER_OF_BINS);
            frequencyRelLong = new Vecfun(WOLA_FDAF_NUMBER_OF_BINS);

            // Arguments are crossed relative to LF_GetMinimumMSG's parameter names.
            // frequencyRelLong receives the per-band minimum MSG in dB, and msgFulldB receives the
            // band frequencies.
            LF_GetMinimumMSG(fftLength, WOLA_FDAF_NUMBER_OF_BINS, coefficients, ref frequencyRelLong, ref msgFulldB);
            if (validMSGoff == true)
            {
                // Because of that crossing, this subtracts receiver linearity in dB from the MSG
                // values. An empty ReceiverLinearitydB gives length zero, so nothing is
                // subtracted.
                frequencyRelLong.FloatSubtract(GetReceiverLinearitydBlength, frequencyRelLong, ReceiverLinearitydB);
            }
            // Crossed again, so LF_Interpolate gets the MSG values as msgdBmin and the frequencies
            // as frequencyRelMin.
            LF_Interpolate(frequencyRelLong, msgFulldB, WOLA_FDAF_NUMBER_OF_BINS,
                           numberOfMSGbins, ref msgdBoff, frequencyRel);

            if (validMSGon)
            {
                uint start = 0;
                // Use NLMS to estimate MSG
                Vecfun nlmsCoef = NlmsData.Coefficient;

                CalculateMSG(nlmsCoef, fftLength, ref coefficients);

                // Saturate at LC_MAX_MAX_STABLE_GAIN_DB, because
                // sigmoid interpolation can increase gain in that
                // area.
                coefficients.FloatMinimum(coefficients, fftLength,
                                          LC_MAX_MAX_STABLE_GAIN_DB,
                                          ref start);
                // Ensure minumum 0dB gain
                coefficients.FloatMaximum(coefficients, fftLength, LC_MIN_MAX_STABLE_GAIN_DB, ref start);
            }
            else
            {
                coefficients.FloatZero(fftLength);
            }

            LF_GetMinimumMSG(fftLength, WOLA_FDAF_NUMBER_OF_BINS, coefficients, ref frequencyRelLong, ref msgFulldB);
            if (validMSGon == true)
            {
                frequencyRelLong.FloatSubtract(GetReceiverLinearitydBlength, frequencyRelLong, ReceiverLinearitydB);
            }
            LF_Interpolate(frequencyRelLong, msgFulldB, WOLA_FDAF_NUMBER_OF_BINS,
                           numberOfMSGbins, ref msgdBon, frequencyRel);
        }

        /// <summary>
        /// Directional variant. It computes the off MSG from DirImpulseResponse, for example one
        /// produced by ProcessBlockImpulseResponse. It also subtracts GainCompVector from both
        /// curves, using the gain compensation vector's length as the count.
        /// </summary>
        public void GetMSG(uint numberOfMSGbins, bool validMSGoff, bool validMSGon, ref Vecfun msgdBoff, ref Vecfun msgdBon, Vecfun frequencyRel, Vecfun GainCompVector,
                           Vecfun DirImpulseResponse)
        {
            Vecfun coefficients;
            Vecfun msgFulldB;
            Vecfun frequencyRelLong;
            uint fftLength;
            uint firstStage;

            if (TdtFiltData[1] == null)
                firstStage = 0;
            else
                firstStage = 1;

            fftLength = 4;
            while (fftLength < Math.Max(TdtFiltData[firstStage].GetFilterLength, NlmsData.Length))
            {
                fftLength *= 2;
            }

            // Doubled zero-padding for the directional response. Example: 152 taps give 512.
            fftLength *= 2;

            coefficients = new Vecfun(fftLength);

            if (validMSGoff)
            {
                uint start = 0;
                // Use TDT filter coefficients to estimate MSG
                CalculateMSG(DirImpulseResponse, fftLength, ref coefficients);

                // Saturate at LC_MAX_MAX_STABLE_GAIN_DB, because
                // sigmoid interpolation can increase gain in that
                // area.
                coefficients.FloatMinimum(coefficients, fftLength,
                                          LC_MAX_MAX_STABLE_GAIN_DB,
                                          ref start);
                // Ensure minumum 0dB gain
                coefficients.FloatMaximum(coefficients, fftLength, LC_MIN_MAX_STABLE_GAIN_DB, ref start);
            }
            else
            {
                coefficients.FloatSetValue(0, fftLength);
            }

            msgFulldB = new Vecfun(WOLA_FDAF_NUMBER_OF_BINS);
            frequencyRelLong = new Vecfun(WOLA_FDAF_NUMBER_OF_BINS);

            LF_GetMinimumMSG(fftLength, WOLA_FDAF_NUMBER_OF_BINS, coefficients, ref frequencyRelLong, ref msgFulldB);
            if (validMSGoff == true)
            {
                frequencyRelLong.FloatSubtract(GetReceiverLinearitydBlength, frequencyRelLong, ReceiverLinearitydB);
                // This count is the gain compensation vector's own length.
                frequencyRelLong.FloatSubtract(GainCompVector.GetLength, frequencyRelLong, GainCompVector);
            }
            LF_Interpolate(frequencyRelLong, msgFulldB, WOLA_FDAF_NUMBER_OF_BINS,
                           numberOfMSGbins, ref msgdBoff, frequencyRel);

            if (validMSGon)
            {
                uint start = 0;
                // Use NLMS to estimate MSG
                Vecfun nlmsCoef = NlmsData.Coefficient;

                CalculateMSG(nlmsCoef, fftLength, ref coefficients);

                // Saturate at LC_MAX_MAX_STABLE_GAIN_DB, because
                // sigmoid interpolation can increase gain in that
                // area.
                coefficients.FloatMinimum(coefficients, fftLength,
                                          LC_MAX_MAX_STABLE_GAIN_DB,
                                          ref start);
                // Ensure minumum 0dB gain
                coefficients.FloatMaximum(coefficients, fftLength, LC_MIN_MAX_STABLE_GAIN_DB, ref start);
            }
            else
            {
                coefficients.FloatZero(fftLength);
            }

            LF_GetMinimumMSG(fftLength, WOLA_FDAF_NUMBER_OF_BINS, coefficients, ref frequencyRelLong, ref msgFulldB);
            if (validMSGon == true)
            {
                frequencyRelLong.FloatSubtract(GetReceiverLinearitydBlength, frequencyRelLong, ReceiverLinearitydB);
                frequencyRelLong.FloatSubtract(GainCompVector.GetLength, frequencyRelLong, GainCompVector);
            }
            LF_Interpolate(frequencyRelLong, msgFulldB, WOLA_FDAF_NUMBER_OF_BINS,
                           numberOfMSGbins, ref msgdBon, frequencyRel);
        }

        /// <summary>
        /// MSG per FFT bin as -10*log10(|H|^2) of the zero-padded filter, for bins 0..fftLength/2.
        /// A filter with |H| = 0.1 gives 20 dB. The coefficients must fit in fftLength.
        /// </summary>
        public void CalculateMSG(Vecfun coefficients, uint fftLength, ref Vecfun msgdB)
        {
            FFT fftTwin = new FFT(fftLength);

            msgdB.FloatZero(fftLength);
            msgdB.FloatCopy(coefficients.GetLength, 0, 0, coefficients);
            fftTwin.RealInputFFT(msgdB, ref msgdB);
            fftTwin.CalcPower(msgdB, ref msgdB);
            // A bin with zero power goes through log10 of zero, and the resulting value is then
            // clamped by the caller.
            msgdB.FloatdB10(fftLength / 2 + 1, msgdB);
            msgdB.FloatScale(fftLength / 2 + 1, 0, -1.0f);
            // Excluding bin 1 values seems to give curve that is much more representative
            // when the coefficients are zero-padded
            msgdB.FloatZero(fftLength / 2 - 1, fftLength / 2 + 1);
        }
        /// <summary>
        /// Sets first coefficient in WolaFDAF tat should be updated.
        /// </summary>
        public uint FirstCoefficientToUpdate
        {
            get
            {
                return WolaAfData.FirstCoefficientToUpdate;
            }
            set
            {
                WolaAfData.FirstCoefficientToUpdate = value;
            }
        }

        /// <summary>
        /// Sets the receiver linearity weights to be used in conjunction with MSG calculations.
        /// Setting value to zero length clears receiver linearity processing.
        /// </summary>
        public Vecfun ReceiverLinearitydB
        {
            get
            {
                return (receiverLinearitydB);
            }
            set
            {
                receiverLinearitydB = value;
            }
        }

        public uint GetReceiverLinearitydBlength
        {
            get
            {
                return (receiverLinearitydB.GetLength);
            }
        }

        /// <summary>
        /// Sets Galteto window for WOLA
        /// </summary>
        public void SetGaltetoWindow()
        {
            // Only the input and the main desired handle get the Galteto window. The omni,
            // directional and dipole desired handles keep their default.
            inputHandle.SetGaltetoWindow();
            desiredHandle.SetGaltetoWindow();

        }

        /// <summary>
        /// Set the number of taps to update in the WolaFDAF.
        /// </summary>
        public uint NumberOfWolaFDAFTapsToUpdate
        {
            get { return (WolaAfData.NumberOfTapsToUpdate); }
            set { WolaAfData.NumberOfTapsToUpdate = value; }
        }

        /// <summary>
        /// Set the which taps to update in the WolaFDAF.
        /// </summary>
        public uint[] WhichWolaFDAFTapsToUpdate
        {
            get { return (WolaAfData.WhichTapsToUpdate); }
            set { WolaAfData.WhichTapsToUpdate = value; }
        }

        /// <summary>
        /// Set the number of bits to be used in WOLA-FDAF.
        /// Zero means no rounding (full precision).
        /// </summary>
        public uint CoefRound
        {
            get { return (WolaAfData.CoefRound); }
            set { WolaAfData.CoefRound = value; }
        }

        /// <summary>
        /// Reduces fftLength/2+1 MSG bins to numberOfMSGbins bands spaced evenly from 0 to 1 in
        /// relative frequency. Each band takes the minimum of the full bins nearer its own point
        /// than the next one. Example: 129 bins to 17 bands, with full bin k at k/128. Band 0 takes
        /// k = 0..3, and band i takes k &lt; 8i + 4.
        /// </summary>
        private static void LF_GetMinimumMSG(uint fftLength,
                                             uint numberOfMSGbins,
                                             Vecfun msgFulldB,
                                             ref Vecfun msgShortdB,
                                             ref Vecfun frequencyRel)
        {
            uint msgFulldBIndex = fftLength / 2 + 1;
            uint binlowBound = 0;
            float msgMin, frequencyLow, binHighBound, frequency;

            // Stops early when the full bins run out. Bands left over keep whatever values the
            // outputs already held.
            for (uint i = 0; i < numberOfMSGbins && binlowBound < msgFulldBIndex; i++)
            {
                frequencyLow = (float)(i) / (float)(numberOfMSGbins - 1);
                binHighBound = (float)(i + 1) / (float)(numberOfMSGbins - 1);
                // Seeded with the first bin of the band, so a band whose first bin already fails
                // the nearness test still reports that single bin.
                msgMin = msgFulldB.array[binlowBound];
                frequency = (float)(binlowBound) / (float)(msgFulldBIndex - 1);
                while (((frequency - frequencyLow) < (binHighBound - frequency)) && (binlowBound < msgFulldBIndex))
                {
                    msgMin = Math.Min(msgMin, msgFulldB.array[binlowBound]);
                    binlowBound++;
                    frequency = (float)(binlowBound) / (float)(msgFulldBIndex - 1);
                }
                msgShortdB.FloatSetValue(msgMin, i);
                frequencyRel.FloatSetValue(frequencyLow, i);
            }
        }
        private static void LF_Interpolate(Vecfun msgdBmin, Vecfun frequencyRelMin, uint numberOfMSGminBins,
                                           uint numberOfMSGbins, ref Vecfun msgdB, Vecfun frequencyRel)
        {
            // Fixed to sigmoid. Any other value leaves msgdB unchanged.
            uint interpMethod = 2;

            switch (interpMethod)
            {
                case 1: // Linear interpolation
                    msgdB.FloatLinearInterpolate(frequencyRelMin, msgdBmin, numberOfMSGminBins,
                                                frequencyRel, numberOfMSGbins);
                    break;
                case 2: // Sigmoid interpolation
                    msgdB.FloatInterpolateSigmoid(frequencyRelMin, msgdBmin, numberOfMSGminBins,
                                                frequencyRel, numberOfMSGbins, LC_SIGMOID_TAU);
                    break;
            }
        }
    }
}
