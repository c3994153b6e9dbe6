/*
 * Chooses dialog text for a device that disconnects during a tier update. For the handler's own
 * side it keeps the base text; for another side it shows a translated failed-to-complete message.
 */
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    internal class TierUpdateSecondaryDisconnectedMessageHandler : DeviceUpdateSecondaryDisconnectedMessageHandler
    {
        public TierUpdateSecondaryDisconnectedMessageHandler(FittingSide fittingSide) : base(fittingSide)
        {
        }

        protected override string GetDialogText()
        {
            if (ShowingForSide == FittingSide)
            {
                return base.GetDialogText();
            }
            
            // Placeholder 0 gets the side being shown and placeholder 1 its opposite side,
            // formatted with the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.FittingRP_TierUpdate_Message_FailedToComplete), 
                ShowingForSide.GetCommonSideString( true, SideStringPluralOption.Binaural),
                ShowingForSide.OtherSide().GetCommonSideString( true, SideStringPluralOption.Binaural));

        }
    }
}
