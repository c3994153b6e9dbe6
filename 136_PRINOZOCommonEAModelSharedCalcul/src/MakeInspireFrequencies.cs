using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
    /// <summary>
    /// The display frequency grid of the stable-gain curves (MsgPred_EstimateMSG). Refusing stand-in: no file of this
    /// source gives the grid's frequencies, so reading it throws and the estimate fails where it builds its curves.
    /// </summary>
    public class MakeInspireFrequencies
    {
        public Vecfun GetFrequency =>
            throw new NotSupportedException("The display frequency grid of the stable-gain curves is not part of this source.");
    }
}
