/*
 * Exposes a recording string and a close command to a WPF dialog view. The dialog and the
 * recording are fixed at construction. CloseCommand calls ExecuteClose, which closes the dialog
 * only when one was supplied, so with a null dialog the command does nothing.
 */
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.MediaPlayer
{
    /// <summary>
    /// Represents a card for the recording added view
    /// </summary>
    public class RecordingAddedViewModel
    {

        #region Private Fields

        private WPFDialog _wpfDialog = null;
        private string _recording = string.Empty;

        #endregion

        #region Constructor

        public RecordingAddedViewModel( string recording, WPFDialog dialog )
        {
            CloseCommand = new DelegateCommand( ExecuteClose );
            _recording = recording;
            _wpfDialog = dialog;
        }

        #endregion

        #region Public Properties

        public ICommand CloseCommand { get; private set; }
        
        public string Recording
        {
            get
            {
                return _recording;
            }
        }

        private void ExecuteClose( object parameter )
        {
            if( _wpfDialog != null )
                _wpfDialog.Close();
        }

        #endregion
    }
}
