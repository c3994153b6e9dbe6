/*
 * Builds a fixed set of three fitting captures so the verification report can be shown in a
 * designer without live data. The constructor creates each RealTimeCaptureData, marks it visible,
 * gives it a label from GetLabel, wraps it as both halves of a composite entry and adds it to one
 * collection, which the default collection view then exposes; HasCaptures is fixed at true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews.RealTime;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Fake captures viewmodel to provide capture data for designer display.
    /// </summary>
    public class VerificationReportDesignTimeCaptures : IReportCapturesViewModel
    {
        private readonly RealTimeCaptureCollection _collection;

        /// <summary>
        ///     Ctor
        /// </summary>
        public VerificationReportDesignTimeCaptures()
        {
            _collection = new RealTimeCaptureCollection();

            RealTimeCaptureData red =
                new RealTimeCaptureData(Guid.NewGuid(), DateTime.Now, Color.Black, RealTimeDataType.MaxOutput,
                    CaptureType.Fitting);

            RealTimeCaptureData blue =
                new RealTimeCaptureData(Guid.NewGuid(), DateTime.Now, Color.Blue, RealTimeDataType.AudiometricThresholds,
                    CaptureType.Fitting);

            RealTimeCaptureData green =
                new RealTimeCaptureData(Guid.NewGuid(), DateTime.Now, Color.Red, RealTimeDataType.LoudTarget,
                    CaptureType.Fitting);

            red.Visible = true;
            blue.Visible = true;
            green.Visible = true;

            red.Label = GetLabel(red);
            blue.Label = GetLabel(blue);
            green.Label = GetLabel(green);


            // Each capture is passed twice, so both parts of the composite hold the same data.
            _collection.Add(new RealTimeCaptureCompositeData(red, red));
            _collection.Add(new RealTimeCaptureCompositeData(blue, blue));
            _collection.Add(new RealTimeCaptureCompositeData(green, green));

            LastSixItemsView = CollectionViewSource.GetDefaultView(_collection);
        }

        /// <inheritdoc />
        public bool HasCaptures => true;

        /// <inheritdoc />
        public ICollectionView LastSixItemsView { get; }

        private string GetLabel(RealTimeCaptureData data)
        {
            // The label joins the curve colour, a fixed count of 1 and the timestamp in the
            // invariant long time pattern, for example 14:05:09.
            return string.Format(CultureInfo.CurrentCulture, "{0}({1}) {2}",
                                                    data.CurveColor, 1, data.TimeStamp.ToString("T", DateTimeFormatInfo.InvariantInfo));
        }
    }
}
