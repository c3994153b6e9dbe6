/*
 * Adaptive filter run per frequency bin on weighted overlap-add (WOLA) frames to cancel an echo of
 * the input found in a desired signal. ProcessBlockTime cuts each time block into WOLA frames,
 * analyses input and desired, calls ProcessBlockFreq and synthesises the error back into time
 * samples. In the frequency step, the echo estimate is the current input spectrum times the first
 * coefficient vector plus each buffered past spectrum times its tap. After the estimate is
 * subtracted, smoothed error and input powers are refreshed and the taps get a normalised
 * least-mean-squares style update. The spectrum buffer shifts only after the update, so estimate
 * and update use the same past frames.
 */
using PRINOZO.Common.EAModel.SharedCalculations;
using System;

using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
  public partial class WolaAf
  {
    public double echoReturnLoss;
    const float LC_SMOOTHING_TIMECONSTANT = 0.00955f;
    const uint LC_FIRST_COEFFICIENT_TO_UPDATE = 0;
    const double LC_MAX_COEF_VALUE = 1;
    const uint LC_COEF_BITS = 15;

    int stacking;
    uint blockSize;
    double adaptationSpeed;
    double powerOffset;
    uint firstCoefficientToUpdate;
    double powerSmoothingCoefficient;

    WolaFunComplexMatrix coefficients;
    WolaFunComplexMatrix inputBuffer;

    WolaFunReal errorPower;
    WolaFunRealMatrix inputPower;

    Boolean roundCoefYesNo = false;

    public WolaAf(
      uint analysisLengthIn,
      uint synthesisLengthIn,
      uint blockLengthIn,
      uint fftLengthIn,
      int stackingIn,
      uint numberOfTapsIn,
      uint blockSizeIn,
      uint sampleFrequencyHzIn,
      float relativeAdaptationSpeedIn,
      float echoReturnLossIn,
      float maximumSampleValueIn)
    {
      uint fftnumber2 = fftLengthIn / 2;
      this.stacking = stackingIn;
      this.blockSize = blockSizeIn;
      // The step is split over the taps: relative speed 0.5 with 4 taps gives 0.25.
      this.adaptationSpeed = 2.0 * relativeAdaptationSpeedIn / numberOfTapsIn;
      this.echoReturnLoss = echoReturnLossIn;
      // One-pole smoothing factor for a 9.55 ms time constant; a block length of 32 at 16000 Hz
      // gives 1 - exp(-0.209), about 0.19.
      this.powerSmoothingCoefficient = 1 - Math.Exp(-(double)blockLengthIn / (LC_SMOOTHING_TIMECONSTANT * (float)sampleFrequencyHzIn));
      // Added to every power estimate so the divisions in LF_dividepower never reach zero; a
      // maximum sample value of 1 gives 0.001.
      this.powerOffset = 0.001 * maximumSampleValueIn * maximumSampleValueIn;
      firstCoefficientToUpdate = LC_FIRST_COEFFICIENT_TO_UPDATE;
      roundCoefYesNo = false;

      // Power vectors have fftnumber2+1 slots because LF_updatepower stores the imaginary part of
      // element 0 in the extra slot. inputPower keeps one vector per tap.
      inputPower = new WolaFunRealMatrix(fftnumber2 + 1, numberOfTapsIn);
      inputPower.Set(fftnumber2 + 1, numberOfTapsIn, maximumSampleValueIn);
      errorPower = new WolaFunReal(fftnumber2 + 1);
      errorPower.Set(fftnumber2 + 1, maximumSampleValueIn);

      // Holds the numberOfTaps-1 previous input spectra, the newest at index 0.
      inputBuffer = new WolaFunComplexMatrix(fftnumber2, numberOfTapsIn - 1);
      inputBuffer.SetScalar(fftnumber2, numberOfTapsIn - 1, 0, 0);

      coefficients = new WolaFunComplexMatrix(fftnumber2, numberOfTapsIn);
      coefficients.SetScalar(fftnumber2, numberOfTapsIn, 0, 0);
    }

    public uint GetFftLength
    {
      get
      {
        // The FFT length is derived from the coefficient vectors, which store half of it as
        // complex values.
        return coefficients.complexMatrix[0].GetComplexLength * 2;
      }
    }

    public uint GetNumberOfTaps
    {
      get
      {
        return coefficients.GetNumberOfVectors;
      }
    }

    public void ProcessBlockTime(
      Vecfun input,
      Vecfun desired,
      Boolean updateYesNo,
      ref WolaToolbox inputHandle,
      ref WolaToolbox desiredHandle,
      ref Vecfun error)
    {
      uint numberOfRealElementsPerWola = desiredHandle.GetBlockLength;
      WolaFunComplex inputWola = new WolaFunComplex(inputHandle.GetFFTLength / 2);
      WolaFunComplex desiredWola = new WolaFunComplex(desiredHandle.GetFFTLength / 2);
      WolaFunComplex errorWola;
      WolaFunReal wolaBlock = new WolaFunReal(numberOfRealElementsPerWola);

      errorWola = desiredWola;
      // E.g. blockSize 128 with a WOLA block length of 32 processes frames at offsets 0, 32, 64
      // and 96, writing error at the same offsets.
      for (uint firstElementToProcess = 0; firstElementToProcess < blockSize; firstElementToProcess += numberOfRealElementsPerWola)
      {
        wolaBlock.ConvertVecfun2WolaReal(numberOfRealElementsPerWola, firstElementToProcess, input);
        inputHandle.Analyze(wolaBlock, ref inputWola);

        wolaBlock.ConvertVecfun2WolaReal(numberOfRealElementsPerWola, firstElementToProcess, desired);
        desiredHandle.Analyze(wolaBlock, ref desiredWola);

        ProcessBlockFreq(inputWola, desiredWola, updateYesNo, ref errorWola);

        // The error is synthesised with desiredHandle, so the output goes through the synthesis of
        // the desired path.
        desiredHandle.Synthesize(errorWola, ref wolaBlock);

        wolaBlock.ConvertWolaReal2Vecfun(numberOfRealElementsPerWola, firstElementToProcess, ref error);
      }
    }

    public void ProcessBlockFreq(
      WolaFunComplex inputWola,
      WolaFunComplex desiredWola,
      Boolean updateYesNo,
      ref WolaFunComplex errorWola)
    {
      uint fftnumber2 = GetFftLength / 2;
      WolaFunComplexMatrix coefficientsUpdate = new WolaFunComplexMatrix(fftnumber2, GetNumberOfTaps);
      WolaFunComplex estimatedEchoWola;

      estimatedEchoWola = coefficientsUpdate.complexMatrix[0];

      estimatedEchoWola.ComplexMultiply(inputWola, coefficients.complexMatrix[0]);

      for (uint i = 1; i < GetNumberOfTaps; i++)
      {
        estimatedEchoWola.ComplexMultiplyAdd(inputBuffer.complexMatrix[i - 1], coefficients.complexMatrix[i]);
      }

      errorWola.ComplexSubtract(desiredWola, estimatedEchoWola);

      LF_updatepower(fftnumber2, stacking, errorWola, powerOffset, powerSmoothingCoefficient, ref errorPower);

      // Shifts the per-tap power history from the end so no entry is overwritten before it is
      // copied; entry i then matches the spectrum that tap i multiplies.
      for (int i = (int)GetNumberOfTaps - 2; i >= 0; i--)
      {
        inputPower.realMatrix[i + 1].Copy(fftnumber2 + 1, 0, 0, inputPower.realMatrix[i]);
      }
      LF_updatepower(fftnumber2, stacking, inputWola, powerOffset, powerSmoothingCoefficient, ref inputPower.realMatrix[0]);

      if (updateYesNo)
      {
        for (uint i = 0; i < GetNumberOfTaps; i++)
        {
          if (i == 0)
          {
            coefficientsUpdate.complexMatrix[0].ComplexMultiplyConjugate(errorWola, inputWola);
          }
          else
          {
            coefficientsUpdate.complexMatrix[i].ComplexMultiplyConjugate(errorWola, inputBuffer.complexMatrix[i - 1]);
          }
          // Each tap's update is error times the conjugate of its input spectrum, divided per bin
          // by the larger of echoReturnLoss times error power and that tap's input power, then
          // scaled by adaptationSpeed. A high error power therefore shrinks the step.
          LF_dividepower(fftnumber2, stacking, coefficientsUpdate.complexMatrix[i], inputPower.realMatrix[i], errorPower, echoReturnLoss,
          ref coefficientsUpdate.complexMatrix[i]);
          coefficientsUpdate.complexMatrix[i].ComplexRealScale(adaptationSpeed, coefficientsUpdate.complexMatrix[i]);
        }

        AddUpdateToTapsToUpdate(coefficientsUpdate);

        if (roundCoefYesNo)
        {
          for (uint i = 0; i < coefficients.GetNumberOfVectors; i++)
          {
            coefficients.complexMatrix[i].ComplexRoundTwoBits(LC_MAX_COEF_VALUE, coefficientBits);
          }
        }
      }
      // The buffer shifts after the update; the current spectrum enters slot 0 and is one frame
      // old at the next call.
      if (GetNumberOfTaps > 1) // update input buffer
      {
        for (int i = (int)GetNumberOfTaps - 3; i >= 0; i--)
        {
          inputBuffer.complexMatrix[i + 1].ComplexCopy(inputBuffer.complexMatrix[i]);
        }
        inputBuffer.complexMatrix[0].ComplexCopy(inputWola);
      }
    }

    public WolaFunComplexMatrix GetCoefficients
    {
      get
      {
        return coefficients;
      }
    }

    public uint FirstCoefficientToUpdate
    {
      get
      {
        return firstCoefficientToUpdate;
      }

      set
      {
        firstCoefficientToUpdate = value;
      }
    }

    /// <summary>
    /// The getter converts each tap's spectrum to time-domain coefficients by an inverse real FFT;
    /// the setter runs the forward FFT. Both build a new FFT object on every call.
    /// </summary>
    public VecfunMatrix TimeCoefficients
    {
      get
      {
        Vecfun fftResult = new Vecfun(GetFftLength);
        VecfunMatrix timeCoefficients = new VecfunMatrix(GetNumberOfTaps, GetFftLength);
        FFT fftTransform = new FFT(GetFftLength);

        for (int i = 0; i < GetNumberOfTaps; i++)
        {
          coefficients.complexMatrix[i].CopyComplexToVecfun(ref fftResult);
          fftTransform.complex2realIFFT(fftResult, ref timeCoefficients.vecfunArray[i]);
        }
        return timeCoefficients;
      }

      set
      {
        Vecfun fftResult = new Vecfun(GetFftLength);
        FFT fftTransform = new FFT(GetFftLength);

        for (int i = 0; i < GetNumberOfTaps; i++)
        {
          fftTransform.RealInputFFT(value.vecfunArray[i], ref fftResult);
          coefficients.complexMatrix[i].CopyVecfunToComplex(fftResult);
        }
      }
    }

    /// <summary>
    /// Recursive smoothing P += a * (|X|^2 + offset - P). With a 0.19, P 1 and a silent bin, P
    /// becomes about 0.81. Only stacking 0 is handled; any other value leaves signalPower
    /// unchanged.
    /// </summary>
    private void LF_updatepower(
      uint numberOfElements,
      int stacking,
      WolaFunComplex signalWola,
      double powerOffset,
      double powerSmoothingCoefficient,
      ref WolaFunReal signalPower)
    {
      double value;
      if (stacking == 0) // two-sided spectrum
      {
        value = signalWola.ComplexGetRealValue(0);
        value = signalPower.realArray[0] + powerSmoothingCoefficient * (value * value + powerOffset - signalPower.realArray[0]);
        signalPower.SetValue(0, value);
        value = signalWola.ComplexGetImagValue(0);
        value = signalPower.realArray[numberOfElements] + powerSmoothingCoefficient * (value * value + powerOffset - signalPower.realArray[numberOfElements]);
        signalPower.realArray[numberOfElements] = value;

        for (uint i = 0; i < numberOfElements; i++)
        {
          var real = signalWola.ComplexGetRealValue(i);
          var imag = signalWola.ComplexGetImagValue(i);
          var power = signalPower.realArray[i];

          power = power + powerSmoothingCoefficient * (real * real + imag * imag + powerOffset - power);

          // write state
          signalPower.realArray[i] = power;
        }
      }
    }

    /// <summary>
    /// Scales each bin of the update by 1 / max(echoReturnLoss * error power, input power). The
    /// real and imaginary parts of element 0 use power slots 0 and numberOfElements. For stacking
    /// other than 0 the output is not written.
    /// </summary>
    private void LF_dividepower(
      uint numberOfElements,
      int stacking,
      WolaFunComplex coefficientsUpdateIn,
      WolaFunReal inputPower,
      WolaFunReal errorPower,
      double echoReturnLoss,
      ref WolaFunComplex coefficientsUpdateOut)
    {
      double coefficient, factor, valueInErrorPower, valueInInputPower;
      if (stacking == 0) // two-sided spectrum
      {
        coefficient = coefficientsUpdateIn.ComplexGetRealValue(0);
        valueInErrorPower = errorPower.realArray[0];
        valueInInputPower = inputPower.realArray[0];
        factor = 1 / Math.Max(echoReturnLoss * valueInErrorPower, valueInInputPower);
        coefficient = coefficient * factor;
        coefficientsUpdateOut.ComplexSetRealValue(coefficient, 0);
        coefficient = coefficientsUpdateIn.ComplexGetImagValue(0);
        valueInErrorPower = errorPower.realArray[numberOfElements];
        valueInInputPower = inputPower.realArray[numberOfElements];
        factor = 1 / Math.Max(echoReturnLoss * valueInErrorPower, valueInInputPower);
        coefficient = coefficient * factor;
        coefficientsUpdateOut.ComplexSetImagValue(coefficient, 0);

        for (uint i = 1; i < numberOfElements; i++)
        {
          valueInErrorPower = errorPower.realArray[i];
          valueInInputPower = inputPower.realArray[i];
          factor = 1 / Math.Max(echoReturnLoss * valueInErrorPower, valueInInputPower);
          coefficient = coefficientsUpdateIn.ComplexGetRealValue(i);
          coefficient = coefficient * factor;
          coefficientsUpdateOut.ComplexSetRealValue(coefficient, i);
          coefficient = coefficientsUpdateIn.ComplexGetImagValue(i);
          coefficient = coefficient * factor;
          coefficientsUpdateOut.ComplexSetImagValue(coefficient, i);
        }
      }
    }

  } // class WolaAf
} // namespace PRINOZO.Common.EAModel.SharedCalculations
