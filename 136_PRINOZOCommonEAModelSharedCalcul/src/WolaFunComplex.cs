using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
  /// <summary>
  /// Complex spectrum of a real signal, one element per bin below Nyquist. With stacking 0 the
  /// spectrum is two-sided and element 0 packs the real DC value in its real part and the real
  /// Nyquist value in its imaginary part, so products treat its two parts as separate reals.
  /// </summary>
  public class WolaFunComplex
  {
    public readonly double[] realArray;
    public readonly double[] imagArray;
    public int stacking;

    public WolaFunComplex(uint numberOfElements)
    {
      realArray = new double[numberOfElements];
      imagArray = new double[numberOfElements];
    }

    public uint GetComplexLength => (uint)realArray.Length;

    public double ComplexGetRealValue(uint index) => realArray[index];

    public double ComplexGetImagValue(uint index) => imagArray[index];

    public void ComplexSetRealValue(double value, uint index) => realArray[index] = value;

    public void ComplexSetImagValue(double value, uint index) => imagArray[index] = value;

    public void SetScalar(uint numberOfElements, double realValue, double imagValue)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        realArray[i] = realValue;
        imagArray[i] = imagValue;
      }
    }

    public void ComplexCopy(WolaFunComplex source)
    {
      Array.Copy(source.realArray, realArray, realArray.Length);
      Array.Copy(source.imagArray, imagArray, imagArray.Length);
    }

    /// <summary>this = first * second.</summary>
    public void ComplexMultiply(WolaFunComplex first, WolaFunComplex second)
    {
      Combine(first, second, conjugateSecond: false, accumulate: false);
    }

    /// <summary>this += first * second.</summary>
    public void ComplexMultiplyAdd(WolaFunComplex first, WolaFunComplex second)
    {
      Combine(first, second, conjugateSecond: false, accumulate: true);
    }

    /// <summary>this = first * conjugate(second).</summary>
    public void ComplexMultiplyConjugate(WolaFunComplex first, WolaFunComplex second)
    {
      Combine(first, second, conjugateSecond: true, accumulate: false);
    }

    /// <summary>this = first - second.</summary>
    public void ComplexSubtract(WolaFunComplex first, WolaFunComplex second)
    {
      for (var i = 0; i < realArray.Length; i++)
      {
        realArray[i] = first.realArray[i] - second.realArray[i];
        imagArray[i] = first.imagArray[i] - second.imagArray[i];
      }
    }

    /// <summary>this = first + second.</summary>
    public void ComplexAdd(WolaFunComplex first, WolaFunComplex second)
    {
      for (var i = 0; i < realArray.Length; i++)
      {
        realArray[i] = first.realArray[i] + second.realArray[i];
        imagArray[i] = first.imagArray[i] + second.imagArray[i];
      }
    }

    /// <summary>this = scale * source.</summary>
    public void ComplexRealScale(double scale, WolaFunComplex source)
    {
      for (var i = 0; i < realArray.Length; i++)
      {
        realArray[i] = scale * source.realArray[i];
        imagArray[i] = scale * source.imagArray[i];
      }
    }

    /// <summary>
    /// Quantises both parts to a fixed point of the given bits over +-maximum, clipping at the
    /// range; e.g. 15 bits over 1 gives steps of 2^-15.
    /// </summary>
    public void ComplexRoundTwoBits(double maximumValue, uint bits)
    {
      var step = maximumValue / Math.Pow(2, bits);
      for (var i = 0; i < realArray.Length; i++)
      {
        realArray[i] = Quantise(realArray[i], step, maximumValue);
        imagArray[i] = Quantise(imagArray[i], step, maximumValue);
      }
    }

    /// <summary>
    /// Reads the interleaved (real, imaginary) layout of FFT's real transform.
    /// </summary>
    public void CopyVecfunToComplex(Vecfun source)
    {
      for (var i = 0; i < realArray.Length; i++)
      {
        realArray[i] = source.array[2 * i];
        imagArray[i] = source.array[2 * i + 1];
      }
    }

    public void CopyComplexToVecfun(ref Vecfun target)
    {
      for (var i = 0; i < realArray.Length; i++)
      {
        target.array[2 * i] = (float)realArray[i];
        target.array[2 * i + 1] = (float)imagArray[i];
      }
    }

    private static double Quantise(double value, double step, double maximumValue)
    {
      return Math.Max(-maximumValue, Math.Min(maximumValue - step, Math.Round(value / step) * step));
    }

    private void Combine(WolaFunComplex first, WolaFunComplex second, bool conjugateSecond, bool accumulate)
    {
      for (var i = 0; i < realArray.Length; i++)
      {
        double re, im;
        if (i == 0 && stacking == 0)
        {
          re = first.realArray[0] * second.realArray[0];
          im = first.imagArray[0] * second.imagArray[0];
        }
        else
        {
          var secondImag = conjugateSecond ? -second.imagArray[i] : second.imagArray[i];
          re = first.realArray[i] * second.realArray[i] - first.imagArray[i] * secondImag;
          im = first.realArray[i] * secondImag + first.imagArray[i] * second.realArray[i];
        }
        realArray[i] = accumulate ? realArray[i] + re : re;
        imagArray[i] = accumulate ? imagArray[i] + im : im;
      }
    }
  } // class WolaFunComplex
} // namespace PRINOZO.Common.EAModel.SharedCalculations
