/*
 * Feature attribute flags. All is 31, which covers bits 1 to 16 but not NounSupportedAdvertise
 * (32).
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum MsiInstallFeatureAttribute
    {
        FavorLocal = 1,
        FavorSource = 2,
        FollowParent = 4,
        FavorAdvertise = 8,
        DisallowAdvertise = 16,
        NounSupportedAdvertise = 32,
        All = 31
    }
}
