/*
 * Code-behind for a user control that, whenever its data context becomes an AutoRealEarViewModel,
 * switches layoutRoot to the visual state named by that view model's State.
 */
using ProFit.Application.FittingViews.AutoRealEar;
using System.Windows;
using System.Windows.Controls;


namespace ProFit.Application.FittingViews.AutoRealEar
{
    public partial class AutoRealEarView : UserControl
    {
        #region "constructor"

        public AutoRealEarView()
        {
            InitializeComponent();

            this.DataContextChanged += ((sender, e) =>
            {
                //when the datacontext is set correctly, update the state
                AutoRealEarViewModel ViewModel = this.DataContext as AutoRealEarViewModel;

                // Any other data context, including null, leaves the current visual state
                // unchanged.
                if (ViewModel == null)
                {
                    return;
                }

                // Passing false applies the state immediately, without playing transition
                // animations.
                VisualStateManager.GoToElementState(this.layoutRoot, ViewModel.State, false);
            });
        }

        #endregion
    }
}
