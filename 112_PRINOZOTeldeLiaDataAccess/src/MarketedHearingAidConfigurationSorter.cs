/*
 * Orders marketed hearing-aid configurations by comparing fields in a fixed priority. The series,
 * line and tier sort orders come first, all ascending, followed by style. Matrix gain and output
 * then sort ascending, product profile descending, and circuit configuration details come last.
 * Each step returns as soon as it finds a difference, so later fields only break ties.
 * GetAllMarketingConfigurationsForCatalog in the factory passes this comparer to List.Sort.
 */
using System;
using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class MarketedHearingAidConfigurationSorter : IComparer<IMarketedHearingAidConfiguration>
    {
        public int Compare(IMarketedHearingAidConfiguration x, IMarketedHearingAidConfiguration y)
        {
            var comparisonValue = x.MarketedProductSeriesSortOrder.CompareTo(y.MarketedProductSeriesSortOrder);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            comparisonValue = x.MarketedProductLineSortOrder.CompareTo(y.MarketedProductLineSortOrder);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            comparisonValue = x.TierSortOrder.CompareTo(y.TierSortOrder);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            // Within one style, a rechargeable configuration sorts before a non-rechargeable one;
            // for example, two entries of the same style and tier, only one of them rechargeable,
            // put the rechargeable one first.
            if (x.Style == y.Style && x.IsRechargeable != y.IsRechargeable)
            {
                return x.IsRechargeable ? -1 : 1;
            }

            // Styles rank in the order of these checks, Slim first and BodyWorn last, and the
            // first listed style held by either side decides the result. For example, x=ITE
            // against y=BTE returns -1 at the ITE check. Two different styles that are both
            // missing from the list fall through to the matrix comparison.
            if (x.Style != y.Style)
            {
                if (x.Style == Style.Slim)
                {
                    return -1;
                }

                if (y.Style == Style.Slim)
                {
                    return 1;
                }

                if (x.Style == Style.CIC)
                {
                    return -1;
                }

                if (y.Style == Style.CIC)
                {
                    return 1;
                }

                if (x.Style == Style.ITC)
                {
                    return -1;
                }

                if (y.Style == Style.ITC)
                {
                    return 1;
                }

                if (x.Style == Style.ITE)
                {
                    return -1;
                }
                if (y.Style == Style.ITE)
                {
                    return 1;
                }

                if (x.Style == Style.RITE)
                {
                    return -1;
                }

                if (y.Style == Style.RITE)
                {
                    return 1;
                }

                if (x.Style == Style.BTE)
                {
                    return -1;
                }

                if (y.Style == Style.BTE)
                {
                    return 1;
                }

                if (x.Style == Style.pBTE)
                {
                    return -1;
                }

                if (y.Style == Style.pBTE)
                {
                    return 1;
                }

                if (x.Style == Style.FSTT)
                {
                    return -1;
                }

                if (y.Style == Style.FSTT)
                {
                    return 1;
                }
                if (x.Style == Style.Direct2Ear)
                {
                    return -1;
                }

                if (y.Style == Style.Direct2Ear)
                {
                    return 1;
                }

                if (x.Style == Style.BodyWorn)
                {
                    return -1;
                }

                if (y.Style == Style.BodyWorn)
                {
                    return 1;
                }
            }

            // Gain is compared before output, and both sort ascending.
            comparisonValue = x.Matrix.Gain.CompareTo(y.Matrix.Gain);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            comparisonValue = x.Matrix.Output.CompareTo(y.Matrix.Output);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }


            // The arguments are swapped, so product profile sorts in descending ordinal order.
            comparisonValue = string.Compare(y.ProductProfile, x.ProductProfile, StringComparison.Ordinal);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            // For BTE and pBTE where either is BLE-capable or both have one of these profiles,
            // switch type is the last key, ascending, and the remaining keys are skipped.
            if (x.Style == Style.BTE || x.Style == Style.pBTE)
            {
                // If x is BTE or pBTE here, y has the same style, because any different style
                // would already have returned in the style ranking above.
                if (x.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile) || y.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))
                {
                    return x.CircuitConfiguration.SwitchType.CompareTo(y.CircuitConfiguration.SwitchType);
                }
                // Only x's profile is tested because the ordinal comparison above has already
                // returned whenever the two profiles differ.
                if (x.ProductProfile == "Goober" || x.ProductProfile == "Yak" || x.ProductProfile == "Zucchini")
                {
                    return x.CircuitConfiguration.SwitchType.CompareTo(y.CircuitConfiguration.SwitchType);
                }
            }

            // bool.CompareTo ranks false below true, so configurations without a telecoil come
            // first.
            comparisonValue = x.CircuitConfiguration.HasTelecoil.CompareTo(y.CircuitConfiguration.HasTelecoil);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            // The arguments are swapped from here on: directional configurations come first, then
            // switch type, volume control type and circuit configuration name all sort descending.
            comparisonValue = y.CircuitConfiguration.IsDirectional.CompareTo(x.CircuitConfiguration.IsDirectional);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            comparisonValue = y.CircuitConfiguration.SwitchType.CompareTo(x.CircuitConfiguration.SwitchType);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            comparisonValue = y.CircuitConfiguration.PhysicalVolumeControlType.CompareTo(x.CircuitConfiguration.PhysicalVolumeControlType);
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }

            // Zero here means every compared field matched; List.Sort does not keep the input
            // order of such ties.
            return y.CircuitConfiguration.Name.CompareTo(x.CircuitConfiguration.Name);
        }
    }
}
