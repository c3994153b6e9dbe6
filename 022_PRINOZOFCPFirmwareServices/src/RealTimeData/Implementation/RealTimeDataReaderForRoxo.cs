/*
 * Decodes Roxo real-time data from a fixed byte layout rather than from firmware metadata. A read
 * opens the connection on first use, fetches the raw buffer and sizes a result array from the
 * buffer version: 55 slots for version 3, 53 for version 2 and 41 otherwise. The static decoder
 * fills each parameter group whose slots fit in that array, so larger versions yield more groups,
 * and it also returns the groups under the names in RoxoRtdParamNames. Dispose closes the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    public class RealTimeDataReaderForRoxo : IRealTimeDataReader
    {
        public RealTimeDataReaderForRoxo(IProtocol firmwareProtocol, int bufferVersion, ICategorizedLogger logger)
        {
            _logger = logger;
            _logger.Info("Using old style buffer version {0}.", bufferVersion);
            _firmwareProtocol = firmwareProtocol;
            _bufferVersion = bufferVersion;
        }

        public DigitalInstrumentValues ReadRealTimeData()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The finally block logs the elapsed time even when opening, reading or decoding
            // throws.
            try
            {
                if (null == _realTimeDataConnection)
                    _realTimeDataConnection = _firmwareProtocol.GetComponent<RealTimeDataAccess>().OpenConnection();

                var rtdRaw = _realTimeDataConnection.ReadRealTimeData();

                if (3 == _bufferVersion)
                {
                    var rtdResults = new double[55];
                    return ReadRealTimeData(ref rtdResults, rtdRaw);
                }
                if (2 == _bufferVersion)
                {
                    var rtdResults = new double[41 + 12];
                    return ReadRealTimeData(ref rtdResults, rtdRaw);
                }
                else
                {
                    // Any version other than 2 or 3 gets the smallest layout, which stops before
                    // the estimated input levels.
                    var rtdResults = new double[41];
                    return ReadRealTimeData(ref rtdResults, rtdRaw);
                }
            }
            finally
            {
                _logger.Info("RTD read - {0}ms", sw.ElapsedMilliseconds);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _logger.Info("Disabling Real Time Data capture.");
                if (null != _realTimeDataConnection)
                {
                    _realTimeDataConnection.Dispose();
                    _realTimeDataConnection = null;
                }
            }
        }

        /// <summary>
        /// Each group is written both into result and into the returned values, and a group runs
        /// only when result is long enough to hold its highest slot. The array is filled in place,
        /// but the callers here use only the returned values.
        /// </summary>
        protected static DigitalInstrumentValues ReadRealTimeData(ref double[] result, byte[] tempdata)
        {
            var r = new DigitalInstrumentValues();

            var noiseLevelFloorInDb = new double[8];
            var bandLevelsInDb = new double[12];
            double broadbandInputLevelInDb;

            if (result.Length > 11)
            {
                for (var i = 0; i < 12; i++)
                {
                    // Bytes are unsigned, so subtracting 256 makes every band level negative; for
                    // example, byte 200 gives (200 - 256) * 0.3762875 = -21.07.
                    result[i] = (tempdata[i] - 256) * 0.3762875;
                    bandLevelsInDb[i] = Math.Pow(10.0, result[i] / 20.0);
                }

                broadbandInputLevelInDb = (tempdata[22] - 256) * 0.3762875;

                for (var i = 0; i < 8; i++)
                    noiseLevelFloorInDb[i] = tempdata[i + 12] * 0.3762875 - 24.0;

                // add 'noise floor' for each channel to the input band level
                result[0] += noiseLevelFloorInDb[1];
                // From here on, bands pair up on channels 2 to 6, two bands per channel, and band
                // 11 takes channel 7; channel 0 is added to no band.
                result[1] += noiseLevelFloorInDb[2];
                result[2] += noiseLevelFloorInDb[2];
                result[3] += noiseLevelFloorInDb[3];
                result[4] += noiseLevelFloorInDb[3];
                result[5] += noiseLevelFloorInDb[4];
                result[6] += noiseLevelFloorInDb[4];
                result[7] += noiseLevelFloorInDb[5];
                result[8] += noiseLevelFloorInDb[5];
                result[9] += noiseLevelFloorInDb[6];
                result[10] += noiseLevelFloorInDb[6];
                result[11] += noiseLevelFloorInDb[7];

                var bandLevels = new List<double>();
                for (var i = 0; i < 12; i++)
                    bandLevels.Add(result[i]);

                r.Add(new ParameterIdentifier(RoxoRtdParamNames.BandLevels), bandLevels);
            }
            else
                throw new ArgumentOutOfRangeException("result", "The array containing RTD results needs to be at least 11 bytes long.");

            if (result.Length > 40)
            {
                var gainPerChannel = new List<double>();
                for (var i = 0; i < 8; i++)
                {
                    // These slots hold the same per-channel values computed from bytes 12 to 19.
                    result[33 + i] = noiseLevelFloorInDb[i];
                    gainPerChannel.Add(noiseLevelFloorInDb[i]);
                }
                r.Add(new ParameterIdentifier(RoxoRtdParamNames.GainsPerChannel), gainPerChannel);
            }

            if (result.Length > 12)
            {
                result[12] = broadbandInputLevelInDb;
                r.Add(new ParameterIdentifier(RoxoRtdParamNames.BroadbandInputLevel), broadbandInputLevelInDb);
            }

            if (result.Length > 20)
            {
                var expansionFlags = new List<bool>();
                // Byte 21 holds one bit per channel, least significant bit first. A set bit stores
                // 0 and a clear bit stores 1, so a flag is true where its bit is clear; for
                // example, 0x05 gives false, true, false, true, true, true, true, true.
                int src = tempdata[21];
                for (var i = 0; i < 8; i++)
                {
                    if (0 != (src & 1))
                        result[13 + i] = 0;
                    else
                        result[13 + i] = 1;
                    src >>= 1;

                    expansionFlags.Add(!(Math.Abs(result[13 + i]) < double.Epsilon));
                }

                r.Add(new ParameterIdentifier(RoxoRtdParamNames.ExpansionFlags), expansionFlags);
            }

            if (result.Length > 21)
            {
                var dwValue = tempdata[23];
                // Byte 23 is divided by 127, so 127 gives 1.0 and 254 gives 2.0.
                result[21] = dwValue / 127.0;
                r.Add(new ParameterIdentifier(RoxoRtdParamNames.DirectionalityWeighting), result[21]);
            }

            if (result.Length > 24)
            {
                var noiseDetected = new List<bool>();

                // Reads bits 0 to 2 of byte 25, least significant bit first, and a set bit gives
                // true; bits 3 and 4 of the same byte are read later for the speech and noise
                // flags.
                var src = tempdata[25];
                for (var i = 0; i < 3; i++)
                {
                    if (0 != (src & 1))
                        result[22 + i] = 1;
                    else
                        result[22 + i] = 0;
                    src >>= 1;

                    noiseDetected.Add(!(Math.Abs(result[22 + i]) < double.Epsilon));
                }
                r.Add(new ParameterIdentifier(RoxoRtdParamNames.NoiseDetected), noiseDetected);
            }
            if (result.Length > 32)
            {
                var adaptationGainPerChannel = new List<double>();
                for (var i = 0; i < 8; i++)
                {
                    // Bytes 26 to 33 each have 255 subtracted and are multiplied by 0.375; for
                    // example, 247 gives -3.0.
                    result[25 + i] = (tempdata[i + 26] - 255) * 0.375;
                    adaptationGainPerChannel.Add(result[25 + i]);
                }

                r.Add(new ParameterIdentifier(RoxoRtdParamNames.AdaptationGainPerChannel), adaptationGainPerChannel);
            }

            if (result.Length > 52)
            {
                var estimatedInputLevel = new List<double>();
                for (var i = 0; i < 12; i++)
                {
                    // Bytes 34 to 45 use the same scale as the adaptation gains and go into slots
                    // 41 to 52.
                    double rTdped = ((tempdata[i + 34] - 255) * 0.375);
                    result[41 + i] = rTdped;
                    estimatedInputLevel.Add(result[41 + i]);
                }

                r.Add(new ParameterIdentifier(RoxoRtdParamNames.EstimatedInputLevel), estimatedInputLevel);
            }

            if (result.Length > 54)
            {
                var noiseAndSpeechDetected = new List<bool>();

                var noiseSpeechFlagRaw = tempdata[25];
                for (var i = 3; i < 5; i++)
                {
                    // Bits 3 and 4 land in slots 53 and 54, because the slot is 50 plus the bit
                    // index.
                    var bitSelect = 0x1 << i;
                    if (0 != (noiseSpeechFlagRaw & bitSelect))
                        result[50 + i] = 1;
                    else
                        result[50 + i] = 0;

                    noiseAndSpeechDetected.Add(!(Math.Abs(result[50 + i]) < double.Epsilon));
                }

                r.Add(new ParameterIdentifier(RoxoRtdParamNames.SpeechNoiseDetected), noiseAndSpeechDetected);
            }

            return r;
        }

        /// <summary>
        /// Always returns null, so callers of the provider must handle a null result on Roxo
        /// firmware.
        /// </summary>
        public IRealTimeSoundClassDataValues ReadSoundClassDataValues()
        {
            // Unable to interpret buffers from roxo.
            return null;
        }

        private readonly IProtocol _firmwareProtocol;
        private readonly int _bufferVersion;

        private IRealTimeDataConnection _realTimeDataConnection;
        private readonly ICategorizedLogger _logger;
    }
}
