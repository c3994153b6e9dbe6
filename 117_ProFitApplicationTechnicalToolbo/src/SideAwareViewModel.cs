using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.MVC;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Base class for views and view models that support one or both sides.
    /// See VirtualOptimizerViewModel ( or OptimizationViewModel in prior versions) for an exmaple.
    /// </summary>
    public abstract class SideAwareViewModel : ViewModelBase
    {
        /// <summary>
        /// The fitting model decides which sides are valid and so which settings are shown.
        /// </summary>
        protected SideAwareViewModel(FittingModel fittingModel)
        {
            FittingModel = fittingModel;
        }

        /// <summary>
        /// Title to be shown in the UI
        /// </summary>
        public abstract string Title
        {
            get;
        }

        protected internal FittingModel FittingModel
        {
            get;
        }

        /// <summary>
        /// Returns whether we have valid audiogram data for the left side, which  
        /// is a reasonable condition upon which to decide at runtime whether or not to display the left settings
        /// </summary>
        public bool IsLeftVisible => FittingModel.IsSideValid(Side.Left);

        /// <summary>
        /// Returns whether we have valid audiogram data for the right side, which  
        /// is a reasonable condition upon which to decide at runtime whether or not to display the right settings
        /// </summary>
        public bool IsRightVisible => FittingModel.IsSideValid(Side.Right);
    }
}
