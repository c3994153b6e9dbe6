/*
 * Drives the acoustic-options panel for one ear in a swap fit. While active, it listens to that
 * ear's acoustic-option adjustments, rebuilds the bindable option view models and copies the
 * chosen positions into a shared SettingsData. SetActive must run first: it collects a selection
 * service per ear from each instrument's virtual hearing aid, attaches handlers, enables the panel
 * unless fitting is remote, and only then turns on change tracking. Each position change or
 * receiver-matrix change triggers a refresh followed by a SideData update. The base handles
 * modeling vent and earbud; the BTE subclass adds connector, tube size and earpiece through
 * virtual overrides, while the two custom variants only add read-only properties.
 */
using System; 
using System.ComponentModel; 
using System.Runtime.CompilerServices; 
using PRINOZO.App.HearingAid; 
using PRINOZO.Common.ComponentFramework.Data; 
using PRINOZO.VirtualFitting.ComponentFramework.Data; 
using PRINOZO.VirtualFitting.Features.Framework.Adjustments; 
using PRINOZO.VirtualFitting.Features.Indicators; 
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection; 
using ProFit.Application.FittingLogicCore; 
using ProFit.Application.FittingLogicCore.FeatureCommandParameters; 
using ProFit.Application.FittingViews.AcousticOptions; 
using ProFit.Application.FittingViews.AdjustmentBinding; 
using ProFit.Controls.General.WPF; 
using ProFit.Framework.Components; 

namespace ProFit.Application.FittingViews.SwapFit 
{ 
    /// <summary>
    /// Subclasses fix TemplateDeviceType, while the DeviceType passed to the constructor is stored
    /// separately and is not compared with it here.
    /// </summary>
    public abstract class SwapFitAcousticOptionsPanelViewModel : AdjustmentFittingViewModel
    { 
        #region State Fields 
        bool _enablePanel; 
        BinauralOptionAdjustmentCompositeViewModel _modelingVentInternal; 
        BinauralOptionAdjustmentCompositeViewModel _earbudInternal; 
        /// <summary>
        /// Holds one selection service per ear, and either may be null when that instrument has no
        /// virtual hearing aid; it is filled in SetActive and reset to two nulls in SetInactive.
        /// </summary>
        Pair<IAcousticOptionsSelectionService> _acousticOptionsSelectionService; 
        #endregion State Fields 

        #region Properties 
        public abstract DeviceType TemplateDeviceType { get; } 

        public bool EnablePanel 
        { 
            get { return _enablePanel; } 
            protected set { SetProperty ( ref _enablePanel, value ); } 
        } 
        public DeviceType DeviceType { get; } 
        #endregion Properties 

        #region Non-Public Properties 
        protected FittingSide SwapFitSide { get; } 

        /// <summary>
        /// The service for this panel's own ear: vent and earbud subscriptions and SideData writes
        /// go through it, whereas the receiver-matrix event is taken from both ears.
        /// </summary>
        protected IAcousticOptionsSelectionService AcousticOptionsSelectionService => GetSelectionService ( SwapFitSide.ForceMonaural () ); 

        /// <summary>
        /// Receives the current positions from UpdateSideData; it is the instance handed in by the
        /// constructor's caller, so the written positions are seen by whoever else holds it.
        /// </summary>
        protected SettingsData SideData { get; } 

        /// <summary>
        /// Adjustment_PositionChanged does nothing while this is false; it becomes true only at the
        /// end of SetActive, and callers may clear it to suspend refreshes.
        /// </summary>
        public bool TrackAdjustmentChanges { get; set; } 
        #endregion Non-Public Properties 

        #region Constructor 
        protected SwapFitAcousticOptionsPanelViewModel ( IFittingViewModelContext context, FittingSide side, SettingsData sideData, DeviceType deviceType ) : 
            base ( context ) 
        { 
            SwapFitSide = side; 
            SideData = sideData; 
            DeviceType = deviceType; 
        } 
        #endregion Constructor 

        #region Overrides 
        protected override void SetActive () 
        { 
            // Both ears are collected although only one side is edited, because GetModelingVent
            // indexes the pair by instrument side and the receiver-matrix event is watched on
            // both.
            _acousticOptionsSelectionService = new Pair<IAcousticOptionsSelectionService> ( LeftFI.VirtualHearingAid?.GetComponent<IAcousticOptionsSelectionService> (), 
                RightFI.VirtualHearingAid?.GetComponent<IAcousticOptionsSelectionService> () ); 

            // Needs the pair assigned just above, and also writes the initial positions into
            // SideData.
            SubscribeToAdjustments (); 

            SetPanelEnabledState (); 

            // Set only after subscribing and enabling, so Adjustment_PositionChanged ignores
            // anything raised before this point.
            TrackAdjustmentChanges = true; 

            base.SetActive (); 
        } 

        protected override void SetInactive () 
        { 
            // Handlers must be detached while the pair still holds the services; after the reset
            // below they could no longer be reached.
            UnsubscribeFromAdjustments (); 

            _acousticOptionsSelectionService = new Pair<IAcousticOptionsSelectionService> ( null, null ); 

            base.SetInactive (); 
        } 

        /// <summary>
        /// Rebuilds the vent and earbud view models; overrides refresh their own options before
        /// calling this.
        /// </summary>
        protected override void RefreshAdjustmentViewModels () 
        { 
            RefreshModelingVent (); 

            RefreshEarbud (); 
        } 
        #endregion Overrides 

        #region Non-Public Methods 
        protected IAcousticOptionsSelectionService GetSelectionService ( Side side ) 
        { 
            return _acousticOptionsSelectionService[side]; 
        } 

        protected IAcousticOptionRecommendationService GetRecommendationService ( Side side ) 
        { 
            // Yields null if the instrument lacks a marketed controller, an inner controller or
            // the recommendation component; the recommended-value getters accept that null.
            return Instruments[side].MarketedHearingAidController?.HearingAidController?.GetComponent<IAcousticOptionRecommendationService> (); 
        } 

        protected virtual void SubscribeToAdjustments () 
        { 
            // Removing first keeps a repeated activation from adding each handler twice; because
            // the call is virtual, a subclass's extra handlers are removed here too.
            UnsubscribeFromAdjustments (); 

            // Only this ear's vent and earbud events are watched, and options the service lacks
            // are skipped.
            if ( AcousticOptionsSelectionService.ModelingVent != null ) AcousticOptionsSelectionService.ModelingVent.PositionChanged += Adjustment_PositionChanged; 
            if ( AcousticOptionsSelectionService.Earbud != null ) AcousticOptionsSelectionService.Earbud.PositionChanged += Adjustment_PositionChanged; 

            // This iterates every entry in the pair and skips an ear that has no service.
            foreach ( var service in _acousticOptionsSelectionService ) 
            { 
                if ( service != null ) service.RicReceiverMatrixSelectedChanged += AcousticOptionsSelectionServiceOnRicReceiverMatrixSelectedChanged; 
            } 

            // Virtual, so an override also writes its extra options; it runs before an overriding
            // SubscribeToAdjustments attaches its own handlers.
            UpdateSideData (); 
        } 

        private void AcousticOptionsSelectionServiceOnRicReceiverMatrixSelectedChanged ( object sender, EventArgs e ) 
        { 
            // Unlike Adjustment_PositionChanged, this handler does not check
            // TrackAdjustmentChanges, so a receiver-matrix change on either ear refreshes every
            // option view model and SideData.
            RefreshAdjustmentViewModels (); 
            UpdateSideData (); 
        } 

        protected virtual void UnsubscribeFromAdjustments () 
        { 
            if ( AcousticOptionsSelectionService.ModelingVent != null ) AcousticOptionsSelectionService.ModelingVent.PositionChanged -= Adjustment_PositionChanged; 
            if ( AcousticOptionsSelectionService.Earbud != null ) AcousticOptionsSelectionService.Earbud.PositionChanged -= Adjustment_PositionChanged; 

            foreach ( var service in _acousticOptionsSelectionService ) 
            { 
                if ( service != null ) service.RicReceiverMatrixSelectedChanged -= AcousticOptionsSelectionServiceOnRicReceiverMatrixSelectedChanged; 
            } 
        } 

        /// <summary>
        /// Shared handler for every option's PositionChanged event, including those attached by
        /// subclasses; view models are refreshed before positions are copied into SideData.
        /// </summary>
        protected void Adjustment_PositionChanged ( object sender, EventArgs e ) 
        { 
            if ( !TrackAdjustmentChanges ) 
            { 
                return; 
            } 

            RefreshAdjustmentViewModels (); 

            UpdateSideData (); 
        } 

        protected virtual void UpdateSideData () 
        { 
            // Each value becomes null when the service or that option is missing, so SideData is
            // overwritten rather than keeping its previous position.
            SideData.Vent = AcousticOptionsSelectionService?.ModelingVent?.Position; 
            SideData.Earbud = AcousticOptionsSelectionService?.Earbud?.Position; 
        } 

        protected virtual void SetPanelEnabledState () 
        { 
            // The panel is disabled during remote fitting and enabled otherwise; subclasses may
            // override this rule.
            EnablePanel = !IsRemoteFitting; 
        } 
        #endregion Non-Public Methods 

        #region Bindable Adjustment Properties 
        /// <summary>
        /// Exposes only this panel's side of the binaural composite, and is null until
        /// RefreshModelingVent has produced one.
        /// </summary>
        public IOptionAdjustmentViewModel ModelingVent => ModelingVentInternal?.AdjustmentForSide ( SwapFitSide ); 

        private BinauralOptionAdjustmentCompositeViewModel ModelingVentInternal 
        { 
            get { return _modelingVentInternal; } 
            set { SetProperty ( ref _modelingVentInternal, value ); } 
        } 

        private void RefreshModelingVent () 
        { 
            // The current composite is passed back in together with a factory built from the
            // recommended-value and recommendation-service getters, plus GetModelingVent as the
            // per-instrument source.
            ModelingVentInternal = RefreshAdjustmentViewModel ( ModelingVentInternal, new AcousticOptionsAdjustmentViewModelFactory<ModelingVent> 
                ( GetRecommendedVent, GetRecommendationService ), GetModelingVent ); 
            // The bound property is computed from ModelingVentInternal, so its change is announced
            // separately from the internal setter.
            OnPropertyChanged ( nameof ( ModelingVent ) ); 
        } 

        private AdjustmentInfo<ModelingVent> GetModelingVent ( IFittingInstrument fi ) 
        { 
            // The opposite ear's instrument gets null, so only the swap side carries vent info;
            // unlike the other options, the adjustment comes from the selection-service pair, and
            // it is null when that ear has no service.
            return fi.Side.ToFittingSide () != SwapFitSide ? null 
                : CreateAdjustmentInfo ( _acousticOptionsSelectionService[fi.Side]?.ModelingVent, string.Empty ); 
        } 

        private ModelingVent GetRecommendedVent ( IAcousticOptionRecommendationService recommendationService ) 
        { 
            // Null when the ear has no recommendation service.
            return recommendationService?.RecommendedModelingVent; 
        } 

        /// <summary>
        /// Same pattern as ModelingVent: only the swap side's entry of the composite is exposed.
        /// </summary>
        public IOptionAdjustmentViewModel Earbud => EarbudInternal?.AdjustmentForSide ( SwapFitSide ); 

        private BinauralOptionAdjustmentCompositeViewModel EarbudInternal 
        { 
            get { return _earbudInternal; } 
            set { SetProperty ( ref _earbudInternal, value ); } 
        } 

        private void RefreshEarbud () 
        { 
            EarbudInternal = RefreshAdjustmentViewModel ( EarbudInternal, new AcousticOptionsAdjustmentViewModelFactory<Earbud> 
                ( GetRecommendedEarbud, GetRecommendationService ), GetEarbud ); 
            OnPropertyChanged ( nameof ( Earbud ) ); 
        } 

        private AdjustmentInfo<Earbud> GetEarbud ( IFittingInstrument fi ) 
        { 
            // Reads the earbud adjustment from the instrument's side manager; the other ear yields
            // null.
            return fi.Side.ToFittingSide () != SwapFitSide ? null 
                : CreateAdjustmentInfo ( fi.AcousticOptionSideManager.EarBudAdjustment, string.Empty ); 
        } 

        private Earbud GetRecommendedEarbud ( IAcousticOptionRecommendationService recommendationService ) 
        { 
            return recommendationService?.RecommendedEarBud; 
        } 
        #endregion Bindable Adjustment Properties 
    } 

    /// <summary>
    /// BTE variant: adds connector, tube size and earpiece options, hooking each into the same
    /// subscribe, refresh and SideData paths as the base options.
    /// </summary>
    public class SwapFitBTEAcousticOptionsPanelViewModel : SwapFitAcousticOptionsPanelViewModel
    { 
        #region State Fields 
        BinauralOptionAdjustmentCompositeViewModel _connectorInternal; 
        BinauralOptionAdjustmentCompositeViewModel _tubeSizeInternal; 
        BinauralOptionAdjustmentCompositeViewModel _earpieceInternal; 
        #endregion State Fields 

        #region Properties 
        public override DeviceType TemplateDeviceType => DeviceType.BTE; 
        #endregion Properties 

        #region Constructor 
        public SwapFitBTEAcousticOptionsPanelViewModel ( IFittingViewModelContext context, FittingSide side, SettingsData sideData, DeviceType deviceType ) : 
            base ( context, side, sideData, deviceType ) 
        { 
        } 
        #endregion Constructor 

        #region Overrides 
        protected override void SubscribeToAdjustments () 
        { 
            // The base call first runs this class's UnsubscribeFromAdjustments, so these three
            // handlers are not attached twice.
            base.SubscribeToAdjustments (); 

            if ( AcousticOptionsSelectionService.BteConnector != null ) AcousticOptionsSelectionService.BteConnector.PositionChanged += Adjustment_PositionChanged; 
            if ( AcousticOptionsSelectionService.TubeSize != null ) AcousticOptionsSelectionService.TubeSize.PositionChanged += Adjustment_PositionChanged; 
            if ( AcousticOptionsSelectionService.Earpiece != null ) AcousticOptionsSelectionService.Earpiece.PositionChanged += Adjustment_PositionChanged; 
        } 

        protected override void UnsubscribeFromAdjustments () 
        { 
            // Also reached from base.SubscribeToAdjustments during activation; options the service
            // lacks are skipped by the null checks.
            base.UnsubscribeFromAdjustments (); 

            if ( AcousticOptionsSelectionService.BteConnector != null ) AcousticOptionsSelectionService.BteConnector.PositionChanged -= Adjustment_PositionChanged; 
            if ( AcousticOptionsSelectionService.TubeSize != null ) AcousticOptionsSelectionService.TubeSize.PositionChanged -= Adjustment_PositionChanged; 
            if ( AcousticOptionsSelectionService.Earpiece != null ) AcousticOptionsSelectionService.Earpiece.PositionChanged -= Adjustment_PositionChanged; 
        } 

        /// <summary>
        /// BTE options are refreshed before the base vent and earbud ones.
        /// </summary>
        protected override void RefreshAdjustmentViewModels () 
        { 
            RefreshConnector (); 

            RefreshTubeSize (); 

            RefreshEarpiece (); 

            base.RefreshAdjustmentViewModels (); 
        } 

        protected override void UpdateSideData () 
        { 
            // BTE positions are written first and the base then adds vent and earbud; all five
            // become null if this ear has no service.
            SideData.Connector = AcousticOptionsSelectionService?.BteConnector?.Position; 
            SideData.TubeSize = AcousticOptionsSelectionService?.TubeSize?.Position; 
            SideData.Earpiece = AcousticOptionsSelectionService?.Earpiece?.Position; 

            base.UpdateSideData (); 
        } 
        #endregion Overrides 

        #region Bindable Adjustment Properties 
        /// <summary>
        /// Null until RefreshConnector runs, and shows only the swap side's connector adjustment.
        /// </summary>
        public IOptionAdjustmentViewModel Connector => ConnectorInternal?.AdjustmentForSide ( SwapFitSide ); 

        private BinauralOptionAdjustmentCompositeViewModel ConnectorInternal 
        { 
            get { return _connectorInternal; } 
            set { SetProperty ( ref _connectorInternal, value ); } 
        } 

        private void RefreshConnector () 
        { 
            ConnectorInternal = RefreshAdjustmentViewModel ( ConnectorInternal, new AcousticOptionsAdjustmentViewModelFactory<BteConnector> 
                ( GetRecommendedConnector, GetRecommendationService ), GetConnector ); 
            OnPropertyChanged ( nameof ( Connector ) ); 
        } 

        private AdjustmentInfo<BteConnector> GetConnector ( IFittingInstrument fi ) 
        { 
            // The other ear yields null, so only the swap side's composite entry carries connector
            // info from the side manager.
            return fi.Side.ToFittingSide () != SwapFitSide ? null 
                : CreateAdjustmentInfo ( fi.AcousticOptionSideManager.BTEConnectorAdjustment, string.Empty ); 
        } 

        private BteConnector GetRecommendedConnector ( IAcousticOptionRecommendationService recommendationService ) 
        { 
            return recommendationService?.RecommendedBteConnector; 
        } 

        public IOptionAdjustmentViewModel TubeSize => TubeSizeInternal?.AdjustmentForSide ( SwapFitSide ); 

        private BinauralOptionAdjustmentCompositeViewModel TubeSizeInternal 
        { 
            get { return _tubeSizeInternal; } 
            set { SetProperty ( ref _tubeSizeInternal, value ); } 
        } 

        private void RefreshTubeSize () 
        { 
            TubeSizeInternal = RefreshAdjustmentViewModel ( TubeSizeInternal, new AcousticOptionsAdjustmentViewModelFactory<TubeSize> 
                ( GetRecommendedTubeSize, GetRecommendationService ), GetTubeSize ); 
            OnPropertyChanged ( nameof ( TubeSize ) ); 
        } 

        private AdjustmentInfo<TubeSize> GetTubeSize ( IFittingInstrument fi ) 
        { 
            // As with the connector, only the swap side supplies tube-size info.
            return fi.Side.ToFittingSide () != SwapFitSide ? null 
                : CreateAdjustmentInfo ( fi.AcousticOptionSideManager.TubeSizeAdjustment, string.Empty ); 
        } 

        private TubeSize GetRecommendedTubeSize ( IAcousticOptionRecommendationService recommendationService ) 
        { 
            return recommendationService?.RecommendedTubeSize; 
        } 

        public IOptionAdjustmentViewModel Earpiece => EarpieceInternal?.AdjustmentForSide ( SwapFitSide ); 

        private BinauralOptionAdjustmentCompositeViewModel EarpieceInternal 
        { 
            get { return _earpieceInternal; } 
            set { SetProperty ( ref _earpieceInternal, value ); } 
        } 

        private void RefreshEarpiece () 
        { 
            EarpieceInternal = RefreshAdjustmentViewModel ( 
                EarpieceInternal, 
                new AcousticOptionsAdjustmentViewModelFactory<Earpiece> ( GetRecommendedEarpiece, GetRecommendationService ), 
                GetEarpiece ); 

            OnPropertyChanged ( nameof ( Earpiece ) ); 
        } 

        private AdjustmentInfo<Earpiece> GetEarpiece ( IFittingInstrument fi ) 
        { 
            // As with the connector, only the swap side supplies earpiece info.
            return fi.Side.ToFittingSide () != SwapFitSide 
                ? null 
                : CreateAdjustmentInfo ( fi.AcousticOptionSideManager.EarPieceAdjustment, string.Empty ); 
        } 

        private Earpiece GetRecommendedEarpiece ( IAcousticOptionRecommendationService recommendationService ) 
        { 
            return recommendationService?.RecommendedEarPiece; 
        } 
        #endregion Bindable Adjustment Properties 
    } 


    /// <summary>
    /// Custom-only variant: keeps the base vent and earbud handling and exposes a
    /// constructor-supplied flag saying whether the session supports an earpiece.
    /// </summary>
    public class SwapFitCustomOnlyAcousticOptionsPanelViewModel : SwapFitAcousticOptionsPanelViewModel 
    { 
        #region Properties 
        public override DeviceType TemplateDeviceType => DeviceType.Custom; 

        public bool SessionSupportsEarpiece { get; } 
        #endregion Properties 

        #region Constructor 
        public SwapFitCustomOnlyAcousticOptionsPanelViewModel ( IFittingViewModelContext context, FittingSide side, SettingsData sideData, 
            DeviceType deviceType, bool sessionSupportsEarpiece ) : 
            base ( context, side, sideData, deviceType ) 
        { 
            SessionSupportsEarpiece = sessionSupportsEarpiece; 
        } 
        #endregion Constructor 
    } 

    /// <summary>
    /// Custom stock variant: base behaviour is unchanged, and ControlSide publishes the otherwise
    /// protected SwapFitSide.
    /// </summary>
    public class SwapFitCustomStockAcousticOptionsPanelViewModel : SwapFitAcousticOptionsPanelViewModel 
    { 
        #region Properties 
        public override DeviceType TemplateDeviceType => DeviceType.StockCustom; 

        public FittingSide ControlSide => SwapFitSide; 
        #endregion Properties 

        #region Constructor 
        public SwapFitCustomStockAcousticOptionsPanelViewModel ( IFittingViewModelContext context, FittingSide side, SettingsData sideData, DeviceType deviceType ) : 
            base ( context, side, sideData, deviceType ) 
        { 
        } 
        #endregion Constructor 
    } 
} 
