/*
 * Carries one receiver-change progress report: the completion percentage, which the service raises
 * from 1 up to 100, and the ear side it concerns.
 */
using System;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.ReceiverChange
{
    public class ReceiverChangeProgressEventArgs : EventArgs
    {
        public ReceiverChangeProgressEventArgs(
            int percentageCompleted,
            Side side)
        {
            PercentageCompleted = percentageCompleted;
            Side = side;
        }

        public int PercentageCompleted { get; }

        public Side Side { get; }
    }
}
