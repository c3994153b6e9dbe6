/*
 * Holds the data for a tooltip that shows a title and per-side status texts. It decides whether to
 * show one merged binaural line, a left line, a right line, both lines, or nothing. Any change to
 * the side or the texts reruns SetMode and raises change notifications for the three Show flags.
 * When a CROS transmitter side is given and transmitter data is hidden, the displayed side is
 * pinned to the side opposite the transmitter.
 */
using System;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews
{
    public class BinauralToolTip : PropertyChangedViewModel
    {
        private FittingSide _side;
        private FittingSide _crosTransmitterSide = FittingSide.None;
        private IReadOnlyPair<string> _textPair;
        private string _title;
        private StatusMode _mode;

        public FittingSide CurrentSide
        {
            get { return _side; }
            set
            {
                // While transmitter data is hidden, the value passed in is ignored and the side
                // opposite the transmitter is used instead.
                if(_crosTransmitterSide != FittingSide.None && !Controls.General.WPF.CrosProperties.ShowCrosTransmitterData)
                {
                    _side = _crosTransmitterSide.OtherSide();
                }
                else
                {
                    _side = value;
                }
                
                SetMode();
                OnPropertyChanged(nameof(CurrentSide));
            }
        }

        public IReadOnlyPair<string> TextPair
        {
            get { return _textPair; }
            set
            {
                // A null pair is replaced by one built from a function that returns empty strings,
                // so SetMode can still read both sides.
                _textPair = value ?? Pair.Create(s => "");
                SetMode();
                OnPropertyChanged(nameof(LeftText));
                OnPropertyChanged(nameof(RightText));
            }
        }
        public string LeftText { get { return _textPair?.Left; } }
        public string RightText { get { return _textPair?.Right; } }

        public bool ShowBinaural { get { return _mode == StatusMode.Binaural; } }
        public bool ShowLeft { get { return (_mode == StatusMode.LeftAndRight || _mode == StatusMode.LeftOnly); } }
        public bool ShowRight { get { return (_mode == StatusMode.LeftAndRight || _mode == StatusMode.RightOnly); } }

        public string Title
        {
            get { return _title; }
            set { this.SetProperty(ref _title, value, "Title"); }
        }

        /// <summary>
        /// The fields are assigned before CurrentSide because its setter reads
        /// _crosTransmitterSide, and SetMode reads _textPair.
        /// </summary>
        public BinauralToolTip(FittingSide side, string title, string leftStatus, string rightStatus, FittingSide crosTransmitterSide = FittingSide.None)
        {
            _title = title;
            // Null statuses become empty strings, and SetMode treats those as blank.
            _textPair = new Pair<string>(leftStatus ?? "", rightStatus ?? "");
            _crosTransmitterSide = crosTransmitterSide;
            this.CurrentSide = side;
            this.SetMode();
        }

        private void SetMode()
        {
            // The side whose text is blank is found and then inverted. The result is intersected
            // with the current side, so only sides that are shown and also carry text remain.
            var textSide = _textPair.GetTrueSide(string.IsNullOrWhiteSpace).Inverse();
            var currentSide = this.CurrentSide;
            var status = textSide.Intersect(currentSide);
            StatusMode newMode;
            switch (status)
            {
                case FittingSide.Right:
                    {
                        newMode = StatusMode.RightOnly;
                        break;
                    }
                case FittingSide.Left:
                    {
                        newMode = StatusMode.LeftOnly;
                        break;
                    }
                case FittingSide.Binaural:
                    {
                        // This compare ignores case. For example, "On" and "ON" give the merged
                        // Binaural line, while "On" and "Off" give separate left and right lines.
                        newMode = string.Equals(_textPair.Left, _textPair.Right, StringComparison.OrdinalIgnoreCase)
                            ? StatusMode.Binaural
                            : StatusMode.LeftAndRight;
                        break;
                    }
                default:
                    {
                        newMode = StatusMode.None;
                        break;
                    }
            }
            _mode = newMode;
            OnPropertyChanged(nameof(ShowBinaural));
            OnPropertyChanged(nameof(ShowLeft));
            OnPropertyChanged(nameof(ShowRight));
        }

        /// <summary>
        /// LeftOnly, RightOnly and LeftAndRight drive ShowLeft and ShowRight. Binaural drives only
        /// ShowBinaural, and None hides all three.
        /// </summary>
        private enum StatusMode
        {
            LeftOnly = 0,
            RightOnly = 1,
            LeftAndRight = 2,
            Binaural = 3,
            None = 4
        }
    }
}
