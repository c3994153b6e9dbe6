namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    using System.Collections.Generic;
    using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

    /// <summary>
    /// The results from AVS calculations.
    /// </summary>
    public class MaxStableGainResults
    {
        /// <summary>
        /// The field to back <see cref="ErledB"/>.
        /// </summary>
        private readonly double[] _erledB;

        /// <summary>
        /// The field to back <see cref="SuccessValue"/>.
        /// </summary>
        private readonly bool[] _successValue;

        /// <summary>
        /// The field to back <see cref="FrequencyHz"/>.
        /// </summary>
        private readonly double[] _frequencyHz;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStableGainResults"/> class.
        /// </summary>
        /// <param name="timeDomainFilters">The value to assign to <see cref="TimeDomainFilter"/>.</param>
        /// <param name="bulkDelay">The value to assign to <see cref="BulkDelay"/>.</param>
        /// <param name="subBandFilters">The value to assign to <see cref="SubBandFilters"/>.</param>
        /// <param name="fbcOnOmniCurve">The value to assign to <see cref="FbcOnOmniCurve"/>.</param>
        /// <param name="fbcOnDirectionalCurve">The value to assign to <see cref="FbcOnDirectionalCurve"/>.</param>
        /// <param name="fbcOffOmniCurve">The value to assign to <see cref="FbcOffOmniCurve"/>.</param>
        /// <param name="fbcOffDirectionalCurve">The value to assign to <see cref="FbcOffDirectionalCurve"/>.</param>
        /// <param name="frequencyHz">The value to assign to <see cref="FrequencyHz"/>.</param>
        /// <param name="validity">The value to assign to <see cref="Validity"/>.</param>
        /// <param name="successValue">The value to assign to <see cref="SuccessValue"/>.</param>
        /// <param name="erledB">The value to assign to <see cref="ErledB"/>.</param>
        public MaxStableGainResults(double[][] timeDomainFilters, double bulkDelay, double[][] subBandFilters, double[] fbcOnOmniCurve, double[] fbcOnDirectionalCurve, double[] fbcOffOmniCurve, double[] fbcOffDirectionalCurve, double[] frequencyHz, MaxStableGainValidity validity, bool[] successValue, double[] erledB)
        {
            // For a jagged array, GetLength(0) is the number of rows. A null argument throws here,
            // before anything is assigned.
            uint numberOfTimeDomainFilters = (uint)timeDomainFilters.GetLength(0);

            // Rows are allocated to each source row's length. The CopyTo below then writes into
            // the outer array only.
            this.TimeDomainFilter = new double[numberOfTimeDomainFilters][];
            for (uint iTdf = 0; iTdf < numberOfTimeDomainFilters; iTdf++)
            {
                this.TimeDomainFilter[iTdf] = new double[timeDomainFilters[iTdf].Length];
            }

            uint numberOfSubBandFilters = (uint)subBandFilters.GetLength(0);

            this.SubBandFilters = new double[numberOfSubBandFilters][];
            for (uint iSbf = 0; iSbf < numberOfSubBandFilters; iSbf++)
            {
                this.SubBandFilters[iSbf] = new double[subBandFilters[iSbf].Length];
            }

            this.FbcOnOmniCurve = new double[fbcOnOmniCurve.Length];
            this.FbcOnDirectionalCurve = new double[fbcOnDirectionalCurve.Length];
            this.FbcOffOmniCurve = new double[fbcOffOmniCurve.Length];
            this.FbcOffDirectionalCurve = new double[fbcOffDirectionalCurve.Length];
            this._frequencyHz = new double[frequencyHz.Length];
            this._erledB = new double[erledB.Length];
            this._successValue = new bool[successValue.Length];

            this.BulkDelay = bulkDelay;
            // Array.CopyTo on a jagged array copies row references. The stored filter rows are
            // therefore the caller's own row arrays, and edits on either side are seen by both.
            timeDomainFilters.CopyTo(this.TimeDomainFilter, 0);
            subBandFilters.CopyTo(this.SubBandFilters, 0);
            // One-dimensional curves, frequencies, ERLE and flags are copied element by element,
            // so the caller's later changes do not affect these results. Each one must be
            // non-null.
            fbcOnOmniCurve.CopyTo(this.FbcOnOmniCurve, 0);
            fbcOffOmniCurve.CopyTo(this.FbcOffOmniCurve, 0);
            fbcOnDirectionalCurve.CopyTo(this.FbcOnDirectionalCurve, 0);
            fbcOffDirectionalCurve.CopyTo(this.FbcOffDirectionalCurve, 0);
            frequencyHz.CopyTo(this._frequencyHz, 0);
            // Validity is stored as given. It is not recomputed from the per-point flags, so the
            // two can disagree if the caller passes inconsistent values.
            this.Validity = validity;
            erledB.CopyTo(this._erledB, 0);
            successValue.CopyTo(this._successValue, 0);
        }

        /// <summary>
        /// Gets the time domain filters as specified from the Sunrise FBC algorithm.
        /// </summary>
        public double[][] TimeDomainFilter { get; }

        /// <summary>
        /// Gets the Bulk Delay.
        /// </summary>
        public double BulkDelay { get; }

        /// <summary>
        /// Gets the sub-band filters as specified from the Sunrise FBC algorithm.
        /// </summary>
        public double[][] SubBandFilters { get; }

        /// <summary>
        /// Gets the correction curve produced on FBC increase to match omni response.
        /// </summary>
        public double[] FbcOnOmniCurve { get; }

        /// <summary>
        /// Gets the correction curve produced on FBC increase to match directional response.
        /// </summary>
        public double[] FbcOnDirectionalCurve { get; }

        /// <summary>
        /// Gets the correction curve produced on FBC decrease to match omni response.
        /// </summary>
        public double[] FbcOffOmniCurve { get; }

        /// <summary>
        /// Gets the correction curve produced on FBC decrease to match directional response.
        /// </summary>
        public double[] FbcOffDirectionalCurve { get; }

        /// <summary>
        /// Gets calculation frequency points (Hz).
        /// </summary>
        public IReadOnlyList<double> FrequencyHz => this._frequencyHz;

        /// <summary>
        /// Gets a value indicating whether all frequency points are valid.
        /// </summary>
        public MaxStableGainValidity Validity { get; }

        /// <summary>
        /// Gets a vector of values indicating if each frequency point is valid.
        /// </summary>
        public IReadOnlyList<bool> SuccessValue => this._successValue;

        /// <summary>
        /// Gets Estimated feedback reduction (ERLE) vector (dB) at output.
        /// </summary>
        public IReadOnlyList<double> ErledB => this._erledB;

        /// <summary>
        /// Gets or sets the 2D matrix of NLMS coefficients.
        /// </summary>
        public double[][] ResidualNlmsCoefficient { get; set; }

        /// <summary>
        /// Gets or sets the impulse responses of MVDRs which created the filters at the output of timeDomainFilterDesign.
        /// </summary>
        public float[][] ImpulseResponseVectors { get; set; }
    }
}
