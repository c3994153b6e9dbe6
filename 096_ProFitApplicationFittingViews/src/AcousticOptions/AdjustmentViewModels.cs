/*
 * Holds one binaural composite view model for each acoustic option (matrix, receiver type,
 * modeling vent, connector, tube size, earpiece and earbud) and rebuilds each one through the base
 * RefreshAdjustmentViewModel. Each Refresh method passes in the current instance, a factory, and a
 * getter that picks the matching adjustment from a fitting instrument. The factory is built with a
 * recommended-value lookup and the per-side service resolver. The result replaces the property,
 * which raises change notification for bindings. RefreshAdjustmentViewModels raises
 * OnRefreshAdjustmentViewModels before it hands over to the base. The recommendation service is
 * looked up separately for each side and can be null.
 */
#nullable disable
using System;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AcousticOptions;

public class AdjustmentViewModels : SupportedSideAdjustmentFittingViewModel
{
    #region Members

    /// <summary>
    /// There is one backing field per option. Each is replaced only through its private setter,
    /// which raises PropertyChanged.
    /// </summary>
    private BinauralOptionAdjustmentCompositeViewModel _matrix;
    private BinauralOptionAdjustmentCompositeViewModel _receiverType;
    private BinauralOptionAdjustmentCompositeViewModel _modelingVent;
    private BinauralOptionAdjustmentCompositeViewModel _bteConnector;
    private BinauralOptionAdjustmentCompositeViewModel _tubeSize;
    private BinauralOptionAdjustmentCompositeViewModel _earpiece;
    private BinauralOptionAdjustmentCompositeViewModel _earbud;

    #endregion Members

    #region Constructors

    public AdjustmentViewModels(IFittingViewModelContext context) : base(context)
    {
    }

    #endregion Constructors

    #region Events

    /// <summary>
    /// Signaled when adjustments are refreshed and before they are loaded
    /// </summary>
    public event EventHandler OnRefreshAdjustmentViewModels;

    #endregion Events

    #region FittingViewModel Overrides

    /// <summary>
    /// Called when this view becomes the active view
    /// </summary>
    protected override void SetActive()
    {
        // The flag is set before base.SetActive runs, so the base activation already sees this
        // view as active.
        base.IsActive = true;
        base.SetActive();
    }

    #endregion FittingViewModel Overrides

    #region Public Properties

    public BinauralOptionAdjustmentCompositeViewModel Matrix
    {
        get => _matrix;
        private set => SetProperty(ref _matrix, value, nameof(Matrix));
    }

    public BinauralOptionAdjustmentCompositeViewModel ReceiverType
    {
        get => _receiverType;
        private set => SetProperty(ref _receiverType, value, nameof(ReceiverType));
    }

    public BinauralOptionAdjustmentCompositeViewModel ModelingVent
    {
        get => _modelingVent;
        private set => SetProperty(ref _modelingVent, value, nameof(ModelingVent));
    }

    public BinauralOptionAdjustmentCompositeViewModel BteConnector
    {
        get => _bteConnector;
        private set => SetProperty(ref _bteConnector, value, nameof(BteConnector));
    }

    public BinauralOptionAdjustmentCompositeViewModel Earpiece
    {
        get => _earpiece;
        private set => SetProperty(ref _earpiece, value, nameof(Earpiece));
    }

    public BinauralOptionAdjustmentCompositeViewModel TubeSize
    {
        get => _tubeSize;
        private set => SetProperty(ref _tubeSize, value, nameof(TubeSize));
    }

    public BinauralOptionAdjustmentCompositeViewModel Earbud
    {
        get => _earbud;
        private set => SetProperty(ref _earbud, value, nameof(Earbud));
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Refreshes all the adjustment view models
    /// </summary>
    protected override void RefreshAdjustmentViewModels()
    {
        // Handlers run synchronously before the base refresh. If a handler throws, the base
        // refresh does not run.
        OnRefreshAdjustmentViewModels?.Invoke(this, EventArgs.Empty);
        base.RefreshAdjustmentViewModels();
    }

    /// <summary>
    /// This gives outside callers a way to trigger the refresh, because RefreshAdjustmentViewModels
    /// is protected.
    /// </summary>
    public void ReloadAdjustments() => RefreshAdjustmentViewModels();

    public BinauralOptionAdjustmentCompositeViewModel RefreshMatrix()
    {
        // Only the matrix and receiver type factories set AreBinauralDifferencesSupported to true.
        // The other options leave the factory's default.
        var updatedViewModel = RefreshAdjustmentViewModel(Matrix,
            new AcousticOptionsAdjustmentViewModelFactory<Matrix>(GetRecommendedMatrix, GetRecommendationService) { AreBinauralDifferencesSupported = true },
            GetMatrix);
        // The method returns the same reference it then stores in Matrix, so callers and bindings
        // see the same instance.
        var result = updatedViewModel;
        Matrix = updatedViewModel;
        return result;
    }

    public BinauralOptionAdjustmentCompositeViewModel RefreshRicReceiverType()
    {
        var updatedViewModel = RefreshAdjustmentViewModel(ReceiverType,
            new AcousticOptionsAdjustmentViewModelFactory<RicReceiverType>(GetRecommendedReceiverType, GetRecommendationService) { AreBinauralDifferencesSupported = true },
            GetReceiverType);
        var result = updatedViewModel;
        ReceiverType = updatedViewModel;
        return result;
    }

    /// <summary>
    /// An assignment expression evaluates to the assigned value, so this form returns the new
    /// ModelingVent just as RefreshMatrix returns its result. The vent and earbud factories also
    /// receive each instrument's AcousticOptionSideManager, converted to
    /// IMeasuredAcousticOptionsDetailsProvider.
    /// </summary>
    public BinauralOptionAdjustmentCompositeViewModel RefreshModelingVent()
        => ModelingVent = RefreshAdjustmentViewModel(ModelingVent,
            new AcousticOptionsModelingVentAdjustmentViewModelFactory(GetRecommendedVent, GetRecommendationService, Instruments.Convert<IMeasuredAcousticOptionsDetailsProvider>(a => a.AcousticOptionSideManager)),
            GetModelingVent);

    /// <summary>
    /// The connector and tube size factories are built without the binaural-difference flag or a
    /// details provider. They get only the recommended-value lookup and the service resolver.
    /// </summary>
    public BinauralOptionAdjustmentCompositeViewModel RefreshBTEConnector()
        => BteConnector = RefreshAdjustmentViewModel(BteConnector,
            new AcousticOptionsAdjustmentViewModelFactory<BteConnector>(GetRecommendedConnector, GetRecommendationService),
            GetBTEConnector);

    public BinauralOptionAdjustmentCompositeViewModel RefreshTubeSize()
        => TubeSize = RefreshAdjustmentViewModel(TubeSize,
            new AcousticOptionsAdjustmentViewModelFactory<TubeSize>(GetRecommendedTubeSize, GetRecommendationService),
            GetTubeSize);

    public BinauralOptionAdjustmentCompositeViewModel RefreshEarpiece()
        => Earpiece = RefreshAdjustmentViewModel(Earpiece,
            new AcousticOptionsEarpieceAdjustmentViewModelFactory(GetRecommendedEarpiece, GetRecommendationService),
            GetEarpiece);

    public BinauralOptionAdjustmentCompositeViewModel RefreshEarbud()
        => Earbud = RefreshAdjustmentViewModel(Earbud,
            new AcousticOptionsEarbudAdjustmentViewModelFactory(GetRecommendedEarbud, GetRecommendationService, Instruments.Convert<IMeasuredAcousticOptionsDetailsProvider>(a => a.AcousticOptionSideManager)),
            GetEarbud);

    #endregion Public Methods

    #region Private Methods

    // matrix
    private AdjustmentInfo<Matrix> GetMatrix(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.ReceiverChangeSideManager.ReceiverMatrixAdjustment, string.Empty);

    /// <summary>
    /// Every recommended-value lookup returns null when no service was found for that side. A side
    /// without a service therefore gets no recommendation instead of throwing.
    /// </summary>
    private Matrix GetRecommendedMatrix(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedMatrix;

    // receiver type
    private AdjustmentInfo<RicReceiverType> GetReceiverType(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.ReceiverChangeSideManager.ReceiverTypeAdjustment, string.Empty,
                                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.ReceiverType));

    /// <summary>
    /// Matrix and receiver type are read from ReceiverChangeSideManager; the other options come
    /// from AcousticOptionSideManager. Matrix and BTE connector pass no session-notes details,
    /// while each of the other getters passes details created for its own SessionNotesAdjustment
    /// value. Every getter passes string.Empty as its second argument.
    /// </summary>
    private RicReceiverType GetRecommendedReceiverType(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedRicReceiverType;

    // modeling vent
    private AdjustmentInfo<ModelingVent> GetModelingVent(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.AcousticOptionSideManager.VentSizeAdjustment, string.Empty,
                                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.ModelingVent));

    private ModelingVent GetRecommendedVent(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedModelingVent;

    // bte connectors
    private AdjustmentInfo<BteConnector> GetBTEConnector(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.AcousticOptionSideManager.BTEConnectorAdjustment, string.Empty);

    private BteConnector GetRecommendedConnector(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedBteConnector;

    // tubesize
    private AdjustmentInfo<TubeSize> GetTubeSize(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.AcousticOptionSideManager.TubeSizeAdjustment, string.Empty,
                                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TubeSize));

    private TubeSize GetRecommendedTubeSize(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedTubeSize;

    // earpiece
    private AdjustmentInfo<Earpiece> GetEarpiece(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.AcousticOptionSideManager.EarPieceAdjustment, string.Empty,
                                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.Earpiece));

    private Earpiece GetRecommendedEarpiece(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedEarPiece;

    // earbud
    private AdjustmentInfo<Earbud> GetEarbud(IFittingInstrument fi)
        => CreateAdjustmentInfo(fi.AcousticOptionSideManager.EarBudAdjustment, string.Empty,
                                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.Earbud));

    private Earbud GetRecommendedEarbud(IAcousticOptionRecommendationService recommendationService) => recommendationService == null ? null : recommendationService.RecommendedEarBud;

    /// <summary>
    /// The service is found by walking from the side's instrument to its marketed controller, then
    /// to the inner controller, then to the component. The method returns null when the marketed
    /// controller or the inner controller is missing.
    /// </summary>
    private IAcousticOptionRecommendationService GetRecommendationService(Side side)
    {
        var hearingAidController = ViewModelContext.Instruments[side].MarketedHearingAidController;
        if (hearingAidController == null)
        {
            return null;
        }

        var hlcHearingAidController = hearingAidController.HearingAidController;
        // The null-conditional covers a missing inner controller. Whatever GetComponent returns is
        // passed back unchanged.
        return hlcHearingAidController?.GetComponent<IAcousticOptionRecommendationService>();
    }

    #endregion Private Methods
}
