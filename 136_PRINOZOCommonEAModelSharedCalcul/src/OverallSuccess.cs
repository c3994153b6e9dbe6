using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
    /// <summary>
    /// Class for combining the result of multiple firmware and inspire calculations.
    /// </summary>
    public class OverallSuccess
    {
        /// <summary>
        /// Number of flags to determine the overall success value.
        /// </summary>
        public const uint VALIDITY_FLAGS = 16;

        /// <summary>
        /// Index of firmware p1 omni.
        /// </summary>
        public const uint FIRMWARE1_OMNI_POS = 0;

        /// <summary>
        /// Index of firmware p2 omni.
        /// </summary>
        public const uint FIRMWARE2_OMNI_POS = 1;

        /// <summary>
        /// Index of firmware p3 omni.
        /// </summary>
        public const uint FIRMWARE3_OMNI_POS = 2;

        /// <summary>
        /// Index of firmware p4 omni.
        /// </summary>
        public const uint FIRMWARE4_OMNI_POS = 3;

        /// <summary>
        /// Index of firmware p1 dir.
        /// </summary>
        public const uint FIRMWARE1_DIR_POS = 4;

        /// <summary>
        /// Index of firmware p2 dir.
        /// </summary>
        public const uint FIRMWARE2_DIR_POS = 5;

        /// <summary>
        /// Index of firmware p3 dir.
        /// </summary>
        public const uint FIRMWARE3_DIR_POS = 6;

        /// <summary>
        /// Index of firmware p4 dir.
        /// </summary>
        public const uint FIRMWARE4_DIR_POS = 7;

        /// <summary>
        /// Index of bulkdelay.
        /// </summary>
        public const uint LC_BULKDELAY_POS = 8;

        /// <summary>
        /// Index of wola-fdaf omni.
        /// </summary>
        public const uint LC_WOLAFDAF_OMNI_POS = 9;

        /// <summary>
        /// Index of wola-fdaf dir.
        /// </summary>
        public const uint LC_WOLAFDAF_DIR_POS = 10;

        /// <summary>
        /// Index of MSG Off omni.
        /// </summary>
        public const uint LC_MSGOFF_OMNI_POS = 11;

        /// <summary>
        /// Index of MSG On omni.
        /// </summary>
        public const uint LC_MSGON_OMNI_POS = 12;

        /// <summary>
        /// Index of MSG Off dir.
        /// </summary>
        public const uint LC_MSGOFF_DIR_POS = 13;

        /// <summary>
        /// Index of MSG On dir.
        /// </summary>
        public const uint LC_MSGON_DIR_POS = 14;

        /// <summary>
        /// Index of frequency.
        /// </summary>
        public const uint LC_FREQUENCY_POS = 15;

        /// <summary>
        /// Flags 0..7 are firmware checks and 8..15 are the estimation results, laid out by the POS
        /// constants.
        /// </summary>
        private bool[] _overallSuccessValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public OverallSuccess()
        {
            this._overallSuccessValue = new bool[VALIDITY_FLAGS];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="overallSuccessValue"></param>
        public OverallSuccess(bool[] overallSuccessValue)
        {
            this._overallSuccessValue = new bool[VALIDITY_FLAGS];
            this.GetSetOverallSuccessValue = overallSuccessValue;
        }

        /// <summary>
        /// Indicator if the calculations are successful
        /// </summary>
        public bool[] GetSetOverallSuccessValue
        {
            // Returns a copy, so callers cannot change the stored flags.
            get
            {
                bool[] data = new bool[VALIDITY_FLAGS];
                this._overallSuccessValue.CopyTo(data, 0);
                return data;
            }

            // An 8-element array fills flags 8..15 only; a 16-element array replaces all flags;
            // any other length is ignored.
            set
            {
                if ((this._overallSuccessValue.Length > value.Length) && (value.Length == 8))
                {
                    this._overallSuccessValue[LC_BULKDELAY_POS] = value[0];
                    this._overallSuccessValue[LC_WOLAFDAF_OMNI_POS] = value[1];
                    this._overallSuccessValue[LC_WOLAFDAF_DIR_POS] = value[2];
                    this._overallSuccessValue[LC_MSGOFF_OMNI_POS] = value[3];
                    this._overallSuccessValue[LC_MSGON_OMNI_POS] = value[4];
                    this._overallSuccessValue[LC_MSGOFF_DIR_POS] = value[5];
                    this._overallSuccessValue[LC_MSGON_DIR_POS] = value[6];
                    this._overallSuccessValue[LC_FREQUENCY_POS] = value[7];
                }
                else if ((this._overallSuccessValue.Length == value.Length) && (value.Length == 16))
                {
                    value.CopyTo(this._overallSuccessValue, 0);
                }
            }
        }

        /// <summary>
        /// Indicator if the calculations are individually successful
        /// </summary>
        public void GetSuccessIndividual(
            ref bool validP1omni,
            ref bool validP2omni,
            ref bool validP3omni,
            ref bool validP4omni,
            ref bool validP1dir,
            ref bool validP2dir,
            ref bool validP3dir,
            ref bool validP4dir,
            ref bool validBulkdelay,
            ref bool validWOLAFDAFcoefOmni,
            ref bool validWOLAFDAFcoefDir,
            ref bool validMSGoffOmni,
            ref bool validMSGonOmni,
            ref bool validMSGoffDir,
            ref bool validMSGonDir,
            ref bool validFrequency)
        {
            validP1omni = this._overallSuccessValue[FIRMWARE1_OMNI_POS];
            validP2omni = this._overallSuccessValue[FIRMWARE2_OMNI_POS];
            validP3omni = this._overallSuccessValue[FIRMWARE3_OMNI_POS];
            validP4omni = this._overallSuccessValue[FIRMWARE4_OMNI_POS];
            validP1dir = this._overallSuccessValue[FIRMWARE1_DIR_POS];
            validP2dir = this._overallSuccessValue[FIRMWARE2_DIR_POS];
            validP3dir = this._overallSuccessValue[FIRMWARE3_DIR_POS];
            validP4dir = this._overallSuccessValue[FIRMWARE4_DIR_POS];
            validBulkdelay = this._overallSuccessValue[LC_BULKDELAY_POS];
            validWOLAFDAFcoefOmni = this._overallSuccessValue[LC_WOLAFDAF_OMNI_POS];
            validWOLAFDAFcoefDir = this._overallSuccessValue[LC_WOLAFDAF_DIR_POS];
            validMSGoffOmni = this._overallSuccessValue[LC_MSGOFF_OMNI_POS];
            validMSGonOmni = this._overallSuccessValue[LC_MSGON_OMNI_POS];
            validMSGoffDir = this._overallSuccessValue[LC_MSGOFF_DIR_POS];
            validMSGonDir = this._overallSuccessValue[LC_MSGON_DIR_POS];
            validFrequency = this._overallSuccessValue[LC_FREQUENCY_POS];
        }

        /// <summary>
        /// Get valid firmware status.
        /// </summary>
        public void ValidFirmware(
            ref bool validFirmwareYesNo)
        {
            // Only the eight firmware flags count here; the estimation flags are ignored.
            validFirmwareYesNo = this._overallSuccessValue[FIRMWARE1_OMNI_POS] &&
                                 this._overallSuccessValue[FIRMWARE2_OMNI_POS] &&
                                 this._overallSuccessValue[FIRMWARE3_OMNI_POS] &&
                                 this._overallSuccessValue[FIRMWARE4_OMNI_POS] &&
                                 this._overallSuccessValue[FIRMWARE1_DIR_POS] &&
                                 this._overallSuccessValue[FIRMWARE2_DIR_POS] &&
                                 this._overallSuccessValue[FIRMWARE3_DIR_POS] &&
                                 this._overallSuccessValue[FIRMWARE4_DIR_POS];
        }

        /// <summary>
        /// Get if all calculations were successful.
        /// </summary>
        public bool Valid()
        {
            bool valid = true;

            for (uint i = 0; i < VALIDITY_FLAGS; i++)
            {
                if (!this._overallSuccessValue[i])
                {
                    valid = false;
                }
            }

            return valid;
        }
    }
}
