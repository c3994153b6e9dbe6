using System.Windows.Controls;


namespace ProFit.Application.FittingViews.HearingAidLockCode
{
    /// <summary>
    /// Interaction logic for HearingAidLockCodeView.
    /// </summary>
    public partial class HearingAidLockCodeView : UserControl
    {
        #region Constructor

        /// <summary>
        /// HearingAidLockCodeView constructor
        /// </summary>
        public HearingAidLockCodeView()
        {
            // Loads the XAML-defined layout; the view's logic lives in
            // HearingAidLockCodeViewModel.
            InitializeComponent();
        }

        #endregion Constructor
    }
}
