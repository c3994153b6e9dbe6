using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
  /// <summary>
  /// Real transform of a fixed length N, on Math.NET's FFT. The spectrum of a real signal is kept in
  /// N values: DC, Nyquist, then the real and imaginary part of each bin from 1 to N/2 - 1. The
  /// forward transform is not scaled, the inverse scales by 1/N. Power spectra have N/2 + 1 bins.
  /// </summary>
  public class FFT
  {
    private readonly uint _length;

    public FFT(uint length)
    {
      _length = length;
    }

    public uint GetFFTLength => _length;

    public void RealInputFFT(Vecfun input, ref Vecfun output)
    {
      var samples = Enumerable.Range(0, (int)_length).Select(i => new Complex(input.array[i], 0)).ToArray();
      Fourier.Forward(samples, FourierOptions.Matlab);
      var half = (int)_length / 2;
      output.array[0] = (float)samples[0].Real;
      output.array[1] = (float)samples[half].Real;
      for (var k = 1; k < half; k++)
      {
        output.array[2 * k] = (float)samples[k].Real;
        output.array[2 * k + 1] = (float)samples[k].Imaginary;
      }
    }

    public void complex2realIFFT(Vecfun input, ref Vecfun output)
    {
      var half = (int)_length / 2;
      var spectrum = new Complex[_length];
      spectrum[0] = new Complex(input.array[0], 0);
      spectrum[half] = new Complex(input.array[1], 0);
      for (var k = 1; k < half; k++)
      {
        spectrum[k] = new Complex(input.array[2 * k], input.array[2 * k + 1]);
        spectrum[_length - k] = Complex.Conjugate(spectrum[k]);
      }
      Fourier.Inverse(spectrum, FourierOptions.Matlab);
      for (var i = 0; i < _length; i++)
      {
        output.array[i] = (float)spectrum[i].Real;
      }
    }

    /// <summary>
    /// |X(k)|^2 for k = 0 to N/2.
    /// </summary>
    public void CalcPower(Vecfun spectrum, ref Vecfun power)
    {
      var half = (int)_length / 2;
      var values = new float[half + 1];
      values[0] = spectrum.array[0] * spectrum.array[0];
      values[half] = spectrum.array[1] * spectrum.array[1];
      for (var k = 1; k < half; k++)
      {
        values[k] = spectrum.array[2 * k] * spectrum.array[2 * k] + spectrum.array[2 * k + 1] * spectrum.array[2 * k + 1];
      }
      Array.Copy(values, power.array, values.Length);
    }

    /// <summary>
    /// first * conjugate(second), bin by bin.
    /// </summary>
    public void MultiplyConj(Vecfun first, Vecfun second, ref Vecfun result)
    {
      var half = (int)_length / 2;
      var values = new float[_length];
      values[0] = first.array[0] * second.array[0];
      values[1] = first.array[1] * second.array[1];
      for (var k = 1; k < half; k++)
      {
        float ar = first.array[2 * k], ai = first.array[2 * k + 1], br = second.array[2 * k], bi = second.array[2 * k + 1];
        values[2 * k] = ar * br + ai * bi;
        values[2 * k + 1] = ai * br - ar * bi;
      }
      Array.Copy(values, result.array, values.Length);
    }

    /// <summary>
    /// Divides each bin of the spectrum by its power, the power not taken below the floor.
    /// </summary>
    public void Normalize(Vecfun spectrum, Vecfun power, float floor, ref Vecfun result)
    {
      var half = (int)_length / 2;
      var values = new float[_length];
      values[0] = spectrum.array[0] / Math.Max(power.array[0], floor);
      values[1] = spectrum.array[1] / Math.Max(power.array[half], floor);
      for (var k = 1; k < half; k++)
      {
        var divisor = Math.Max(power.array[k], floor);
        values[2 * k] = spectrum.array[2 * k] / divisor;
        values[2 * k + 1] = spectrum.array[2 * k + 1] / divisor;
      }
      Array.Copy(values, result.array, values.Length);
    }
  } // class FFT
} // namespace PRINOZO.Common.EAModel.SharedCalculations
