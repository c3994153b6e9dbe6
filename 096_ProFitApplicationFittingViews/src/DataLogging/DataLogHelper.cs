/*
 * Turns data-log figures into display values. CorrectPercentageRounding makes a set of rounded
 * integer percentages total 100 by adjusting the largest one. GetPercentValue reads one
 * percentage, giving null past the end. GetFormattedDataLogString turns an hour value into
 * localized text or a not-available message. The methods share no state.
 */
using System;
using System.Globalization;
using PRINOZO.Fitting.Services.DataLog;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.DataLogging
{
    internal static class DataLogHelper
    {
        /// <summary>
        /// Sums all entries and finds the first strictly largest positive one, then adds the
        /// shortfall or excess to it; for example [33, 33, 33] sums to 99, so index 0 becomes 34.
        /// An empty array, or one with no positive entry, is left unchanged.
        /// </summary>
        internal static void CorrectPercentageRounding(int[] percentages)
        {
            int maxPercentageValue = 0;
            int indexOfMaxPercentage = -1;
            int numPercentageSum = 0;
            for (int i = 0; i < percentages.Length; ++i)
            {
                int percentage = percentages[i];

                if (percentage > maxPercentageValue)
                {
                    maxPercentageValue = percentage;
                    indexOfMaxPercentage = i;
                }

                numPercentageSum += percentages[i];
            }

            if (indexOfMaxPercentage >= 0)
            {
                percentages[indexOfMaxPercentage] += 100 - numPercentageSum;
            }
        }

        internal static int? GetPercentValue(int[] percentages, int index)
        {
            return index < percentages.Length ? percentages[index] : (int?)null;
        }

        /// <summary>
        /// Checks run in this order: a start date later than now, then insufficient data, then
        /// values strictly between 0 and 0.5, then ordinary rounding. The labels are composite
        /// format strings whose {0} receives the number or the nearly-zero text.
        /// </summary>
        internal static string GetFormattedDataLogString(in IBasicDataLogService dataLogService,
                                                         double value,
                                                         int digitsAfterDecimal = 1,
                                                         bool appendUnitsLabel = false,
                                                         string singularLabel = null,
                                                         string pluralLabel = null)
        {
            singularLabel ??= UITranslator.GetString(ProFitStringKeys.DataLog_Hour);
            pluralLabel ??= UITranslator.GetString(ProFitStringKeys.DataLog_Hours);

            DateTimeOffset startDate = dataLogService.StartDate.ToLocalTime();
            // A start date later than the local clock suggests the clock is offset, so no figure
            // is shown; the tooltip variant of the message is chosen when units are appended.
            bool currentTimeMayBeOffset = startDate.DateTime.CompareTo(DateTime.Now) > 0;
            if (currentTimeMayBeOffset)
            {
                return appendUnitsLabel ? UITranslator.GetString(ProFitStringKeys.TooltipText_DataLog_NotAvailableOther) :
                                          UITranslator.GetString(ProFitStringKeys.DataLog_NotAvailableOther);
            }

            if (!dataLogService.HasSufficientData)
            {
                return UITranslator.GetString(ProFitStringKeys.DataLog_NotAvailableNew);
            }

            if (value > 0 && value < 0.5)
            {
                return appendUnitsLabel ? String.Format(CultureInfo.CurrentCulture, singularLabel, UITranslator.GetString(ProFitStringKeys.ConductorySuggestion_NearlyZeroHours)) :
                                          UITranslator.GetString(ProFitStringKeys.ConductorySuggestion_NearlyZeroHours);
            }

            // Math.Round uses midpoint-to-even by default, so 2.25 rounded to one digit gives 2.2.
            double roundValue = Math.Round(value, digitsAfterDecimal);
            // The singular label is used when the integer part is 1, so 1.4 reads as singular
            // while 0 and 2.5 use the plural.
            if (appendUnitsLabel)
            {
                // Use CurrentCulture rather than hardcoded "en-US" to give the correct decimal point separator.
                return (int)roundValue == 1 ? String.Format(CultureInfo.CurrentCulture, singularLabel, roundValue.ToString(CultureInfo.CurrentCulture)) :
                                              String.Format(CultureInfo.CurrentCulture, pluralLabel, roundValue.ToString(CultureInfo.CurrentCulture));
            }

            // Use CurrentCulture rather than ToString() to give the correct decimal point separator.
            return roundValue.ToString(CultureInfo.CurrentCulture);
        }
    }
}
