/*
 * Holds a phoneme's text, frequency and level, fixed at construction and exposed through read-only
 * properties.
 */
namespace ProFit.Application.MVC
{
    public class Phoneme
    {
        private int _frequency;
        private double _level;
        private string _text;

        /// <summary>
        /// Values are stored as given, without checks; the argument order is text, then frequency,
        /// then level.
        /// </summary>
        public Phoneme(string text, int frequency, double level)
        {
            _frequency = frequency;
            _level = level;
            _text = text;
        }

        #region Get methods for encapsulation
        public int Frequency
        {
            get
            {
                return _frequency;
            }
        }

        public double Level
        {
            get
            {
                return _level;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
        }
        #endregion
    }
}
