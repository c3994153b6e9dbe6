/*
 * Fitting screen without the graph. It hides the upper content area on each show, uses the
 * dedicated circuits-incompatible view, reports real-time capture, speech recording and wind
 * sensitivity as unavailable, and disposes a composition container that derived classes may
 * assign.
 */
using System.ComponentModel.Composition.Hosting;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Directors
{
    public abstract class NonGraphFittingScreenDirector : FittingScreenDirector
    {
        public NonGraphFittingScreenDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        protected override void InitializeDirector()
        {
            base.InitializeDirector();
            // Set after the base setup, so Show runs this at most once.
            Initialized = true;
            return;
        }//void InitializeDirector()

        protected override bool UseNonGraphCircuitIncompatibleView { get { return true; } }

        public override void ShowCompletely()
        {
            base.ShowCompletely();
            // Hidden after the base call because the composite creates the view model with the
            // upper area visible.
            FittingScreenViewModel.IsUpperContentVisible = false;
            return;
        }//void ShowCompletely()

        public override void Show()
        {
            if (Initialized == false)
            {
                InitializeDirector();
            }

            base.Show();
            FittingScreenViewModel.IsUpperContentVisible = false;
            return;
        }//void Show()

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            if (feature == FittingFeatures.RealTimeCapture
                || feature == FittingFeatures.RecordSpeech
                || feature == FittingFeatures.WindSensitivity)
            {
                return (false);
            }
            return base.IsFeatureAvailable(feature);
        }//bool IsFeatureAvailable(FittingFeatures feature)

        public override void Dispose()
        {
            // Disposed only when a derived class has assigned it.
            if (_Container != null)
            {
                _Container.Dispose();
            }
            base.Dispose();
            return;
        }//void Dispose()

        #region +-+                      FIELDS                            +-+

        protected CompositionContainer _Container;

        #endregion
    }
}
