/*
 * Turns a side, or a sided item, into a localized label wrapped in parentheses. A binaural wording
 * is used when the item has a partner that is not deleted. The item overloads decide whether the
 * label is binaural and pass the side on to the two-argument overload, which returns one of five
 * cached strings.
 */
namespace ProFit.OfficeSystem
{
    using System.Globalization;

    using ProFit.Framework.Components;

    public struct OfficeSystemSideDescription
    {
        /// <summary>
        /// Declared first so it is already set when the label initializers below run, since static
        /// initializers run in textual order.
        /// </summary>
        private static readonly string SideDescriptionFormatString = "({0})";

        /// <summary>
        /// Computed once when the type is initialized, using the translator and the culture current
        /// at that moment; later language changes do not update them. Each one is the translated
        /// text inside parentheses.
        /// </summary>
        public static readonly string Unknown = string.Format(CultureInfo.CurrentCulture, SideDescriptionFormatString, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_UNKNOWN_SIDE));
        public static readonly string Left = string.Format(CultureInfo.CurrentCulture, SideDescriptionFormatString, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_LEFT_SIDE));
        public static readonly string Right = string.Format(CultureInfo.CurrentCulture, SideDescriptionFormatString, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_RIGHT_SIDE));
        public static readonly string BinauralLeft = string.Format(CultureInfo.CurrentCulture, SideDescriptionFormatString, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_BINAURAL_LEFT_SIDE));
        public static readonly string BinauralRight = string.Format(CultureInfo.CurrentCulture, SideDescriptionFormatString, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TXT_BINAURAL_RIGHT_SIDE));

        /// <summary>
        /// Binaural only when the fitting is not deleted and has a sibling that is not deleted; a
        /// deleted fitting gets the plain label even if its sibling is live.
        /// </summary>
        public static string GetSelectionSideDescription(IOfficeSystemFitting fitting)
        {
            if (!fitting.IsDeleted && fitting.Sibling != null && !fitting.Sibling.IsDeleted)
            {
                return GetSelectionSideDescription(fitting.Side, true);
            }

            return GetSelectionSideDescription(fitting.Side, false);
        }

        /// <summary>
        /// Applies the same rule as the fitting overload to a sided selection.
        /// </summary>
        public static string GetSelectionSideDescription(IOfficeSystemSidedSelection sidedSelection)
        {
            if (!sidedSelection.IsDeleted && sidedSelection.Sibling != null && !sidedSelection.Sibling.IsDeleted)
            {
                return GetSelectionSideDescription(sidedSelection.Side, true);
            }

            return GetSelectionSideDescription(sidedSelection.Side, false);
        }

        public static string GetSelectionSideDescription(OfficeSystemSide side)
        {
            return GetSelectionSideDescription(side, false);
        }

        /// <summary>
        /// Binaural affects only Left and Right; Unknown and any other value give the Unknown
        /// label. Example: Right with binaural true returns BinauralRight.
        /// </summary>
        public static string GetSelectionSideDescription(OfficeSystemSide side, bool binaural)
        {
            switch (side)
            {
                case OfficeSystemSide.Left:
                    if (binaural)
                    {
                        return BinauralLeft;
                    }
                    return Left;
                case OfficeSystemSide.Right:
                    if (binaural)
                    {
                        return BinauralRight;
                    }
                    return Right;
                default:
                    return Unknown;
            }
        }
    }
}
