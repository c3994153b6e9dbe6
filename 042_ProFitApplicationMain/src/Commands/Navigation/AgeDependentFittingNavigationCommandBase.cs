/*
 * Makes a fitting navigation command recheck its availability when the office system reports that
 * the patient changed or was updated. The constructor attaches one private handler to both events.
 * That handler calls an overridable hook, whose default raises a change notification for
 * IsAvailable so that bound buttons ask for it again.
 */
using UTranslator = ProFit.Framework.Components.UITranslator;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Application.GlobalViews.Navigation;
using ProFit.Application.MVC;
using ProFit.OfficeSystem;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal abstract class AgeDependentFittingNavigationCommandBase : FittingViewNavigationCommandBase
    {
        #region Constructors

        public AgeDependentFittingNavigationCommandBase(FittingViewId viewId, FittingFeatures[] fittingFeatures = null)
            : base(viewId, fittingFeatures)
        {
            OfficeSystemRoot.Instance.PatientChanged += PatientChangedOrUpdated;
            OfficeSystemRoot.Instance.PatientUpdated += PatientChangedOrUpdated;
        }

        /// <summary>
        /// Wraps the single feature in a one-element array and passes it to the array constructor,
        /// so the patient event subscriptions still happen.
        /// </summary>
        public AgeDependentFittingNavigationCommandBase(FittingViewId viewId, FittingFeatures fittingFeature)
            : this(viewId, new[] { fittingFeature })
        { }

        #endregion

        #region Events

        private void PatientChangedOrUpdated(object sender, System.EventArgs e)
        {
            OnPatientChangedOrUpdated();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Subclasses can override this to react to patient data. Calling the base keeps the
        /// IsAvailable notification.
        /// </summary>
        protected virtual void OnPatientChangedOrUpdated()
        {
            OnPropertyChanged("IsAvailable");
        }

        #endregion
    }
}
