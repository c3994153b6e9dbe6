/*
 * Packages one side's real-time acoustic data as event arguments; the constructor stores both
 * values in get-only properties, so handlers read them unchanged.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.RealTime;

namespace ProFit.Application.FittingLogicCore.Managers
{
    public class RealTimeDataAvailableEventArgs : EventArgs
    {
        public RealTimeDataAvailableEventArgs(Side side, IRealTimeDataAcousticView data)
        {
            Side = side;
            RealTimeData = data;
        }

        public Side Side { get; }

        public IRealTimeDataAcousticView RealTimeData { get; }
    }
}
