namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    using System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Inputs to <see cref="MaxStableGainCalculator"/>.
    /// </summary>
    public class MaxStableGainInputs
    {
        /// <summary>
        /// The stimulus.
        /// </summary>
        private double[] _stimulus;

        /// <summary>
        /// The field to back <see cref="MeasuredOmniResponse"/>.
        /// </summary>
        private double[] _measuredOmniResponse;

        /// <summary>
        /// The field to back <see cref="MeasuredDirResponse"/>.
        /// </summary>
        private double[] _measuredDirResponse;

        /// <summary>
        /// The field to back <see cref="MeasuredFrontDipoleResponse"/>.
        /// </summary>
        private double[] _measuredFrontDipoleResponse;

        /// <summary>
        /// The field to back <see cref="MeasuredRearDipoleResponse"/>.
        /// </summary>
        private double[] _measuredRearDipoleResponse;

        /// <summary>
        /// The field to back <see cref="OutputCalibrationdB"/>.
        /// </summary>
        private double[] _outputCalibrationdB;

        /// <summary>
        /// The field to back <see cref="MicrophoneFrequencyResponseCalibrationdB"/>.
        /// </summary>
        private double[] _microphoneFrequencyResponseCalibrationdB;

        /// <summary>
        /// The field to back <see cref="StimulusLeveldBFS"/>.
        /// </summary>
        private double _stimulusLeveldBFS;

        /// <summary>
        /// These fields back the properties below. _nTapToUpdate holds one flag per tap, and a
        /// value of 1 marks that tap for REDA update.
        /// </summary>
        private double[] _steeringVector;
        private double[] _gainCompVector;
        private double[] _jma_Omni_Weights;
        private double[] _jma_Front_Dipole_Weights;
        private double[] _jma_Rear_Dipole_Weights;
        private uint _nBulkDelay;
        private uint[] _nTapToUpdate;
        private uint _nCoefRound;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStableGainInputs"/> class.
        /// </summary>
        public MaxStableGainInputs()
        {
            // Only tap flags, bulk delay and rounding get defaults here. Every vector stays null
            // until set, and the getters return null.
            this.LF_Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStableGainInputs"/> class.
        /// </summary>
        /// <param name="stimulus">The value to assign to <see cref="Stimulus"/>.</param>
        /// <param name="measuredOmniResponse">The value to assign to <see cref="MeasuredOmniResponse"/>.</param>
        /// <param name="measuredDirResponse">The value to assign to <see cref="MeasuredDirResponse"/>.</param>
        /// <param name="outputCalibrationdB">The value to assign to <see cref="OutputCalibrationdB"/>.</param>
        /// <param name="microphoneFrequencyResponseCalibrationdB">The value to assign to <see cref="MicrophoneFrequencyResponseCalibrationdB"/>.</param>
        /// <param name="stimulusLeveldBFS">The value to assign to <see cref="StimulusLeveldBFS"/>.</param>
        public MaxStableGainInputs(double[] stimulus, double[] measuredOmniResponse, double[] measuredDirResponse, double[] outputCalibrationdB, double[] microphoneFrequencyResponseCalibrationdB, double stimulusLeveldBFS)
        {
            this.Stimulus = stimulus;
            this.MeasuredOmniResponse = measuredOmniResponse;
            this.MeasuredDirResponse = measuredDirResponse;
            this.OutputCalibrationdB = outputCalibrationdB;
            this.MicrophoneFrequencyResponseCalibrationdB = microphoneFrequencyResponseCalibrationdB;
            this.StimulusLeveldBFS = stimulusLeveldBFS;

            // Steering and gain-compensation vectors default to 32 zeros.
            this._steeringVector = new double[32];
            this._gainCompVector = new double[32];

            // The setters allocate and copy again, so these fields end up as fresh 32-element
            // copies rather than the arrays created just above.
            this.SteeringVector = this._steeringVector;
            this.GainCompVector = this._gainCompVector;

            // LF_Init runs last and resets tap flags, bulk delay and coefficient rounding. Set
            // those properties after construction, not before.
            this.LF_Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStableGainInputs"/> class.
        /// </summary>
        /// <param name="stimulus">The value to assign to <see cref="Stimulus"/>.</param>
        /// <param name="measuredOmniResponse">The value to assign to <see cref="MeasuredOmniResponse"/>.</param>
        /// <param name="measuredDirResponse">The value to assign to <see cref="MeasuredDirResponse"/>.</param>
        /// <param name="steeringVector">The value to assign to <see cref="SteeringVector"/>.</param>
        /// <param name="gainCompVector">The value to assign to <see cref="GainCompVector"/>.</param>
        /// <param name="outputCalibrationdB">The value to assign to <see cref="OutputCalibrationdB"/>.</param>
        /// <param name="microphoneFrequencyResponseCalibrationdB">The value to assign to <see cref="MicrophoneFrequencyResponseCalibrationdB"/>.</param>
        /// <param name="gainCompensationdB">Valid is a vector of gain compensation values with either a 1 or 0 associated with each frequency point.  If 0 then no compensation was applied at that frequency.</param>
        /// <param name="stimulusLeveldBFS">The value to assign to <see cref="StimulusLeveldBFS"/>.</param>
        /// <remarks>The value <paramref name="gainCompensationdB"/> looks to be unused.</remarks>
        public MaxStableGainInputs(double[] stimulus, double[] measuredOmniResponse, double[] measuredDirResponse, double[] steeringVector, double[] gainCompVector, double[] outputCalibrationdB, double[] microphoneFrequencyResponseCalibrationdB, double[] gainCompensationdB, double stimulusLeveldBFS)
        {
            this.Stimulus = stimulus;
            this.MeasuredOmniResponse = measuredOmniResponse;
            this.MeasuredDirResponse = measuredDirResponse;
            this.OutputCalibrationdB = outputCalibrationdB;
            this.MicrophoneFrequencyResponseCalibrationdB = microphoneFrequencyResponseCalibrationdB;
            this.StimulusLeveldBFS = stimulusLeveldBFS;

            // Unlike the shorter constructor, the caller supplies these vectors, and their lengths
            // are kept as given. A null argument throws in the setter when value.Count is read.
            this.SteeringVector = steeringVector;
            this.GainCompVector = gainCompVector;

            this.LF_Init();
        }

        /// <summary>
        /// Gets the values for the steering vector.
        /// </summary>
        public IReadOnlyList<double> SteeringVector
        {
            get => this._steeringVector;

            set
            {
                // The setter stores a private copy sized to the source, so later changes to the
                // caller's list do not reach this instance. A null value throws when Count is
                // read.
                this._steeringVector = new double[value.Count];

                CopyTo(value, this._steeringVector);
            }
        }

        /// <summary>
        /// Gets the -6 dB gain compensation vector.
        /// </summary>
        public IReadOnlyList<double> GainCompVector
        {
            get => this._gainCompVector;

            set
            {
                this._gainCompVector = new double[value.Count];

                CopyTo(value, this._gainCompVector);
            }
        }

        /// <summary>
        /// Gets or sets the beta for initial REDA calculation.
        /// </summary>
        public double BetaInit { get; set; }

        /// <summary>
        /// Gets JMA output vector for omni microphone.
        /// </summary>
        public IReadOnlyList<double> JMAOmniWeights
        {
            get => this._jma_Omni_Weights;

            set
            {
                this._jma_Omni_Weights = new double[value.Count];

                CopyTo(value, this._jma_Omni_Weights);
            }
        }

        /// <summary>
        /// Gets JMA output vector for front dipole microphone.
        /// </summary>
        public IReadOnlyList<double> JMAFrontDipoleWeights
        {
            get => this._jma_Front_Dipole_Weights;

            set
            {
                this._jma_Front_Dipole_Weights = new double[value.Count];

                CopyTo(value, this._jma_Front_Dipole_Weights);
            }
        }

        /// <summary>
        /// Gets JMA output vector for rear dipole microphone.
        /// </summary>
        public IReadOnlyList<double> JMARearDipoleWeights
        {
            get => this._jma_Rear_Dipole_Weights;

            set
            {
                this._jma_Rear_Dipole_Weights = new double[value.Count];

                CopyTo(value, this._jma_Rear_Dipole_Weights);
            }
        }

        /// <summary>
        /// Gets the stimulus (processed version of the original stimulus).
        /// </summary>
        public IReadOnlyList<double> Stimulus
        {
            get => this._stimulus;

            set
            {
                this._stimulus = new double[value.Count];

                CopyTo(value, this._stimulus);
            }
        }

        /// <summary>
        /// Gets the consolidated output of online measurement for omni microphone.
        /// </summary>
        public IReadOnlyList<double> MeasuredOmniResponse
        {
            get => this._measuredOmniResponse;

            set
            {
                this._measuredOmniResponse = new double[value.Count];

                CopyTo(value, this._measuredOmniResponse);
            }
        }

        /// <summary>
        /// Gets the consolidated output of online measurement for rear microphone.
        /// </summary>
        public IReadOnlyList<double> MeasuredDirResponse
        {
            get => this._measuredDirResponse;

            set
            {
                this._measuredDirResponse = new double[value.Count];

                CopyTo(value, this._measuredDirResponse);
            }
        }

        /// <summary>
        /// Gets the consolidated output of online measurement for front dipole microphone.
        /// </summary>
        public IReadOnlyList<double> MeasuredFrontDipoleResponse
        {
            get => this._measuredFrontDipoleResponse;

            set
            {
                this._measuredFrontDipoleResponse = new double[value.Count];

                CopyTo(value, this._measuredFrontDipoleResponse);
            }
        }

        /// <summary>
        /// Gets the consolidated output of online measurement for rear dipole microphone.
        /// </summary>
        public IReadOnlyList<double> MeasuredRearDipoleResponse
        {
            get => this._measuredRearDipoleResponse;

            set
            {
                this._measuredRearDipoleResponse = new double[value.Count];

                CopyTo(value, this._measuredRearDipoleResponse);
            }
        }

        /// <summary>
        /// Gets the loudsepeaker calibration vector (output calibration).
        /// </summary>
        public IReadOnlyList<double> OutputCalibrationdB
        {
            get => this._outputCalibrationdB;

            set
            {
                this._outputCalibrationdB = new double[value.Count];

                CopyTo(value, this._outputCalibrationdB);
            }
        }

        /// <summary>
        /// Gets the microphone frequency response calibration vector (output calibration).
        /// </summary>
        public IReadOnlyList<double> MicrophoneFrequencyResponseCalibrationdB
        {
            get => this._microphoneFrequencyResponseCalibrationdB;

            set
            {
                this._microphoneFrequencyResponseCalibrationdB = new double[value.Count];

                CopyTo(value, this._microphoneFrequencyResponseCalibrationdB);
            }
        }

        /// <summary>
        /// Gets the digital level of the stimulus in dBFS.
        /// </summary>
        public double StimulusLeveldBFS
        {
            get => this._stimulusLeveldBFS;
            set => this._stimulusLeveldBFS = value;
        }

        /// <summary>
        /// Gets or sets the Bulk Delay.
        /// </summary>
        public uint nBulkDelay
        {
            get => this._nBulkDelay;
            set => this._nBulkDelay = value;
        }

        /// <summary>
        /// Gets or sets the number of taps to calculate REDA.
        /// </summary>
        public uint nTapToUpdate
        {
            get
            {
                uint _nTapToUpdate = 0;
                // The result is one past the highest index flagged 1, not the number of ones. For
                // example, flags {1,0,1,0} give 3, and all zeros or an empty array give 0.
                for (uint i = 0; i != this._nTapToUpdate.Length; i++)
                {
                    if (this._nTapToUpdate[i] == 1)
                    {
                        _nTapToUpdate = i + 1;
                    }
                }

                return _nTapToUpdate;
            }

            set
            {
                // All value flags are set to 1, so reading nTapToUpdate returns the same value. A
                // value of 0 gives an empty flag array.
                this._nTapToUpdate = new uint[value];
                for (uint i = 0; i < value; i++)
                {
                    this._nTapToUpdate[i] = 1;
                }
            }
        }

        /// <summary>
        /// Gets or sets which taps to calculate REDA.
        /// </summary>
        public IReadOnlyList<uint> NWhichTapToUpdate
        {
            get => this._nTapToUpdate;
            // This sets the per-tap flag pattern directly, and nTapToUpdate is derived from it. A
            // value other than 1 counts as not flagged.
            set => this._nTapToUpdate = value.AsArray();
        }

        /// <summary>
        /// Gets or sets number of coefficients to round.
        /// </summary>
        public uint nCoefRound
        {
            get => this._nCoefRound;
            set => this._nCoefRound = value;
        }

        /// <summary>
        /// Initializes the class.
        /// </summary>
        private void LF_Init()
        {
            // The default flags 16 taps, so nTapToUpdate reads 16 until changed.
            uint[] setNWhichTapToUpdate = new uint[16];
            for (uint i = 0; i != setNWhichTapToUpdate.Length; i++)
            {
                setNWhichTapToUpdate[i] = 1;
            }

            this._nTapToUpdate = setNWhichTapToUpdate;
            this._nBulkDelay = 0;
            // Bulk delay defaults to 0 and coefficient rounding to 100.
            this._nCoefRound = 100;
        }

        /// <summary>
        /// Copies the source to the destination.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        private static void CopyTo(IReadOnlyList<double> source, IList<double> destination)
        {
            // The destination must hold at least source.Count elements, or the indexer throws.
            // Every setter sizes it exactly to the source.
            for (int i = 0; i < source.Count; i++)
            {
                destination[i] = source[i];
            }
        }
    }
}
