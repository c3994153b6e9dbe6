/*
 * Runs the maximum-stable-gain prediction for the omni and directional feedback paths, each
 * through its own MsgPred instance, and grades the results. The constructor calls three steps in
 * order. LF_Init checks both impulse responses and sets up the MsgPred objects. LF_Main feeds
 * blocks to both until neither wants more. LF_Close derives validity from the ERLE values, fills
 * the frequency axis, and gathers filter coefficients and MSG curves into the caller's vectors.
 * Erle reads the two MsgPred objects, which exist once the constructor has run.
 */
using System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
    public partial class MsgPred_EstimateMSG
    {
        /// <summary>
        /// Maximum absolute value for impulse response valid check.
        /// </summary>
        public const float LC_MAX_VALUE = 0.125f;

        /// <summary>
        /// Minimum absolute value for impulse response determine if impulse response is zeros.
        /// </summary>
        public const float LC_NONZERO_VALUE = 3.8146973e-6f;

        /// <summary>
        /// Number of inputs filters.
        /// </summary>
        public const int NUMBER_OF_INPUT_FILTERS = 2;

        /// <summary>
        /// Number of MSGpred adaptive filters.
        /// </summary>
        public const int NUMBER_OF_ADAPTIVE_FILTERS = 2;

        /// <summary>
        /// Number of ERLE values.
        /// </summary>
        public const int NUMBER_OF_ERLES = 4;

        /// <summary>
        /// ERLE WOLA for omni-directional processing.
        /// </summary>
        public const int OMNI_WOLA_ERLE_INDEX = 0;

        /// <summary>
        /// ERLE NLMSMR for omni-directional processing.
        /// </summary>
        public const int OMNI_NLMS_ERLE_INDEX = 1;

        /// <summary>
        /// ERLE WOLA for directional processing.
        /// </summary>
        public const int DIR_WOLA_ERLE_INDEX = 2;

        /// <summary>
        /// ERLE NLMSMR for directional processing.
        /// </summary>
        public const int DIR_NLMS_ERLE_INDEX = 3;

        /// <summary>
        /// Sample frequency used in MSGpred.
        /// </summary>
        public const uint FSAMPLE_HZ = 16000;

        /// <summary>
        /// MSGpred block size.
        /// </summary>
        private const int LC_N_BLOCKSIZE = 256;

        /// <summary>
        /// Minimum WOLA-FDAF ERLE value for stable validity in dB.
        /// </summary>
        private const float LC_WOLA_ERLE_MIN_DB = 3.0f;

        /// <summary>
        /// Minimum NLMSMR ERLE value for stable validity in dB.
        /// </summary>
        private const float LC_NLMS_ERLE_MIN_DB = -200.0f;

        private const float LC_DC_FREQUENCY = 0.1f;


        /// <summary>
        /// Start analyzing relative frequencies above this value.
        /// </summary>
        private const float LC_FIRST_REL_FREQUENCY_TO_UPDATE = 0.125f;

        /// <summary>
        /// Tap count used both to check each impulse response and to size each MsgPred.
        /// </summary>
        private const uint LC_N_TAPS_MAX = 128;

        private MsgPred MsgPredDataOmni;
        private MsgPred MsgPredDataDir;

        /// <summary>
        /// The three steps share only the MsgPred fields and the local flags passed between them,
        /// so they must run in this order.
        /// </summary>
        public MsgPred_EstimateMSG(
            Vecfun hOmni,
            Vecfun hDir,
            uint nBulkdelay,
            bool validBulkdelay,
            Vecfun receiverLinearitydB,
            ref Vecfun hFomni,
            ref Vecfun hFdir,
            ref Vecfun MSGomniOff,
            ref Vecfun MSGomniOn,
            ref Vecfun MSGdirOff,
            ref Vecfun MSGdirOn,
            ref Vecfun frequencyHz,
            ref bool[] successValue)
        {
            bool validImpulseResponseOmni = false;
            bool validImpulseResponseDir = false;
            bool allZeroImpulseResponseOmniYesNo = false;
            bool allZeroImpulseResponseDirYesNo = false;

            LF_Init(hOmni, hDir, nBulkdelay, validBulkdelay, receiverLinearitydB, ref validImpulseResponseOmni,
                ref validImpulseResponseDir, ref allZeroImpulseResponseOmniYesNo, ref allZeroImpulseResponseDirYesNo);

            LF_Main(validBulkdelay, validImpulseResponseOmni, validImpulseResponseDir);

            LF_Close(validBulkdelay, validImpulseResponseOmni, validImpulseResponseDir,
                allZeroImpulseResponseOmniYesNo, allZeroImpulseResponseDirYesNo,
                ref hFomni, ref hFdir, ref MSGomniOff, ref MSGomniOn, ref MSGdirOff, ref MSGdirOn,
                ref frequencyHz, ref successValue);
        }

        /// <summary>
        /// ERLE value for omni-directional and directional processing for WOLA-FDAF and NLMS-MR.
        /// </summary>
        public float[] Erle
        {
            get
            {
                // The order matches the ERLE index constants: omni WOLA-FDAF, omni NLMS-MR,
                // directional WOLA-FDAF, directional NLMS-MR.
                return new float[NUMBER_OF_ERLES] { MsgPredDataOmni.wolaFdafERLE, MsgPredDataOmni.nlmsERLE, 
                    MsgPredDataDir.wolaFdafERLE, MsgPredDataDir.nlmsERLE };
            }
        }

        private void LF_Init(
            Vecfun hOmni,
            Vecfun hDir,
            uint nBulkdelay,
            bool validBulkdelay,
            Vecfun receiverLinearitydB,
            ref bool validImpulseResponseOmni,
            ref bool validImpulseResponseDir,
            ref bool allZeroImpulseResponseOmniYesNo,
            ref bool allZeroImpulseResponseDirYesNo)

        {
            int firstInd;

            // A response is usable when its first 128 taps pass the 0.125 magnitude limit and the
            // zero-threshold check. All-zero status is tracked separately because LF_Close still
            // reports an all-zero path as valid.
            validImpulseResponseOmni = hOmni.FloatCheckVector(LC_N_TAPS_MAX, LC_MAX_VALUE, LC_NONZERO_VALUE);
            validImpulseResponseDir = hDir.FloatCheckVector(LC_N_TAPS_MAX, LC_MAX_VALUE, LC_NONZERO_VALUE);
            allZeroImpulseResponseOmniYesNo = hOmni.FloatCheckAllZeroVector(hOmni.GetLength, LC_NONZERO_VALUE);
            allZeroImpulseResponseDirYesNo = hDir.FloatCheckAllZeroVector(hDir.GetLength, LC_NONZERO_VALUE);

            // Omni
            MsgPredDataOmni = new MsgPred(LC_N_TAPS_MAX, hOmni, nBulkdelay, LC_N_BLOCKSIZE, FSAMPLE_HZ);

            // Dir
            MsgPredDataDir = new MsgPred(LC_N_TAPS_MAX, hDir, nBulkdelay, LC_N_BLOCKSIZE, FSAMPLE_HZ);

            // Determine the maximum stable gain bin for which to start the analysis.
            firstInd = 0;
            // Finds the first bin of a 16-bin grid whose centre, (firstInd + 0.5) × 0.0625,
            // reaches 0.125. Bin 0 is at 0.03125, bin 1 at 0.09375 and bin 2 at 0.15625, so
            // firstInd ends at 2. The cap of 16 bounds the loop.
            float df = 0.0625f;
            for (; ((firstInd + 0.5) * df < LC_FIRST_REL_FREQUENCY_TO_UPDATE) && (firstInd < 16); ++firstInd)
            {
            }

            MsgPredDataOmni.FirstCoefficientToUpdate = (uint)firstInd;
            // Both MsgPred objects are given the same receiver linearity vector.
            MsgPredDataOmni.ReceiverLinearitydB = receiverLinearitydB;

            MsgPredDataDir.FirstCoefficientToUpdate = (uint)firstInd;
            MsgPredDataDir.ReceiverLinearitydB = receiverLinearitydB;
        }

        /// <summary>
        /// Runs block processing while either path is active. A path starts active only with a
        /// valid impulse response and a valid bulk delay; if neither path qualifies, no block is
        /// processed.
        /// </summary>
        private void LF_Main(
            bool validBulkdelay,
            bool validImpulseResponseOmni,
            bool validImpulseResponseDir)
        {
            // Omni
            bool processOmni;
            // Dir
            bool processDir;
            // A real candidate for processing.
            bool isValidImage;

            if (validImpulseResponseOmni && (validBulkdelay != false))
            {
                // For no input signals, we trust the presence of a 'valid image', i.e. a bulk delay and a 'safe' IR.
                // For input signals, update
                processOmni = true;
            }
            else
            {
                processOmni = false;
            }

            if (validImpulseResponseDir && (validBulkdelay != false))
            {
                // For no input signals, we trust the presence of a 'valid image', i.e. a bulk delay and a 'safe' IR.
                // For input signals, update
                processDir = true;
            }
            else
            {
                processDir = false;
            }


            if (processOmni || processDir)
            {
                isValidImage = true;
            }
            else
            {
                isValidImage = false;
            }

            while (isValidImage)
            {
                // Both objects get a call on every pass, including one whose flag is already
                // false. The loop ends only once ProcessBlock has cleared both flags.
                MsgPredDataOmni.ProcessBlock(ref processOmni);
                MsgPredDataDir.ProcessBlock(ref processDir);

                if (!processOmni && !processDir)
                {
                    isValidImage = false;
                }
            }
        }

        /// <summary>
        /// Turns the validity inputs and ERLE values into the eight flags, fills the frequency
        /// axis, and collects the coefficients and MSG curves.
        /// </summary>
        private void LF_Close(
            bool validBulkdelay,
            bool validImpulseResponseOmni,
            bool validImpulseResponseDir,
            bool allZeroImpulseResponseOmniYesNo,
            bool allZeroImpulseResponseDirYesNo,
            ref Vecfun hFomni,
            ref Vecfun hFdir,
            ref Vecfun MSGomniOff,
            ref Vecfun MSGomniOn,
            ref Vecfun MSGdirOff,
            ref Vecfun MSGdirOn,
            ref Vecfun frequencyHz,
            ref bool[] successValue)
        {
            // Omni
            bool validWOLAFDAFcoefficientsOmni = false;
            bool validMSGoffOmni = false;
            bool validMSGonOmni = false;

            // Dir
            bool validWOLAFDAFcoefficientsDir = false;
            bool validMSGoffDir = false;
            bool validMSGonDir = false;

            bool validFrequency = false;

            // WOLA-FDAF coefficients need a valid response and bulk delay plus an ERLE above 3 dB.
            // MSG off needs only the valid response and delay. MSG on needs valid coefficients
            // plus an NLMS-MR ERLE above -200 dB. An all-zero response makes each of these true
            // regardless.
            validWOLAFDAFcoefficientsOmni = LF_CheckValidityWolaCoef(validImpulseResponseOmni, validBulkdelay, MsgPredDataOmni.wolaFdafERLE, allZeroImpulseResponseOmniYesNo);
            validWOLAFDAFcoefficientsDir = LF_CheckValidityWolaCoef(validImpulseResponseDir, validBulkdelay, MsgPredDataDir.wolaFdafERLE, allZeroImpulseResponseDirYesNo);
            validMSGoffOmni = LF_CheckValidityMSGoff(validImpulseResponseOmni, validBulkdelay, allZeroImpulseResponseOmniYesNo);
            validMSGonOmni = LF_CheckValidityMSGon(validWOLAFDAFcoefficientsOmni, MsgPredDataOmni.nlmsERLE, allZeroImpulseResponseOmniYesNo);
            validMSGoffDir = LF_CheckValidityMSGoff(validImpulseResponseDir, validBulkdelay, allZeroImpulseResponseDirYesNo);
            validMSGonDir = LF_CheckValidityMSGon(validWOLAFDAFcoefficientsDir, MsgPredDataDir.nlmsERLE, allZeroImpulseResponseDirYesNo);

            if (validImpulseResponseOmni)
            {
                if (validBulkdelay)
                {
                    validBulkdelay = true;
                }
            }

            //---------- create plant transfer function and MSG for display
            MakeInspireFrequencies inspireFrequency = new MakeInspireFrequencies();
            Vecfun frequencyToConvert = inspireFrequency.GetFrequency;
            // The frequencies are copied in Hz before the scaling below, so the caller's
            // frequencyHz stays in Hz while MsgPred receives normalised values. The axis counts as
            // valid only when its length matches the generated one.
            frequencyHz.FloatCopy(frequencyHz.GetLength, 0, 0, frequencyToConvert);

            if (frequencyHz.GetLength == frequencyToConvert.GetLength)
            {
                validFrequency = true;
            }
            else
            {
                validFrequency = false;
            }

            // Scales by 2 / 16000, so 4000 Hz becomes 0.5 and 8000 Hz becomes 1.0.
            frequencyToConvert.FloatScale(frequencyToConvert.GetLength, 0, 2.0f / FSAMPLE_HZ);

            hFomni = MsgPredDataOmni.GetWolaFdafCoefficients;
            // An all-zero path is passed to GetMSG as invalid, even though its success flags may
            // read true.
            MsgPredDataOmni.GetMSG(frequencyToConvert.GetLength,
                validMSGoffOmni && (!allZeroImpulseResponseOmniYesNo), validMSGonOmni && (!allZeroImpulseResponseOmniYesNo),
                ref MSGomniOff, ref MSGomniOn, frequencyToConvert);

            hFdir = MsgPredDataDir.GetWolaFdafCoefficients;
            MsgPredDataDir.GetMSG(frequencyToConvert.GetLength,
                validMSGoffDir && (!allZeroImpulseResponseDirYesNo), validMSGonDir && (!allZeroImpulseResponseDirYesNo),
                ref MSGdirOff, ref MSGdirOn, frequencyToConvert);

            // The constructor arguments follow the same flag order that OverallSuccess expects for
            // slots 8 to 15.
            MaxStableGainSuccess stableGainSuccess = new MaxStableGainSuccess(validBulkdelay, validWOLAFDAFcoefficientsOmni, validWOLAFDAFcoefficientsDir,
                validMSGoffOmni, validMSGonOmni, validMSGoffDir, validMSGonDir, validFrequency, ref successValue);
        }

        /// <summary>
        /// Coefficients pass with a valid response, a valid bulk delay, and 10·log10(ERLE) above 3
        /// dB. An ERLE of 2.0 gives about 3.01 dB and passes, while 1.99 gives about 2.99 dB and
        /// fails. A zero ERLE gives negative infinity and fails. An all-zero response passes in
        /// every case.
        /// </summary>
        private bool LF_CheckValidityWolaCoef(bool validImpulseResponse, bool validBulkdelay, float wolaFdafERLE, bool allZeroImpulseResponseYesNo)
        {
            bool valid = false;

            if (validImpulseResponse && (validBulkdelay != false))
            {
                valid = true;
            }
            else
            {
                valid = false;
            }

            if (valid && (10 * (float)Math.Log10(wolaFdafERLE) > LC_WOLA_ERLE_MIN_DB))
            {
                valid = true;
            }
            else if (allZeroImpulseResponseYesNo)
            {
                valid = true;
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        private bool LF_CheckValidityMSGoff(bool validImpulseResponse, bool validBulkdelay, bool allZeroImpulseResponseYesNo)
        {
            bool valid = true;

            if (validImpulseResponse && (validBulkdelay != false))
            {
                valid = true;
            }
            else if (allZeroImpulseResponseYesNo)
            {
                valid = true;
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Starts from the WOLA-FDAF result and additionally requires an NLMS-MR ERLE above -200
        /// dB, which is a ratio above 1e-20. Zero gives negative infinity and a negative ratio
        /// gives NaN; both fail unless the response is all zero.
        /// </summary>
        private bool LF_CheckValidityMSGon(bool validWOLAFDAFcoef, float nlmsERLE, bool allZeroImpulseResponseYesNo)
        {
            bool valid = validWOLAFDAFcoef;

            if (valid && (10 * (float)Math.Log10(nlmsERLE) > LC_NLMS_ERLE_MIN_DB))
            {
                valid = true;
            }
            else if (allZeroImpulseResponseYesNo)
            {
                valid = true;
            }
            else
            {
                valid = false;
            }

            return valid;
        }
    }
}
