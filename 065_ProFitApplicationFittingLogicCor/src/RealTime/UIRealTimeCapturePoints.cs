/*
 * Collects per-capture real-time level arrays for input and output and reduces them, per point,
 * into lower, mean and upper curves in dB. LogRealTimeData is called once per capture to fill the
 * raw lists. StandardCorrection or CorrectForISTSSignal then runs ApplyCorrectionToGatheredPoints,
 * which fills the corrected lists with exactly three arrays (min, mean, max). Each band's values
 * are then shifted into display curves. Between StartLogging and StopLogging, an optional CSV log
 * is built in a shared StringBuilder, and every WriteLog helper does nothing when that builder is
 * null. The small EventArgs classes at the end each carry one read-only value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.IO;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;
using System.Globalization;
using ProFit.Framework.Configuration;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    class UIRealTimeCapturePoints
    {
        /// <summary>
        /// Min, Mean and Max select corrected curves 0, 1 and 2, the order in which
        /// ApplyCorrectionToGatheredPoints adds them; Unknown labels log rows beyond the third.
        /// </summary>
        private enum Extent { Unknown, Min, Mean, Max }

        #region Data Elements

        /// <summary>
        /// Used only to name the log file and to label the uncorrected-capture header.
        /// </summary>
        private readonly Side _side;
        /// <summary>
        /// Non-null only between StartLogging and StopLogging, and only when logging is enabled in
        /// the app settings; every WriteLog helper returns early while it is null.
        /// </summary>
        private StringBuilder _loggingStringBuilder;
        /// <summary>
        /// Raw input captures, one array per LogRealTimeData call, treated as dB values by the
        /// correction (converted with 10^(x/20)).
        /// </summary>
        public List<double[]> _YInputDataPointsList;
        /// <summary>
        /// Raw output captures, one array per LogRealTimeData call, filled in the same calls as the
        /// input list.
        /// </summary>
        public List<double[]> _YOutputDataPointsList;
        /// <summary>
        /// After a correction this holds exactly three arrays in order lower bound, mean and upper
        /// bound, all in dB; it is replaced, not appended to, on each correction.
        /// </summary>
        public List<double[]> _YInputDataPointsListCorrected;
        public List<double[]> _YOutputDataPointsListCorrected;

        // how many standard deviations to capture for lower and upper bounds of the graph
        private double numberStandardDeviationsMin = 2d;
        /// <summary>
        /// These multipliers set how far the lower and upper curves reach from the linear mean;
        /// ApplyCorrectionToGatheredPoints resets them to 0.3 and 0.5, or to the configured values,
        /// before every use.
        /// </summary>
        private double numberStandardDeviationsMax = 2d;

        #endregion

        #region Constructor

        /// <summary>
        /// The four lists start empty and stay empty until LogRealTimeData or a correction fills
        /// them.
        /// </summary>
        public UIRealTimeCapturePoints(Side side)
        {
            _side = side;

            _YInputDataPointsList = new List<double[]>(12);
            _YOutputDataPointsList = new List<double[]>(12);
            _YInputDataPointsListCorrected = new List<double[]>(12);
            _YOutputDataPointsListCorrected = new List<double[]>(12);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Empties both raw and corrected lists, so HasCapturedPoints returns false and a new
        /// capture series can start.
        /// </summary>
        public void Clear()
        {
            _YInputDataPointsList.Clear();
            _YOutputDataPointsList.Clear();
            _YInputDataPointsListCorrected.Clear();
            _YOutputDataPointsListCorrected.Clear();
        }

        /// <summary>
        /// Looks only at the raw lists, so it can be true before any correction has run. Any type
        /// other than Input or Output throws.
        /// </summary>
        public bool HasCapturedPoints(RealTimeDataType realTimeDataType)
        {
            switch (realTimeDataType)
            {
                case RealTimeDataType.Input:
                    return this._YInputDataPointsList.Count > 0;
                case RealTimeDataType.Output:
                    return this._YOutputDataPointsList.Count > 0;

                default:

                    throw new Exception(string.Format(CultureInfo.InvariantCulture,"No handling for real time data type {0}", realTimeDataType));
            }
        }

        /// <summary>
        /// Returns the live raw list, not a copy, so callers that change it change what the next
        /// correction averages.
        /// </summary>
        public List<double[]> GetSingleCapturePointList(RealTimeDataType realTimeDataType)
        {
            switch (realTimeDataType)
            {
                case RealTimeDataType.Input:
                    return this._YInputDataPointsList;
                case RealTimeDataType.Output:
                    return this._YOutputDataPointsList;

                default:

                    throw new Exception(string.Format(CultureInfo.InvariantCulture,"No handling for real time data type {0}", realTimeDataType));
            }
        }

        /// <summary>
        /// Throws unless a correction has already filled the list with its three curves, so this
        /// must not be called before ApplyCorrectionToGatheredPoints for the same type.
        /// </summary>
        public List<double[]> GetSingleCorrectedCapturePointList(RealTimeDataType realTimeDataType)
        {
            List<double[]> correctedPointsList;

            switch (realTimeDataType)
            {
                case RealTimeDataType.Input:
                    correctedPointsList = this._YInputDataPointsListCorrected;
                    break;
                case RealTimeDataType.Output:
                    correctedPointsList = this._YOutputDataPointsListCorrected;
                    break;

                default:

                    throw new Exception(string.Format(CultureInfo.InvariantCulture,"No handling for real time data type {0}", realTimeDataType));
            }

            if (correctedPointsList.Count != 3)
            {
                throw new Exception("Invalid number of curves in a corrected point list, should be 3 for min, max, and mean");
            }

            return correctedPointsList;
        }
        #endregion

        #region Get and Set

        /// <summary>
        /// Both arrays are taken only when BandLevels is present. Input and output captures are
        /// therefore appended in the same call, and the two raw lists grow in step.
        /// </summary>
        public void LogRealTimeData(IRealTimeDataAcousticView data)
        {
            double[] BandLevels = null;
            double[] InputSoundLevels = null;

            if (data?.BandLevels != null)
            {
                BandLevels = data.BandLevels.ToArray();
                InputSoundLevels = data.EstimatedInputLevel.ToArray();
            }

            //Only record the max (input) points for input, not the average
            if (InputSoundLevels != null)
            {
                _YInputDataPointsList.Add(InputSoundLevels);
            }      

            if (BandLevels != null)
            {
                _YOutputDataPointsList.Add(BandLevels);
            }
        }

        /// <summary>
        /// Only delegates to ApplyCorrectionToGatheredPoints; both correction entry points go
        /// through it.
        /// </summary>
        private void CorrectAllGatheredPoints(RealTimeDataType realTimeDataType, IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            ApplyCorrectionToGatheredPoints(realTimeDataType, rtdBands);
        }

        /// <summary>
        /// Turns the raw captures of one type into lower, mean and upper curves per point.
        /// Averaging is done in linear amplitude and the results are converted back to dB. Example
        /// for one point captured at 60 and 66 dB: linear 1000 and 1995.3, mean 1497.6 (63.5 dB),
        /// population stdev 497.6. The lower value is max(1000, 1497.6 - 0.3*497.6 = 1348.3),
        /// giving 62.6 dB. The upper value is min(1995.3, 1497.6 + 0.5*497.6 = 1746.4), giving 64.8
        /// dB.
        /// </summary>
        void ApplyCorrectionToGatheredPoints(RealTimeDataType realTimeDataType, IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            List<double[]> pointsList = this.GetSingleCapturePointList(realTimeDataType);

            // Defaults are reapplied on each call, so a configured value only lasts while the
            // setting is present.
            numberStandardDeviationsMin = 0.3;
            numberStandardDeviationsMax = .5;

            // A value that does not parse lands in the empty catch: settings read before the
            // failure keep their parsed value and the rest keep the defaults. Negative values are
            // clamped to 0, which collapses a bound onto the mean.
            try
            {
                string tmpS = ConfigurationManager.AppSettings["NumberStandardDeviationsMin"];
                if (tmpS != null && tmpS.Length > 0)
                {
                    this.numberStandardDeviationsMin = Math.Max(0.0, Convert.ToDouble(tmpS, CultureInfo.InvariantCulture));
                }

                tmpS = ConfigurationManager.AppSettings["NumberStandardDeviationsMax"];
                if (tmpS != null && tmpS.Length > 0)
                {
                    this.numberStandardDeviationsMax = Math.Max(0.0, Convert.ToDouble(tmpS, CultureInfo.InvariantCulture));
                }
            }
            catch (System.Exception) { }


            // An empty capture list cannot be averaged, so this throws before any array is sized
            // from pointsList[0].
            if (pointsList.Count == 0)
            {
                throw new ArgumentOutOfRangeException("pointsList");
            }

            var count = pointsList.Count;
            // Every capture is indexed up to the length of the first one, so all captures of a
            // type must have the same number of points.
            var pointCount = pointsList[0].Length;
            var avgArray = new double[pointCount];
            var stdevArray = new double[pointCount];
            var minArray = new double[pointCount];
            var maxArray = new double[pointCount];
            var avgCorrectedArray = new double[pointCount];
            var stdevMinArray = new double[pointCount];
            var stdevMaxArray = new double[pointCount];

            // Starting at the extreme doubles lets the first linear sample always replace both min
            // and max.
            for (int i = 0; i < pointCount; i++)
            {
                minArray[i] = Double.MaxValue;
                maxArray[i] = Double.MinValue;
            }


            //Calc avg, max and min for each input level
            for (int j = 0; j < pointCount; j++)
            {
                double tmpAvg = 0;
                for (int k = 0; k < count; k++)
                {
                    var tmp = Math.Pow(10, pointsList[k][j] / 20);  //convert to linear units
                    tmpAvg += tmp;

                    if (tmp < minArray[j])
                    {
                        minArray[j] = tmp;
                    }

                    if (tmp > maxArray[j])
                    {
                        maxArray[j] = tmp;
                    }
                }
                avgArray[j] = tmpAvg / count;
                // The mean curve is the dB value of the linear mean, not the mean of the dB
                // values; in the example above that gives 63.5 dB rather than 63.0.
                avgCorrectedArray[j] = 20 * Math.Log10(avgArray[j]);  //Even though min and max are in linear, need to average them in dB
            }

            //Calc stdev for each level;
            for (int j = 0; j < pointCount; j++)
            {
                // The second pass reuses avgArray from the first loop and divides by count, which
                // gives the population standard deviation.
                double tmpSum = 0;
                for (int k = 0; k < count; k++)
                {
                    var tmp = Math.Pow(Math.Pow(10, pointsList[k][j] / 20) - avgArray[j], 2);
                    tmpSum += tmp;
                }
                stdevArray[j] = Math.Sqrt(tmpSum / count);
            }
            
            //Populate full std range arrays
            for (int i = 0; i < pointCount; i++)
            { 
                // Clamping to the observed min and max keeps each bound inside the captured range.
                // The observed min is a positive linear value, so the argument of Log10 stays
                // positive even when the mean minus the deviation term drops to zero or below.
                stdevMinArray[i] = 20*Math.Log10(Math.Max(minArray[i], avgArray[i] - this.numberStandardDeviationsMin * stdevArray[i]));
                stdevMaxArray[i] = 20*Math.Log10(Math.Min(maxArray[i], avgArray[i] + this.numberStandardDeviationsMax * stdevArray[i]));
             }

            // Add to corrected list
            switch (realTimeDataType)
           {
                case RealTimeDataType.Input:
                    this._YInputDataPointsListCorrected.Clear();
                    this._YInputDataPointsListCorrected.Add(stdevMinArray);
                    this._YInputDataPointsListCorrected.Add(avgCorrectedArray);
                    this._YInputDataPointsListCorrected.Add(stdevMaxArray);
                    WriteLogPointsListCorrected(realTimeDataType, this._YInputDataPointsListCorrected, rtdBands);
                    break;
                case RealTimeDataType.Output:
                    this._YOutputDataPointsListCorrected.Clear();
                    this._YOutputDataPointsListCorrected.Add(stdevMinArray);
                    this._YOutputDataPointsListCorrected.Add(avgCorrectedArray);
                    this._YOutputDataPointsListCorrected.Add(stdevMaxArray);
                    WriteLogPointsListCorrected(realTimeDataType, this._YOutputDataPointsListCorrected, rtdBands);
                    break;

                default:

                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Unhandled realtime data type {0}", realTimeDataType));
            }
        }

        /// <summary>
        /// Reads one point of one corrected curve. bandIndex must be below the capture array
        /// length, and the corrected list must already exist, otherwise the lookup throws.
        /// </summary>
        private double GetCorrectedValue(int bandIndex, RealTimeDataType realTimeDataType, Extent extent)
        {
            List<double[]> correctedPointsList = this.GetSingleCorrectedCapturePointList(realTimeDataType);
            double result;

            switch (extent)
            {
                case Extent.Min: result = correctedPointsList[0][bandIndex]; break;
                case Extent.Mean: result = correctedPointsList[1][bandIndex]; break;
                case Extent.Max: result = correctedPointsList[2][bandIndex]; break;

                default:
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "GetCorrectedValue - Unhandled Extent {0}", extent));
            }

            return result;
        }

        #endregion

        #region Logging Functions

        /// <summary>
        /// Logging is enabled only when the setting equals "true" in any letter case; any other
        /// value, or no setting, leaves the builder null and turns every WriteLog call into a
        /// no-op.
        /// </summary>
        void StartLogging()
        {
            var logFile = ConfigurationManager.AppSettings["LogRealTimeOverTimeCaptures"];
            if( logFile != null && !string.IsNullOrEmpty(logFile))
            {
                if (logFile.ToUpperInvariant() == "TRUE")
                {
                    this._loggingStringBuilder = new StringBuilder(1500);
                    return;
                }
            }

            this._loggingStringBuilder = null;
        }

        /// <summary>
        /// Runs from the finally blocks of both correction methods, so any text built before an
        /// exception is still written out.
        /// </summary>
        void StopLogging()
        {
            if (this._loggingStringBuilder != null)
            {
                WriteLogFile(this._loggingStringBuilder);
            }

            this._loggingStringBuilder = null;
        }

        void WriteLogFile(StringBuilder sb)
        {
            // FileMode.CreateNew throws if the returned path already exists. The file name
            // includes the side, so left and right captures go to separate dump files.
            var logFp = new FileStream(AppPathManager.GetNextDumpPath(string.Format(CultureInfo.InvariantCulture, "RealTimeCorrectedPoints{0}", this._side), "csv"), FileMode.CreateNew, FileAccess.Write, FileShare.None);
            var data = Encoding.UTF8.GetBytes(sb.ToString());
            logFp.Write(data, 0, data.Length);
            logFp.Close();
        }

        /// <summary>
        /// Each row ends with a trailing comma before the newline; every CSV row written by this
        /// class follows that pattern.
        /// </summary>
        void WriteLogHeader(string headerString)
        {
            if( this._loggingStringBuilder == null ) { return; }

            this._loggingStringBuilder.Append(headerString);
            this._loggingStringBuilder.Append(',');
            this._loggingStringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Writes a band-frequency header row, then one row per corrected curve. Each row is
        /// labelled through GetPointDataType, which maps positions 0 to 2 to Min, Mean and Max.
        /// </summary>
        void WriteLogPointsListCorrected(RealTimeDataType realTimeDataType, List<double[]> correctedPoints, IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            if (this._loggingStringBuilder == null) { return; }

            this._loggingStringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "Corrected Points for {0}:", realTimeDataType));
            this._loggingStringBuilder.Append(',');
            this._loggingStringBuilder.Append(Environment.NewLine);

            WriteLogRTDBandHeader(rtdBands);

            int index = 0;
            foreach (double[] data in correctedPoints)
            {
                this._loggingStringBuilder.Append(GetPointDataType(index));
                this._loggingStringBuilder.Append(',');

                foreach (double value in data)
                {
                    this._loggingStringBuilder.Append(value);
                    this._loggingStringBuilder.Append(',');
                }

                this._loggingStringBuilder.Append(Environment.NewLine);
                index++;
            }
        }

        /// <summary>
        /// Writes the three display arrays in min, mean, max order, each row labelled with the data
        /// type and extent.
        /// </summary>
        void WriteLogDisplayLevels(RealTimeDataType realTimeDataType, double[] min, double[] mean, double[] max)
        {
            if (this._loggingStringBuilder == null) { return; }

            WriteLogDoubleArray(realTimeDataType, Extent.Min, min);
            WriteLogDoubleArray(realTimeDataType, Extent.Mean, mean);
            WriteLogDoubleArray(realTimeDataType, Extent.Max, max);
        }

        /// <summary>
        /// This overload takes a free-text row label; the next one builds the label from a data
        /// type and an extent.
        /// </summary>
        void WriteLogDoubleArray(string header, double[] values)
        {
            if (this._loggingStringBuilder == null) { return; }

            this._loggingStringBuilder.Append(header);
            this._loggingStringBuilder.Append(',');

            foreach (double value in values)
            {
                this._loggingStringBuilder.Append(value);
                this._loggingStringBuilder.Append(',');
            }

            this._loggingStringBuilder.Append(Environment.NewLine);
        }

        void WriteLogDoubleArray(RealTimeDataType realTimeDataType, Extent extent, double[] values)
        {
            if (this._loggingStringBuilder == null) { return; }

            this._loggingStringBuilder.Append(string.Format(CultureInfo.InvariantCulture,"{0} - {1}", realTimeDataType, extent));
            this._loggingStringBuilder.Append(',');

            foreach (double value in values)
            {
                this._loggingStringBuilder.Append(value);
                this._loggingStringBuilder.Append(',');
            }

            this._loggingStringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Logs the per-band values added in the corrections: the third-octave conversion factor
        /// and the fixed offset from GetLTASSByrneFemaleOffsets. Each row is in the order rtdBands
        /// yields the bands.
        /// </summary>
        void WriteLogConstants(IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            if (this._loggingStringBuilder == null) { return; }

            WriteLogRTDBandHeader(rtdBands);

            this._loggingStringBuilder.Append("Delta500HzToThirdOctave");
            this._loggingStringBuilder.Append(',');

            foreach (IRealTimeDataChannel band in rtdBands)
            {
                this._loggingStringBuilder.Append(band.ThirdOctaveConversionFactor);
                this._loggingStringBuilder.Append(',');
            }

            this._loggingStringBuilder.Append(Environment.NewLine);

            this._loggingStringBuilder.Append("DeltaSpeechBand - LTASSByrneFemaleOffsets");
            this._loggingStringBuilder.Append(',');

            foreach (IRealTimeDataChannel band in rtdBands)
            {
                this._loggingStringBuilder.Append(GetLTASSByrneFemaleOffsets(band.Index));
                this._loggingStringBuilder.Append(',');
            }

            this._loggingStringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Uses DisplayCenterFrequency for the column headings, while the compression-ratio lookup
        /// matches bands by ModelCenterFrequency.
        /// </summary>
        void WriteLogRTDBandHeader(IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            if (this._loggingStringBuilder == null) { return; }

            this._loggingStringBuilder.Append("RTDBandFreq");
            this._loggingStringBuilder.Append(',');

            foreach (IRealTimeDataChannel band in rtdBands)
            {
                this._loggingStringBuilder.Append(band.DisplayCenterFrequency);
                this._loggingStringBuilder.Append(',');
            }

            this._loggingStringBuilder.Append(Environment.NewLine);
        }

        void WriteLogDoubleValue(string name, double value)
        {
            if (this._loggingStringBuilder == null) { return; }
            this._loggingStringBuilder.Append(name);
            this._loggingStringBuilder.Append(',');
            this._loggingStringBuilder.Append(value);
            this._loggingStringBuilder.Append(',');
            this._loggingStringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Output captures are written before input captures.
        /// </summary>
        void WriteLogUncorrectedPoints()
        {
            if (this._loggingStringBuilder == null) { return; }

            //For the logging, write a csv file containing the input and output data
            WriteLogUncorrectedPointList(this._YOutputDataPointsList, RealTimeDataType.Output);
            WriteLogUncorrectedPointList(this._YInputDataPointsList, RealTimeDataType.Input);
        }

        /// <summary>
        /// This appends to _loggingStringBuilder without its own null check and relies on
        /// WriteLogUncorrectedPoints having checked it first. It returns early when the first
        /// capture is null.
        /// </summary>
        void WriteLogUncorrectedPointList(List<double[]> dataPointContainer, RealTimeDataType realTimeDataType)
        {
            if (dataPointContainer == null || dataPointContainer[0] == null)
            {
                return;
            }

            // The column count comes from the first capture, matching the assumption in the
            // correction that all captures have the same length.
            WriteLogUncorrectedHeader(this._loggingStringBuilder, dataPointContainer[0].Length, realTimeDataType);
            int cnt = 0;

            foreach (var dataline in dataPointContainer)
            {
                BuildLogDataPoints(this._loggingStringBuilder, dataline, cnt);
                cnt++;
            }
        }

        /// <summary>
        /// Unlike the other log helpers, this writes "\r\n" directly instead of
        /// Environment.NewLine.
        /// </summary>
        void WriteLogUncorrectedHeader(StringBuilder sb, int columnCount, RealTimeDataType realTimeDataType)
        {
            sb.Append(string.Format(CultureInfo.InvariantCulture,"Capture Values for the {0} side. {1} captures", this._side, realTimeDataType));
            sb.Append("\r\n");

            sb.Append("CaptureIndex");
            sb.Append(',');
            
            for (int i = 0; i < columnCount; i++)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture,"RealTimePoint{0}", i));
                sb.Append(',');
            }
            
            sb.Append("\r\n");
        }

        /// <summary>
        /// Writes one capture as a row, with its position in the list as the first column.
        /// </summary>
        void BuildLogDataPoints(StringBuilder sb, double[] dataPoints, int counter)
        {
            sb.Append(counter);
            sb.Append(',');

            foreach (double value in dataPoints)
            {
                sb.Append(value);
                sb.Append(',');
            }
            sb.Append("\r\n");
        }

        /// <summary>
        /// Maps a corrected-curve position to its Extent label for the log; positions past 2 become
        /// Unknown.
        /// </summary>
        Extent GetPointDataType(int index)
        {
            Extent extent;

            switch (index)
            {
                case 0: extent = Extent.Min; break;
                case 1: extent = Extent.Mean; break;
                case 2: extent = Extent.Max; break;
                default: extent = Extent.Unknown; break;
            }

            return extent;
        }

        #endregion

        #region Correction Algorithms

        /// <summary>
        /// Corrects only the requested type, so only that type needs captures. Each band's min,
        /// mean and max are shifted by the band's third-octave conversion factor. Results are
        /// stored at band.Index, so band indexes must lie in 0 to bandCount-1.
        /// </summary>
        public RealTimeCaptureYDataPoints StandardCorrection(RealTimeDataType realTimeDataType, IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            try
            {
                this.StartLogging();
                WriteLogHeader("Standard Correction");
                this.WriteLogUncorrectedPoints();
                // This must run before GetCorrectedValue below, which throws until the corrected
                // list holds its three curves.
                this.CorrectAllGatheredPoints(realTimeDataType, rtdBands);


                //Declare arrays for Y data points for min, max, and mean;
                var bandCount = rtdBands.Count();
                double[] displayMinArray = new double[bandCount];
                double[] displayMeanArray = new double[bandCount];
                double[] displayMaxArray = new double[bandCount];

                WriteLogConstants(rtdBands);

                // Standard Correction Algorithm
                foreach (var band in rtdBands)
                {
                    double delta500HzToThirdOctave = band.ThirdOctaveConversionFactor;
                    displayMeanArray[band.Index] = this.GetCorrectedValue(band.Index, realTimeDataType, Extent.Mean) + delta500HzToThirdOctave;
                    displayMinArray[band.Index] = this.GetCorrectedValue(band.Index, realTimeDataType, Extent.Min) + delta500HzToThirdOctave;
                    displayMaxArray[band.Index] = this.GetCorrectedValue(band.Index, realTimeDataType, Extent.Max) + delta500HzToThirdOctave;
                }
                this.WriteLogHeader("Full Standard Correction Data:");
                this.WriteLogDisplayLevels(realTimeDataType, displayMinArray, displayMeanArray, displayMaxArray);

                return new RealTimeCaptureYDataPoints(displayMeanArray, displayMinArray, displayMaxArray);
            }
            finally
            {
                this.StopLogging();
            }
        }

        /// <summary>
        /// Corrects both input and output whatever type is requested, so both raw lists must be
        /// non-empty. The measured input mean is aligned to an expected level per band. The same
        /// error is removed from the input bounds, while output curves are shifted by the error
        /// divided by the channel compression ratio.
        /// </summary>
        public RealTimeCaptureYDataPoints CorrectForISTSSignal(RealTimeDataType realTimeDataType, double statisticalAverageInputLevel, IVirtualHearingAid vha, int presetIndex, IEnumerable<IRealTimeDataChannel> rtdBands)
        {
            try
            {
                this.StartLogging();
                WriteLogHeader("ISTS Correction");
                this.WriteLogUncorrectedPoints();
                this.CorrectAllGatheredPoints(RealTimeDataType.Input,rtdBands); // always per input correction on the gathered points
                this.CorrectAllGatheredPoints(RealTimeDataType.Output, rtdBands);

                //Declare arrays for Y data points for min, max, and mean;
                var bandCount = rtdBands.Count();
                double[] inputDisplayMinArray = new double[bandCount];
                double[] inputDisplayMeanArray= new double[bandCount];
                double[] inputDisplayMaxArray= new double[bandCount];
                
                double[] outputDisplayMinArray= new double[bandCount];
                double[] outputDisplayMeanArray= new double[bandCount];
                double[] outputDisplayMaxArray= new double[bandCount];

                WriteLogConstants(rtdBands);
                WriteLogDoubleValue("StatisticalAverageInputLevel", statisticalAverageInputLevel);
                double[] errorInBandArray = new double[bandCount];
                double[] inputAverageExpBandArray= new double[bandCount];
                double[] compressionRatioPerRTDBandArray= new double[bandCount];

                foreach (var band in rtdBands)
                {
                    double delta500HzToThirdOctave = band.ThirdOctaveConversionFactor;
                    // Expected band level is the statistical average plus a fixed per-band offset.
                    // For example, with an average of 65 and an offset of -7.8, the expected level
                    // is 57.2.
                    double inputAvgExpBand = statisticalAverageInputLevel + GetLTASSByrneFemaleOffsets(band.Index);
                    // With a measured input mean of 60 and a conversion factor of 2, the band
                    // reads 62, so the error is 62 - 57.2 = 4.8 dB.
                    double errorInBand = this.GetCorrectedValue(band.Index, RealTimeDataType.Input, Extent.Mean) + delta500HzToThirdOctave - inputAvgExpBand;

                    errorInBandArray[band.Index] = errorInBand;
                    inputAverageExpBandArray[band.Index] = inputAvgExpBand;
                    compressionRatioPerRTDBandArray[band.Index] = GetChannelCompressionRatioFromRTDBandIndex(band, vha, presetIndex);

                    //Input
                    inputDisplayMinArray[band.Index] = this.GetCorrectedValue(band.Index, RealTimeDataType.Input, Extent.Min) + delta500HzToThirdOctave - errorInBand;
                    inputDisplayMeanArray[band.Index] = inputAvgExpBand;
                    inputDisplayMaxArray[band.Index] = this.GetCorrectedValue(band.Index, RealTimeDataType.Input, Extent.Max) + delta500HzToThirdOctave - errorInBand;

                    // Output
                    outputDisplayMinArray[band.Index] = this.GetCorrectedValue(band.Index, RealTimeDataType.Output, Extent.Min) + delta500HzToThirdOctave - ((1.0 / GetChannelCompressionRatioFromRTDBandIndex(band, vha, presetIndex)) * errorInBand);
                    outputDisplayMeanArray[band.Index] = this.GetCorrectedValue(band.Index, RealTimeDataType.Output, Extent.Mean) + delta500HzToThirdOctave - ((1.0 / GetChannelCompressionRatioFromRTDBandIndex(band, vha, presetIndex)) * errorInBand);
                    outputDisplayMaxArray[band.Index] = this.GetCorrectedValue(band.Index, RealTimeDataType.Output, Extent.Max) + delta500HzToThirdOctave - ((1.0 / GetChannelCompressionRatioFromRTDBandIndex(band, vha, presetIndex)) * errorInBand);                                                                                    
                }

                WriteLogHeader("Full ISTS Display Data:");
                WriteLogRTDBandHeader(rtdBands);
                WriteLogDoubleArray("ErrorInBand", errorInBandArray);
                WriteLogDoubleArray("InputAverageExpBand", inputAverageExpBandArray);
                WriteLogDoubleArray("CompressionRatioPerRTDBand", compressionRatioPerRTDBandArray);
                // Both input and output display levels are logged, the requested type first, but
                // only the requested type is returned.
                switch (realTimeDataType)
                {
                    case RealTimeDataType.Input:                        
                        this.WriteLogDisplayLevels(RealTimeDataType.Output, outputDisplayMinArray, outputDisplayMeanArray, outputDisplayMaxArray);
                        this.WriteLogDisplayLevels(realTimeDataType, inputDisplayMinArray, inputDisplayMeanArray, inputDisplayMaxArray);
                        return new RealTimeCaptureYDataPoints(inputDisplayMeanArray, inputDisplayMinArray, inputDisplayMaxArray);

                    case RealTimeDataType.Output:                        
                        WriteLogDisplayLevels(realTimeDataType, outputDisplayMinArray, outputDisplayMeanArray, outputDisplayMaxArray);
                        WriteLogDisplayLevels(RealTimeDataType.Input, inputDisplayMinArray, inputDisplayMeanArray, inputDisplayMaxArray);
                        return new RealTimeCaptureYDataPoints(outputDisplayMeanArray, outputDisplayMinArray, outputDisplayMaxArray);
                    default:
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, "RealTimeDataType not handled: {0}", realTimeDataType));
               }

            }
            finally
            {
                this.StopLogging();
            }
        }

        /// <summary>
        /// Picks the first channel whose low and high frequency limits both include the band's
        /// model center frequency, so on a shared edge the earlier channel wins. The ratio comes
        /// from the preset at presetIndex, and the lookup throws if no channel matches.
        /// </summary>
        private double GetChannelCompressionRatioFromRTDBandIndex(IRealTimeDataChannel band, IVirtualHearingAid vha, int presetIndex)
        {
            double rtdBandModelFreq = band.ModelCenterFrequency;
            var channels = vha.ChannelConfiguration.MecoProductChannels;
            var preset = vha.GetComponent<PRINOZO.VirtualFitting.Features.Meco.IMecoFeature>().FeaturePresets[presetIndex];
            int channelIndex = 0;
            foreach (var channel in channels)
            {
                if (rtdBandModelFreq <= channel.HighFrequency && rtdBandModelFreq >= channel.LowFrequency)
                {
                    return preset.GetCompressionRatioFromKneepoint2ToKneepoint3(channelIndex, false);
                }
                channelIndex++;
            }
            throw new Exception(string.Format(CultureInfo.InvariantCulture,"Could not get the compression ratio for RTD Band Index: {0} and Memory Index: {1}", band.Index, presetIndex));
        }

        /// <summary>
        /// Returns a fixed offset per band index, 0 to 22; any other index throws, which also stops
        /// both callers.
        /// </summary>
        private double GetLTASSByrneFemaleOffsets(int bandIndex)
        {
            double result;

            switch (bandIndex)
            {
                case 0: result = -7.8f; break;
                case 1: result = -12.5f; break;
                case 2: result = -16.2f; break;
                case 3: result = -17.7f; break;
                case 4: result = -19.5f; break;
                case 5: result = -21.3f; break;
                case 6: result = -22.2f; break;
                case 7: result = -22.8f; break;
                case 8: result = -23.1f; break;
                case 9: result = -23.6f; break;
                case 10: result = -24f; break;
                case 11: result = -24.5f; break;
                case 12: result = -24.9f; break;
                case 13: result = -25.1f; break;
                case 14: result = -25.3f; break;
                case 15: result = -25.5f; break;
                case 16: result = -25.8f; break;
                case 17: result = -26.3f; break;
                case 18: result = -26.7f; break;
                case 19: result = -27.2f; break;
                case 20: result = -27.6f; break;
                case 21: result = -28f; break;
                case 22: result = -28.5f; break;
                default: throw new Exception(string.Format(CultureInfo.InvariantCulture,"Unable to get LTASS offset for band index {0}", bandIndex));
            }

            return result;
        }
        
    }
    #endregion

    /// <summary>
    /// Carries one composite capture data object to event handlers; it is set in the constructor
    /// and only read afterwards.
    /// </summary>
    public class CaptureCompositeTransactionEventArgs : EventArgs
    {
        private RealTimeCaptureCompositeData _RealTimeCaptureCompositeData;
        public CaptureCompositeTransactionEventArgs(RealTimeCaptureCompositeData realTimeCaptureCompositeData)
        {
            this._RealTimeCaptureCompositeData = realTimeCaptureCompositeData;
        }

        public RealTimeCaptureCompositeData RealTimeCaptureCompositeData
        {
            get { return this._RealTimeCaptureCompositeData; }
        }
    }

    /// <summary>
    /// Carries a visibility flag that is fixed at construction.
    /// </summary>
    public class CaptureVisibilityChangedEventArgs : EventArgs
    {
        private bool m_visible;
        public CaptureVisibilityChangedEventArgs(bool visible)
        {
            this.m_visible = visible;
        }

        public bool Visible
        {
            get { return m_visible; }
        }
    }

    /// <summary>
    /// Carries a highlighted flag that is fixed at construction.
    /// </summary>
    public class CaptureHighlightedChangedEventArgs : EventArgs
    {
        private bool _Highlighted;
        public CaptureHighlightedChangedEventArgs(bool highlighted)
        {
            this._Highlighted = highlighted;
        }

        public bool Highlighted
        {
            get { return _Highlighted; }
        }
    }

    /// <summary>
    /// Carries a label string, fixed at construction, exactly as passed in.
    /// </summary>
    public class CaptureLabelChangedEventArgs : EventArgs
    {
        private string m_label;
        public CaptureLabelChangedEventArgs(string label)
        {
            this.m_label = label;
        }

        public string Label
        {
            get { return m_label; }
        }
    }

    /// <summary>
    /// Carries the fitting side that a mouse event refers to.
    /// </summary>
    public class GraphicMouseEventArgs : EventArgs
    {
        private ProFit.Framework.Components.FittingSide m_side;
        
        public GraphicMouseEventArgs(ProFit.Framework.Components.FittingSide side)
        {
            this.m_side = side;
        }

        public ProFit.Framework.Components.FittingSide Side
        {
            get { return m_side; }
        }
    }

    /// <summary>
    /// Carries the new curve color, fixed at construction.
    /// </summary>
    public class CurveColorChangedEventArgs : EventArgs
    {
        private System.Drawing.Color m_color;

        public CurveColorChangedEventArgs(System.Drawing.Color color)
        {
            this.m_color = color;
        }

        public System.Drawing.Color Color
        {
            get { return m_color; }
        }
    }
}
