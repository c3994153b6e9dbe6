/*
 * Wraps the left and right fitting instruments of a session for fitting views and works out which
 * sides can be fitted from whether each instrument has a virtual hearing aid. The constructor
 * builds the instrument pair, derives SupportedSide from it and takes SupportedInstruments as the
 * view of that side. FeatureSupportedSide narrows that choice further and keeps
 * IsBinauralSupported in step with it. Helpers resolve an instrument by side and build navigation
 * commands. They also reach the session's fitting data manager.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Windows.Input;
using ProFit.Controls.General.WPF;
using ProFit.Application.MVC;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews
{
    public class BinauralFittingViewModel : FittingViewModel
    {
        bool _isBinauralSupported;
        FittingSide _featureSupportedSide;

        internal IReadOnlyPair<IFittingInstrument> Instruments { get; }
        protected IFittingInstrument LeftFI { get { return this.Instruments.Left; } }
        protected IFittingInstrument RightFI { get { return this.Instruments.Right; } }

        internal IReadOnlyPair<IFittingInstrument> SupportedInstruments { get; }
        internal IReadOnlyPair<IFittingInstrument> FeatureSupportedInstruments { get { return SupportedInstruments.ViewFrom(FeatureSupportedSide); } }

        public BinauralFittingViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // SupportedSide must be assigned before FeatureSupportedSide below, because the
            // FeatureSupportedSide setter checks new values against SupportedSide.
            this.Instruments = new Pair<IFittingInstrument>(context.LeftInstrument, context.RightInstrument);

            this.SupportedSide
                = Instruments.GetTrueSide(fi => IsInstrumentSupported(fi));
            this.SupportedInstruments
                = this.Instruments.ViewFrom(this.SupportedSide);

            // This goes through the setter, so the range check runs and IsBinauralSupported is
            // updated along with the field.
            this.FeatureSupportedSide = this.SupportedSide;
            _isBinauralSupported = FeatureSupportedSide == FittingSide.Binaural;
        }

        /// <summary>
        /// Both flags go through the virtual IsInstrumentSupported, so a subclass that overrides it
        /// changes these flags and SupportedSide as well.
        /// </summary>
        public bool HasRightDevice { get { return IsInstrumentSupported(this.Instruments.Right); } }
        public bool HasLeftDevice { get { return IsInstrumentSupported(this.Instruments.Left); } }

        protected virtual bool IsInstrumentSupported(IFittingInstrument fi)
        {
            return fi.VirtualHearingAid != null;
        }

        public override bool AllowSideChange { get { return true; } }

        public sealed override bool IsBinauralSupported { get { return _isBinauralSupported; } }
        public void SetIsBinauralSupported(bool isBinauralSupported)
        {
            // SetProperty with the explicit name raises the change for IsBinauralSupported, so
            // bindings refresh when FeatureSupportedSide changes.
            this.SetProperty(ref _isBinauralSupported, isBinauralSupported, "IsBinauralSupported");
        }

        public override FittingSide SupportedSide { get; }

        public FittingSide FeatureSupportedSide
        {
            get { return _featureSupportedSide; }
            set
            {
                // None is always accepted, and it turns binaural support off. Any other side must
                // be part of SupportedSide, or the setter throws before it changes any state.
                if (value != FittingSide.None && !SupportedSide.IsSideIncluded(value))
                {
                    throw new ArgumentOutOfRangeException("Specified FeatureSupportedSide not contained in SupportedSide");
                }
                this.SetProperty(ref _featureSupportedSide, value);
                SetIsBinauralSupported(_featureSupportedSide == FittingSide.Binaural);
            }
        }

        /// <summary>
        /// This maps the component-framework Side to the matching instrument. Every value other
        /// than Left or Right throws ArgumentException.
        /// </summary>
        internal IFittingInstrument GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            switch (side)
            {
                case PRINOZO.Common.ComponentFramework.Data.Side.Left: return LeftFI;
                case PRINOZO.Common.ComponentFramework.Data.Side.Right: return RightFI;
                default: throw new ArgumentException("Side must be right or left");
            }
        }

        protected IFittingInstrument GetACurrentFittingInstrument()
        {
            // A binaural view has no single instrument, so the left one stands in for both. Any
            // other side is used directly as the pair index.
            return this.CurrentSide == FittingSide.Binaural
                ? Instruments.Left
                : Instruments[this.CurrentSide];
        }

        // This is a handy shorthand for the repeated chunk of code used for getting a Nav command
        protected internal ICommand GetNavigationCommand(Func<INavigationServices, ICommand> getNavigationCommand)
        {
            INavigationServices service = this.ViewModelContext.NavigationServices;
            // This returns null, and does not call the delegate, when the context has no
            // navigation services.
            return service == null ? null : getNavigationCommand(service);
        }

        public FittingDataManager FittingDataManager 
        {
            get
            {
                // The manager is looked up again through the application singleton on every read,
                // so it is never cached here.
                return AppController.Instance.SessionController.FittingController.Model.FittingDataManager;
            }    
        }
    }
}
