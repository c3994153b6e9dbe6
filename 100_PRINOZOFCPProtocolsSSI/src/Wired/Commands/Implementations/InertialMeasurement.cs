/*
 * Holds accelerometer and gyroscope readings as lists of integer 3D points. The constructor
 * requires at least one of the two lists, so either getter may return null but never both.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class InertialMeasurement
    {
        private readonly IReadOnlyList<Point3D<int>> _accelerometerReadings;
        private readonly IReadOnlyList<Point3D<int>> _gyroscopereadings;

        public InertialMeasurement(
            IReadOnlyList<Point3D<int>> accelerometerReadings,
            IReadOnlyList<Point3D<int>> gyroscopeReadings)
        {
            // Passing both lists as null is rejected, while a single null list is allowed, for
            // example a measurement with accelerometer data only.
            if (accelerometerReadings == null && gyroscopeReadings == null)
            {
                throw new ArgumentException("At least one of the accelerometer and gyroscope readings should be non-null.");
            }
            // The lists are stored as the given references and handed back unchanged by the
            // getters.
            this._accelerometerReadings = accelerometerReadings;
            this._gyroscopereadings = gyroscopeReadings;
        }

        public IReadOnlyList<Point3D<int>> GetAccelerometerReadings()
        {
            return _accelerometerReadings;
        }

        public IReadOnlyList<Point3D<int>> GetGyroscopeReadings()
        {
            return _gyroscopereadings;
        }
    }
}
