/*
 * Holds one audiogram point as editable level and frequency strings, raising a property-change
 * notification on every set, and converts that text back into an AudiogramPoint. A point built
 * from an existing AudiogramPoint remembers its point type, so ToPoint recreates it with the same
 * type. A point built from strings carries no type. ToPoint returns null instead of throwing when
 * the text is missing or cannot be parsed.
 */
using System.Globalization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// A view model for the point class.
    /// </summary>
    public class AudiogramPointViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when the view model was built from strings. Whether it has a value decides which
        /// AudiogramPoint constructor ToPoint calls.
        /// </summary>
        private readonly AudiogramPointType? _pointType;
        private string _level;
        private string _frequency;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudiogramPointViewModel"/> class, using a Point.
        /// </summary>
        /// <param name="point">The point.</param>
        public AudiogramPointViewModel(AudiogramPoint point)
        {
            _pointType = point.AudiogramPointType;
            // Formatting with the invariant culture matches the invariant parse in ToPoint, so the
            // text reads back the same on any machine culture.
            Level = point.Value.ToString(CultureInfo.InvariantCulture);
            Frequency = point.Frequency.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudiogramPointViewModel"/> class, using a level and frequency.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="frequency">The frequency.</param>
        public AudiogramPointViewModel(string level, string frequency)
        {
            Level = level;
            Frequency = frequency;
        }

        /// <summary>
        /// Gets or sets the level string.
        /// </summary>
        public string Level
        {
            get { return _level; }

            set
            {
                _level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// Gets or sets the frequency string.
        /// </summary>
        public string Frequency
        {
            get { return _frequency; }

            set
            {
                _frequency = value;
                OnPropertyChanged(nameof(Frequency));
            }
        }

        /// <summary>
        /// Converts this instance to a point.
        /// </summary>
        public AudiogramPoint ToPoint()
        {
            // A null level marks a frequency with no value, as the spectrum view model creates for
            // frequencies the spectrum lacks.
            if (Level == null || Frequency == null)
            {
                return null;
            }

            // NumberStyles.Integer accepts only an optionally signed whole number with surrounding
            // whitespace. For example, "25" gives 25, while "25.5", "abc" or "" make the whole
            // point null.
            if (!int.TryParse(Level, NumberStyles.Integer, CultureInfo.InvariantCulture, out var levelInt)
                || !int.TryParse(Frequency, NumberStyles.Integer, CultureInfo.InvariantCulture, out var frequencyInt))
            {
                return null;
            }

            return _pointType.HasValue ?
                new AudiogramPoint(frequencyInt, levelInt, _pointType.Value)
                : new AudiogramPoint(frequencyInt, levelInt);
        }
    }
}
