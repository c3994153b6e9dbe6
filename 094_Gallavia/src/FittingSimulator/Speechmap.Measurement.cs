/*
 * Simulates Speechmap measurements by answering each public request on a new thread and raising
 * the matching result event with random or fixed data. setMeasurementTest drives the main flow: it
 * clears the shared _Cancel_Measurement flag, calls the optional mute callback, busy-waits through
 * a simulated equalization of two to four seconds, and calls unmute. It then starts a second
 * thread that emits progress events for seven to fourteen seconds before delivering final results
 * through getTest. cancelTest and cancelBinauralSoundFieldAssist set flags that the polling loops
 * check, so cancelling takes effect on their next iteration. Results are split by side key: "left"
 * keeps the measured curves and "right" keeps the predicted ones.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Gallavia.Audiometry;
using Gallavia.Common;
using Gallavia.Exceptions;
using Gallavia.Speechmap;
using Equipment = Gallavia.Common.Equipment;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Gallavia.FittingSimulator
{
    public partial class Speechmap : ISpeechmap
    {
        /// <summary>
        /// Returns true as soon as the thread starts; the results arrive later through the
        /// MeasurementResults call at the end of getTest.
        /// </summary>
        public bool getTestResults(IMode mode, ISide side, ITestNumber testnumber)
        {
            Thread _thread = new Thread(delegate () { getTest(mode, side, testnumber); });
            _thread.Start();

            return true;
        }

        private void getTest(IMode mode, ISide side, ITestNumber testnumber)
        {
            // Every curve is built the same way: one base level is drawn from a range, then every
            // point is drawn within variation of that base. Random.Next excludes its upper bound,
            // so the unaided base lies in 40..79, and with a base of 60 each point lies in 55..64.
            Random _RandomNumberGenerator = new Random();
            int variation = 5;
            int speechmap_position1_unaided_min = 40, speechmap_position1_unaided_max = 80;
            int speechmap_position1_aided_min = 40, speechmap_position1_aided_max = 50;
            int speechmap_position2_aided_min = 30, speechmap_position2_aided_max = 40;
            int speechmap_position3_aided_min = 45, speechmap_position3_aided_max = 55;

            int delta_response_headphones_position1_min = 40, delta_response_headphones_position1_max = 80;
            int delta_response_headphones_position2_min = 40, delta_response_headphones_position2_max = 80;

            List<string> valuesListLevels = null;
            ICurve measuredUnaided = null,
                   measuredGinput50diff = null,
                   measuredGinput65diff = null,
                   measuredGinput80diff = null;
            double? measuredGfocus1diff = null,
                    measuredGfocus2diff = null;
            ICurve predictedUnaided = null,
                   predictedGinput50diff = null,
                   predictedGinput65diff = null,
                   predictedGinput80diff = null;
            double? predictedGfocus1diff = null,
                    predictedGfocus2diff = null;


            // Each loop runs from 0 to lengthSpeechmap inclusive, so a target equal to
            // Equipment.VF2 gets 74 points per curve and any other model gets 66.
            int lengthSpeechmap = 73;
            if (!_TargetModel.Equals(Equipment.VF2))
            {
                lengthSpeechmap = 65;
            }

            #region Unaided_left_Example
            valuesListLevels = new List<string>();
            int _RandomNumberUnaided_1 = _RandomNumberGenerator.Next(speechmap_position1_unaided_min, speechmap_position1_unaided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumberUnaided_1 - variation, _RandomNumberUnaided_1 + variation).ToString(culture));
            }
            // The unaided curve is built with Audiogram.fromLevelStrings, while the three
            // input-level curves use Octave12th.fromLevelStrings on lists of the same length.
            measuredUnaided = Audiogram.fromLevelStrings(valuesListLevels);
            #endregion

            #region Ginput_50_left_Example
            valuesListLevels = new List<string>();
            int _RandomNumber0_1 = _RandomNumberGenerator.Next(speechmap_position1_aided_min, speechmap_position1_aided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber0_1 - variation, _RandomNumber0_1 + variation).ToString(culture));
            }
            measuredGinput50diff = Octave12th.fromLevelStrings(valuesListLevels);
            #endregion

            #region Ginput_65_left_Example
            valuesListLevels = new List<string>();
            int _RandomNumber1_1 = _RandomNumberGenerator.Next(speechmap_position2_aided_min, speechmap_position2_aided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber1_1 - variation, _RandomNumber1_1 + variation).ToString(culture));
            }
            measuredGinput65diff = Octave12th.fromLevelStrings(valuesListLevels);
            #endregion

            #region Ginput_80_left_Example
            valuesListLevels = new List<string>();
            int _RandomNumber2_1 = _RandomNumberGenerator.Next(speechmap_position3_aided_min, speechmap_position3_aided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber2_1 - variation, _RandomNumber2_1 + variation).ToString(culture));
            }
            measuredGinput80diff = Octave12th.fromLevelStrings(valuesListLevels);
            #endregion

            #region Gfocus_1_left_Example
            // The two focus values are single numbers, not curves: Next(40, 80) gives an integer
            // from 40 to 79, stored as a nullable double.
            measuredGfocus1diff = _RandomNumberGenerator.Next(delta_response_headphones_position1_min, delta_response_headphones_position1_max);
            #endregion

            #region Gfocus_2_left_Example
            measuredGfocus2diff = _RandomNumberGenerator.Next(delta_response_headphones_position2_min, delta_response_headphones_position2_max);
            #endregion

            #region Unaided_right_Example
            // The right-hand set repeats the same ranges with fresh draws, so the measured and
            // predicted curves are independent of each other.
            valuesListLevels = new List<string>();
            int _RandomNumberUnaided_2 = _RandomNumberGenerator.Next(speechmap_position1_unaided_min, speechmap_position1_unaided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumberUnaided_2 - variation, _RandomNumberUnaided_2 + variation).ToString(culture));
            }
            predictedUnaided = Audiogram.fromLevelStrings(valuesListLevels);
            #endregion

            #region Ginput_50_right_Example
            valuesListLevels = new List<string>();
            int _RandomNumber0_2 = _RandomNumberGenerator.Next(speechmap_position1_aided_min, speechmap_position1_aided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber0_2 - variation, _RandomNumber0_2 + variation).ToString(culture));
            }
            predictedGinput50diff = Octave12th.fromLevelStrings(valuesListLevels);
            #endregion

            #region Ginput_65_right_Example
            valuesListLevels = new List<string>();
            int _RandomNumber1_2 = _RandomNumberGenerator.Next(speechmap_position2_aided_min, speechmap_position2_aided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber1_2 - variation, _RandomNumber1_2 + variation).ToString(culture));
            }
            predictedGinput65diff = Octave12th.fromLevelStrings(valuesListLevels);
            #endregion

            #region Ginput_80_right_Example
            valuesListLevels = new List<string>();
            int _RandomNumber2_2 = _RandomNumberGenerator.Next(speechmap_position3_aided_min, speechmap_position3_aided_max);
            for (int i = 0; i <= lengthSpeechmap; i++)
            {
                valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber2_2 - variation, _RandomNumber2_2 + variation).ToString(culture));
            }
            predictedGinput80diff = Octave12th.fromLevelStrings(valuesListLevels);
            #endregion

            #region Gfocus_1_right_Example
            predictedGfocus1diff = _RandomNumberGenerator.Next(delta_response_headphones_position1_min, delta_response_headphones_position1_max);
            #endregion

            #region Gfocus_2_right_Example
            predictedGfocus2diff = _RandomNumberGenerator.Next(delta_response_headphones_position2_min, delta_response_headphones_position2_max);
            #endregion


            // Only one set survives: "left" nulls every predicted value and "right" nulls every
            // measured value. Any other key keeps both sets, and a null side throws here after all
            // curves were built.
            if (side.key == "left")
            {
                predictedUnaided = null;
                predictedGinput50diff = null;
                predictedGinput65diff = null;
                predictedGinput80diff = null;
                predictedGfocus1diff = null;
                predictedGfocus2diff = null;
            }
            else if (side.key == "right")
            {
                measuredUnaided = null;
                measuredGinput50diff = null;
                measuredGinput65diff = null;
                measuredGinput80diff = null;
                measuredGfocus1diff = null;
                measuredGfocus2diff = null;
            }
            // The twelve arguments follow a fixed order: six measured, then six predicted. Each
            // group is unaided, inputs 50, 65 and 80, then the two focus values.
            MeasurementResults(new MeasurementResults(measuredUnaided, measuredGinput50diff, measuredGinput65diff, measuredGinput80diff, measuredGfocus1diff, measuredGfocus2diff, predictedUnaided, predictedGinput50diff, predictedGinput65diff, predictedGinput80diff, predictedGfocus1diff, predictedGfocus2diff));
        }

        public bool isCalibrated(IMode mode, ISide side)
        {
            Thread _thread = new Thread(delegate () { calibrated(mode, side); });
            _thread.Start();

            return true;
        }

        /// <summary>
        /// mode and side do not affect the answer; calibration is reported as true on every call.
        /// </summary>
        private void calibrated(IMode mode, ISide side)
        {
            bool result = true;
            Calibrated(result);
        }

        public bool isEqualized(IMode mode, ISide side)
        {
            Thread _thread = new Thread(delegate () { equalized(mode, side); });
            _thread.Start();

            return true;
        }

        private void equalized(IMode mode, ISide side)
        {
            // By default all three flags are true. A model whose symbol name is "vf1", or whose
            // label is "verifit" (compared in any letter case), gets the third flag false instead.
            EqualizedResults results = new EqualizedResults(true, true, true);

            if (_TargetModel.symbol.name.ToLower().Equals("vf1") || _TargetModel.label.ToLower().Equals("verifit"))
            {
                results = new EqualizedResults(true, true, false);
            }

            Equalized(results);
        }

        /// <summary>
        /// Returns true at once; the targets come back later through CalculateTargets.
        /// </summary>
        public bool calculateTargets(IStimulus stimulus, ILevel level, ISide side)
        {
            Thread _thread = new Thread(delegate () { calcTargets(stimulus, level, side); });
            _thread.Start();

            return true;
        }

        private void calcTargets(IStimulus stimulus, ILevel level, ISide side)
        {
            // Strips every character other than digits and dots from level.key, so a key like
            // "65dB" becomes 65. int.Parse then needs a plain integer, so the key must contain
            // digits and no decimal point.
            int test = int.Parse(Regex.Replace(level.key, "[^0-9.]", ""));
            Random _RandomNumberGenerator = new Random();
            int _RandomNumberVariation = 10;
            List<string> valuesListLevels1 = new List<string>();
            List<string> valuesListLevels2 = new List<string>();

            // Builds thirteen points (0..12) per curve. Each point lies in test-10..test+9 because
            // Next excludes its upper bound, so for 65 the points run from 55 to 74. Both lists
            // are filled in the same pass from one generator.
            for (int i = 0; i <= 12; i++)
            {
                valuesListLevels1.Add(_RandomNumberGenerator.Next(test - _RandomNumberVariation, test + _RandomNumberVariation).ToString(culture));
                valuesListLevels2.Add(_RandomNumberGenerator.Next(test - _RandomNumberVariation, test + _RandomNumberVariation).ToString(culture));
            }

            // The two-sided result is only the default. It is replaced below by a left-only or
            // right-only result, so only an unknown side key leaves both target curves set.
            MeasurementResults results = new MeasurementResults(Audiogram.fromLevelStrings(valuesListLevels1), null, null, null, null, null, Audiogram.fromLevelStrings(valuesListLevels2), null, null, null, null, null);


            if (side.key == "left")
            {
                results = new MeasurementResults(Audiogram.fromLevelStrings(valuesListLevels1), null, null, null, null, null,  null, null, null, null, null, null);
            }
            else if (side.key == "right")
            {
                results = new MeasurementResults(null, null, null, null, null, null, Audiogram.fromLevelStrings(valuesListLevels2), null, null, null, null, null);
            }



            CalculateTargets(results);
        }

        /// <summary>
        /// The mute and unmute callbacks are optional and are invoked on the worker thread, not on
        /// the caller's thread.
        /// </summary>
        public bool setMeasurementTest(IMode mode, ISide side, ITestNumber testnumber, IStimulus stimulus, ILevel level, double? duration, MuteHearingInstrument muteHearingInstrument = null, UnmuteHearingInstrument unmuteHearingInstrument = null)
        {
            // _binauralAssistedEQ is read here when the call is made, so a later change to it does
            // not affect this run.
            Thread _thread = new Thread(delegate () { setTest(mode, side, testnumber, stimulus, level, duration, muteHearingInstrument, unmuteHearingInstrument, _binauralAssistedEQ); });
            _thread.Start();

            return true;
        }

        private void setTest(IMode mode, ISide side, ITestNumber testnumber, IStimulus stimulus, ILevel level, double? duration, MuteHearingInstrument muteHearingInstrument = null, UnmuteHearingInstrument unmuteHearingInstrument = null, bool binauralAssistedEQ = false)
        {
            // The flag is cleared before equalizing, so a cancelTest that lands before this line
            // is forgotten; only one that arrives after it stops the run.
            _Cancel_Measurement = false;

            if (muteHearingInstrument != null)
            {
                // Each callback gets a new Equalizer. Mute runs before the blocking equalize step
                // and unmute after it, and both run even if the measurement is cancelled during
                // equalization.
                muteHearingInstrument(new Equalizer());
            }

            equalize(mode, side, binauralAssistedEQ);

            if (unmuteHearingInstrument != null)
            {
                unmuteHearingInstrument(new Equalizer());
            }

            // A cancel during equalization ends the run here, so no progress thread starts and no
            // results are raised.
            if (_Cancel_Measurement)
            {
                return;
            }

            // Progress polling runs on yet another thread, and setTest's own thread ends right
            // after starting it.
            Thread _thread = new Thread(delegate () { getMeasurementProgress(mode, side, testnumber); });
            _thread.Start();

            return;
        }

        public bool cancelTest()
        {
            Thread _thread = new Thread(delegate () { cancel(); });
            _thread.Start();
            return true;
        }

        private void cancel()
        {
            bool result = true;
            // The flag is set before CancelTest is raised. The polling loop notices it only on its
            // next check, so a progress event already under way can still arrive after CancelTest.
            _Cancel_Measurement = true;
            CancelTest(result);
        }

        public bool cancelBinauralSoundFieldAssist()
        {
            Thread _thread = new Thread(delegate () { cancelBinauralSoundFieldAssistTool(); });
            _thread.Start();
            return true;
        }

        private void cancelBinauralSoundFieldAssistTool()
        {
            bool result = true;
            // Only the flag is set and no event is raised; getEqualizeProgress checks it together
            // with _Cancel_Measurement.
            _Cancel_BinauralSoundFieldAssist = result;
        }

        public bool cancelProbeGUIDE()
        {
            Thread _thread = new Thread(delegate () { cancelProbeguide(); });
            _thread.Start();
            return true;
        }

        private void cancelProbeguide()
        {
            bool result = true;
            // Sets _Cancel_ProbeGUIDE and raises no event.
            _Cancel_ProbeGUIDE = result;
        }
        public bool sendErrorCode(ErrorEnum error)
        {
            Thread _thread = new Thread(delegate () { sendError(error); });
            _thread.Start();

            return true;
        }

        private void sendError(ErrorEnum error)
        {
            // This name is passed to the exception as its caller label.
            string _callerClassMethodName = "Speechmap.sendErrorCode";

            try
            {
                // Five error codes count as server errors and are thrown as ServerException; every
                // other code becomes an ApplicationException. The throw is caught right below, so
                // the caller sees no exception, only the matching event.
                if (error.Equals(ErrorEnum.ServerException) || error.Equals(ErrorEnum.ConnectionUnavailable) || error.Equals(ErrorEnum.IncompatibleVersion) || error.Equals(ErrorEnum.InvalidCommand) || error.Equals(ErrorEnum.InvalidParamters))
                {
                    throw new Gallavia.Exceptions.ServerException(error, _callerClassMethodName, "sendErrorCode", "message");
                }
                else
                {
                    throw new Gallavia.Exceptions.ApplicationException(error, _callerClassMethodName, "sendErrorCode", "message");
                }
            }
            catch (Gallavia.Exceptions.ApplicationException ex)
            {
                ApplicationException(ex);
            }
            catch (Gallavia.Exceptions.ServerException ex)
            {
                ServerException(ex);
            }
        }

        /// <summary>
        /// Acts as a device status query. It returns true while command is "measure" or "equalize"
        /// with state "busy", and false for anything else, which is how the polling loops learn
        /// that the run has ended. The measure case also raises one MeasurementProgress event per
        /// call, with new random curves and the given percentage.
        /// </summary>
        private bool getStatus(ISide side, string command, string state, int percentageComplete)
        {
            bool result = false;

            string _state = state;
            string _command = command;

            if (_command == "measure" && _state == "busy")
            {
                result = true;

                List<string> valuesListLevels = null;
                ICurve measuredGinput50diff = null,
                       measuredGinput65diff = null,
                       measuredGinput80diff = null;
                ICurve predictedGinput50diff = null,
                       predictedGinput65diff = null,
                       predictedGinput80diff = null;
                int? _percentageComplete = null;
                Random _RandomNumberGenerator = new Random();
                int _RandomNumberVariation = 5;
                // These ranges differ from those in getTest. The input 50 base lies in 40..59, the
                // 65 base in 30..49 and the 80 base in 45..64, and every point lies within -5..+4
                // of its base. Progress carries only the three input curves per side, with no
                // unaided curve or focus values.
                int speechmap_position1_unaided_min = 40, speechmap_position1_unaided_max = 60;
                int speechmap_position1_aided_min = 30, speechmap_position1_aided_max = 50;
                int speechmap_position3_aided_min = 45, speechmap_position3_aided_max = 65;

                int lengthSpeechmap = 73;
                if (!_TargetModel.Equals(Equipment.VF2))
                {
                    lengthSpeechmap = 65;
                }

                #region Ginput_50_left_Example
                valuesListLevels = new List<string>();
                int _RandomNumber0_1 = _RandomNumberGenerator.Next(speechmap_position1_unaided_min, speechmap_position1_unaided_max);
                for (int i = 0; i <= lengthSpeechmap; i++)
                {
                    valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber0_1 - _RandomNumberVariation, _RandomNumber0_1 + _RandomNumberVariation).ToString(culture));
                }
                measuredGinput50diff = Octave12th.fromLevelStrings(valuesListLevels);
                #endregion

                #region Ginput_65_left_Example
                valuesListLevels = new List<string>();
                int _RandomNumber1_1 = _RandomNumberGenerator.Next(speechmap_position1_aided_min, speechmap_position1_aided_max);
                for (int i = 0; i <= lengthSpeechmap; i++)
                {
                    valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber1_1 - _RandomNumberVariation, _RandomNumber1_1 + _RandomNumberVariation).ToString(culture));
                }
                measuredGinput65diff = Octave12th.fromLevelStrings(valuesListLevels);
                #endregion

                #region Ginput_80_left_Example
                valuesListLevels = new List<string>();
                int _RandomNumber2_1 = _RandomNumberGenerator.Next(speechmap_position3_aided_min, speechmap_position3_aided_max);
                for (int i = 0; i <= lengthSpeechmap; i++)
                {
                    valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber2_1 - _RandomNumberVariation, _RandomNumber2_1 + _RandomNumberVariation).ToString(culture));
                }
                measuredGinput80diff = Octave12th.fromLevelStrings(valuesListLevels);
                #endregion

                #region Ginput_50_right_Example
                valuesListLevels = new List<string>();
                int _RandomNumber0_2 = _RandomNumberGenerator.Next(speechmap_position1_unaided_min, speechmap_position1_unaided_max);
                for (int i = 0; i <= lengthSpeechmap; i++)
                {
                    valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber0_2 - _RandomNumberVariation, _RandomNumber0_2 + _RandomNumberVariation).ToString(culture));
                }
                predictedGinput50diff = Octave12th.fromLevelStrings(valuesListLevels);
                #endregion

                #region Ginput_65_right_Example
                valuesListLevels = new List<string>();
                int _RandomNumber1_2 = _RandomNumberGenerator.Next(speechmap_position1_aided_min, speechmap_position1_aided_max);
                for (int i = 0; i <= lengthSpeechmap; i++)
                {
                    valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber1_2 - _RandomNumberVariation, _RandomNumber1_2 + _RandomNumberVariation).ToString(culture));
                }
                predictedGinput65diff = Octave12th.fromLevelStrings(valuesListLevels);
                #endregion

                #region Ginput_80_right_Example
                valuesListLevels = new List<string>();
                int _RandomNumber2_2 = _RandomNumberGenerator.Next(speechmap_position3_aided_min, speechmap_position3_aided_max);
                for (int i = 0; i <= lengthSpeechmap; i++)
                {
                    valuesListLevels.Add(_RandomNumberGenerator.Next(_RandomNumber2_2 - _RandomNumberVariation, _RandomNumber2_2 + _RandomNumberVariation).ToString(culture));
                }
                predictedGinput80diff = Octave12th.fromLevelStrings(valuesListLevels);
                #endregion

                // Uses the same side rule as getTest: "left" keeps the measured curves and "right"
                // keeps the predicted ones.
                if (side.key == "left")
                {
                    predictedGinput50diff = null;
                    predictedGinput65diff = null;
                    predictedGinput80diff = null;
                }
                else if (side.key == "right")
                {
                    measuredGinput50diff = null;
                    measuredGinput65diff = null;
                    measuredGinput80diff = null;
                }

                _percentageComplete = percentageComplete;

                MeasurementProgress(new MeasurementProgress(measuredGinput50diff, measuredGinput65diff, measuredGinput80diff, predictedGinput50diff, predictedGinput65diff, predictedGinput80diff, _percentageComplete));
            }
            else if (_command == "equalize" && _state == "busy")
            {
                result = true;
            }
            return result;
        }

        private void equalize(IMode mode, ISide side, bool assisted)
        {
            // Equalization is simulated only by the timed wait in getEqualizeProgress, which
            // blocks the calling thread until it ends.
            getEqualizeProgress(side);
        }

        private void getEqualizeProgress(ISide side)
        {
            Random _RandomNumberGenerator = new Random();
            // The deadline is two to four whole seconds ahead, from Next(2, 5).
            DateTime _time = DateTime.Now.AddSeconds(_RandomNumberGenerator.Next(2, 5));
            string _command = "equalize";
            string _state = "busy";

            // This loop spins without sleeping. getStatus returns true while the command stays
            // equalize/busy; once the deadline passes, the command switches to status/idle, so the
            // next getStatus returns false and the loop ends. Setting either cancel flag ends it
            // at the next check.
            while (!(_Cancel_Measurement || _Cancel_BinauralSoundFieldAssist) && getStatus(side, _command, _state, 0))
            {
                if (DateTime.Now >= _time)
                {
                    _command = "status";
                    _state = "idle";
                }
            }
        }

        private void getMeasurementProgress(IMode mode, ISide side, ITestNumber testnumber)
        {
            Random _RandomNumberGenerator = new Random();
            // The run length is 7 to 14 whole seconds.
            int addiontaionalTime = _RandomNumberGenerator.Next(7, 15);
            DateTime _tDelay = DateTime.Now;
            DateTime _time = DateTime.Now.AddSeconds(addiontaionalTime);
            // _deltaTime is the whole run length in seconds and serves as the divisor for the
            // percentage.
            double _deltaTime = (_time - _tDelay).TotalSeconds;

            int _percentageComplete = 0;

            string _command = "measure";
            string _state = "busy";

            // Each pass calls getStatus, which raises a progress event carrying the percentage
            // computed on the previous pass, starting at 0. After the deadline, the command
            // becomes status/idle and the next call ends the loop.
            while (!_Cancel_Measurement && getStatus(side, _command, _state, _percentageComplete))
            {
                if (DateTime.Now >= _time)
                {
                    _command = "status";
                    _state = "idle";
                }

                // The percentage is the share of the run that has elapsed: with a 10-second run
                // and 5 seconds gone, 5 * 100 / 10 gives 50. Convert.ToInt32 rounds to the nearest
                // integer, with ties going to the even number.
                _percentageComplete = Convert.ToInt32((DateTime.Now - _tDelay).TotalSeconds * 100 / _deltaTime);
            }

            // Final results come from getTest on this same thread, so they follow the last
            // progress event; a cancelled run raises no results.
            if (!_Cancel_Measurement)
            {
                getTest(mode, side, testnumber);
            }
        }
    }
}
