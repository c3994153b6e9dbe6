using System;

using PRINOZO.Common.EAModel.SharedCalculations;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    /// <summary>
    /// Weighted overlap-add (WOLA) analysis and synthesis filter bank
    /// </summary>
    public class WolaToolbox
    {
        /// <summary>
        /// Boolean false value
        /// </summary>
        public const bool WOLATOOLBOX_FALSE = false;

        /// <summary>
        /// Boolean true value
        /// </summary>
        public const bool WOLATOOLBOX_TRUE = true;

        /// <summary>
        /// Scale factor belonging to the current windows
        /// </summary>
        private double wolaToolboxScale;

        /// <summary>
        /// Scale factor of the computed window
        /// </summary>
        private const double LC_WOLATOOLBOX_SCALE_ORG = 1.62;

        /// <summary>
        /// Scale factor of the reno windows
        /// </summary>
        private const double LC_WOLATOOLBOX_SCALE_RENO = 0.92;

        /// <summary>
        /// Scale factor of the galteto windows
        /// </summary> 
        private const double LC_WOLATOOLBOX_SCALE_GALTETO = 0.7908881027845972;       // Output is scaled by 1/(sum(win_syn^2))
        
        /// <summary>
        /// Analysis window length of the reno windows
        /// </summary>
        private const uint LC_RENO_ANALYSIS_WINDOW_LENGTH = 64;
        /// <summary>
        /// Synthesis window length of the reno windows
        /// </summary>
        private const uint LC_RENO_SYNTHESIS_WINDOW_LENGTH = 32;

        /// <summary>
        /// Analysis window length of the galteto windows
        /// </summary>
        private const uint LC_GALTETO_ANALYSIS_WINDOW_LENGTH = 64;
        /// <summary>
        /// Synthesis window length of the galteto windows
        /// </summary>
        private const uint LC_GALTETO_SYNTHESIS_WINDOW_LENGTH = 32;

        /// <summary>
        /// Block length
        /// </summary>
        private uint blockLength;
        /// <summary>
        /// Number of analyzed blocks
        /// </summary>
        private uint analysisBlockNumber;
        /// <summary>
        /// Number of synthesized blocks
        /// </summary>
        private uint synthesisBlockNumber;

        /// <summary>
        /// Buffered analysis input
        /// </summary>
        private WolaFunReal analysisBuffer;
        /// <summary>
        /// Buffered synthesis output
        /// </summary>
        private WolaFunReal synthesisBuffer;

        /// <summary>
        /// Analysis window
        /// </summary>
        private WolaFunReal analysisWindow;
        /// <summary>
        /// Synthesis window
        /// </summary>
        private WolaFunReal synthesisWindow;

        /// <summary>
        /// Fast fourier transformation
        /// </summary>
        private FFT FFTdata;

        /// <summary>
        /// Creates the toolbox with the given lengths
        /// </summary>
        /// <param name="analysisLengthIn">The value to save in the analysis length variable</param>
        /// <param name="synthesisLengthIn">The value to save in the synthesis length variable</param>
        /// <param name="blockLengthIn">The value to save in the block length variable</param>
        /// <param name="fftLengthIn">The value to save in the fast fourier transformation length variable</param>
        public WolaToolbox(uint analysisLengthIn, uint synthesisLengthIn, uint blockLengthIn, uint fftLengthIn)
        {
            // Save block length
            blockLength = blockLengthIn;

            // Initialize 
            analysisBlockNumber = 0;
            // Both block counters start at zero, so the first analysis block shifts by two blocks
            // and the first synthesis block by none; the shift helpers derive their rotation from
            // these counters.
            synthesisBlockNumber = 0;

            // CAlculate window data and buffer data length according to lengths
            analysisBuffer = new WolaFunReal(analysisLengthIn);
            // Every window and buffer is sized from the constructor lengths, and the length
            // getters read the window arrays, so these sizes fix every later loop bound.
            synthesisBuffer = new WolaFunReal(synthesisLengthIn);
            analysisWindow = new WolaFunReal(analysisLengthIn);
            synthesisWindow = new WolaFunReal(synthesisLengthIn);

            // Create fft object
            FFTdata = new FFT(fftLengthIn);

            // Default: Initialize reno like windows
#pragma warning disable 0612
            LF_InitializeWindowReno(GetFFTLength, ref analysisWindow, ref synthesisWindow);
#pragma warning restore 0612
        
            // The default windows are loaded before this check, so an unsupported set of lengths
            // throws only after the object is fully built. The only accepted setup is analysis 64,
            // synthesis 32, FFT 32 and block 8. The FFT length is compared against the
            // synthesis-length constant, so FFT length and synthesis length must both be 32.
            if (analysisLengthIn != LC_GALTETO_ANALYSIS_WINDOW_LENGTH ||
                synthesisLengthIn != LC_GALTETO_SYNTHESIS_WINDOW_LENGTH ||
                fftLengthIn != LC_GALTETO_SYNTHESIS_WINDOW_LENGTH ||
                blockLengthIn != 8
                )
            {
                // With the accepted lengths, one FFT covers the whole synthesis window, and the
                // synthesis copy loop runs zero times.
                throw new ArgumentOutOfRangeException("WolaToolbox: wola not tested with current settings");
            }
        }


        /// <summary>
        /// Sets the analysis window if its length matches
        /// </summary>
        /// <param name="analysisWindowIn">The new analysis window</param>
        public bool SetAnalysisWindow(WolaFunReal analysisWindowIn)
        {
            var res = false;

            // A window of the wrong length is rejected without any change and the method returns
            // false. On success the values are copied, so later changes to the argument do not
            // reach this object.
            if (analysisWindowIn.realArray.Length == GetAnalysisLength)
            {
                // Copy local window
                analysisWindow.Copy(GetAnalysisLength, 0, 0, analysisWindowIn);
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Sets the synthesis window if its length matches
        /// </summary>
        /// <param name="synthesisWindowIn">The new synthesis window</param>
        public bool SetSynthesisWindow(WolaFunReal synthesisWindowIn)
        {
            var res = false;

            // Same rule as the analysis window: the length must match exactly or nothing changes.
            // The scale factor is not updated by a custom window.
            if (synthesisWindowIn.realArray.Length == GetSynthesisLength)
            {
                // Copy local window
                synthesisWindow.Copy(GetSynthesisLength, 0, 0, synthesisWindowIn);
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Perform analysis
        /// </summary>
        public bool Analyze(WolaFunReal inData, ref WolaFunComplex outData)
        {
            var result = false;

            // Only unstacked output is accepted; any other stacking value returns false and leaves
            // the buffers and block counter unchanged.
            if (outData.stacking == 0)
            {
                var toolboxAnalysisData = new WolaFunReal(GetAnalysisLength);
                var analysisDataRotated = new WolaFunReal(GetFFTLength);
                var fftIn = new Vecfun(GetFFTLength);

                // Update the buffered input
                analysisBuffer.UpdateBuffer(GetBlockLength, inData);

                // Apply the analysis window
                toolboxAnalysisData.Multiply(GetAnalysisLength, analysisBuffer, analysisWindow);

                // Perform overlap-and-add
                for (uint i = 0; i < GetAnalysisLength; i += GetFFTLength)
                {
                    // Folds the windowed analysis data in FFT-length slices onto one FFT frame.
                    // With 64 and 32, samples 0..31 and 32..63 are summed into 32 values.
                    analysisDataRotated.Accumulate(GetFFTLength, 0, i, toolboxAnalysisData);
                }

                // Circular shift of the signal
                LF_CircularShiftRight(GetAnalysisLength, GetSynthesisLength, GetFFTLength, GetBlockLength,
                                      analysisBlockNumber, analysisDataRotated, ref analysisDataRotated);

                // Perform the FFT and save the data in the member
                analysisDataRotated.ConvertWolaReal2Vecfun(GetFFTLength, 0, ref fftIn);
                // Buffer, window, fold and rotate must run in this order; the rotation index
                // depends on the block counter, which is raised only after the FFT.
                FFTdata.RealInputFFT(fftIn, ref fftIn);
                outData.CopyVecfunToComplex(fftIn);

                // Increase the block counter
                analysisBlockNumber++;

                // Everything worked fine
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Perform synthesis
        /// </summary>
        public bool Synthesize(WolaFunComplex inData, ref WolaFunReal outData)
        {
            var result = false;

            // As in Analyze, stacked input is rejected and no state advances.
            if (inData.stacking == 0)
            {
                var fftOut = new Vecfun(GetFFTLength);
                var synthesisIn = new WolaFunReal(GetSynthesisLength);

                // Perform the inverse FFT
                inData.CopyComplexToVecfun(ref fftOut);
                FFTdata.complex2realIFFT(fftOut, ref fftOut);
                synthesisIn.ConvertVecfun2WolaReal(GetFFTLength, 0, fftOut);

                // Circular shift of the signal
                LF_CircularShiftLeft(GetAnalysisLength, GetSynthesisLength, GetFFTLength, GetBlockLength,
                                     synthesisBlockNumber, synthesisIn, ref synthesisIn);

                // Synthesis is only done on all the FFTs belonging to one block
                for (uint i = 1; i < GetSynthesisLength / GetFFTLength; i++)
                {
                    // Repeats the first FFT frame across the synthesis length when synthesis is
                    // longer than the FFT. With the accepted lengths (32 and 32) this loop body
                    // never runs.
                    synthesisIn.Copy(GetFFTLength, i * GetFFTLength, 0, synthesisIn);
                }

                // Apply the remaining filter part to the data
                synthesisIn.Multiply( GetSynthesisLength, synthesisWindow, synthesisIn);

                // Overlap-And-Add of synthesis data to synthesis buffer
                synthesisBuffer.Accumulate(GetSynthesisLength, 0, 0, synthesisIn);

                // Save some buffer data to the output
                outData.Copy(GetBlockLength, 0, 0, synthesisBuffer);

                // Shift the buffer
                synthesisIn.Set(GetBlockLength, 0.0f);
                // The first block-length samples of synthesisIn are zeroed before the shift, so
                // the tail entering the buffer is silence. The output block has already been
                // copied out at this point.
                synthesisBuffer.UpdateBuffer(GetBlockLength, synthesisIn);

                // Increase the counter
                synthesisBlockNumber++;

                // Everything worked fine
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Length of the analysis window
        /// </summary>
        public uint GetAnalysisLength
        {
            // Lengths come from the window arrays, not from stored fields, so they always match
            // the buffers that were allocated.
            get { return (uint)analysisWindow.realArray.Length; }
        }

        /// <summary>
        /// Length of the synthesis window
        /// </summary>
        public uint GetSynthesisLength
        {
            get { return (uint)synthesisWindow.realArray.Length; }
        }

        /// <summary>
        /// Block length
        /// </summary>
        public uint GetBlockLength
        {
            get { return blockLength; }
        }

        /// <summary>
        /// Length of the fast fourier transformation
        /// </summary>
        public uint GetFFTLength
        {
            get { return FFTdata.GetFFTLength; }
        }

        /// <summary>
        /// Number of analyzed blocks
        /// </summary>
        public uint GetWindowshift
        {
            // Despite the name, this returns the count of analysed blocks, not a shift in samples.
            get { return analysisBlockNumber; }
        }

        /// <summary>
        /// Scale factor belonging to the current windows
        /// </summary> 
        public double GetScaleFactor
        {
            get { return wolaToolboxScale; }
        }

        /// <summary>
        /// Always returns 0
        /// </summary>
        public int GetLastError(ref int[] npError)
        {
            return 0;
        }

        /// <summary>
        /// Always returns 0
        /// </summary>
        public int ResetError()
        {
            return 0;
        }


        /// <summary>
        /// Initializes the galteto windows
        /// </summary>
        public void SetGaltetoWindow()
        {
#pragma warning disable 0612
            // Replaces the reno windows and scale with the galteto set. If the lengths are not 64
            // and 32, both windows are zeroed and the scale becomes 1.0.
            LF_InitializeWindowGalteto(GetFFTLength, ref analysisWindow, ref synthesisWindow);
#pragma warning restore 0612
        }

        //*************************************************************
        // Internal supporting functions
        //*************************************************************

        /// <summary>
        /// Computes a sinc based hamming window
        /// </summary>
        /// <param name="fftLength">Length of the fast fourier transformation</param>
        /// <param name="analysisWindow">The analysis window to fill</param>
        /// <param name="synthesisWindow">The synthesis window to fill</param>
        private void LF_InitializeWindow(uint fftLength, ref WolaFunReal analysisWindow, ref WolaFunReal synthesisWindow)
        {
            // Builds a sinc of FFT-length period tapered by a raised cosine over the full analysis
            // length, with scale 1.62.
            var analysisLength = (uint)analysisWindow.realArray.Length;
            var synthesisLength = (uint)synthesisWindow.realArray.Length;
            var analysisLengthHalf = analysisLength / 2;
            double temp, sVal;
            double freq = Math.PI / fftLength;
            double freqLong = Math.PI / analysisLength;
            int i;

            // Scale factor
            wolaToolboxScale = LC_WOLATOOLBOX_SCALE_ORG;

            // De-Normalized sinc
            i = -(int)analysisLengthHalf;
            // Covers indices -half..-1. Index 0 is set separately to 1.0, the limit of sin(x)/x,
            // to avoid dividing by zero.
            for (; i < 0; ++i)
            {
                temp = (i + 0.0) * freq;
                analysisWindow.SetValue((uint)i + analysisLengthHalf, Math.Sin(temp) / temp);
            }
                
            analysisWindow.SetValue((uint)i + analysisLengthHalf, 1.0);
                    
            for (i = 1; i < analysisLengthHalf; ++i)
            {
                temp = (i + 0.0) * freq;
                analysisWindow.SetValue((uint)i + analysisLengthHalf, Math.Sin(temp) / temp);
            }

            for (i = 0; i < analysisLength; ++i)
            {
                temp = 2.0 * (i + 0.0) * freqLong;

                // HAMMING
                temp = (0.61 - 0.39 * Math.Cos(temp));
                sVal = analysisWindow.realArray[i];
                analysisWindow.SetValue((uint)i, temp * sVal);
            }

            // Synthesis should be only initialized with block_length non-zero elements (others have to be zero)
            var j = 0;
            // Takes one analysis sample per stride, offset by half a stride. With 64 and 32 the
            // stride is 2, so the indices taken are 1, 3, 5 … 63, filling all 32 synthesis taps.
            for (i = 0; i < analysisLength; i += (int)(analysisLength / synthesisLength))
            {
                sVal = analysisWindow.realArray[i + (int)analysisLength / (int)synthesisLength / 2];
                synthesisWindow.SetValue((uint)j, sVal);
                j++;
            }
        }

        /// <summary>
        /// Initializes the reno windows
        /// </summary>
        /// <param name="fftLength">Length of the fast fourier transformation</param>
        /// <param name="analysisWindow">The analysis window to fill</param>
        /// <param name="synthesisWindow">The synthesis window to fill</param>
        private void LF_InitializeWindowReno(uint fftLength, ref WolaFunReal analysisWindow, ref WolaFunReal synthesisWindow)
        {
            bool result = true;

            // The table is only valid for 64 and 32 lengths; any other size zeroes both windows
            // and sets the scale to 1.0.
            if (GetAnalysisLength == LC_RENO_ANALYSIS_WINDOW_LENGTH &&
                GetSynthesisLength == LC_RENO_SYNTHESIS_WINDOW_LENGTH)
            {
#pragma warning disable 0612

                // The analysis table is symmetric around index 32, which is exactly 1.0, and index
                // 0 is zero.
                uint index = 0;
                analysisWindow.SetValue(index++, 0.000000000000000);
                analysisWindow.SetValue(index++, 0.000457763671875);
                analysisWindow.SetValue(index++, 0.006744384765625);
                analysisWindow.SetValue(index++, 0.015319824218750);
                analysisWindow.SetValue(index++, 0.026519775390625);
                analysisWindow.SetValue(index++, 0.040557861328125);
                analysisWindow.SetValue(index++, 0.057739257812500);
                analysisWindow.SetValue(index++, 0.078216552734375);
                analysisWindow.SetValue(index++, 0.102142333984375);
                analysisWindow.SetValue(index++, 0.129577636718750);
                analysisWindow.SetValue(index++, 0.160614013671875);
                analysisWindow.SetValue(index++, 0.195129394531250);
                analysisWindow.SetValue(index++, 0.233062744140625);
                analysisWindow.SetValue(index++, 0.274169921875);
                analysisWindow.SetValue(index++, 0.318176269531250);
                analysisWindow.SetValue(index++, 0.364807128906250);
                analysisWindow.SetValue(index++, 0.413543701171875);
                analysisWindow.SetValue(index++, 0.463958740234375);
                analysisWindow.SetValue(index++, 0.515502929687500);
                analysisWindow.SetValue(index++, 0.567535400390625);
                analysisWindow.SetValue(index++, 0.619476318359375);
                analysisWindow.SetValue(index++, 0.670593261718750);
                analysisWindow.SetValue(index++, 0.720245361328125);
                analysisWindow.SetValue(index++, 0.767761230468750);
                analysisWindow.SetValue(index++, 0.812408447265625);
                analysisWindow.SetValue(index++, 0.853576660156250);
                analysisWindow.SetValue(index++, 0.890625000000000);
                analysisWindow.SetValue(index++, 0.923004150390625);
                analysisWindow.SetValue(index++, 0.950225830078125);
                analysisWindow.SetValue(index++, 0.971862792968750);
                analysisWindow.SetValue(index++, 0.987548828125000);
                analysisWindow.SetValue(index++, 0.997070312500000);
                analysisWindow.SetValue(index++, 1.000000000000000);
                analysisWindow.SetValue(index++, 0.997070312500000);
                analysisWindow.SetValue(index++, 0.987548828125000);
                analysisWindow.SetValue(index++, 0.971862792968750);
                analysisWindow.SetValue(index++, 0.950225830078125);
                analysisWindow.SetValue(index++, 0.923004150390625);
                analysisWindow.SetValue(index++, 0.890625000000000);
                analysisWindow.SetValue(index++, 0.853576660156250);
                analysisWindow.SetValue(index++, 0.812408447265625);
                analysisWindow.SetValue(index++, 0.767761230468750);
                analysisWindow.SetValue(index++, 0.720245361328125);
                analysisWindow.SetValue(index++, 0.670593261718750);
                analysisWindow.SetValue(index++, 0.619476318359375);
                analysisWindow.SetValue(index++, 0.567535400390625);
                analysisWindow.SetValue(index++, 0.515502929687500);
                analysisWindow.SetValue(index++, 0.463958740234375);
                analysisWindow.SetValue(index++, 0.413543701171875);
                analysisWindow.SetValue(index++, 0.364807128906250);
                analysisWindow.SetValue(index++, 0.318176269531250);
                analysisWindow.SetValue(index++, 0.274169921875);
                analysisWindow.SetValue(index++, 0.233062744140625);
                analysisWindow.SetValue(index++, 0.195129394531250);
                analysisWindow.SetValue(index++, 0.160614013671875);
                analysisWindow.SetValue(index++, 0.129577636718750);
                analysisWindow.SetValue(index++, 0.102142333984375);
                analysisWindow.SetValue(index++, 0.078216552734375);
                analysisWindow.SetValue(index++, 0.057739257812500);
                analysisWindow.SetValue(index++, 0.040557861328125);
                analysisWindow.SetValue(index++, 0.026519775390625);
                analysisWindow.SetValue(index++, 0.015319824218750);
                analysisWindow.SetValue(index++, 0.006744384765625);
                analysisWindow.SetValue(index++, 0.000457763671875);


                if (index == GetAnalysisLength)
                {
                    index = 0;
                    // The synthesis table is symmetric and has 32 taps with no zero end point.
                    synthesisWindow.SetValue(index++, 0.000885009765625);
                    synthesisWindow.SetValue(index++, 0.004333496093750);
                    synthesisWindow.SetValue(index++, 0.011779785156250);
                    synthesisWindow.SetValue(index++, 0.024993896484375);
                    synthesisWindow.SetValue(index++, 0.045867919921875);
                    synthesisWindow.SetValue(index++, 0.075958251953125);
                    synthesisWindow.SetValue(index++, 0.116271972656250);
                    synthesisWindow.SetValue(index++, 0.166809082031250);
                    synthesisWindow.SetValue(index++, 0.226562500000000);
                    synthesisWindow.SetValue(index++, 0.293182373046875);
                    synthesisWindow.SetValue(index++, 0.363189697265625);
                    synthesisWindow.SetValue(index++, 0.432281494140625);
                    synthesisWindow.SetValue(index++, 0.495574951171875);
                    synthesisWindow.SetValue(index++, 0.548217773437500);
                    synthesisWindow.SetValue(index++, 0.585998535156250);
                    synthesisWindow.SetValue(index++, 0.605743408203125);
                    synthesisWindow.SetValue(index++, 0.605743408203125);
                    synthesisWindow.SetValue(index++, 0.585998535156250);
                    synthesisWindow.SetValue(index++, 0.548217773437500);
                    synthesisWindow.SetValue(index++, 0.495574951171875);
                    synthesisWindow.SetValue(index++, 0.432281494140625);
                    synthesisWindow.SetValue(index++, 0.363189697265625);
                    synthesisWindow.SetValue(index++, 0.293182373046875);
                    synthesisWindow.SetValue(index++, 0.226562500000000);
                    synthesisWindow.SetValue(index++, 0.166809082031250);
                    synthesisWindow.SetValue(index++, 0.116271972656250);
                    synthesisWindow.SetValue(index++, 0.075958251953125);
                    synthesisWindow.SetValue(index++, 0.045867919921875);
                    synthesisWindow.SetValue(index++, 0.024993896484375);
                    synthesisWindow.SetValue(index++, 0.011779785156250);
                    synthesisWindow.SetValue(index++, 0.004333496093750);
                    synthesisWindow.SetValue(index++, 0.000885009765625);

                    if (index == GetSynthesisLength)
                    {
                        wolaToolboxScale = LC_WOLATOOLBOX_SCALE_RENO;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
#pragma warning restore 0612
            }
            else
            {
                result = false;
            }

            // On any mismatch, both windows are cleared and the scale is set to 1.0, so processing
            // yields silence instead of partially loaded windows.
            if (result == false)
            {
                analysisWindow.Set(GetAnalysisLength, 0.0f);
                synthesisWindow.Set(GetSynthesisLength, 0.0f);
                wolaToolboxScale = 1.0;
            }
        }

        /// <summary>
        /// Initializes the galteto windows
        /// </summary>
        /// <param name="fftLength">Length of the fast fourier transformation</param>
        /// <param name="analysisWindow">The analysis window to fill</param>
        /// <param name="synthesisWindow">The synthesis window to fill</param>
        private void LF_InitializeWindowGalteto(uint fftLength, ref WolaFunReal analysisWindow, ref WolaFunReal synthesisWindow)
        {
            bool result = true;

            // Same rule as the reno set: only 64 and 32 lengths load a table. The scale 0.79088…
            // is the galteto synthesis normalisation.
            if (GetAnalysisLength == LC_GALTETO_ANALYSIS_WINDOW_LENGTH &&
                GetSynthesisLength == LC_GALTETO_SYNTHESIS_WINDOW_LENGTH)
            {
#pragma warning disable 0612

                uint index = 0;
                analysisWindow.SetValue(index++, 0.000000000000000);
                analysisWindow.SetValue(index++, 0.0005798693076672009);
                analysisWindow.SetValue(index++, 0.00155649129952775);
                analysisWindow.SetValue(index++, 0.003204540910792425);
                analysisWindow.SetValue(index++, 0.00582921251391765);
                analysisWindow.SetValue(index++, 0.009766219918605486);
                analysisWindow.SetValue(index++, 0.01538179637180364);
                analysisWindow.SetValue(index++, 0.02316425286944239);
                analysisWindow.SetValue(index++, 0.03351034209571508);
                analysisWindow.SetValue(index++, 0.04687785560930633);
                analysisWindow.SetValue(index++, 0.06381614328063773);
                analysisWindow.SetValue(index++, 0.08469143835665695);
                analysisWindow.SetValue(index++, 0.109931012958803);
                analysisWindow.SetValue(index++, 0.1398095420222867);
                analysisWindow.SetValue(index++, 0.1746017004823187);
                analysisWindow.SetValue(index++, 0.2143074883388991);
                analysisWindow.SetValue(index++, 0.2588963861547823);
                analysisWindow.SetValue(index++, 0.3081242384320031);
                analysisWindow.SetValue(index++, 0.3615637730491225);
                analysisWindow.SetValue(index++, 0.4186046012612277);
                analysisWindow.SetValue(index++, 0.4784837371371775);
                analysisWindow.SetValue(index++, 0.5402550781223572);
                analysisWindow.SetValue(index++, 0.6028199244759237);
                analysisWindow.SetValue(index++, 0.664957498708051);
                analysisWindow.SetValue(index++, 0.7253859844544225);
                analysisWindow.SetValue(index++, 0.7827930459134753);
                analysisWindow.SetValue(index++, 0.8358053084091557);
                analysisWindow.SetValue(index++, 0.8831714750143923);
                analysisWindow.SetValue(index++, 0.9237318071138507);
                analysisWindow.SetValue(index++, 0.9564486438411792);
                analysisWindow.SetValue(index++, 0.980436921516254);
                analysisWindow.SetValue(index++, 0.9950862513941622);
                analysisWindow.SetValue(index++, 0.9999998807907104);
                analysisWindow.SetValue(index++, 0.9950862513941622);
                analysisWindow.SetValue(index++, 0.980436921516254);
                analysisWindow.SetValue(index++, 0.9564486438411792);
                analysisWindow.SetValue(index++, 0.9237318071138507);
                analysisWindow.SetValue(index++, 0.8831714750143923);
                analysisWindow.SetValue(index++, 0.8358053084091557);
                analysisWindow.SetValue(index++, 0.7827930459134753);
                analysisWindow.SetValue(index++, 0.7253859844544225);
                analysisWindow.SetValue(index++, 0.664957498708051);
                analysisWindow.SetValue(index++, 0.6028199244759237);
                analysisWindow.SetValue(index++, 0.5402550781223572);
                analysisWindow.SetValue(index++, 0.4784837371371775);
                analysisWindow.SetValue(index++, 0.4186046012612277);
                analysisWindow.SetValue(index++, 0.3615637730491225);
                analysisWindow.SetValue(index++, 0.3081242384320031);
                analysisWindow.SetValue(index++, 0.2588963861547823);
                analysisWindow.SetValue(index++, 0.2143074883388991);
                analysisWindow.SetValue(index++, 0.1746017004823187);
                analysisWindow.SetValue(index++, 0.1398095420222867);
                analysisWindow.SetValue(index++, 0.109931012958803);
                analysisWindow.SetValue(index++, 0.08469143835665695);
                analysisWindow.SetValue(index++, 0.06381614328063773);
                analysisWindow.SetValue(index++, 0.04687785560930633);
                analysisWindow.SetValue(index++, 0.03351034209571508);
                analysisWindow.SetValue(index++, 0.02316425286944239);
                analysisWindow.SetValue(index++, 0.01538179637180364);
                analysisWindow.SetValue(index++, 0.009766219918605486);
                analysisWindow.SetValue(index++, 0.00582921251391765);
                analysisWindow.SetValue(index++, 0.003204540910792425);
                analysisWindow.SetValue(index++, 0.00155649129952775);
                analysisWindow.SetValue(index++, 0.0005798693076672009);


                if (index == GetAnalysisLength)
                {
                    index = 0;
                    synthesisWindow.SetValue(index++, 0.001383268826030493);
                    synthesisWindow.SetValue(index++, 0.004693233516889175);
                    synthesisWindow.SetValue(index++, 0.01132963038463071);
                    synthesisWindow.SetValue(index++, 0.02290627305962401);
                    synthesisWindow.SetValue(index++, 0.04103697517223798);
                    synthesisWindow.SetValue(index++, 0.06718734297862398);
                    synthesisWindow.SetValue(index++, 0.1023289581542082);
                    synthesisWindow.SetValue(index++, 0.1466429630452565);
                    synthesisWindow.SetValue(index++, 0.1993224508365845);
                    synthesisWindow.SetValue(index++, 0.2584077906913155);
                    synthesisWindow.SetValue(index++, 0.3208854326670262);
                    synthesisWindow.SetValue(index++, 0.3828361150899632);
                    synthesisWindow.SetValue(index++, 0.4398300842196244);
                    synthesisWindow.SetValue(index++, 0.4874375863155073);
                    synthesisWindow.SetValue(index++, 0.5216734897597619);
                    synthesisWindow.SetValue(index++, 0.5395736470680375);
                    synthesisWindow.SetValue(index++, 0.5395736470680375);
                    synthesisWindow.SetValue(index++, 0.5216734897597619);
                    synthesisWindow.SetValue(index++, 0.4874375863155073);
                    synthesisWindow.SetValue(index++, 0.4398300842196244);
                    synthesisWindow.SetValue(index++, 0.3828361150899632);
                    synthesisWindow.SetValue(index++, 0.3208854326670262);
                    synthesisWindow.SetValue(index++, 0.2584077906913155);
                    synthesisWindow.SetValue(index++, 0.1993224508365845);
                    synthesisWindow.SetValue(index++, 0.1466429630452565);
                    synthesisWindow.SetValue(index++, 0.1023289581542082);
                    synthesisWindow.SetValue(index++, 0.06718734297862398);
                    synthesisWindow.SetValue(index++, 0.04103697517223798);
                    synthesisWindow.SetValue(index++, 0.02290627305962401);
                    synthesisWindow.SetValue(index++, 0.01132963038463071);
                    synthesisWindow.SetValue(index++, 0.004693233516889175);
                    synthesisWindow.SetValue(index++, 0.001383268826030493);

                    if (index == GetSynthesisLength)
                    {
                        wolaToolboxScale = LC_WOLATOOLBOX_SCALE_GALTETO;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
#pragma warning restore 0612
            }
            else
            {
                result = false;
            }

            if (result == false)
            {
                analysisWindow.Set(GetAnalysisLength, 0.0f);
                synthesisWindow.Set(GetSynthesisLength, 0.0f);
                wolaToolboxScale = 1.0;
            }
        }

        /// <summary>
        /// Circular shift to the right depending on the block number
        /// </summary>
        /// <param name="analysisLength">Length of the analysis window</param>
        /// <param name="synthesisLength">Length of the synthesis window</param>
        /// <param name="fftLength">Length of the fast fourier transformation</param>
        /// <param name="blockLength">Block length</param>
        /// <param name="blockNumber">Number of the current block</param>
        /// <param name="input">Data to shift</param>
        /// <param name="output">Shifted data</param>
        private static void LF_CircularShiftRight(uint analysisLength, uint synthesisLength, uint fftLength,
                                                  uint blockLength, uint blockNumber,
                                                  WolaFunReal input, ref WolaFunReal output)
        {
            // The rotation advances by one block per call and wraps every fftLength/blockLength
            // blocks. With 32 and 8 the cycle is 4; block 0 shifts by 16, block 1 by 24, and block
            // 2 by 0.
            var circshiftValue = (blockNumber + 2) % (fftLength / blockLength) * blockLength;
            var tempBuffer = new WolaFunReal(fftLength);

            tempBuffer.Copy(fftLength, 0, 0, input);
            // A temporary copy lets input and output be the same object, which is how Analyze
            // calls this.
            output.Copy(circshiftValue, 0x0, fftLength - circshiftValue, tempBuffer);
            output.Copy(fftLength - circshiftValue, circshiftValue, 0x0, tempBuffer);
        }

        /// <summary>
        /// Circular shift to the left depending on the block number
        /// </summary>
        /// <param name="analysisLength">Length of the analysis window</param>
        /// <param name="synthesisLength">Length of the synthesis window</param>
        /// <param name="fftLength">Length of the fast fourier transformation</param>
        /// <param name="blockLength">Block length</param>
        /// <param name="blockNumber">Number of the current block</param>
        /// <param name="input">Data to shift</param>
        /// <param name="output">Shifted data</param>
        private static void LF_CircularShiftLeft(uint analysisLength, uint synthesisLength, uint fftLength,
                                                 uint blockLength, uint blockNumber,
                                                 WolaFunReal input, ref WolaFunReal output)
        {
            // Rotation without the +2 offset. With 32 and 8, block n shifts left by (n mod 4) × 8,
            // so block 0 shifts by 0 and block 1 by 8.
            var circshiftValue = blockNumber % (fftLength / blockLength) * blockLength;
            var tempBuffer = new WolaFunReal(fftLength);

            // Copying to a temporary first keeps the in-place call from Synthesize correct.
            tempBuffer.Copy(fftLength, 0, 0, input);
            output.Copy(fftLength - circshiftValue, 0, circshiftValue, tempBuffer);
            output.Copy(circshiftValue, fftLength - circshiftValue, 0, tempBuffer);
        }
    }
}
