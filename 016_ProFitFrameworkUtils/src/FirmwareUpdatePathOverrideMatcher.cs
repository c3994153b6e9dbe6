/*
 * Picks the first update record whose target version matches a dotted pattern. The pattern has up
 * to five numeric parts (platform, program, milestone, revision, build) and may end in "*". The
 * parser fills an array of parts, and the loop index ends up as the number of numeric parts read.
 * That count decides how many version fields are compared. Invalid input returns false with a null
 * result, and exceptions are logged and reported as no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.DataAccess;

namespace ProFit.Framework.Utils;

public static class FirmwareUpdatePathOverrideMatcher
{
    public static bool TryPickUpdatePathWithFirmwareVersionMatchingPattern(
        IReadOnlyCollection<ProductUpdateDataRecord> available,
        string versionPattern,
        out ProductUpdateDataRecord? firstMatchingUpdatePath)
    {
        // Set before any check so every early return leaves the output null.
        firstMatchingUpdatePath = null;
        if (string.IsNullOrEmpty(versionPattern))
            return false;

        if (versionPattern.Length > 100) // Restrict length as a precaution
            return false;

        // An empty collection must be rejected here, because a lone "*" calls First() below, and
        // First() throws on an empty sequence.
        if (available is null || available.Count is <= 0)
            return false;

        try
        {
            // TrimEntries makes " 5 . 43 " parse as 5 and 43. The value -1 marks slots that the
            // pattern does not fill.
            var patternParts = versionPattern.Split('.', StringSplitOptions.TrimEntries);
            var parsedVersionComponents = new int[5] { -1, -1, -1, -1, -1 };
            // Rejects patterns with more than five parts, for example "1.2.3.4.5.6".
            if (patternParts.Length > parsedVersionComponents.Length || patternParts.Length == 0)
                return false;

            int i;
            // Without a "*", the loop runs to the end and i equals the part count. So "5.43" gives
            // i=2 and matches exactly like "5.43.*", and "5.43.200.1.97" gives i=5 for an exact
            // match. A lone "*" gives i=0 and takes the first record.
            for (i = 0; i < patternParts.Length; i++)
            {
                var p = patternParts[i];
                // An empty part, as in "5..1", rejects the whole pattern.
                if (string.IsNullOrEmpty(p))
                    return false;

                if (p.Equals("*", StringComparison.OrdinalIgnoreCase))
                {
                    // A "*" is only accepted in last place, and break keeps i at the number of
                    // numeric parts before it: "5.43.*" gives i=2, while "5.*.1" returns false.
                    if (i == patternParts.Length - 1)
                        break; /* any match with "*" as last component */
                    return false;
                }

                if (int.TryParse(p, out int versionComponentValue))
                {
                    parsedVersionComponents[i] = versionComponentValue;
                    continue;
                }

                // Any part that is neither "*" nor an integer, such as "5.x", rejects the pattern.
                return false;
            }

            /* Match pattern */
            if (i == 0) // Wildcard, we have a match for first avaiable one
                firstMatchingUpdatePath = available.First();
            else if (i == 1) // 5.*
                firstMatchingUpdatePath = available.FirstOrDefault(x =>
                    x.TargetVersion.Platform == parsedVersionComponents[0]);
            else if (i == 2) // 5.43.*
                firstMatchingUpdatePath = available.FirstOrDefault(x =>
                    x.TargetVersion.Platform == parsedVersionComponents[0] &&
                    x.TargetVersion.Program == parsedVersionComponents[1]);
            else if (i == 3) // 5.43.200.*
                firstMatchingUpdatePath = available.FirstOrDefault(x =>
                    x.TargetVersion.Platform == parsedVersionComponents[0] &&
                    x.TargetVersion.Program == parsedVersionComponents[1] &&
                    x.TargetVersion.Milestone == parsedVersionComponents[2]);
            else if (i == 4) // 5.43.200.1.*
                firstMatchingUpdatePath = available.FirstOrDefault(x =>
                    x.TargetVersion.Platform == parsedVersionComponents[0] &&
                    x.TargetVersion.Program == parsedVersionComponents[1] &&
                    x.TargetVersion.Milestone == parsedVersionComponents[2] &&
                    x.TargetVersion.Revision == parsedVersionComponents[3]);
            else if (i == 5) // 5.43.200.1.97 - Exact match
                firstMatchingUpdatePath = available.FirstOrDefault(x =>
                    x.TargetVersion.Platform == parsedVersionComponents[0] &&
                    x.TargetVersion.Program == parsedVersionComponents[1] &&
                    x.TargetVersion.Milestone == parsedVersionComponents[2] &&
                    x.TargetVersion.Revision == parsedVersionComponents[3] &&
                    x.TargetVersion.Build == parsedVersionComponents[4]);
            else
                throw new ArgumentException(versionPattern, nameof(versionPattern));
            
            // False when no record matched the compared fields. Otherwise the output holds the
            // first match in the collection's enumeration order.
            return firstMatchingUpdatePath != null;
        }
        catch (Exception e)
        {
            // Any exception thrown while parsing or matching is logged as a warning and treated as
            // no match.
            Logger.Common().BindCategory(nameof(FirmwareUpdatePathOverrideMatcher)).Warn("Caught unexpected exception in UpdatePathOverrideMatcher", e);
            return false;
        }
    }
}
