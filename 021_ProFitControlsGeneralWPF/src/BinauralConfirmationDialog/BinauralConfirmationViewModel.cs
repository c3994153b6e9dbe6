/*
 * Backs the binaural confirmation dialog, holding the message, the side labels, a checked state
 * per side, and OK and Cancel commands that record a result string and close the view.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Controls.General.WPF.BinauralConfirmationDialog
{
    public class BinauralConfirmationViewModel : PropertyChangedViewModel
  {
    private PairViewModel<bool> m_CheckedSides;

    public BinauralConfirmationViewModel(string message, string rightText, string leftText, bool isRightChecked, bool isLeftChecked)
    {
      OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
      CancelCommand = new DelegateCommand(ExecuteCancel);

      Message = message;
      RightText = rightText;
      LeftText = leftText;
      // PairViewModel receives left first, then right, the reverse of this constructor's parameter
      // order.
      CheckedSides = new PairViewModel<bool>(isLeftChecked, isRightChecked);
      // Any change on the pair re-queries OkCommand's CanExecute, so OK enables and disables as
      // the boxes change.
      CheckedSides.PropertyChanged += CheckedSides_PropertyChanged;
    }

    private void CheckedSides_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      (OkCommand as DelegateCommand)?.FireCanExecuteChanged();
    }

    public string Message { get; private set; }
    public string RightText { get; private set; }
    public string LeftText { get; private set; }


    public PairViewModel<bool> CheckedSides
    {
      get { return m_CheckedSides; }
      set { this.SetProperty(ref m_CheckedSides, value, nameof(CheckedSides)); }
    }

    public ICommand OkCommand { get; private set; }
    public ICommand CancelCommand { get; private set; }
    /// <summary>
    /// Stays null until OK or Cancel runs, so closing the view any other way leaves no result.
    /// </summary>
    public string Result { get; private set; }

    private void ExecuteOk(object parameter)
    {
      Result = CustomMessageCore.CustomMessageBoxResult.OK;
      Close();
    }

    private bool CanExecuteOk(object parameter)
    {
      return CheckedSides.Any();
    }

    private void ExecuteCancel(object parameter)
    {
      Result = CustomMessageCore.CustomMessageBoxResult.Cancel;
      Close();
    }
    /// <summary>
    /// Detaches the pair handler before closing, so the closed dialog no longer drives OkCommand;
    /// View is null if Show never linked it.
    /// </summary>
    private void Close()
    {
      CheckedSides.PropertyChanged -= CheckedSides_PropertyChanged;
      View?.Close();
    }

    public BinauralConfirmationView View { get; set; }
  }
}
