/*
 * Holds six pure-tone curves, left and right ear for AC, BC and UCL, and converts them to and from
 * a byte encoding. The constructor builds the six curve objects once. SetAudiogramData decodes
 * bytes through DataConverter200 into a SessionData and refills each curve's point collection.
 * GetAudiogramData goes the other way: it gathers each curve's pure-tone audiogram into a fresh
 * SessionData and encodes it. Decoding replaces only the point collections, never the curve
 * objects, and the change notifications are raised by hand after all six curves are filled.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using ProFit.OfficeSystem.Interface;
using Zenrovio.AudiogramModule.Data;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public class ReadonlyAudiogramViewModel : AudiogramViewModelBase
    {
        public ReadonlyAudiogramViewModel()
        {
            InitDefaultCurveLists();
        }

        private void InitDefaultCurveLists()
        {
            // Nucleus is the only format SetAudiogramData can decode, so it is the starting value.
            Format = OfficeSystemAudiogramFormat.FormatNucleus;
            LeftAcCurve = new AudiogramCurve {Side = Zenrovio.AudiogramModule.Data.Side.Left, CurveType = PureToneAudiogramType.AC};
            LeftBcCurve = new AudiogramCurve { Side = Zenrovio.AudiogramModule.Data.Side.Left, CurveType = PureToneAudiogramType.BC };
            LeftUclCurve = new AudiogramCurve { Side = Zenrovio.AudiogramModule.Data.Side.Left, CurveType = PureToneAudiogramType.UCL };
            RightAcCurve = new AudiogramCurve { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = PureToneAudiogramType.AC };
            RightBcCurve = new AudiogramCurve { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = PureToneAudiogramType.BC };
            RightUclCurve = new AudiogramCurve { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = PureToneAudiogramType.UCL };
        }

        public void SetAudiogramData(byte[] audiogramData, OfficeSystemAudiogramFormat format)
        {
            // Format is stored before the data is checked. It therefore changes even when the
            // bytes are null, and even when the call then throws for an unsupported format.
            Format = format;

            SessionData sessionData = null;
            // Null bytes leave sessionData null, so the curves keep their current points and only
            // Format changes.
            if (audiogramData != null)
            {
                if (Format == OfficeSystemAudiogramFormat.FormatNucleus)
                {
                    DataConverter200 dataConverter = new DataConverter200();
                    sessionData = dataConverter.SetAudiogramData(audiogramData);
                }
                else
                {
                    // Any non-null bytes in a format other than FormatNucleus end here, and the
                    // curves are left untouched.
                    throw new InvalidOperationException($"Audiogram format {format} not supported.");
                }
            }

            // A null result from the converter is treated like missing data and changes no curve.
            if (sessionData != null)
            {
                var leftAcPoints = sessionData.GetPointsForToneCurve(PureToneAudiogramType.AC, Zenrovio.AudiogramModule.Data.Side.Left);
                // Each curve gets a new collection of new AudiogramPoint objects built from the
                // session's tone points, rather than the session's own list.
                LeftAcCurve.ObservableCurvePoints = CopyAudiogramPoints(leftAcPoints);

                var rightAcPoints = sessionData.GetPointsForToneCurve(PureToneAudiogramType.AC, Zenrovio.AudiogramModule.Data.Side.Right);
                RightAcCurve.ObservableCurvePoints = CopyAudiogramPoints(rightAcPoints);

                var leftBcPoints = sessionData.GetPointsForToneCurve(PureToneAudiogramType.BC, Zenrovio.AudiogramModule.Data.Side.Left);
                LeftBcCurve.ObservableCurvePoints = CopyAudiogramPoints(leftBcPoints);

                var rightBcPoints = sessionData.GetPointsForToneCurve(PureToneAudiogramType.BC, Zenrovio.AudiogramModule.Data.Side.Right);
                RightBcCurve.ObservableCurvePoints = CopyAudiogramPoints(rightBcPoints);

                var leftUclPoints = sessionData.GetPointsForToneCurve(PureToneAudiogramType.UCL, Zenrovio.AudiogramModule.Data.Side.Left);
                LeftUclCurve.ObservableCurvePoints = CopyAudiogramPoints(leftUclPoints);

                var rightUclPoints = sessionData.GetPointsForToneCurve(PureToneAudiogramType.UCL, Zenrovio.AudiogramModule.Data.Side.Right);
                RightUclCurve.ObservableCurvePoints = CopyAudiogramPoints(rightUclPoints);

                // The curve properties are plain auto-properties with no notification of their
                // own. Listeners learn of the refill only from these explicit calls, which are
                // made after all six curves hold their new points.
                RaisePropertyChanged("LeftAcCurve");
                RaisePropertyChanged("RightAcCurve");
                RaisePropertyChanged("LeftBcCurve");
                RaisePropertyChanged("RightBcCurve");
                RaisePropertyChanged("LeftUclCurve");
                RaisePropertyChanged("RightUclCurve");

                // Each curve is then told separately that its point collection was replaced.
                LeftAcCurve.RaiseObservableCurvePointsChanged();
                RightAcCurve.RaiseObservableCurvePointsChanged();

                LeftBcCurve.RaiseObservableCurvePointsChanged();
                RightBcCurve.RaiseObservableCurvePointsChanged();

                LeftUclCurve.RaiseObservableCurvePointsChanged();
                RightUclCurve.RaiseObservableCurvePointsChanged();
            }
        }

        public byte[] GetAudiogramData()
        {
            // A fresh session is built on each call, so nothing from an earlier decode is carried
            // into the output.
            var sessionData = new SessionData();

            var leftAcCurveAudiogram = LeftAcCurve.GetPureToneAudiogram();
            var rightAcCurveAudiogram = RightAcCurve.GetPureToneAudiogram();

            var leftBcCurveAudiogram = LeftBcCurve.GetPureToneAudiogram();
            var rightBcCurveAudiogram = RightBcCurve.GetPureToneAudiogram();

            var leftUclCurveAudiogram = LeftUclCurve.GetPureToneAudiogram();
            var rightUclCurveAudiogram = RightUclCurve.GetPureToneAudiogram();

            // A curve with no pure-tone audiogram is left out. With all six null the session is
            // empty, but it is still passed to the converter.
            if (leftAcCurveAudiogram != null) sessionData.AddPureToneAudiogram(leftAcCurveAudiogram);
            if (rightAcCurveAudiogram != null) sessionData.AddPureToneAudiogram(rightAcCurveAudiogram);

            if (leftBcCurveAudiogram != null) sessionData.AddPureToneAudiogram(leftBcCurveAudiogram);
            if (rightBcCurveAudiogram != null) sessionData.AddPureToneAudiogram(rightBcCurveAudiogram);

            if (leftUclCurveAudiogram != null) sessionData.AddPureToneAudiogram(leftUclCurveAudiogram);
            if (rightUclCurveAudiogram != null) sessionData.AddPureToneAudiogram(rightUclCurveAudiogram);

            // Encoding always uses DataConverter200, whatever Format holds.
            DataConverter200 converter = new DataConverter200();
            return converter.GetAudiogramData(sessionData);
        }

        #region Properties

        public OfficeSystemAudiogramFormat Format { get; set; }

        public AudiogramCurve LeftAcCurve { get; set; }

        public AudiogramCurve RightAcCurve { get; set; }

        public AudiogramCurve LeftBcCurve { get; set; }

        public AudiogramCurve RightBcCurve { get; set; }

        public AudiogramCurve LeftUclCurve { get; set; }

        public AudiogramCurve RightUclCurve { get; set; }

        #endregion

        private ObservableCollection<AudiogramPoint> CopyAudiogramPoints(ArrayList points)
        {
            // A null list yields an empty collection, so a curve is never handed a null point
            // collection here.
            var audiogramPoints = new ObservableCollection<AudiogramPoint>();
            if (points != null)
            {
                foreach (var pt in points)
                {
                    // Every element must be a TonePoint, because the cast throws
                    // InvalidCastException for anything else.
                    var audiogramPoint = new AudiogramPoint((TonePoint)pt);
                    audiogramPoints.Add(audiogramPoint);
                }
            }

            return audiogramPoints;
        }
    }
}
