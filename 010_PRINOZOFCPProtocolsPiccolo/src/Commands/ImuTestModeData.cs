/*
 * Parses raw accelerometer and gyroscope byte buffers into lists of three-axis readings, building
 * each list separately from its own buffer.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class ImuTestModeData
    {
        public ImuTestModeData(byte[] accelerometerReadings, byte[] gyroscopeReadings)
        {
            var accelerometerData = new List<ImuTestReading>();
            // Each reading takes six bytes, with X, Y and Z read as big-endian 16-bit values at
            // offsets i, i+2 and i+4. For example, a 12-byte buffer gives two readings starting at
            // offsets 0 and 6, and an empty buffer gives an empty list.
            for(var i=0; i<accelerometerReadings.Length; i+= 6)
            {
                var xAxis = accelerometerReadings.GetUInt16(i, isBigEndian: true);
                var yAxis = accelerometerReadings.GetUInt16(i + 2, isBigEndian: true);
                var zAxis = accelerometerReadings.GetUInt16(i + 4, isBigEndian: true);
                accelerometerData.Add(new ImuTestReading(xAxis, yAxis, zAxis));
            }

            var gyroscopeData = new List<ImuTestReading>();
            for (var i = 0; i < gyroscopeReadings.Length; i += 6)
            {
                var xAxis = gyroscopeReadings.GetUInt16(i, isBigEndian: true);
                var yAxis = gyroscopeReadings.GetUInt16(i + 2, isBigEndian: true);
                var zAxis = gyroscopeReadings.GetUInt16(i + 4, isBigEndian: true);
                gyroscopeData.Add(new ImuTestReading(xAxis, yAxis, zAxis));
            }

            AccelerometerReadings = accelerometerData;
            GyroscopeReadings = gyroscopeData;
        }

        public List<ImuTestReading> AccelerometerReadings { get; }
        public List<ImuTestReading> GyroscopeReadings { get; }
    }
}
