/*
 * Holds one audiogram measurement: a frequency, a hearing level, a point type and a hidden flag,
 * all set once in the constructor and exposed only through getters. The display type is worked out
 * from the hidden flag and the point type each time it is read. ToString produces the text that
 * AudiometricCurve joins with colons.
 */
using System; 
using System.Globalization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.CounselingTools.HearingLossSimulator
{ 
    public class AudiometricPoint 
    { 
        private double _level;
        private int _frequency;
        private AudiogramPointType _audiogramPointType;
        private bool _IsHidden;

       /// <summary>
       /// Delegates to the full constructor with isHidden false, so points built this way are
       /// always displayed.
       /// </summary>
       public AudiometricPoint(int frequency, double level, AudiogramPointType audiogramPointType) 
           : this(frequency, level, audiogramPointType, false)
       {
       }

        public AudiometricPoint(int frequency, double level, AudiogramPointType audiogramPointType, bool isHidden) 
        {
            _frequency = frequency;
            _level = level; 
            _audiogramPointType = audiogramPointType; 
            _IsHidden = isHidden; 
        } 
         
        /// <summary>
        /// Gets the hearing level of the point. 
        /// </summary>
        public Double Level 
        { 
            get { return _level; }
        }
     
        /// <summary> 
        /// Gets the frequency of the point.
        ///</summary> 
        public int Frequency 
        { 
            get { return _frequency; } 
        } 

        /// <summary>
        /// Gets the Audiogram Point Type
        /// </summary>
        public AudiogramPointType AudiogramPointType 
        { 
            get { return _audiogramPointType; } 
        }

        /// <summary> 
        /// Gets the Audiogram Display Type
        /// </summary> 
        public AudiogramPointDisplayType AudiogramPointDisplayType 
        { 
            get 
            { 
                // The hidden flag wins over the point type, so a hidden NoResponse point still
                // gives None.
                if (_IsHidden)
                { 
                    return AudiogramPointDisplayType.None;
                }
                else
                { 
                    switch (AudiogramPointType) 
                    {
                        case AudiogramPointType.Normal: 
                            return AudiogramPointDisplayType.Normal; 
                        case AudiogramPointType.NoResponse:
                            return AudiogramPointDisplayType.NoResponse; 
                        // Any point type other than Normal and NoResponse is drawn as Normal.
                        default:
                            return AudiogramPointDisplayType.Normal;
                    }
                } 
            }
        } 

        /// <summary>
        /// Gets a flag that indicates if the point is hidden 
        /// </summary>
        public bool IsHidden 
        { 
            get { return _IsHidden; } 
        } 

        public override string ToString()
        {
            // Invariant culture keeps the decimal separator a dot in every locale; for example,
            // frequency 1000 and level 42.5 give "1000,42.5".
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", _frequency, _level);
        }
    } 
}
