using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	public class Earbud : StringEnumerationBase<Earbud>
	{
		public Earbud()
		{
		}

		public Earbud(string bud)
			: base(bud)
		{
		}

		/// <summary>
		/// Indicates whether the Earbud is one of the options included in the OpenDome Category.
		/// </summary>
		public bool IsOpenDome => this.IsAnyOf(Open, ActiveOpen, Sleeve);

		/// <summary>
		/// Indicates whether the Earbud is one of the options included in the OccludedDome Category.
		/// </summary>
		public bool IsOccludedDome => this.IsAnyOf(Occluded, ActiveOccluded, Tulip);

		public static Earbud Unknown { get; } = new Earbud(nameof(Unknown));
		public static Earbud Open { get; } = new Earbud(nameof(Open));
		public static Earbud Sleeve { get; } = new Earbud(nameof(Sleeve));
		public static Earbud Occluded { get; } = new Earbud(nameof(Occluded));
		public static Earbud Tulip { get; } = new Earbud(nameof(Tulip));
		public static Earbud Power { get; } = new Earbud("Power");
		/// <summary>
		/// These three are public static fields, not get-only properties, so they can be
		/// reassigned.
		/// </summary>
		public static Earbud ActiveOpen = new Earbud(nameof(ActiveOpen));
		public static Earbud ActiveOccluded = new Earbud(nameof(ActiveOccluded));
		public static Earbud ActiveOccludedPlus = new Earbud(nameof(ActiveOccludedPlus));

		/// <summary>
		/// Return a default earbud option using audiogram information. The selection also depends
		/// on whether the receiver has a mic.
		/// </summary>
		/// <param name="audiogram">Audiogram object</param>
		/// <param name="ricReceiverType">ReceiverType</param>
		public static Earbud GetDefaultEarbudFromAudiogram(IAudiogram audiogram, RicReceiverType ricReceiverType = null)
		{
			var audiogramSpectrum = audiogram?.AirConductionThresholds;
			var receiverWithMic = ricReceiverType == RicReceiverType.StockWithMic;

			int? twoHundredFiftyHzThreshold = null;
			int? fiveHundredHzThreshold = null;
			int? thousandHzThreshold = null;

			if (audiogramSpectrum != null)
			{
				audiogramSpectrum = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(audiogramSpectrum);
				// The 250 Hz threshold falls back to the 500 Hz one.
				fiveHundredHzThreshold = audiogramSpectrum.ContainsKey(500) ? audiogramSpectrum[500].Value : (int?)null;
				thousandHzThreshold = audiogramSpectrum.ContainsKey(1000) ? audiogramSpectrum[1000].Value : (int?)null;
				twoHundredFiftyHzThreshold = audiogramSpectrum.ContainsKey(250) ? audiogramSpectrum[250].Value : fiveHundredHzThreshold;
			}

			if (twoHundredFiftyHzThreshold != null)
			{
				// A comparison with a null int? is false, so if 500 or 1000 Hz is missing, the
				// code falls through to the occluded options.
				if (twoHundredFiftyHzThreshold <= 30 && fiveHundredHzThreshold <= 30 && thousandHzThreshold <= 60)
				{
					return receiverWithMic ? ActiveOpen : Open;
				}

				if (twoHundredFiftyHzThreshold <= 50 && fiveHundredHzThreshold <= 50 && thousandHzThreshold <= 60)
				{
					return receiverWithMic ? ActiveOccluded : Occluded;
				}

				return receiverWithMic ? ActiveOccludedPlus : Occluded;
			}

			// Without an audiogram every threshold is null, which gives Occluded, or
			// ActiveOccluded for a receiver with a mic.
			if (fiveHundredHzThreshold == null && thousandHzThreshold == null)
			{
				return receiverWithMic ? ActiveOccluded : Occluded;
			}

			return receiverWithMic ? ActiveOccludedPlus : Occluded;
		}

		/// <summary>
		/// Return list of earbuds to display. List can be limited based on receiver type
		/// </summary>
		/// <param name="receiverType">receiver type with mic or not</param>
		public static List<Earbud> GetSupportedEarbuds(RicReceiverType receiverType = null)
		{
			// The list for a receiver with a mic holds only the active domes, plus Unknown.
			if (receiverType == RicReceiverType.StockWithMic)
			{
				return new List<Earbud>
				{
					Unknown,
					ActiveOpen,
					ActiveOccluded,
					ActiveOccludedPlus
				};
			}
			return new List<Earbud>
			{
				Unknown,
				Open,
				Sleeve,
				Occluded,
				Tulip,
				Power
			};
		}
	}
}
