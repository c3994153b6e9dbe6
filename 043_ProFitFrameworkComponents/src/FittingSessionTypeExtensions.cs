/*
 * Maps three flags (simulated, active, draft) onto the eight session kinds and answers whether a
 * kind is active, retrieved, draft, or began as simulated or connected. The flag mapping and the
 * predicates are independent; each predicate lists its four kinds explicitly, so a kind outside
 * these lists makes all of them false.
 */
using PRINOZO.Common.Extensions.System;

namespace ProFit.Framework.Components
{
    public static class FittingSessionTypeExtensions
    {
        /// <summary>
        /// Defaults give an active, non-draft session: false.GetFittingSessionType() yields
        /// ActiveConnected, while true.GetFittingSessionType(false, true) yields
        /// RetrievedDraft_OriginallySimulated.
        /// </summary>
        public static FittingSessionType GetFittingSessionType(this bool isSimulated, bool isActive = true, bool isDraft = false)
        {
            // isActive false means the session was retrieved, so the else branch picks a Retrieved
            // kind.
            if (isActive)
            {
                if (isDraft)
                {
                    return isSimulated
                        ? FittingSessionType.ActiveDraft_OriginallySimulated
                        : FittingSessionType.ActiveDraft_OriginallyConnected;
                }
                else
                {
                    return isSimulated
                        ? FittingSessionType.ActiveSimulated
                        : FittingSessionType.ActiveConnected;
                }
            }
            else // is retrieved
            {

                if (isDraft)
                {
                    return isSimulated
                        ? FittingSessionType.RetrievedDraft_OriginallySimulated
                        : FittingSessionType.RetrievedDraft_OriginallyConnected;
                }
                else
                {
                    return isSimulated
                        ? FittingSessionType.RetrievedSimulated
                        : FittingSessionType.RetrievedConnected;
                }
            }

        }

        /// <summary>
        /// Each of these three checks covers four of the eight kinds; IsActive and IsRetrieved are
        /// disjoint, and IsDraft overlaps both.
        /// </summary>
        public static bool IsActive(this FittingSessionType fittingSessionType)
        {
            return fittingSessionType == FittingSessionType.ActiveSimulated
                || fittingSessionType == FittingSessionType.ActiveConnected
                || fittingSessionType == FittingSessionType.ActiveDraft_OriginallySimulated
                || fittingSessionType == FittingSessionType.ActiveDraft_OriginallyConnected;
        }

        public static bool IsRetrieved(this FittingSessionType fittingSessionType)
        {
            return fittingSessionType == FittingSessionType.RetrievedSimulated
                || fittingSessionType == FittingSessionType.RetrievedConnected
                || fittingSessionType == FittingSessionType.RetrievedDraft_OriginallySimulated
                || fittingSessionType == FittingSessionType.RetrievedDraft_OriginallyConnected;
        }

        public static bool IsDraft(this FittingSessionType fittingSessionType)
        {
            return fittingSessionType == FittingSessionType.ActiveDraft_OriginallySimulated
                || fittingSessionType == FittingSessionType.ActiveDraft_OriginallyConnected
                || fittingSessionType == FittingSessionType.RetrievedDraft_OriginallySimulated
                || fittingSessionType == FittingSessionType.RetrievedDraft_OriginallyConnected;
        }

        /// <summary>
        /// True for kinds that are simulated now or were simulated before becoming a draft;
        /// IsOrWasConnected is the mirror set, so the two never both return true.
        /// </summary>
        public static bool IsOrWasSimulation(this FittingSessionType fittingSessionType)
        {
            switch (fittingSessionType)
            {
                case FittingSessionType.ActiveSimulated:
                case FittingSessionType.RetrievedSimulated:
                case FittingSessionType.ActiveDraft_OriginallySimulated:
                case FittingSessionType.RetrievedDraft_OriginallySimulated:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsOrWasConnected(this FittingSessionType fittingSessionType)
        {
            switch (fittingSessionType)
            {
                case FittingSessionType.ActiveConnected:
                case FittingSessionType.RetrievedConnected:
                case FittingSessionType.ActiveDraft_OriginallyConnected:
                case FittingSessionType.RetrievedDraft_OriginallyConnected:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Keeps only the simulated-or-connected origin and moves it to an active draft; for
        /// example RetrievedSimulated becomes ActiveDraft_OriginallySimulated, and any kind not in
        /// the simulated set becomes ActiveDraft_OriginallyConnected.
        /// </summary>
        public static FittingSessionType PromoteToActiveDraft(this FittingSessionType fittingSessionType)
        {
            return fittingSessionType.IsOrWasSimulation()
                ? FittingSessionType.ActiveDraft_OriginallySimulated
                : FittingSessionType.ActiveDraft_OriginallyConnected;
        }
    }
}
