using ProFit.Controls.CustomMessageCore;
using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Fitting default view
    /// </summary>
    public class FittingDefaultView : AbstractFittingView
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="fittingController"></param>
        public FittingDefaultView(ProFitFittingController fittingController)
            : base(fittingController, FittingViewType.PrimaryView)
        {
        }

        /// <summary>
        /// IView implementation for checking that this view supports a given view type.
        /// </summary>
        /// <param name="type">type of view</param>
        /// <returns>true if this is the view type, false if not</returns>
        public override bool IsViewType(object type)
        {
            if (type is FittingViewType)
            {
                FittingViewType viewType = (FittingViewType)type;
                // Answers true only for PrimaryView, which matches the type passed to base.
                return viewType == FittingViewType.PrimaryView;
            }
            return false;
        }

        public override bool SupportsFeature(FittingFeatures feature)
        {
            // The default view supports every feature.
            return true;
        }
    }
}
