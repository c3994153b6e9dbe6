using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Concrete View Implementation for the Session Management Screen. This screen is for selecting a product class
    /// and starting a session or retrieving an existing session.
    /// </summary>
    public class SessionView : AbstractView<SessionModel, SessionControllerBase, SessionViewType>, ISessionView
    {
        #region Constructor
        /// <summary>
        /// The constructor set the controller ande the view type. There is a limit to one session view so it is not
        /// configurable.
        /// </summary>
        /// <param name="controller"></param>
        public SessionView(SessionControllerBase controller)
            : base(controller, SessionViewType.Standard)
        {
        }
        #endregion
        #region Alerts
        /// <summary>
        /// Alerts the user that he must define at least one selection to continue.
        /// </summary>
        /// <seealso cref="ProFit.Application.MVC.FittingController"/>
        public void AlertToErrorWithInitialItem()
        {
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.SessionScreenNettoAndFrameWarning_txt), UITranslator.GetString(ProFitStringKeys.Prescription_txt), MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
        }

        /// <summary>
        /// Alerts to invalid selections but will proceed.
        /// </summary>
        /// <param name="invalidSide">The invalid side.</param>
        public void AlertToInvalidSelectionsButWillProceed(FittingSide invalidSide)
        {
            // Both means the right and left mask types do not agree, and Right or Left means that
            // side's mask type is invalid. Any other value shows nothing. The session goes on
            // either way because this is only a warning.
            if (invalidSide == FittingSide.Binaural)
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.SessionScreenRightLeftMaskTypesDoNotAgree_txt), UITranslator.GetString(ProFitStringKeys.Warning_txt), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
            }
            else if (invalidSide == FittingSide.Right)
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.SessionScreenRightMaskTypeInvalid_txt), UITranslator.GetString(ProFitStringKeys.Warning_txt), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
            }
            else if (invalidSide == FittingSide.Left)
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.SessionScreenLeftMaskTypeInvalid_txt), UITranslator.GetString(ProFitStringKeys.Warning_txt), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Alerts the user that it is not possible to start the fitting session without selecting a
        /// program and a form factor for the fitting.
        /// </summary>
        public void AlertToCannotStartFittingWithoutSelection()
        {
            // Both translated lines are joined with CRLF, so they appear as two lines in one error
            // box.
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.CannotStartFitting_txt) + "\r\n" + UITranslator.GetString(ProFitStringKeys.PleaseSelectAProgramAndFormFactor_txt),
            UITranslator.GetString(ProFitStringKeys.Prescription_txt),
            MessageBoxButtons.OK,
            CustomMessageBoxIcon.Error);
        }
        #endregion
        #region IView Implementation
        /// <summary>
        /// Indicates that this is the Session view type. IsViewType will return true for this view type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override bool IsViewType(object type)
        {
            if (type is SessionViewType)
            {
                SessionViewType controllerViewType = (SessionViewType)type;
                // Session views have only the Standard type, so only that value matches.
                return controllerViewType == SessionViewType.Standard;
            }
            return false;
        }
        #endregion
    }
}
