/*
 * Backs a dialog that lets the user pick the sides whose AutoFit acoustic measure is cleared. A
 * selection view model is made for each eligible side and starts out selected. The dialog view
 * model listens for their IsSelected changes, so OK is enabled only while SelectedSide is not
 * FittingSide.None. OK or Cancel sets DialogResult and then calls the close callback. Dispose
 * detaches the listeners.
 */
using System;
using System.ComponentModel;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;
using ProFitStringEnums;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AutoFit
{
    public class ClearAutoFitAcousticMeasureSelectionViewModel : PropertyChangedViewModel
    {
        private bool _isSelected = true;

        public ClearAutoFitAcousticMeasureSelectionViewModel(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            this.SideString = FittingLogicCore.CommonFittingDataFunctions.GetSideText(side.ToFittingSide());
            this.Side = side;
        }

        public bool IsSelected
        {
            get { return _isSelected;}
            set { this.SetProperty(ref _isSelected,  value, nameof(IsSelected)); }
        }
        
        public string SideString { get;}
        public PRINOZO.Common.ComponentFramework.Data.Side Side { get;}
    }
    

    public class ClearAutoFitAcousticMeasureViewModel : PropertyChangedViewModel, IDisposable
    {
        private readonly Action _closeAction;
        
        /// <summary>
        /// Starts as Cancel, so a dialog closed without either command reports Cancel.
        /// </summary>
        public DialogResult DialogResult { get; set; } = DialogResult.Cancel;

        public ClearAutoFitAcousticMeasureViewModel(FittingSide eligibleSides, Action closeAction)
        {
            // The factory returns null for sides outside eligibleSides, so only eligible sides get
            // a selection view model.
            SelectionPair =  Pair.Create<ClearAutoFitAcousticMeasureSelectionViewModel>( (s => eligibleSides.IsSideIncluded(s) ? new ClearAutoFitAcousticMeasureSelectionViewModel(s) : null )  ).ToViewModel();
            _closeAction = closeAction;
            
            foreach (ClearAutoFitAcousticMeasureSelectionViewModel vm in SelectionPair) 
                vm.PropertyChanged += Vm_PropertyChanged;
            
            CancelCommand = new DelegateCommand(ExecuteCancel);
            OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOK);
        }
        

        public DelegateCommand CancelCommand { get; }
        public DelegateCommand OkCommand { get; }

        /// <summary>
        /// Recomputed on each read from the current IsSelected flags.
        /// </summary>
        public FittingSide SelectedSide =>
            SelectionPair.GetTrueSide(vm => vm.IsSelected);

        public PairViewModel<ClearAutoFitAcousticMeasureSelectionViewModel> SelectionPair { get; }

        /// <summary>
        /// Must be called once the dialog is done; otherwise the selection entries keep referencing
        /// this view model through their handlers.
        /// </summary>
        public void Dispose()
        {
            foreach (ClearAutoFitAcousticMeasureSelectionViewModel vm in SelectionPair) 
                vm.PropertyChanged -= Vm_PropertyChanged;
        }
        
        private bool CanExecuteOK(object obj)
        {
            return SelectedSide != FittingSide.None;
        }
        
        private void ExecuteCancel(object obj)
        {
            DialogResult = DialogResult.Cancel;
            _closeAction?.Invoke();
        }

        private void ExecuteOk(object obj)
        {
            // Repeats the CanExecuteOK check, so a direct Execute call with no side selected
            // throws instead of closing with OK.
            if (SelectedSide == FittingSide.None)
                throw new InvalidOperationException("At least one side must be selected to clear the acoustic measure.");
            DialogResult = DialogResult.OK;
            _closeAction?.Invoke();
        }

        /// <summary>
        /// Only IsSelected changes matter here, since they are what can move SelectedSide to or
        /// from None.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ClearAutoFitAcousticMeasureSelectionViewModel.IsSelected))
                this.OkCommand.FireCanExecuteChanged();
        }
    }
}
