using ProFit.Application.GlobalViews.Navigation;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using ProFit.OfficeSystem;
using System;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main.Commands
{
    /// <summary>
    /// Base class for commands that act as application view navigation buttons
    /// </summary>
    internal abstract class ViewNavigationCommandBase : ActiveViewDependentCommandBase, IViewNavigationButtonCommand
    {
        public ViewNavigationCommandBase()
            : base(UIActionCategory.AllwaysEnabled)
        { }

        /// <summary>
        /// Indicates if this command's destination view is the currently active one
        /// </summary>
        public abstract bool IsActiveView { get; }

        /// <summary>
        /// When overridden, navigates the application to this command's destination view
        /// When unable to navigate, should throw a <see cref="CancelException"/>
        /// </summary>
        protected abstract void Navigate();

        /// <summary>
        /// Raises IsActiveView on every view change so the button's active state stays current.
        /// </summary>
        protected override void OnViewChanged(object sender, MVC.ViewChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsActiveView));

            base.OnViewChanged(sender, e);
        }

        /// <summary>
        /// Sealed so every navigation button treats a CancelException as a quiet abort and only
        /// logs other errors instead of letting them escape.
        /// </summary>
        public sealed override void Execute(object parameter)
        {
            try
            {
                Navigate();
            }
            catch (CancelException)
            { }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(nameof(ViewNavigationCommandBase)).Error("Error during navigation", e);
            }
        }
    }
}
