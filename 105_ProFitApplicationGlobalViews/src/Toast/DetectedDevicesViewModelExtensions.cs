/*
 * Looks up the partner of a detected aid in a list, returning whether one was found and handing
 * the match back through the out value.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Application.GlobalViews.Toast;

public static class DetectedDevicesViewModelExtensions
{
    public static bool FindPairedAid(this IList<IDetectedAid> deviceList, IDetectedAid aid, out IDetectedAid pairedAid)
    {
        pairedAid = null;

        // Wired, fully paired aids need a named match on the other side that passes the binaural
        // check; all other aids match on a shared non-null PairId.
        if (aid.IsWiredConnection && aid.DiscoveryStatus == AidDiscoveryStatus.FullyPaired)
        {
            if (aid.HasPatientName)
            {
                pairedAid = deviceList.FirstOrDefault(d => d != aid && d.HasPatientName && d.PatientName == aid.PatientName && d.Side != aid.Side && aid.CheckBinauralCompatibility(d) == BinauralCompatibilityResult.Compatible);
            }
        }
        else if (aid.PairId != null)
        {
            pairedAid = deviceList.FirstOrDefault(d => d != aid && d.PairId == aid.PairId);
        }

        return pairedAid != null;
    }
}
