using System;
using System.Numerics;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// The WolaToolbox implements the DSP Weighted Overlap-Add (WOLA) Fourier Modulated Filter Bank (TALNOMEX) in C#. The
    /// heavy work is performed by the FFT code.
    ///
    /// Forward Fourier transform is not scaled, inverse Fourier transform scales with 1/N. For example, 2D conv is: C =
    /// IFFT[FFT[A]*FFT[B]]
    /// </summary>
    public class WolaToolbox
    {
        /// <summary>
        /// Holds the gain that goes with the current window pair: 1.62 after LF_InitializeWindow,
        /// the Reno or Galteto constant after those loads, and 1.0 when a load fails. It stays 0
        /// until one of them runs.
        /// </summary>
        private double _wolaToolboxScale;

        /// <summary>
        /// These gains are only reported through GetScaleFactor; neither Analyze nor Synthesize
        /// multiplies by them.
        /// </summary>
        private const double LC_WOLATOOLBOX_SCALE_ORG = 1.62;   // 10*log10( sum(analysis) ) = -1.8 db
        private const double LC_WOLATOOLBOX_SCALE_RENO = 0.92;  // 10*log10( sum(analysis) ) = +2.0 db
        private const double LC_WOLATOOLBOX_SCALE_GALTETO = 0.7908881027845972; // 10*log10( sum(analysis) ) = +2.0 db

        /// <summary>
        /// The window loaders check these lengths against the buffers before writing, so they must
        /// match the 64 and 32 the constructor requires.
        /// </summary>
        private const uint LC_RENO_ANALYSIS_WINDOW_LENGTH = 64;
        private const uint LC_RENO_SYNTHESIS_WINDOW_LENGTH = 32;
        private const uint LC_GALTETO_ANALYSIS_WINDOW_LENGTH = 64;
        private const uint LC_GALTETO_SYNTHESIS_WINDOW_LENGTH = 32;

        // Constants for initializing window shape.
        private const int WOLATOOLBOX_SYM = 1; // Symmetric window.
        /// <summary>
        /// Neither symmetry constant is read by the shown code.
        /// </summary>
        private const int WOLATOOLBOX_NONSYM = 0; // Non-symmetric window.

        #region Private fields

        private int _analysisBlockNumber;
        private int _synthesisBlockNumber;
        private readonly DoubleVector _analysisBuffer;
        private readonly DoubleVector _synthesisBuffer;
        private DoubleVector _analysisWindow;
        private DoubleVector _synthesisWindow;

        #endregion Private fields

        /// <summary>
        /// Constructs a Weighted Overlap-Add Fourier Modulated Filter Bank object with the specified vendor's shape
        /// parameters.
        /// </summary>
        /// <param name="analysisLengthIn">
        /// The length of the analysis window.
        /// </param>
        /// <param name="synthesisLengthIn">
        /// The length of the synthesis.
        /// </param>
        /// <param name="blockLengthIn">
        /// The length of the input data block.
        /// </param>
        /// <param name="fftLengthIn">
        /// The length of the FFT.
        /// </param>
        public WolaToolbox(int analysisLengthIn, int synthesisLengthIn, int blockLengthIn, int fftLengthIn)
        {
            // Only one geometry is accepted: analysis 64, synthesis 32, FFT 32, block 8. The
            // shifts, the loop over 32-sample segments and the hard-coded windows all depend on
            // these exact sizes.
            if (analysisLengthIn != 64)
                throw new ArgumentOutOfRangeException(nameof(analysisLengthIn));

            if (synthesisLengthIn != 32)
                throw new ArgumentOutOfRangeException(nameof(synthesisLengthIn));

            if (fftLengthIn != 32)
                throw new ArgumentOutOfRangeException(nameof(fftLengthIn));

            if (blockLengthIn != 8)
                throw new ArgumentOutOfRangeException(nameof(blockLengthIn));

            // With the FFT length fixed at 32 this check always passes (log2 32 = 5). It only
            // matters if the fixed-value checks above are relaxed.
            var p2 = Math.Log(fftLengthIn, 2);
            if (Math.Abs(p2 - Math.Floor(p2)) > double.Epsilon)
                throw new ArgumentOutOfRangeException(nameof(fftLengthIn), "Must be a power of 2.");

            // The block counters set the rotation used by the circular shifts. Analysis and
            // synthesis keep separate counters, so a stream must make matching calls to both for
            // the shifts to line up.
            _analysisBlockNumber = 0;
            _synthesisBlockNumber = 0;
            AnalysisLength = analysisLengthIn;
            SynthesisLength = synthesisLengthIn;
            BlockLength = blockLengthIn;
            FftLength = fftLengthIn;

            // The buffers are readonly and their lengths never change. The window setters and
            // loaders compare against these lengths.
            _analysisBuffer = new DoubleVector(analysisLengthIn);
            _synthesisBuffer = new DoubleVector(synthesisLengthIn);
            _analysisWindow = new DoubleVector(analysisLengthIn);
            _synthesisWindow = new DoubleVector(synthesisLengthIn);

            // The device's default is the Reno analysis window.
            InitializeWindowReno(FftLength, ref _analysisWindow, ref _synthesisWindow);
        }

        #region Properties

        /// <summary>
        /// Gets the FFT length.
        /// </summary>
        /// <remarks>
        /// Hearing aid version is 32.
        /// </remarks>
        public int FftLength { get; private set; }

        /// <summary>
        /// Gets the block length for the shifting of the buffer.
        /// </summary>
        /// <remarks>
        /// Hearing aid version is 8.
        /// </remarks>
        public int BlockLength { get; private set; }

        /// <summary>
        /// Gets the length of the upsampled impulse analysis response. This value is required by the vendor's TALNOMEX APIs.
        /// </summary>
        /// <remarks>
        /// Hearing aid version is 64.
        /// </remarks>
        public int AnalysisLength { get; private set; }

        /// <summary>
        /// Gets the length of the upsampled impulse synthesis response. This value is required by the vendor's TALNOMEX APIs.
        /// </summary>
        /// <remarks>
        /// Hearing aid version is 32.
        /// </remarks>
        public int SynthesisLength { get; private set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Sets the analysis window function.
        /// </summary>
        /// <param name="analysisWindowIn">
        /// The analysis window function.
        /// </param>
        /// <returns>
        /// True if successful, otherwise false.
        /// </returns>
        public bool SetAnalysisWindow(DoubleVector analysisWindowIn)
        {
            // Any length other than the buffer length is rejected, and the current window is left
            // as it was.
            var functionReturn = false;
            if (analysisWindowIn.Length == _analysisBuffer.Length)
            {
                // Stores a copy, so later changes to the caller's vector do not alter the window.
                _analysisWindow = (DoubleVector)analysisWindowIn.Clone();
                functionReturn = true;
            }
            return functionReturn;
        }

        /// <summary>
        /// Sets the synthesis window function.
        /// </summary>
        /// <param name="synthesisWindowIn">
        /// The synthesis window function.
        /// </param>
        /// <returns>
        /// True if successful, otherwise false.
        /// </returns>
        public bool SetSynthesisWindow(DoubleVector synthesisWindowIn)
        {
            var functionReturn = false;
            // Same rule as the analysis window: the length must equal the synthesis buffer length,
            // which is always 32.
            if (synthesisWindowIn.Length == _synthesisBuffer.Length)
            {
                _synthesisWindow = (DoubleVector)synthesisWindowIn.Clone();
                functionReturn = true;
            }
            return functionReturn;
        }

        /// <summary>
        /// Performs the analysis side of the WOLA filter bank. The analysis side does the mask multiply and the DFT.
        /// </summary>
        /// <param name="inData">
        /// The input data to be analyzed.
        /// </param>
        /// <param name="outData">
        /// The output data.
        /// </param>
        /// <param name="includeNyQuistBand">
        /// Flag controlling if to keep the Nyquist band.
        /// </param>
        /// <returns></returns>
        public bool Analyze(DoubleVector inData, out ComplexVector outData, bool includeNyQuistBand = true)
        {
            // Always returns true when it completes. Failures show up as exceptions, not as a
            // false return value.
            var functionReturn = false;

            // Buffer for folding the 64 windowed samples down to FFT length: 64 / 32 gives two
            // segments that are summed.
            var timeDomain = new DoubleVector(FftLength);

            // Shifts BlockLength (8) new samples into the 64-sample history before windowing. Each
            // call therefore advances by one block.
            _analysisBuffer.UpdateBuffer(BlockLength, inData);

            // The multiplication is more convenient in RealVector (double) data type.
            var doubleVector = _analysisBuffer*_analysisWindow;

            // Circular convolve the multiplied result
            for (var i = 0; i < _analysisBuffer.Length; i += FftLength)
            {
                // Time-aliasing step: segment i is added sample by sample onto timeDomain[0..31],
                // so that x[k] + x[k+32] form each FFT input.
                timeDomain.Accumulate(FftLength, 0, i, doubleVector);
            }
            var fftTime = (ComplexVector) timeDomain;

            // The rotation must match the block counter so that the band phases stay consistent
            // from block to block. It is (n+2) mod 4 blocks of 8 samples, for example n=0 gives a
            // shift of 16.
            CircularShiftRight(FftLength, BlockLength, _analysisBlockNumber, fftTime);

            var vector = (ComplexVector)fftTime.Clone();
            var fft = new FourierTransform();
            fft.Initialize(FftLength);
            // Forward transform, unscaled per the class remarks.
            fft.Run(vector, false);

            // Only bins 0..16 are kept, 17 for a 32-point FFT. Input is real, so the upper bins
            // are conjugates of these and carry no extra information.
            outData = (ComplexVector) vector.Clone();

            // Select out the DC -> FS/2 domain.
            outData.Resize(FftLength / 2 + 1);

            if (!includeNyQuistBand)
            {
                // Bin 16 is the Fs/2 band; zeroing it keeps the output at 17 bins.
                outData[FftLength/2] = Complex.Zero;
            }

            // Block counter.
            _analysisBlockNumber++;

            functionReturn = true;
            return functionReturn;
        }

        /// <summary>
        /// Performs the synthesis side of the WOLA filter bank.
        /// </summary>
        /// <param name="inData">
        /// The input data to be synthesized.
        /// </param>
        /// <param name="outData">
        /// The output data.
        /// </param>
        /// <param name="includeNyQuistBand">
        /// Flag controlling if to keep the Nyquist band.
        /// </param>
        /// <returns></returns>
        /// <remarks>
        /// The Matlab libraries only carry the z>= 0 domain ie DC to Fs/2.
        /// </remarks>
        public bool Synthesize(ComplexVector inData, out DoubleVector outData, bool includeNyQuistBand = true)
        {
            // inData is resized in place, so the caller's vector is changed by this call.
            var functionReturn = false;

            // Remove the Fs/2 sample since it is recreated by the conj symmetry.
            var nyquistBand = inData[inData.Length - 1];
            // The caller must pass FftLength/2 + 1 bins (17). The length arithmetic below only
            // rebuilds a 32-point spectrum from that size.
            inData.Resize(inData.Length - 1);

            // Add the conj symmetry around Fs/2.
            var reverseVector = inData.ConjugateVector;
            // After dropping the Nyquist bin there are 16 bins, doubled here to 32. Slots 17..31
            // are filled with conjugates of bins 15..1 in reverse order.
            inData.Resize(inData.Length * 2);
            for (var i = 1; i < reverseVector.Length; i++)
            {
                inData[reverseVector.Length + i] = reverseVector[reverseVector.Length - i];
            }

            // Add in the Nyquist sample in its own right.
            if (includeNyQuistBand)
            {
                // Slot 16 is Fs/2. When the flag is off it stays zero from the resize.
                inData[reverseVector.Length] = nyquistBand;
            }

            var vector = (ComplexVector)inData.Clone();
            var fft = new FourierTransform();
            fft.Initialize(inData.Length);
            // Inverse transform scaled by 1/N. The cast to DoubleVector below relies on the
            // rebuilt conjugate-symmetric spectrum giving a real-valued result.
            fft.Run(vector, true); // the 1/N is included in the inverse FFT.

            var concatVector = (DoubleVector)vector;

            // Undoes the time rotation using the synthesis counter: n mod 4 blocks of 8 samples,
            // shifted left.
            CircularShiftLeft(FftLength, BlockLength, _synthesisBlockNumber, concatVector);
            concatVector = _synthesisWindow*concatVector;

            // Overlap-add: the windowed 32 samples are added onto what is left in the buffer from
            // earlier blocks.
            _synthesisBuffer.Accumulate(_synthesisBuffer.Length, 0, 0, concatVector);
            outData = (DoubleVector)_synthesisBuffer.Clone();
            // Only the first BlockLength (8) samples are complete after this addition, and only
            // those are output.
            outData.Resize(BlockLength);

            concatVector = new DoubleVector(BlockLength);
            // Shifts in 8 zeros so the partial sums move forward to the next block.
            _synthesisBuffer.UpdateBuffer(BlockLength, concatVector);

            // Block counter.
            _synthesisBlockNumber++;

            functionReturn = true;
            return functionReturn;
        }

        #endregion Public methods

        #region Vendor methods

        /// <summary>
        /// Gets the window circular shift value.
        /// </summary>
        public int GetWindowshift
        {
            // The value returned is the analysis block count, not the shift in samples.
            get { return _analysisBlockNumber; }
        }

        /// <summary>
        /// Gets the window scaling factor.
        /// </summary>
        public double GetScaleFactor
        {
            get { return _wolaToolboxScale; }
        }

        /// <summary>
        /// Get a list of vendor exceptions encountered.
        /// </summary>
        /// <param name="npError"></param>
        /// <returns></returns>
        public int GetLastError(ref int[] npError)
        {
            // No errors.
            return 0;
        }

        /// <summary>
        /// Reset vendor's internal errors.
        /// </summary>
        /// <returns></returns>
        public int ResetError()
        {
            // No errors.
            return 0;
        }

        /// <summary>
        /// Change the analysis window function. This method exercises the execution path for internal vendor window
        /// initialization.
        /// </summary>
        public void SetGaltetoWindow()
        {
            // Replaces both windows and the scale. The block counters are left unchanged.
            InitializeWindowGalteto(FftLength, ref _analysisWindow, ref _synthesisWindow);
        }
        #endregion

        #region Private methods

        //
        // Private methods to help construct window shapes
        //
        private void LF_InitializeWindow(uint fftLength, ref DoubleVector analysisWindow, ref DoubleVector synthesisWindow)
        {
            // Builds a sinc tapered by 0.61 - 0.39·cos(2πi/N). This method is not called by the
            // shown code.
            var analysisLength = (uint)analysisWindow.Length;
            var synthesisLength = (uint)synthesisWindow.Length;
            var halfAnalysisLength = analysisLength / 2;

            var wN = Math.PI / fftLength;
            var wM = Math.PI / analysisLength;

            _wolaToolboxScale = LC_WOLATOOLBOX_SCALE_ORG;

            double windowArg, shapingFxn;

            // Initialize the causal half of the filter window.
            // Window is sin(x)/x for fftLength columns.
            var i = -(int)halfAnalysisLength;
            // Covers i from -32 to -1, which fills indices 0..31. The center index 32 is set to
            // 1.0 separately, because sin(x)/x is 0/0 at x = 0.
            for (; i < 0; i++)
            {
                windowArg = (i + 0.0) * (wN);
                analysisWindow[i + (int)halfAnalysisLength] = Math.Sin(windowArg) / windowArg;
            }
            analysisWindow[i + (int)halfAnalysisLength] = 1.0;

            // Initialize the acausal half of the filter window.
            // Window is sinc fn for fftLength columns.
            for (i = 1; i < halfAnalysisLength; i++)
            {
                windowArg = (i + 0.0) * (wN);
                analysisWindow[i + (int)halfAnalysisLength] = Math.Sin(windowArg) / windowArg;
            }

            // Apply the 3D_term cos() to the sinc fn
            // Window is sinc(x)*( 0.61 - 0.39*cos(2*pi*i/analysislen) ) for analysislen columns, this
            // is the shaping of the first MFMT window function which is adequately estimated with a 3D_term window.
            for (i = 0; i < analysisLength; i++)
            {
                windowArg = 2.0 * (i + 0.0) * (wM);
                windowArg = 0.61 - 0.39 * (Math.Cos(windowArg));
                shapingFxn = analysisWindow[i];
                analysisWindow[i] = windowArg * shapingFxn;
            }

            // Calculate the synthesis window values
            var j = 0;
            // Decimates by analysisLength / synthesisLength = 2, taking the odd index of each pair
            // (1, 3, ..., 63) to fill all 32 synthesis entries.
            for (i = 0; i < analysisLength; i += (int)(analysisLength / synthesisLength))
            {
                shapingFxn = analysisWindow[i + (int)(analysisLength / synthesisLength / 2)];
                synthesisWindow[j++] = shapingFxn;
            }
        }

        /// <summary>
        /// Initialize the analysis window to the vendor's shape.
        /// </summary>
        /// <param name="fftLength">
        /// </param>
        private void InitializeWindowReno(int fftLength, ref DoubleVector analysisWindow, ref DoubleVector synthesisWindow)
        {
            bool isSuccess = true; // assume the best

            // The hard-coded tables have exactly 64 and 32 entries. Any other buffer size zeroes
            // both windows and sets the scale to 1.0.
            if (_analysisBuffer.Length == LC_RENO_ANALYSIS_WINDOW_LENGTH && _synthesisBuffer.Length == LC_RENO_SYNTHESIS_WINDOW_LENGTH)
            {
                // Set Reno analysis window
                var i = 0;
                analysisWindow[i++] = 0.0;
                analysisWindow[i++] = 0.000457763671875;
                analysisWindow[i++] = 0.006744384765625;
                analysisWindow[i++] = 0.01531982421875;
                analysisWindow[i++] = 0.026519775390625;
                analysisWindow[i++] = 0.040557861328125;
                analysisWindow[i++] = 0.0577392578125;
                analysisWindow[i++] = 0.078216552734375;
                analysisWindow[i++] = 0.102142333984375;
                analysisWindow[i++] = 0.12957763671875;
                analysisWindow[i++] = 0.160614013671875;
                analysisWindow[i++] = 0.19512939453125;
                analysisWindow[i++] = 0.233062744140625;
                analysisWindow[i++] = 0.274169921875;
                analysisWindow[i++] = 0.31817626953125;
                analysisWindow[i++] = 0.36480712890625;
                analysisWindow[i++] = 0.413543701171875;
                analysisWindow[i++] = 0.463958740234375;
                analysisWindow[i++] = 0.5155029296875;
                analysisWindow[i++] = 0.567535400390625;
                analysisWindow[i++] = 0.619476318359375;
                analysisWindow[i++] = 0.6705932617187500;
                analysisWindow[i++] = 0.720245361328125;
                analysisWindow[i++] = 0.7677612304687500;
                analysisWindow[i++] = 0.812408447265625;
                analysisWindow[i++] = 0.853576660156250;
                analysisWindow[i++] = 0.8906250000000000;
                analysisWindow[i++] = 0.923004150390625;
                analysisWindow[i++] = 0.950225830078125;
                analysisWindow[i++] = 0.971862792968750;
                analysisWindow[i++] = 0.987548828125;
                analysisWindow[i++] = 0.99707031250;
                analysisWindow[i++] = 1.0;
                analysisWindow[i++] = 0.99707031250;
                analysisWindow[i++] = 0.987548828125;
                analysisWindow[i++] = 0.971862792968750;
                analysisWindow[i++] = 0.950225830078125;
                analysisWindow[i++] = 0.923004150390625;
                analysisWindow[i++] = 0.8906250000000000;
                analysisWindow[i++] = 0.853576660156250;
                analysisWindow[i++] = 0.812408447265625;
                analysisWindow[i++] = 0.7677612304687500;
                analysisWindow[i++] = 0.720245361328125;
                analysisWindow[i++] = 0.6705932617187500;
                analysisWindow[i++] = 0.619476318359375;
                analysisWindow[i++] = 0.567535400390625;
                analysisWindow[i++] = 0.5155029296875;
                analysisWindow[i++] = 0.463958740234375;
                analysisWindow[i++] = 0.413543701171875;
                analysisWindow[i++] = 0.36480712890625;
                analysisWindow[i++] = 0.31817626953125;
                analysisWindow[i++] = 0.274169921875;
                analysisWindow[i++] = 0.233062744140625;
                analysisWindow[i++] = 0.19512939453125;
                analysisWindow[i++] = 0.160614013671875;
                analysisWindow[i++] = 0.12957763671875;
                analysisWindow[i++] = 0.102142333984375;
                analysisWindow[i++] = 0.078216552734375;
                analysisWindow[i++] = 0.0577392578125;
                analysisWindow[i++] = 0.040557861328125;
                analysisWindow[i++] = 0.026519775390625;
                analysisWindow[i++] = 0.01531982421875;
                analysisWindow[i++] = 0.006744384765625;
                analysisWindow[i++] = 0.000457763671875;

                // Confirms that all 64 entries were written before the synthesis table is loaded.
                if (i == _analysisBuffer.Length)
                {
                    // set Reno synthesis window
                    i = 0;
                    synthesisWindow[i++] = 0.000885009765625;
                    synthesisWindow[i++] = 0.00433349609375;
                    synthesisWindow[i++] = 0.01177978515625;
                    synthesisWindow[i++] = 0.024993896484375;
                    synthesisWindow[i++] = 0.045867919921875;
                    synthesisWindow[i++] = 0.075958251953125;
                    synthesisWindow[i++] = 0.116271972656250;
                    synthesisWindow[i++] = 0.1668090820312500;
                    synthesisWindow[i++] = 0.226562500000000;
                    synthesisWindow[i++] = 0.293182373046875;
                    synthesisWindow[i++] = 0.363189697265625;
                    synthesisWindow[i++] = 0.432281494140625;
                    synthesisWindow[i++] = 0.495574951171875;
                    synthesisWindow[i++] = 0.5482177734375;
                    synthesisWindow[i++] = 0.585998535156250;
                    synthesisWindow[i++] = 0.605743408203125;
                    synthesisWindow[i++] = 0.605743408203125;
                    synthesisWindow[i++] = 0.585998535156250;
                    synthesisWindow[i++] = 0.5482177734375;
                    synthesisWindow[i++] = 0.495574951171875;
                    synthesisWindow[i++] = 0.432281494140625;
                    synthesisWindow[i++] = 0.363189697265625;
                    synthesisWindow[i++] = 0.293182373046875;
                    synthesisWindow[i++] = 0.2265625;
                    synthesisWindow[i++] = 0.1668090820312500;
                    synthesisWindow[i++] = 0.116271972656250;
                    synthesisWindow[i++] = 0.075958251953125;
                    synthesisWindow[i++] = 0.045867919921875;
                    synthesisWindow[i++] = 0.024993896484375;
                    synthesisWindow[i++] = 0.01177978515625;
                    synthesisWindow[i++] = 0.00433349609375;
                    synthesisWindow[i++] = 0.000885009765625;

                    if (i == _synthesisBuffer.Length)
                    {
                        _wolaToolboxScale = LC_WOLATOOLBOX_SCALE_RENO;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    isSuccess = false;
                }
            }
            else
            {
                isSuccess = false;
            }

            // On failure, the windows become all zeros, so both Analyze and Synthesize produce
            // zero output until a valid window is set.
            if (!isSuccess)
            {
                // These assignments replace the objects referenced by the ref parameters. When the
                // fields themselves were passed, the fields change.
                analysisWindow = new DoubleVector(_analysisWindow.Length);
                synthesisWindow = new DoubleVector(_synthesisWindow.Length);
                _wolaToolboxScale = 1.0;
            }
        }

        /// <summary>
        /// Initialize the analysis window to the vendor's Galteto shape.
        /// </summary>
        /// <param name="fftLength">
        /// The length of the fft.
        /// </param>
        /// <param name="analysisWindow"></param>
        /// <param name="synthesisWindow"></param>
        private void InitializeWindowGalteto(int fftLength, ref DoubleVector analysisWindow, ref DoubleVector synthesisWindow)
        {
            bool isSuccess = true; // assume the best

            // Same size gate and failure behaviour as the Reno loader. Only the table values and
            // the scale constant differ.
            if (_analysisBuffer.Length == LC_GALTETO_ANALYSIS_WINDOW_LENGTH && _synthesisBuffer.Length == LC_GALTETO_SYNTHESIS_WINDOW_LENGTH)
            {
                // Set Galteto analysis window
                var i = 0;
                analysisWindow[i++] = 0.0;
                analysisWindow[i++] = 0.0005798693076672009;
                analysisWindow[i++] = 0.00155649129952775;
                analysisWindow[i++] = 0.003204540910792425;
                analysisWindow[i++] = 0.0058292125139176500;
                analysisWindow[i++] = 0.009766219918605486;
                analysisWindow[i++] = 0.01538179637180364;
                analysisWindow[i++] = 0.02316425286944239;
                analysisWindow[i++] = 0.03351034209571508;
                analysisWindow[i++] = 0.04687785560930633;
                analysisWindow[i++] = 0.06381614328063773;
                analysisWindow[i++] = 0.0846914383566569500;
                analysisWindow[i++] = 0.109931012958803000;
                analysisWindow[i++] = 0.139809542022286700;
                analysisWindow[i++] = 0.174601700482318700;
                analysisWindow[i++] = 0.214307488338899100;
                analysisWindow[i++] = 0.258896386154782300;
                analysisWindow[i++] = 0.308124238432003100;
                analysisWindow[i++] = 0.361563773049122500;
                analysisWindow[i++] = 0.418604601261227700;
                analysisWindow[i++] = 0.478483737137177500;
                analysisWindow[i++] = 0.540255078122357200;
                analysisWindow[i++] = 0.602819924475923700;
                analysisWindow[i++] = 0.6649574987080510000;
                analysisWindow[i++] = 0.7253859844544225000;
                analysisWindow[i++] = 0.782793045913475300;
                analysisWindow[i++] = 0.8358053084091557000;
                analysisWindow[i++] = 0.8831714750143923000;
                analysisWindow[i++] = 0.9237318071138507000;
                analysisWindow[i++] = 0.9564486438411792000;
                analysisWindow[i++] = 0.9804369215162540000;
                analysisWindow[i++] = 0.9950862513941622000;
                analysisWindow[i++] = 0.9999998807907104000;
                analysisWindow[i++] = 0.9950862513941622000;
                analysisWindow[i++] = 0.9804369215162540000;
                analysisWindow[i++] = 0.9564486438411792000;
                analysisWindow[i++] = 0.9237318071138507000;
                analysisWindow[i++] = 0.8831714750143923000;
                analysisWindow[i++] = 0.8358053084091557000;
                analysisWindow[i++] = 0.7827930459134753000;
                analysisWindow[i++] = 0.7253859844544225000;
                analysisWindow[i++] = 0.6649574987080510000;
                analysisWindow[i++] = 0.6028199244759237000;
                analysisWindow[i++] = 0.5402550781223572000;
                analysisWindow[i++] = 0.4784837371371775000;
                analysisWindow[i++] = 0.4186046012612277000;
                analysisWindow[i++] = 0.3615637730491225000;
                analysisWindow[i++] = 0.3081242384320031000;
                analysisWindow[i++] = 0.2588963861547823000;
                analysisWindow[i++] = 0.2143074883388991000;
                analysisWindow[i++] = 0.1746017004823187000;
                analysisWindow[i++] = 0.1398095420222867000;
                analysisWindow[i++] = 0.1099310129588030000;
                analysisWindow[i++] = 0.0846914383566569500;
                analysisWindow[i++] = 0.06381614328063773;
                analysisWindow[i++] = 0.04687785560930633;
                analysisWindow[i++] = 0.03351034209571508;
                analysisWindow[i++] = 0.02316425286944239;
                analysisWindow[i++] = 0.01538179637180364;
                analysisWindow[i++] = 0.009766219918605486;
                analysisWindow[i++] = 0.0058292125139176500;
                analysisWindow[i++] = 0.003204540910792425;
                analysisWindow[i++] = 0.00155649129952775;
                analysisWindow[i++] = 0.0005798693076672009;

                if (i == _analysisBuffer.Length)
                {
                    // set Galteto synthesis window
                    i = 0;
                    synthesisWindow[i++] = 0.001383268826030493;
                    synthesisWindow[i++] = 0.004693233516889175;
                    synthesisWindow[i++] = 0.01132963038463071;
                    synthesisWindow[i++] = 0.02290627305962401;
                    synthesisWindow[i++] = 0.04103697517223798;
                    synthesisWindow[i++] = 0.06718734297862398;
                    synthesisWindow[i++] = 0.1023289581542082;
                    synthesisWindow[i++] = 0.1466429630452565;
                    synthesisWindow[i++] = 0.1993224508365845;
                    synthesisWindow[i++] = 0.2584077906913155;
                    synthesisWindow[i++] = 0.3208854326670262;
                    synthesisWindow[i++] = 0.3828361150899632;
                    synthesisWindow[i++] = 0.4398300842196244;
                    synthesisWindow[i++] = 0.4874375863155073;
                    synthesisWindow[i++] = 0.5216734897597619;
                    synthesisWindow[i++] = 0.5395736470680375;
                    synthesisWindow[i++] = 0.5395736470680375;
                    synthesisWindow[i++] = 0.5216734897597619;
                    synthesisWindow[i++] = 0.4874375863155073;
                    synthesisWindow[i++] = 0.4398300842196244;
                    synthesisWindow[i++] = 0.3828361150899632;
                    synthesisWindow[i++] = 0.3208854326670262;
                    synthesisWindow[i++] = 0.2584077906913155;
                    synthesisWindow[i++] = 0.1993224508365845;
                    synthesisWindow[i++] = 0.1466429630452565;
                    synthesisWindow[i++] = 0.1023289581542082;
                    synthesisWindow[i++] = 0.06718734297862398;
                    synthesisWindow[i++] = 0.04103697517223798;
                    synthesisWindow[i++] = 0.02290627305962401;
                    synthesisWindow[i++] = 0.01132963038463071;
                    synthesisWindow[i++] = 0.004693233516889175;
                    synthesisWindow[i++] = 0.001383268826030493;

                    if (i == _synthesisBuffer.Length)
                    {
                        _wolaToolboxScale = LC_WOLATOOLBOX_SCALE_GALTETO;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    isSuccess = false;
                }
            }
            else
            {
                isSuccess = false;
            }

            // Failure leaves all-zero windows and a scale of 1.0, as with Reno.
            if (!isSuccess)
            {
                analysisWindow = new DoubleVector(_analysisWindow.Length);
                synthesisWindow = new DoubleVector(_synthesisWindow.Length);
                _wolaToolboxScale = 1.0;
            }
        }

        /// <summary>
        /// The analysis step equivalent to fftshift( _vector_ ).
        /// </summary>
        /// <param name="fftLength"></param>
        /// <param name="blockLength"></param>
        /// <param name="blockNumber"></param>
        /// <param name="vector"></param>
        private static void CircularShiftRight(int fftLength, int blockLength, int blockNumber, ComplexVector vector)
        {
            // The rotation cycles through the 32 / 8 = 4 block positions and is offset by 2. For
            // example, n = 3 gives (5 mod 4)·8 = 8.
            var shift = ((blockNumber + 2) % (fftLength / blockLength)) * blockLength;
            // The copies read from this snapshot, so the in-place rotation never reads values that
            // have already been overwritten.
            Vector<Complex> source = vector.Clone();
            vector.Copy(shift, 0, (fftLength - shift), source);
            vector.Copy((fftLength - shift), shift, 0, source);
        }

        /// <summary>
        /// The synthesis step equivalent to fftshift( _vector_ ).
        /// </summary>
        /// <param name="fftLength"></param>
        /// <param name="blockLength"></param>
        /// <param name="blockNumber"></param>
        /// <param name="vector"></param>
        private static void CircularShiftLeft(int fftLength, int blockLength, int blockNumber, DoubleVector vector)
        {
            // Same 4-position cycle as the analysis shift, but without the +2 offset. For example,
            // n = 5 gives 1·8 = 8.
            var shift = (blockNumber % (fftLength / blockLength)) * blockLength;
            Vector<double> source = vector.Clone();
            vector.Copy((fftLength - shift), 0, shift, source);
            vector.Copy(shift, (fftLength - shift), 0, source);

        }

        #endregion Private methods
    }
}
