/*
 * Wired hearing-aid discovery entry that adds cable and side checks to the shared detected-aid
 * issue handling. CheckForErrors runs the base checks, then, for a discovered aid only, the side
 * check and a cable check. Side changes run the side check alone before the base reaction.
 */
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;

namespace ProFit.Application.GlobalViews.Toast.ViewModels
{
    public class WiredDetectedAidViewModel : DetectedAidViewModel<IWiredAidDiscoveryData>
    {
        public WiredDetectedAidViewModel(IWiredAidDiscoveryData aidDiscoveryData, bool showPatientName) : base(aidDiscoveryData, showPatientName)
        {
            // The base constructor has already received the argument when this null check runs.
            aidDiscoveryData.ThrowIfNull("aidDiscoveryData");
        }

        /// <summary>
        /// Exposes the discovered aid's pediatric group as the PatientAgeGroup enum by a direct
        /// cast.
        /// </summary>
        public PatientAgeGroup PatientAgeGroup => (PatientAgeGroup)_discoveredAid.PediatricGroup;

        protected override void OnSideChanged()
        {
            // Side issues are refreshed before the base class reacts to the new side.
            CheckForSideErrors();
            base.OnSideChanged();
        }

        protected override void CheckForErrors()
        {
            base.CheckForErrors();
            // For an aid that is not discovered, issues added by earlier checks here are left as
            // they were.
            if (DiscoveryStatus != AidDiscoveryStatus.Discovered) return;

            CheckForSideErrors();

            // Comparing with true treats a null result as no bad cable; each branch adds one issue
            // and removes the other.
            if (_discoveredAid.IsBadCableDetected == true)
            {
                AddIssue(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Hif_AidError_PartAlt_bad_cable),
                    IssueType.Error);
                RemoveIssue(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConnectAidIssues_NvmCorrupt));
            }
            else
            {
                AddIssue(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConnectAidIssues_NvmCorrupt),
                    IssueType.Warning);
                RemoveIssue(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Hif_AidError_PartAlt_bad_cable));
            }
        }

        protected void CheckForSideErrors()
        {
            if (DiscoveryStatus != AidDiscoveryStatus.Discovered) return;

            string msg01 = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConnectAidIssues_WrongSideSplitIronBar);
            string msg02 = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConnectAidIssues_WrongSide);
            string msg03 = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConnectAidIssues_WrongSideSplitProduct);
            string msg04 = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConnectAidIssues_SideNotSetCorrectly);

            // An invalid side yields one fatal message: left with a standard product gives msg01,
            // left otherwise msg02, any other side with a standard product msg03, otherwise msg04.
            if (!IsSideValid)
            {
                AddIssue(Side == PRINOZO.Common.ComponentFramework.Data.Side.Left
                        ? IsStandardProduct == true ? msg01 : msg02
                        : IsStandardProduct == true ? msg03 : msg04,
                    IssueType.Fatal, false);
            }
            else
            {
                // All four messages are removed because the one added earlier depends on the side
                // and product at that time.
                RemoveIssue(msg01);
                RemoveIssue(msg02);
                RemoveIssue(msg03);
                RemoveIssue(msg04);
            }
        }

    }
}
