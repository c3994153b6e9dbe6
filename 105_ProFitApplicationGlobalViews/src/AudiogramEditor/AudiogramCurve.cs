/*
 * Holds one editable audiogram curve (its ear side, curve type and an observable list of points)
 * and turns it into a PureToneAudiogram for the audiogram data model. GetPureToneAudiogram picks
 * the audiogram class from CurveType and builds its measuring condition through
 * GetMeasuringCondition. GetMeasuringCondition in turn asks GetSignalOutput for the output that
 * matches Side and CurveType, and the points are then copied across. Property setters raise
 * PropertyChanged so bound views refresh. Adding or removing points inside the collection does not
 * change the property itself, so editors call RaiseObservableCurvePointsChanged afterwards.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Components;
using ProFit.Controls;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.FittingViews;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.AudiogramModule.Data;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public class AudiogramCurve : INotifyPropertyChanged
    {
        private Zenrovio.AudiogramModule.Data.Side _side;
        private Zenrovio.AudiogramModule.Data.PureToneAudiogramType _curveType;
        /// <summary>
        /// Created on first read by the ObservableCurvePoints getter, so it may stay null until the
        /// list is used.
        /// </summary>
        private ObservableCollection<AudiogramPoint> _observableCurvePoints;

        public Zenrovio.AudiogramModule.Data.Side Side
        {
            get { return _side; }
            set
            {
                _side = value;
                OnPropertyChanged("Side");
            }
        }

        public Zenrovio.AudiogramModule.Data.PureToneAudiogramType CurveType
        {
            get { return _curveType; }
            set
            {
                _curveType = value;
                OnPropertyChanged("CurveType");
            }
        }

        /// <summary>
        /// Never returns null: the getter creates an empty collection whenever the field is null,
        /// so even after the setter is given null the next read yields a fresh empty list.
        /// </summary>
        public ObservableCollection<AudiogramPoint> ObservableCurvePoints
        {
            get
            {
                if (_observableCurvePoints == null)
                {
                    _observableCurvePoints = new ObservableCollection<AudiogramPoint>();
                }
                return _observableCurvePoints;
            }
            set
            {
                _observableCurvePoints = value;
                OnPropertyChanged("ObservableCurvePoints");
            }
        }

        /// <summary>
        /// Returns null when the curve has no points, so callers must check the result. UCL and MCL
        /// curves get their own audiogram classes; every other type, including air and bone
        /// conduction, keeps the threshold audiogram created first.
        /// </summary>
        public PureToneAudiogram GetPureToneAudiogram()
        {
            if (ObservableCurvePoints.Count > 0)
            {
                // The measuring condition is built here and again in the UCL or MCL branch, and
                // each call makes a new object from the current Side and CurveType.
                PureToneAudiogram toneAudiogram = new ToneTHRAudiogram(GetMeasuringCondition());
                if (CurveType == Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL)
                {
                    toneAudiogram = new ToneUCLAudiogram(GetMeasuringCondition());
                }
                else if (CurveType == Zenrovio.AudiogramModule.Data.PureToneAudiogramType.MCL)
                {
                    toneAudiogram = new ToneMCLAudiogram(GetMeasuringCondition());
                }
                // Side and CurveType are copied after construction, so the returned audiogram
                // carries the same values that chose its class and its condition.
                toneAudiogram.Side = this.Side;
                toneAudiogram.CurveType = this.CurveType;
                // Points are added in collection order, each converted through its own
                // GetTonePoint.
                foreach (var point in ObservableCurvePoints)
                {
                    toneAudiogram.AddPoint(point.GetTonePoint());
                }
                return toneAudiogram;
            }

            return null;
        }

        /// <summary>
        /// Builds a condition with one active output and the second output set to EarPhoneNull.
        /// Condition1 is BC for air- and bone-conduction curves and NullBoth for every other type,
        /// while Condition2 and both signal types are fixed. Example: a left UCL curve gets
        /// LeftEarPhone, EarPhoneNull, NullBoth, NullBoth, Sinus and Pulse.
        /// </summary>
        private MeasuringCondition GetMeasuringCondition()
        {
            var mc = new MeasuringCondition();
            mc.SignalOutput1 = GetSignalOutput();
            mc.SignalOutput2 = SignalOutput.EarPhoneNull;
            if (CurveType == Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AirConduction ||
                CurveType == Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BoneConduction)
            {
                mc.Condition1 = Zenrovio.AudiogramModule.Data.Condition.BC;
            }
            else
            {
                mc.Condition1 = Zenrovio.AudiogramModule.Data.Condition.NullBoth;
            }
            mc.Condition2 = Zenrovio.AudiogramModule.Data.Condition.NullBoth;
            mc.SignalType1 = Signal.Sinus;
            mc.SignalType2 = Signal.Pulse;
            return mc;
        }

        /// <summary>
        /// Left and Both map to their own outputs, and any other side value falls to the right-hand
        /// output. Bone-conduction curves use the bone outputs; air conduction and every other type
        /// use the earphones, so a right MCL curve yields RightEarPhone.
        /// </summary>
        private SignalOutput GetSignalOutput()
        {
            // This starting value is overwritten in every branch of the switch below.
            SignalOutput so = SignalOutput.EarPhoneNull;
            switch (CurveType)
            {
                case Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AirConduction:
                    if (this.Side == Zenrovio.AudiogramModule.Data.Side.Left)
                    {
                        so = SignalOutput.LeftEarPhone;
                    }
                    else if (this.Side == Zenrovio.AudiogramModule.Data.Side.Both)
                    {
                        so = SignalOutput.BothEarPhones;
                    }
                    else
                    {
                        so = SignalOutput.RightEarPhone;
                    }
                    break;
                case Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BoneConduction:
                    if (this.Side == Zenrovio.AudiogramModule.Data.Side.Left)
                    {
                        so = SignalOutput.BoneLeft;
                    }
                    else if (this.Side == Zenrovio.AudiogramModule.Data.Side.Both)
                    {
                        so = SignalOutput.BoneBoth;
                    }
                    else
                    {
                        so = SignalOutput.BoneRight;
                    }
                    break;
                default:
                    if (this.Side == Zenrovio.AudiogramModule.Data.Side.Left)
                    {
                        so = SignalOutput.LeftEarPhone;
                    }
                    else if (this.Side == Zenrovio.AudiogramModule.Data.Side.Both)
                    {
                        so = SignalOutput.BothEarPhones;
                    }
                    else
                    {
                        so = SignalOutput.RightEarPhone;
                    }
                    break;
            }
            return so;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a change for the whole collection property so bindings re-read it after items
        /// were added or removed in place.
        /// </summary>
        public void RaiseObservableCurvePointsChanged()
        {
            this.OnPropertyChanged("ObservableCurvePoints");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
