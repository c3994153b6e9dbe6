using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
    /// <summary>
    /// The directional (steering vector, gain compensation, beta) and JMA (front and rear dipole weights) forms of the
    /// stable-gain estimate that the Galteto prediction of 022 calls. Refusing stand-ins: they need the directional
    /// and JMA forms of the adaptive filter, which no file of this source holds.
    /// </summary>
    public partial class MsgPred_EstimateMSG
    {
        /// <summary>
        /// The NLMS coefficients of the omni and the directional prediction, in that order.
        /// </summary>
        public double[][] GetNlmsCoefficient => new[]
        {
            Array.ConvertAll(MsgPredDataOmni.GetNlmsCoefficient.array, value => (double)value),
            Array.ConvertAll(MsgPredDataDir.GetNlmsCoefficient.array, value => (double)value)
        };

        public MsgPred_EstimateMSG(Vecfun hOmni, Vecfun hDir, uint nBulkdelay, bool validBulkdelay, Vecfun receiverLinearitydB,
            ref Vecfun hFomni, ref Vecfun hFdir, ref Vecfun MSGomniOff, ref Vecfun MSGomniOn, ref Vecfun MSGdirOff, ref Vecfun MSGdirOn,
            ref Vecfun frequencyHz, ref bool[] successValue, Vecfun steeringVector, Vecfun gainCompVector, double betaInit)
        {
            throw new NotSupportedException("The directional stable-gain estimate is not part of this source.");
        }

        public MsgPred_EstimateMSG(Vecfun hOmni, Vecfun hFrontDipole, Vecfun hRearDipole, Vecfun jmaOmniWeights,
            Vecfun jmaFrontDipoleWeights, Vecfun jmaRearDipoleWeights, uint nBulkdelay, bool validBulkdelay, Vecfun receiverLinearitydB,
            ref Vecfun hFomni, ref Vecfun hFdir, ref Vecfun MSGomniOff, ref Vecfun MSGomniOn, ref Vecfun MSGdirOff, ref Vecfun MSGdirOn,
            ref Vecfun frequencyHz, ref bool[] successValue)
        {
            throw new NotSupportedException("The JMA stable-gain estimate is not part of this source.");
        }
    }
}
