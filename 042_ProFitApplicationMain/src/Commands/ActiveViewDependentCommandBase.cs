using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Commands
{
    /// <summary>
    /// An abstract class to serve as the base class for commands that are only available when specific views are being viewed.
    /// </summary>
    public abstract class ActiveViewDependentCommandBase : ButtonCommandBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ActiveViewDependentCommandBase class.
        /// </summary>
        protected ActiveViewDependentCommandBase(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
            // This handler is never removed, so the controller keeps every command alive for as
            // long as the controller exists.
            AppController.Instance.ViewChanged += OnViewChanged;
        }

        #endregion
        
        #region Private Event Handlers

        /// <summary>
        /// Availability and executability depend on the current view, so both are re-evaluated on
        /// every view change.
        /// </summary>
        protected virtual void OnViewChanged(object sender, ViewChangedEventArgs viewChangedEventArgs)
        {
            OnPropertyChanged("IsAvailable");
            FireCanExecuteChanged();
        }

        #endregion
    }
}
