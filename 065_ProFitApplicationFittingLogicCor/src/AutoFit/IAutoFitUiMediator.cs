/*
 * Declares the calls AutoFit logic makes into the UI: it pushes per-side simulated result builders
 * for the run side and raises two alerts.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
    public interface IAutoFitUiMediator
    {
        void UpdateSimulatedAutoFitSettings(IReadOnlyPair<AutoFitSimulatedResultBuilder> simulatedResultProviders, FittingSide runOnSide);
        void AlertUnexpectedException();
        /// <summary>
        /// The returned bool is the outcome of the query shown with this alert.
        /// </summary>
        bool AlertAndQueryInvalidTransducerSensitivities(FittingSide corruptReceiverSides);
    }
}
