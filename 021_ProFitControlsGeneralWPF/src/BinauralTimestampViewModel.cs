/*
 * Turns a pair of UTC timestamps into display text for the left and right sides. Each side is
 * converted to local time and formatted with the optional date and time patterns, or with the
 * short date and time defaults. The date part can then be upper-cased, and date and time are
 * joined with a space. The constructor fixes the formatting options and then calls Update, which
 * can be called again later with new timestamps. Every output is set through SetProperty so bound
 * views refresh, and UseSingleDate tells the view when one string can stand for both sides.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using ProFit.Framework.Components;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    public class BinauralTimestampViewModel : BaseNotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// A null or empty pattern here makes Update fall back to ToShortDateString or
        /// ToShortTimeString instead.
        /// </summary>
        private readonly string _dateFormatOverride;
        private readonly string _timeFormatOverride;
        /// <summary>
        /// Only the date part is upper-cased; the formatted time is left as it is.
        /// </summary>
        private readonly bool _toUpper;

        private object _bubbleContext;
        private bool _useSingleDate;
        private string _singleDate;
        private string _rightDate;
        private string _leftDate;

        #endregion

        #region Public Constructors

        public BinauralTimestampViewModel(IReadOnlyPair<DateTime> utcTimestampPair, object bubbleContext,
            string dateFormatOverride = null, string timeFormatOverride = null, bool toUpper = false)
        {
            // Update checks the pair again with ThrowIfNullOrEmpty, so the constructor only needs
            // the null check before it stores the options Update reads.
            utcTimestampPair.ThrowIfNull(nameof(utcTimestampPair));

            BubbleContext = bubbleContext;
            _dateFormatOverride = dateFormatOverride;
            _timeFormatOverride = timeFormatOverride;
            _toUpper = toUpper;

            Update(utcTimestampPair);
        }

        #endregion

        #region Public Properties

        public object BubbleContext
        {
            get => _bubbleContext;
            set => SetProperty(ref _bubbleContext, value);
        }

        public bool UseSingleDate
        {
            get => _useSingleDate;
            private set => SetProperty(ref _useSingleDate, value);
        }

        public string SingleDate
        {
            get => _singleDate;
            private set => SetProperty(ref _singleDate, value);
        }

        public string RightDate
        {
            get => _rightDate;
            private set => SetProperty(ref _rightDate, value);
        }

        public string LeftDate
        {
            get => _leftDate;
            private set => SetProperty(ref _leftDate, value);
        }

        #endregion

        #region Public Methods

        public void Update(IReadOnlyPair<DateTime> utcTimestampPair)
        {
            utcTimestampPair.ThrowIfNullOrEmpty(nameof(utcTimestampPair));

            // Formatting uses the local values, but the default checks further down use the
            // original UTC pair.
            var localTimestampPair = utcTimestampPair.Convert(x => x.ToLocalTime());

            var formattedDates = localTimestampPair.Convert(x => string.IsNullOrEmpty(_dateFormatOverride)
                ? x.ToShortDateString()
                : x.ToString(_dateFormatOverride, CultureInfo.CurrentCulture));

            var formattedTimes = localTimestampPair.Convert(x => string.IsNullOrEmpty(_timeFormatOverride)
                ? x.ToShortTimeString()
                : x.ToString(_timeFormatOverride, CultureInfo.CurrentCulture));

            if (_toUpper)
            {
                // Blank date strings are skipped, and each result is written back into the pair by
                // side.
                formattedDates.ForEachSide((value, side) =>
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        return;
                    }
                    formattedDates[side] = value.ToUpper(CultureInfo.CurrentCulture);
                });
            }

            // A side whose UTC value equals default(DateTime) becomes null and not a formatted
            // string. For example, if Left is default and Right is set, LeftDate is null and
            // SingleDate takes RightDate.
            LeftDate = utcTimestampPair.Left != default ? $"{formattedDates.Left} {formattedTimes.Left}" : null;
            RightDate = utcTimestampPair.Right != default ? $"{formattedDates.Right} {formattedTimes.Right}" : null;

            SingleDate = LeftDate ?? RightDate;
            // Two null strings also compare as equal, so a pair with both sides at default shows
            // as a single (null) date.
            UseSingleDate = utcTimestampPair.SupportedSide.IsSingleSide() || string.Equals(LeftDate, RightDate, StringComparison.Ordinal);
        }

        #endregion
    }
}
