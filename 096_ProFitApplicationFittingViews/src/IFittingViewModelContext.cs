/*
 * Gathers what a fitting view model draws on. It provides the active-state service, the left and
 * right instruments, and pairs of all instruments and of supported instruments. It also provides a
 * way to get one instrument, the fitting data manager, and services for the current side,
 * navigation, event transactions, binaural compatibility, wireless feature state and cloud
 * fitting.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using IIsActive = ProFit.Controls.General.WPF.IIsActive;

namespace ProFit.Application.FittingViews
{
    public interface IFittingViewModelContext
    {
        IIsActive IsActiveService { get; }

        IFittingInstrument LeftInstrument { get; }

        IFittingInstrument RightInstrument { get; }

        FittingDataManager FittingDataManager { get; }

        IReadOnlyPair<IFittingInstrument> Instruments { get; }

        IReadOnlyPair<IFittingInstrument> SupportedInstruments { get; }

        IFittingInstrument GetAFittingInstrument();

        ICurrentSideProvider CurrentSideProvider { get; }

        INavigationServices NavigationServices { get; }

        IEventTransactionManager EventTransactionManager { get; }

        IBinauralCompatibilityProvider BinauralCompatibilityProvider { get; }

        IWirelessFeatureStateProvider WirelessFeatureStateProvider { get; }

        ICloudFitting CloudFitting { get; }
    }
}
