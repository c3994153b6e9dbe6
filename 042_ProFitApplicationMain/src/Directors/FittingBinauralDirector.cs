using System;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// This director can be subclassed when a pieces of a binaural view need to be customized.
    /// This director separates out methods without much shared code. This can be broken down even
    /// further by subclassing of custom binaural experience managers
    /// </summary>
    public class FittingBinauralDirector : FittingDirector
    {
        #region Constructors
        public FittingBinauralDirector(FittingDirector parent)
            : base(parent)
        {
            // Changing the binaural instrument marks this director uninitialized so the next Show
            // rebuilds it.
            State.FittingDataManager.BinauralInstrumentChanged += new EventHandler(BinauralInstrumentChanged);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// indicates whether or not the circuits are sufficiently compatible to display this experience manager
        /// </summary>
        public virtual bool CustomCircuitsIncompatible
        {
            get { return false; }
        }
        #endregion

        #region Public Methods
        protected virtual void HandleIncompatibilityCircuitsView()
        {
        }

        /// <summary>
        /// Incompatible circuits go to the incompatibility view and skip initialization; base Show
        /// still runs either way.
        /// </summary>
        public override void Show()
        {
            if (State.BinauralCircuitsIncompatible || CustomCircuitsIncompatible)
            {
                HandleIncompatibilityCircuitsView();
            }
            else if (!Initialized)
            {
                InitializeDirector();
            }
            base.Show();
        }
        #endregion

        #region Private Methods

        protected void BinauralInstrumentChanged(object sender, EventArgs e)
        {
            // Reset before re-showing so Show runs InitializeDirector again when circuits are
            // compatible.
            _Initialized = false;
            if (IsShowing)
            {
                Show();
            }
        }
        #endregion
    }
}
