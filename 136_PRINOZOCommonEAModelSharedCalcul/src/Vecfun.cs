/*
 * Wraps a fixed-length float array and works on it in place: copying and shifting ranges, scaling,
 * element-wise arithmetic, FIR filtering, clipping, power and dB conversion, echo-return-loss
 * measures, noise generation and interpolation. Methods write into this instance and read other
 * Vecfun objects directly through their public array, so the receiver changes while a source is
 * only altered when it is also the receiver. Many counts are clamped to GetLength. The Set and Get
 * helpers report a rejected range by returning a count of zero. FloatCalculateERLE builds on
 * FloatSumSqr, and both interpolators check FloatStrictMonotonicIncrease before they write.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
  public class Vecfun
  {
    /// <summary>
    /// The reference is readonly but the contents are not; the length is fixed at construction and
    /// every method indexes this array directly.
    /// </summary>
    public readonly float[] array;
    /// <summary>
    /// Added to both powers in the ERLE ratios and to the input of FloatdB10, so silent input gives
    /// a finite ratio (1 when both are silent) and a finite log.
    /// </summary>
    const float LC_EPSILON = 1e-12f;

    public Vecfun(uint numberOfElements)
    {
      array = new float[numberOfElements];
    }

    /// <summary>
    /// Copies only as many values as both lengths allow; a shorter source leaves the remaining
    /// elements at the default zero of a new array.
    /// </summary>
    public Vecfun(uint numberOfElements, float[] array1)
    {
      array = new float[numberOfElements];

      for (uint i = 0; i < Math.Min(numberOfElements, (uint)array1.Length); i++)
      {
        array[i] = array1[i];
      }
    }

    public Vecfun(
      int numberOfElements,
      IEnumerable<float> array1)
    {
      array = new float[numberOfElements];

      int i = 0;
      foreach (float floatValue in array1)
      {
        { array[i] = floatValue; }
        i++;
      }
    }

    public Vecfun(uint numberOfElements, double[] array1)
    {
      array = new float[numberOfElements];

      for (uint i = 0; i < Math.Min(numberOfElements, (uint)array1.Length); i++)
      {
        array[i] = (float)array1[i];
      }
    }

    /// <summary>
    /// Produces an independent array of the same length, filled through FloatCopy from offset 0.
    /// </summary>
    public Vecfun(Vecfun input)
    {
      array = new float[input.GetLength];
      FloatCopy(input.GetLength, 0, 0, input);
    }

    public uint GetLength
    {
      get
      {
        return (uint)array.Length;
      }
    }

    /// <summary>
    /// All or nothing: copies only when numberOfElements fits both this vector and arrayIn;
    /// otherwise numberOfElementsSet is 0 and nothing is copied.
    /// </summary>
    public void FloatSet(float[] arrayIn, uint numberOfElements, ref uint numberOfElementsSet)
    {
      if (numberOfElements <= Math.Min(GetLength, arrayIn.Length))
      {
        for (uint i = 0; i < numberOfElements; i++)
        {
          array[i] = arrayIn[i];
        }

        numberOfElementsSet = numberOfElements;
      }
      else
      {
        numberOfElementsSet = 0;
      }

      // Zeroes everything after the copied part, so on rejection the whole vector becomes zero;
      // e.g. length 6 with 4 copied clears indices 4 and 5.
      FloatZero(GetLength - numberOfElementsSet, numberOfElementsSet);
    }

    /// <summary>
    /// As FloatSet, but reads arrayIn from firstElement onward and narrows each value from double
    /// to float.
    /// </summary>
    public void DoubleSet(double[] arrayIn, uint numberOfElements, uint firstElement, ref uint numberOfElementsSet)
    {
      if (numberOfElements <= Math.Min(GetLength, arrayIn.Length - firstElement))
      {
        for (uint i = 0; i < numberOfElements; i++)
        {
          array[i] = (float)arrayIn[i + firstElement];
        }

        numberOfElementsSet = numberOfElements;
      }
      else
      {
        numberOfElementsSet = 0;
      }

      FloatZero(GetLength - numberOfElementsSet, numberOfElementsSet);
    }

    /// <summary>
    /// Fills arrayOut from this vector; on rejection numberOfElementsGet is 0, and the loop at the
    /// end then zeroes all of arrayOut.
    /// </summary>
    public void FloatGet(
      ref float[] arrayOut,
      uint numberOfElements,
      ref uint numberOfElementsGet)
    {
      if (numberOfElements <= Math.Min(GetLength, (uint)arrayOut.Length))
      {
        for (uint i = 0; i < numberOfElements; i++)
        {
          arrayOut[i] = array[i];
        }

        numberOfElementsGet = numberOfElements;
      }
      else
      {
        numberOfElementsGet = 0;
      }

      for (uint i = numberOfElementsGet; i < (uint)arrayOut.Length; i++)
      {
        arrayOut[i] = 0;
      }
    }

    public void DoubleGet(
      ref double[] arrayOut,
      uint numberOfElements,
      uint firstElement,
      ref uint numberOfElementsGet)
    {
      // The long cast keeps GetLength - firstElement from wrapping: when firstElement is past the
      // end the bound is negative, the test fails and the count returned is 0.
      if (numberOfElements <= Math.Min((long)GetLength - firstElement, (uint)arrayOut.Length))
      {
        for (uint i = 0; i < numberOfElements; i++)
        {
          arrayOut[i] = array[i + firstElement];
        }

        numberOfElementsGet = numberOfElements;
      }
      else
      {
        numberOfElementsGet = 0;
      }

      for (uint i = numberOfElementsGet; i < (uint)arrayOut.Length; i++)
      {
        arrayOut[i] = 0;
      }
    }

    /// <summary>
    /// Shifts a range within this array. Copying forward when the source lies after the
    /// destination, and backward otherwise, keeps overlapping ranges from overwriting values before
    /// they are read.
    /// </summary>
    public void FloatMove(
      uint numberOfElements,
      uint firstElementDestination,
      uint firstElementSource)
    {
      if (numberOfElements + Math.Max(firstElementDestination, firstElementSource) > GetLength)
      {
        numberOfElements -= Math.Max(firstElementDestination, firstElementSource);
      }

      if (firstElementSource > firstElementDestination)
      {
        for (uint i = 0; i < numberOfElements; i++)
        {
          array[i + firstElementDestination] = array[i + firstElementSource];
        }
      }
      else 
      {
        for (uint i = numberOfElements; i > 0; i--)
        {
          array[i - 1 + firstElementDestination] = array[i - 1 + firstElementSource];
        }
      }
    }

    /// <summary>
    /// An index at or past GetLength is ignored without error; Vecfun_FloatAccValue below does the
    /// same.
    /// </summary>
    public void FloatSetValue(
      float value,
      uint valueIndex)
    {
      if (valueIndex < GetLength)
      {
        array[valueIndex] = value;
      }
    }

    public void Vecfun_FloatAccValue(
      float valueToAdd,
      uint index)
    {
      if (index < GetLength)
      {
        array[index] += valueToAdd;
      };
    }

    public void FloatCopy(
      uint numberOfElements,
      uint firstElementDestination,
      uint firstElementSource,
      Vecfun source)
    {
      // The count is limited first by the space from firstElementDestination to the end of this
      // vector, then by what the source holds from firstElementSource. E.g. destination length 8,
      // n 10, start 2 gives 6; source length 5, start 1 then limits the copy to 4.
      uint n_copy_dest = Math.Min(numberOfElements + firstElementDestination, GetLength) - firstElementDestination;
      uint n_copy_src = Math.Min(n_copy_dest + firstElementSource, source.GetLength) - firstElementSource;
      for (uint i = 0; i < n_copy_src; i++)
      {
        array[i + firstElementDestination] = source.array[i + firstElementSource];
      }
    }

    public void FloatScale(
      uint numberOfElements,
      uint firstElement,
      float scale)
    {
      uint lastElement = Math.Min(numberOfElements + firstElement, GetLength);
      for (uint i = firstElement; i < lastElement; i++)
      {
        array[i] *= scale;
      }
    }

    public void FloatZero(uint numberOfElements)
    {
      for (uint i = 0; i < Math.Min(numberOfElements, GetLength); i++)
      {
        array[i] = 0;
      }
    }

    public void FloatZero(uint numberOfElements, uint firstElement)
    {
      for (uint i = firstElement; i < Math.Min(numberOfElements + firstElement, GetLength); i++)
      {
        array[i] = 0;
      }
    }

    /// <summary>
    /// Linear congruential generator with the classic multiplier 1103515245 and increment 12345,
    /// kept to 32 bits. Each step takes bits 16 to 30, giving 0 to 32767, and 6.103702e-05 is about
    /// 2/32767, so 0 maps to -scale and 32767 to about +scale.
    /// </summary>
    public void FloatCreateNoise(uint numberOfElements, float scale, ref uint seed)
    {
      unchecked
      {
        ulong seedl = seed;
        for (uint i = 0; i < numberOfElements; i++)
        {
          seedl = seedl * 1103515245 + 12345;
          seedl &= 0xFFFFFFFF;     // 32 bits
          seedl = (uint)seedl;
          int signedValue = (int)((seedl / 65536) % 32768);
          array[i] = ((float)signedValue * 6.103702e-05f - 1.0f) * scale;
        }
        // Writes the state back so the next call continues the same sequence instead of repeating
        // it.
        seed = (uint)seedl;
      }
    }

    /// <summary>
    /// Keeps this vector as a sliding window of the newest samples. A block longer than the window
    /// contributes only its last GetLength values. Otherwise the old contents move toward index 0
    /// and the block fills the end: window 8 and block 3 move indices 3 to 7 down to 0 to 4, and
    /// the block fills 5 to 7.
    /// </summary>
    public void FloatUpdateBuffer(Vecfun inputBlock)
    {
      if (inputBlock.GetLength > GetLength)
      {
        FloatCopy(GetLength, 0, inputBlock.GetLength - GetLength, inputBlock);
      }
      else
      {
        FloatMove(GetLength - inputBlock.GetLength, 0, inputBlock.GetLength);
        FloatCopy(inputBlock.GetLength, GetLength - inputBlock.GetLength, 0, inputBlock);
      }
    }

    /// <summary>
    /// The count is clamped to the shortest of the three vectors. Each index is read before it is
    /// written, so the receiver may also be one of the factors; the same holds for FloatMultiplyAcc
    /// and FloatSubtract.
    /// </summary>
    public void FloatMultiply(
      uint numberOfElements,
      Vecfun factor1,
      Vecfun factor2)
    {
      numberOfElements = Math.Min(numberOfElements, factor1.GetLength);
      numberOfElements = Math.Min(numberOfElements, factor2.GetLength);
      numberOfElements = Math.Min(numberOfElements, GetLength);

      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i] = factor1.array[i] * factor2.array[i];
      }
    }

    public void FloatMultiplyAcc(
      uint numberOfElements,
      Vecfun factor1,
      Vecfun factor2)
    {
      numberOfElements = Math.Min(numberOfElements, factor1.GetLength);
      numberOfElements = Math.Min(numberOfElements, factor2.GetLength);
      numberOfElements = Math.Min(numberOfElements, GetLength);

      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i] += factor1.array[i] * factor2.array[i];
      }
    }

    public void FloatSubtract(
      uint numberOfElements,
      Vecfun minuend,
      Vecfun subtrahend)
    {
      numberOfElements = Math.Min(numberOfElements, minuend.GetLength);
      numberOfElements = Math.Min(numberOfElements, subtrahend.GetLength);
      numberOfElements = Math.Min(numberOfElements, GetLength);

      for (uint i = 0; i < numberOfElements; i++)
      {
        this.array[i] = minuend.array[i] - subtrahend.array[i];
      }
    }

    /// <summary>
    /// Adds addend from firstElementSource into this vector from firstElementDestination, with the
    /// count limited by both vector lengths.
    /// </summary>
    public void FloatAccumulation(
      uint numberOfElements,
      uint firstElementDestination,
      uint firstElementSource,
      Vecfun addend)
    {
      numberOfElements = Math.Min(numberOfElements, addend.GetLength);
      numberOfElements = Math.Min(numberOfElements, GetLength);

      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i + firstElementDestination] += addend.array[i + firstElementSource];
      }
    }

    /// <summary>
    /// FIR filter over one block. Output k is the sum of coefficients[m] times the sample m steps
    /// back, taken from input while k-m is at least 0 and from inputBuffer for earlier samples.
    /// inputBuffer holds past samples with the newest at index coefficientsLength-2.
    /// </summary>
    public void FloatFilterBufferArray(
      Vecfun inputBuffer,
      Vecfun input,
      Vecfun coefficients)
    {
      double sum;
      int arrayindex;
      uint firstelement;
      uint coefficientsLength = coefficients.GetLength;

      sum = 0;
      
      // With 3 coefficients, output 0 is c0*in[0] + c1*buf[1] + c2*buf[0], and output 1 is
      // c0*in[1] + c1*in[0] + c2*buf[1].
      for (uint k = 0; k < this.GetLength; k++)
      {
        // The sum is kept in double and narrowed to float only when stored.
        sum = 0;
        arrayindex = (int)k;
        firstelement = 0;

        while ((arrayindex >= 0) && (firstelement < coefficientsLength))
        {
          sum += coefficients.array[firstelement] * input.array[arrayindex];
          arrayindex--;
          firstelement++;
        }

        arrayindex = (int)coefficientsLength - 2;
        while (firstelement < coefficientsLength)
        {
          sum += coefficients.array[firstelement] * inputBuffer.array[arrayindex];
          firstelement++;
          arrayindex--;
        }

        this.array[k] = (float)sum;
      }
    }

    /// <summary>
    /// Adds numberOfElements values from firstElement into sum; the caller must set it to zero first.
    /// </summary>
    public void FloatSum(uint numberOfElements, uint firstElement, ref float sum)
    {
      uint lastElement = Math.Min(numberOfElements + firstElement, GetLength);
      for (uint i = firstElement; i < lastElement; i++)
      {
        sum = sum + array[i];
      }
    }

    /// <summary>
    /// Adds value to numberOfElements values from firstElement, as FloatScale multiplies them.
    /// </summary>
    public void FloatAddValue(uint numberOfElements, uint firstElement, float value)
    {
      uint lastElement = Math.Min(numberOfElements + firstElement, GetLength);
      for (uint i = firstElement; i < lastElement; i++)
      {
        array[i] += value;
      }
    }

    /// <summary>
    /// Adds to the caller's sumSqr rather than resetting it, so the caller must start from 0, as
    /// FloatCalculateERLE does.
    /// </summary>
    public void FloatSumSqr(uint numberOfElements, ref float sumSqr)
    {
      for (uint i = 0; i < Math.Min(numberOfElements, GetLength); i++)
      {
        sumSqr = sumSqr + (array[i] * array[i]);
      }
    }

    /// <summary>
    /// Writes source's range reversed into this vector. Saving x before the first write lets source
    /// be this same vector with equal offsets, giving an in-place reversal.
    /// </summary>
    public void FloatFlip(
      uint numberOfElements,
      uint firstElementDestination,
      uint firstElementSource,
      Vecfun source)
    {
      float x;
      uint limit;

      // Rounds up so the middle element of an odd count is written too; for n 5 the limit is 3,
      // and i 2 writes the middle element onto itself.
      if (numberOfElements % 2 != 0)
      {
        limit = (numberOfElements + 1) >> 1;
      }
      else 
      {
        limit = numberOfElements >> 1;
      }
      for (uint i = 0; i < limit; i++)
      {
        x = source.array[i + firstElementSource];
        array[i + firstElementDestination] = source.array[numberOfElements - 1 - i + firstElementSource];
        array[numberOfElements - 1 - i + firstElementDestination] = x;
      }
    }

    /// <summary>
    /// Symmetric clipping to plus or minus |cliplevel|, counting clipped values; with level 1,
    /// inputs 1.5 and -2 become 1 and -1 and the count is 2.
    /// </summary>
    public void FloatClip(
      Vecfun dataIn,
      uint numberOfElements,
      float cliplevel,
      ref uint numberOfElementsClipped)
    {
      if (cliplevel < 0)
      {
        cliplevel = -cliplevel;
      }

      numberOfElementsClipped = 0;
      for (uint i = 0; i < numberOfElements; i++)
      {
        if (dataIn.array[i] > cliplevel)
        {
          numberOfElementsClipped = numberOfElementsClipped + 1;
          array[i] = cliplevel;
        }
        else if (dataIn.array[i] < -cliplevel)
        {
          array[i] = -cliplevel;
          numberOfElementsClipped = numberOfElementsClipped + 1;
        }
        else 
        {
          array[i] = dataIn.array[i];
        }
      }
    }

    /// <summary>
    /// Lower bound: values below maximumLevel are raised to it, so each output is the larger of
    /// input and level, and the counter tells how many were raised.
    /// </summary>
    public void FloatMaximum(
      Vecfun dataIn,
      uint numberOfElements,
      float maximumLevel,
      ref uint numberOfElementsSetToMaximum)
    {
      numberOfElementsSetToMaximum = 0;
      for (uint i = 0; i < numberOfElements; i++)
      {
        if (dataIn.array[i] < maximumLevel)
        {
          numberOfElementsSetToMaximum = numberOfElementsSetToMaximum + 1;
          array[i] = maximumLevel;
        }
        else
        {
          array[i] = dataIn.array[i];
        }
      }
    }

    /// <summary>
    /// As above, but the bound differs per element and is taken from maximumLevel at the same
    /// index.
    /// </summary>
    public void FloatMaximum(
      Vecfun dataIn1,
      uint numberOfElements,
      Vecfun maximumLevel,
      ref uint numberOfElementsSetToMaximum)
    {
      numberOfElementsSetToMaximum = 0;
      for (uint i = 0; i < numberOfElements; i++)
      {
        if (dataIn1.array[i] < maximumLevel.array[i])
        {
          numberOfElementsSetToMaximum = numberOfElementsSetToMaximum + 1;
          array[i] = maximumLevel.array[i];
        }
        else
        {
          array[i] = dataIn1.array[i];
        }
      }
    }

    /// <summary>
    /// Upper bound: values above minimumLevel are lowered to it, so each output is the smaller of
    /// input and level, and the counter tells how many were lowered.
    /// </summary>
    public void FloatMinimum(
      Vecfun dataIn,
      uint numberOfElements,
      float minimumLevel,
      ref uint numberOfElementsSetToMinimum)
    {
      numberOfElementsSetToMinimum = 0;
      for (uint i = 0; i < numberOfElements; i++)
      {
        if (dataIn.array[i] > minimumLevel)
        {
          numberOfElementsSetToMinimum = numberOfElementsSetToMinimum + 1;
          array[i] = minimumLevel;
        }
        else
        {
          array[i] = dataIn.array[i];
        }
      }
    }

    public void FloatGetAbsoluteMaximum(
      uint numberOfElements,
      ref float absoluteMaximumValue)
    {
      // Starting at 0 makes the result 0 for a count of 0 and never negative.
      absoluteMaximumValue = 0;
      for (uint i = 0; i < numberOfElements; i++)
      {
        absoluteMaximumValue = Math.Max(absoluteMaximumValue, Math.Abs(array[i]));
      }
    }

    /// <summary>
    /// This vector is the error signal. The ratio of desired power to error power, in linear units,
    /// is smoothed recursively as erle += timeConstant * (current - erle); with timeConstant 0.01,
    /// erle 1 and a current ratio of 101, erle becomes 2.
    /// </summary>
    public void FloatCalculateERLE(
      uint numberOfElements,
      Vecfun desiredSignal,
      ref float erle)
    {
      float desiredPower = 0;
      float errorPower = 0;
      float erleOfCurrentSample;
      float timeConstant = 0.01f;

      // A 128-sample block uses the smaller step 0.005; every other length uses 0.01.
      if (numberOfElements == 128)
      {
        timeConstant = 0.005f;
      }

      desiredSignal.FloatSumSqr(numberOfElements, ref desiredPower);
      this.FloatSumSqr(numberOfElements, ref errorPower);

      erleOfCurrentSample = (desiredPower + LC_EPSILON) / (errorPower + LC_EPSILON);
      erle = erle + timeConstant * (erleOfCurrentSample - erle);
    }

    /// <summary>
    /// Echo return loss enhancement in dB of this error signal against the desired signal, over
    /// numberOfElements samples from firstElement, without the smoothing of FloatCalculateERLE.
    /// </summary>
    public void FloatCalculateInstantERLEdB(
      uint numberOfElements,
      uint firstElement,
      Vecfun desiredSignal,
      ref float erledB)
    {
      float desiredPower = 0;
      float errorPower = 0;
      for (uint i = firstElement; i < firstElement + numberOfElements; i++)
      {
        desiredPower += desiredSignal.array[i] * desiredSignal.array[i];
        errorPower += array[i] * array[i];
      }

      // E.g. desired power 100 and error power 1 give 10 * log10(100) = 20 dB.
      erledB = 10 * (float)Math.Log10((desiredPower + LC_EPSILON) / (errorPower + LC_EPSILON));
    }

    /// <summary>
    /// Computes 10 * log10 of the absolute value of each source value plus epsilon, so a zero input
    /// gives about -120 instead of negative infinity.
    /// </summary>
    public void FloatdB10(
      uint numberOfElements,
      Vecfun source)
    {
      const double SQUARED_EPSILON = LC_EPSILON;
      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i] = 10 * (float)Math.Log10(Math.Abs(source.array[i] + SQUARED_EPSILON));
      }
    }

    /// <summary>
    /// Inverse of FloatdB10 for power: 10^(x/10), so 20 dB becomes 100.
    /// </summary>
    public void FloatdB10ToPower(
      uint numberOfElements,
      Vecfun source)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i] = (float)Math.Pow(10, source.array[i] * 0.1);
      }
    }

    /// <summary>
    /// Amplitude conversion 10^(x/20), so 20 dB becomes 10.
    /// </summary>
    public void FloatdBToAmp(
      uint numberOfElements,
      Vecfun source)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i] = (float)Math.Pow(10, source.array[i] * 0.05);
      }
    }

    /// <summary>
    /// Squares source values read from firstElementSource and writes them into this vector from
    /// index 0.
    /// </summary>
    public void FloatPower(uint numberOfElements, uint firstElementSource, Vecfun source)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        array[i] = source.array[i + firstElementSource] * source.array[i + firstElementSource];
      }
    }

    /// <summary>
    /// True only when no value exceeds absoluteMaximumValue in magnitude and at least one reaches
    /// nonZeroValue; a count of 0 gives false.
    /// </summary>
    public Boolean FloatCheckVector(
      uint numberOfElements,
      float absoluteMaximumValue,
      float nonZeroValue)
    {
      Boolean nonZeroSample = false;
      Boolean belowMaxValue = true;

      for (uint i = 0; i < numberOfElements; i++)
      {
        float absoluteValue = Math.Abs(array[i]);
        if (absoluteValue >= nonZeroValue)
        {
          nonZeroSample = true;
        }

        if (absoluteValue > absoluteMaximumValue)
        {
          belowMaxValue = false;
        }
      }
      return belowMaxValue && nonZeroSample;
    }

    /// <summary>
    /// As the check above, and every value is also at least stimulusMin.
    /// </summary>
    public Boolean FloatCheckVector(
      uint numberOfElements,
      float absoluteMaximumValue,
      float stimulusMin,
      float nonZeroValue)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        if (array[i] < stimulusMin)
        {
          return false;
        }
      }
      return FloatCheckVector(numberOfElements, absoluteMaximumValue, nonZeroValue);
    }

    /// <summary>
    /// True when every inspected value is smaller than nonZeroValue in magnitude; a count of 0
    /// gives true.
    /// </summary>
    public Boolean FloatCheckAllZeroVector(
      uint numberOfElements,
      float nonZeroValue)
    {
      Boolean vectorContainsOnlyZeroSamples = true;

      for (uint i = 0; i < Math.Min(numberOfElements, array.Length); i++)
      {
        if (Math.Abs(array[i]) >= nonZeroValue)
        {
          vectorContainsOnlyZeroSamples = false;
        }
      }

      return vectorContainsOnlyZeroSamples;
    }

    /// <summary>
    /// Evenly spaced values from beginValue to endValue, both included; 0 to 1 over 5 elements
    /// steps by 0.25. A single element gets endValue, and a count of 0 leaves the vector unchanged.
    /// </summary>
    public void FloatLinspace(
      float beginValue,
      float endValue,
      uint numberOfElements)
    {
      uint LC_num = Math.Min(numberOfElements, GetLength);

      if (LC_num > 1)
      {
        float LC_increase = (endValue - beginValue) / (LC_num - 1);

        for (uint i = 0; i < LC_num; i++)
        {
          array[i] = LC_increase * i + beginValue;
        }
      }
      else if (LC_num == 1)
      {
        array[0] = endValue;
      }
    }

    /// <summary>
    /// Piecewise linear resampling of (xOld, yOld) at xNew. Nothing is written unless both x
    /// vectors strictly increase. Points before xOld[0] take yOld[0], points after the last old x
    /// take the last y, and points between are interpolated: xOld {0, 2} and yOld {0, 4} give 2 at
    /// x 1.
    /// </summary>
    public void FloatLinearInterpolate(
      Vecfun xOld,
      Vecfun yOld,
      uint numberOfOldElements,
      Vecfun xNew,
      uint numberOfNewElements)
    {
      uint lengthOld = Math.Min(numberOfOldElements, Math.Min(xOld.GetLength, yOld.GetLength));
      uint lengthNew = Math.Min(numberOfNewElements, Math.Min(xNew.GetLength, this.GetLength));

      if (xNew.FloatStrictMonotonicIncrease(lengthNew) & xOld.FloatStrictMonotonicIncrease(lengthOld))
      {
        uint i = 0;
        uint j = 0;

        float deltax = 1;
        float value_diff = 0;

        while ((j < lengthNew) && (xNew.array[j] < xOld.array[i]))
        {
          array[j++] = yOld.array[i];
        }

        while ((j < lengthNew) && (i < lengthOld - 1))
        {
          // Advances to the segment whose right end is at or beyond xNew[j]; since xNew increases,
          // i never needs to move back.
          while ((i < lengthOld - 1) && (xOld.array[i + 1] < xNew.array[j]))
          {
            ++i;
          }

          if (i < (lengthOld - 1))
          {
            deltax = xOld.array[i + 1] - xOld.array[i];
            value_diff = (yOld.array[i + 1] - yOld.array[i]) / deltax;
            this.array[j] = yOld.array[i] + value_diff * (xNew.array[j] - xOld.array[i]);
            ++j;
          }

        }

        while (j < lengthNew)
        {
          array[j++] = yOld.array[lengthOld - 1];
        }
      }
    }

    /// <summary>
    /// Blends neighbouring old values with a logistic weight 1/(1+exp(tau*(x-mean))) centred on the
    /// midpoint of each old interval. At the midpoint the weight is 0.5, so y values 0 and 10 give
    /// 5, and a larger tau makes the step sharper. New points beyond the last old x are not
    /// written.
    /// </summary>
    public void FloatInterpolateSigmoid(
      Vecfun xOld,
      Vecfun yOld,
      uint numberOfOldElements,
      Vecfun xNew,
      uint numberOfNewElements,
      float tau)
    {
      uint lengthOld = Math.Min(numberOfOldElements, Math.Min(xOld.GetLength, yOld.GetLength));
      uint lengthNew = Math.Min(numberOfNewElements, Math.Min(xNew.GetLength, this.GetLength));
      Boolean relation = true;

      relation = xNew.FloatStrictMonotonicIncrease(lengthNew);
      relation &= xOld.FloatStrictMonotonicIncrease(lengthOld);

      // Requires at least as many new points as old ones, and both x vectors strictly increasing;
      // otherwise the vector is left unchanged.
      if ((lengthNew >= lengthOld) & relation)
      {
        float mean, coefficient2_1;
        uint k = 1;
        uint i = 0;

        double exponentDouble = 0;

        while ((i < lengthNew) && (k < lengthOld))
        {
          mean = 0.5f * (xOld.array[k] + xOld.array[k - 1]);

          while ((i < lengthNew) && (xNew.array[i] <= xOld.array[k]))
          {
            exponentDouble = tau * (xNew.array[i] - mean);
            coefficient2_1 = (float)(1 / (1 + Math.Exp(exponentDouble)));

            array[i] = yOld.array[k - 1] * coefficient2_1 + (1 - coefficient2_1) * yOld.array[k];

            i = i + 1;
          }

          k = k + 1;
        }
      }
    }

    /// <summary>
    /// Compares each element with the one before it; 0 or 1 elements count as increasing.
    /// </summary>
    public Boolean FloatStrictMonotonicIncrease(uint numberOfElements)
    {
      uint n = Math.Min(numberOfElements, GetLength);
      Boolean incr = true;

      for (uint i = 1; i < n; i++)
      {
        if (array[i] <= array[i - 1])
        {
          incr = false;
        }
      }

      return incr;
    }

  } // class Vecfun
} // namespace PRINOZO.Common.EAModel.SharedCalculations
