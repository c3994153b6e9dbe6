/*
 * Supplies a fixed table of offsets as the ICompressorTimeConstantOffset constant, registered for
 * the Broadband target only.
 */
using System;
using System.Collections.Generic;


namespace PRINOZO.Common.EAModel.Constants.Implementation
{
  public class CompressorTimeConstantOffset : ICompressorTimeConstantOffset, IConstantSetProvider
  {
    /// <summary>
    /// Holds twenty-four entries, read by index through Values. The static array is shared by every
    /// instance, so all sets that register this class see the same data.
    /// </summary>
    private static readonly double[] BroadbandValues = {
      -7.0,
      -5.0,
      -5.0,
      -5.0,
      -6.0,
      -6.0,
      -6.0,
      -8.0,
      -6.0,
      -6.0,
      -8.0,
      -7.0,
      -4.0,
      -4.0,
      -5.0,
      -7.0,
      -7.0,
      -7.0,
      -7.0,
      -5.0,
      -8.0,
      -6.0,
      -6.0,
      -5.0,
    };

    public IReadOnlyList<double> Values => BroadbandValues;

    public ConstantTargets ConstantTargets => ConstantTargets.Broadband;

    public Type ConstantSetInterface => typeof(ICompressorTimeConstantOffset);
  }
}
