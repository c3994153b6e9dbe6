using System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
  /// <summary>
  /// The members of the adaptive filter that the Galteto maximum stable gain prediction (022's MsgPred) calls and
  /// the shared calculations did not hold: which taps adapt, the coefficient rounding, and the directional and JMA
  /// forms of ProcessBlockTime. The two directional forms are refusing stand-ins: how the omni and dipole
  /// references are combined into the desired signal (steering vector, beta, JMA weights) is not known.
  /// </summary>
  public partial class WolaAf
  {
    uint coefficientBits = LC_COEF_BITS;
    uint? numberOfTapsToUpdate;
    uint[] whichTapsToUpdate;

    /// <summary>
    /// How many taps adapt on each update: all taps until set, or the first this many of WhichTapsToUpdate.
    /// </summary>
    public uint NumberOfTapsToUpdate
    {
      get { return numberOfTapsToUpdate ?? GetNumberOfTaps; }
      set { numberOfTapsToUpdate = Math.Min(value, GetNumberOfTaps); }
    }

    /// <summary>
    /// The tap indices that adapt; null adapts taps 0 to NumberOfTapsToUpdate - 1.
    /// </summary>
    public uint[] WhichTapsToUpdate
    {
      get { return whichTapsToUpdate; }
      set { whichTapsToUpdate = value; }
    }

    /// <summary>
    /// Bits the coefficients are rounded to after each update; zero means no rounding (full precision).
    /// </summary>
    public uint CoefRound
    {
      get { return roundCoefYesNo ? coefficientBits : 0; }
      set
      {
        roundCoefYesNo = value != 0;
        coefficientBits = value != 0 ? value : LC_COEF_BITS;
      }
    }

    public void ProcessBlockTime(Vecfun input, Vecfun omni, Vecfun dipoleReference, Vecfun steeringVector, double beta,
      Boolean updateYesNo, ref WolaToolbox inputHandle, ref WolaToolbox desiredOmniHandle, ref WolaToolbox desiredDirHandle,
      ref WolaToolbox desiredHandle, ref Vecfun error, ref Vecfun feedback)
    {
      throw new NotSupportedException("The directional adaptive filter form is not part of this source.");
    }

    public void ProcessBlockTime(Vecfun input, Vecfun omni, Vecfun frontDipoleReference, Vecfun rearDipoleReference,
      Vecfun omniWeights, Vecfun frontDipoleWeights, Vecfun rearDipoleWeights, Boolean updateYesNo,
      ref WolaToolbox inputHandle, ref WolaToolbox desiredOmniHandle, ref WolaToolbox desiredFrontDipoleHandle,
      ref WolaToolbox desiredRearDipoleHandle, ref WolaToolbox desiredDirHandle, ref WolaToolbox desiredHandle,
      ref Vecfun error, ref Vecfun feedback)
    {
      throw new NotSupportedException("The JMA adaptive filter form is not part of this source.");
    }

    private void AddUpdateToTapsToUpdate(WolaFunComplexMatrix coefficientsUpdate)
    {
      if (whichTapsToUpdate == null)
      {
        coefficients.Add(NumberOfTapsToUpdate, firstCoefficientToUpdate, coefficientsUpdate, coefficients);
        return;
      }

      for (uint k = 0; k < NumberOfTapsToUpdate && k < whichTapsToUpdate.Length; k++)
      {
        var tap = coefficients.complexMatrix[whichTapsToUpdate[k]];
        var update = coefficientsUpdate.complexMatrix[whichTapsToUpdate[k]];
        for (var i = firstCoefficientToUpdate; i < tap.GetComplexLength; i++)
        {
          tap.ComplexSetRealValue(tap.ComplexGetRealValue(i) + update.ComplexGetRealValue(i), i);
          tap.ComplexSetImagValue(tap.ComplexGetImagValue(i) + update.ComplexGetImagValue(i), i);
        }
      }
    }
  }
}
