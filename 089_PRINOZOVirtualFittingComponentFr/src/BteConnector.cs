/*
 * Defines the BTE connector values and picks a default one from the air-conduction audiogram and
 * the patient's age group. Missing audiogram frequencies are first filled by interpolation. The
 * thresholds at 250, 500 and 1000 Hz then decide between an earhook and a thin tube, and the age
 * group chooses between the adult and pediatric earhook.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class BteConnector : StringEnumerationBase<BteConnector>
    {
        public BteConnector()
        {
        }

        public BteConnector(string connector)
            : base(connector)
        {
        }

        public static BteConnector GetDefaultConnectorTypeUsingAudiogramAndPatientAgeGroup(IAudiogram audiogram, PatientAgeGroup patientAgeGroup)
        {
            return GetDefaultAcousticOptionForBTEUsingAudiogram(AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(audiogram.AirConductionThresholds), patientAgeGroup);
        }

        private static BteConnector GetDefaultAcousticOptionForBTEUsingAudiogram(AudiogramSpectrum thresholdCurve, PatientAgeGroup patientAgeGroup)
        {
            // The indexer throws ArgumentException if any of these frequencies is still absent
            // after filling.
            var thresholdCurveAt250 = thresholdCurve[250].Value;
            var thresholdCurveAt500 = thresholdCurve[500].Value;
            // An earhook is chosen when 1000 Hz exceeds 60 dB or when 250 or 500 Hz exceeds 50 dB.
            // For example, 40, 45 and 65 dB gives an earhook because of the 1000 Hz value, while
            // 50, 50 and 60 dB gives ThinTube.
            if (thresholdCurve[1000].Value > 60 || thresholdCurveAt250 > 50 || thresholdCurveAt500 > 50)
            {
                return GetAgeAppropriateEarhook(patientAgeGroup);
            }

            return ThinTube;
        }

        private static BteConnector GetAgeAppropriateEarhook(PatientAgeGroup patientAgeGroup)
        {
            switch (patientAgeGroup)
            {
                case PatientAgeGroup.Teenager:
                case PatientAgeGroup.Adult:
                    {
                        return AdultEarhook;
                    }

                case PatientAgeGroup.Preteen:
                case PatientAgeGroup.Child:
                    {
                        return PediatricEarhook;
                    }
                // Any age group other than the four listed throws NotImplementedException.
                default:
                    {
                        throw new NotImplementedException();
                    }
            }
        }

        public static BteConnector AdultEarhook { get; } = new BteConnector("AdultEarhook");
        public static BteConnector PediatricEarhook { get; } = new BteConnector("PediatricEarhook");
        public static BteConnector ThinTube { get; } = new BteConnector("ThinTube");
    }

    public static class BteConnectorExtensions
    {
        public static bool IsEarhook(this BteConnector bteConnector)
        {
            return bteConnector == BteConnector.PediatricEarhook || bteConnector == BteConnector.AdultEarhook;
        }
    }
}
