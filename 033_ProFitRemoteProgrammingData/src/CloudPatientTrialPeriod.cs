/*
 * Pairs a trial start date with a length in days, unchecked.
 */
using System;

namespace ProFit.RemoteProgramming.Data
{
    public class CloudPatientTrialPeriod
    {
        public DateTime StartDate { get; set; }

        public int LengthInDays { get; set; }
    }
}
