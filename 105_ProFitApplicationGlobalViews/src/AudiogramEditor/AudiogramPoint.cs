using System;
using System.ComponentModel;
using Zenrovio.AudiogramModule.Data;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// One editable point of an audiogram curve: frequency, level and the masked and no-response
    /// marks. Read from and written to the session's tone points, where a masking level in the second
    /// channel marks a masked point and the point status a point without response.
    /// </summary>
    public class AudiogramPoint : INotifyPropertyChanged, IEquatable<AudiogramPoint>
    {
        private int _frequency;
        private double _level;
        private bool _isMasked;
        private bool _isNoResponse;

        public AudiogramPoint()
        {
        }

        public AudiogramPoint(TonePoint point)
        {
            _frequency = point.Freq1;
            _level = point.Intensity1;
            _isMasked = point.Intensity2 != 0;
            _isNoResponse = point.Status == PointStatus.NoResponse;
        }

        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        public double Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
            }
        }

        public bool IsMasked
        {
            get { return _isMasked; }
            set
            {
                _isMasked = value;
                OnPropertyChanged("IsMasked");
            }
        }

        public bool IsNoResponse
        {
            get { return _isNoResponse; }
            set
            {
                _isNoResponse = value;
                OnPropertyChanged("IsNoResponse");
            }
        }

        public TonePoint GetTonePoint()
        {
            var level = (short)Math.Round(Level);
            return new TonePoint((short)Frequency)
            {
                Intensity1 = level,
                Intensity2 = IsMasked ? level : (short)0,
                Status = IsNoResponse ? PointStatus.NoResponse : PointStatus.Active
            };
        }

        /// <summary>
        /// A new point with the same values and no subscribers.
        /// </summary>
        public AudiogramPoint Clone()
        {
            return new AudiogramPoint { Frequency = Frequency, Level = Level, IsMasked = IsMasked, IsNoResponse = IsNoResponse };
        }

        /// <summary>
        /// Lets an editor that put back a rejected entry refresh the bindings on Level.
        /// </summary>
        public void RaiseLevelChanged()
        {
            OnPropertyChanged("Level");
        }

        public bool Equals(AudiogramPoint other)
        {
            return other != null && Frequency == other.Frequency && Level.Equals(other.Level) &&
                   IsMasked == other.IsMasked && IsNoResponse == other.IsNoResponse;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AudiogramPoint);
        }

        public override int GetHashCode()
        {
            return Frequency.GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
