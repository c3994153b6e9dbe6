/*
 * Defines the earpiece values and derives a default either from the RIC receiver type together
 * with the audiogram, or from the BTE connector. The CustomAP, CustomHealthable and StockWithMic
 * receivers map straight to fixed earpieces without reading the audiogram. Other receivers are
 * decided from filled-in air-conduction thresholds.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	public class Earpiece : StringEnumerationBase<Earpiece>
	{
		public Earpiece()
		{
		}

		public Earpiece(string earPiece)
			: base(earPiece)
		{
		}

		public static Earpiece Earbud { get; } = new Earpiece(nameof(Earbud));
		public static Earpiece Earmold { get; } = new Earpiece(nameof(Earmold));
		public static Earpiece RicEarmold { get; } = new Earpiece(nameof(RicEarmold));
		public static Earpiece ThinTubeEarmold { get; } = new Earpiece(nameof(ThinTubeEarmold));
		public static Earpiece CustomAPEarmold { get; } = new Earpiece(nameof(CustomAPEarmold));
		public static Earpiece CustomHealthable { get; } = new Earpiece(nameof(CustomHealthable));

		public static Earpiece GetDefaultEarpieceGivenRICReceiverType(RicReceiverType ricReceiverType, IAudiogram audiogram)
		{
			if (ricReceiverType == RicReceiverType.CustomAP)
			{
				return CustomAPEarmold;
			}
			if (ricReceiverType == RicReceiverType.CustomHealthable)
			{
				return CustomHealthable;
			}
			if (ricReceiverType == RicReceiverType.StockWithMic)
			{
				return Earbud;
			}

			var thresholdCurve = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(audiogram.AirConductionThresholds);

			// The 250 Hz value falls back to 500 Hz if it is still missing. Thresholds of 50, 50
			// and 60 dB or lower give Earbud, while 55 dB at 500 Hz gives RicEarmold.
			var thresholdCurveAt250 = thresholdCurve.ContainsKey(250) ? thresholdCurve[250].Value : thresholdCurve[500].Value;
			var thresholdCurveAt500 = thresholdCurve[500].Value;
			var thresholdCurveAt1000 = thresholdCurve[1000].Value;
			if (thresholdCurveAt250 <= 50 && thresholdCurveAt500 <= 50 && thresholdCurveAt1000 <= 60)
			{
				return Earbud;
			}

			return RicEarmold;
		}

		public static Earpiece GetDefaultEarpieceGivenConnectorType(BteConnector bteConnector)
		{
			// Only ThinTube maps to Earbud; every other connector, including both earhooks, gets
			// Earmold.
			return bteConnector == BteConnector.ThinTube ? Earbud : Earmold;
		}
	}
}
