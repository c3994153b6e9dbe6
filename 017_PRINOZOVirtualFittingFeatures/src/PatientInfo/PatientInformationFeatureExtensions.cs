namespace PRINOZO.VirtualFitting.Features.PatientInfo
{
	using System;
	using System.Linq;
	using System.Text;
	using PRINOZO.Common.ComponentFramework.Data;
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.VirtualFitting.ComponentFramework.Data;

	/// <summary>
	/// Contains the extension methods of <see cref="IPatientInformationFeature"/>.
	/// </summary>
	public static class PatientInformationFeatureExtensions
	{
		/// <summary>
		/// Sets the <see cref="IAudiogram"/> for specified <paramref name="side"/>.
		/// </summary>
		/// <param name="patientInformationFeature">The patient information feature.</param>
		/// <param name="side">The side to set the audiogram.</param>
		/// <param name="audiogram">The audiogram to set.</param>
		/// <param name="audiogramSource">The audiogram source.</param>
		public static void SetAudiogramForSide(this IPatientInformationFeature patientInformationFeature, Side side, IAudiogram audiogram, AudiogramSource audiogramSource = AudiogramSource.Fitting)
		{
			// Rejects any side other than Left or Right, so a combined or unset side never writes
			// to either ear.
			if (side != Side.Left && side != Side.Right)
			{
				throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The value of {nameof(side)} should be Left or Right."));
			}

			if (side == Side.Left)
			{
				// The audiogram and its source are always set together so they stay consistent for
				// one ear.
				patientInformationFeature.LeftAudiogram = audiogram;
				patientInformationFeature.LeftAudiogramSource = audiogramSource;
			}
			else
			{
				patientInformationFeature.RightAudiogram = audiogram;
				patientInformationFeature.RightAudiogramSource = audiogramSource;
			}
		}

		/// <summary>
		/// Get valid patient name from string.
		/// </summary>
		/// <param name="patientName">The patient name.</param>
		/// <returns>Trimmed and truncate string for specified <paramref name="patientName"/>.</returns>
		public static string ToValidPatientName(this string patientName)
		{
			// Limit is in UTF-8 bytes, not characters, so names with multi-byte characters keep
			// fewer characters.
			const int PatientNameMaxByteLength = 40;
			// A null name stays null; other names are trimmed before truncation.
			return patientName?.Trim().TruncateToMaxBytes(PatientNameMaxByteLength, Encoding.UTF8);
		}

		/// <summary>
		/// Gets the valid device name from the patient's name.
		/// </summary>
		/// <param name="patientName">Name of the patient.</param>
		/// <param name="isAidPaired">if set to <c>true</c> [is AID paired device].</param>
		/// <returns>The <see cref="string"/>.</returns>
		public static string ToValidDeviceName(this string patientName, bool isAidPaired = false)
		{
			const int MaxByteCount = 20;
			const string PairedSuffix = "s";
			const string SingleSuffix = "";
			string longSuffix = "Hearing Aid" + (isAidPaired ? PairedSuffix : SingleSuffix);
			string shortSuffix = "H/A" + (isAidPaired ? PairedSuffix : SingleSuffix);

			// Only the first word is used, for example "Anna Smith" gives "Anna Hearing Aid" (16
			// bytes). A name of only spaces gives an empty prefix, not null, so the spacer is
			// still added.
			string firstNamePrefix = patientName?.Trim().Split(' ').First();
			string spacer = firstNamePrefix != null ? " " : string.Empty;
			string potentialDeviceName;

			potentialDeviceName = FormattableString.Invariant($"{spacer}{longSuffix}");
			potentialDeviceName = FormattableString.Invariant($"{firstNamePrefix}{potentialDeviceName}");

			// If the long form exceeds 20 bytes, switch to "H/A" and cut the first name to fit.
			// For "Christopher" paired, " H/As" is 5 bytes, so the name is cut to 15 bytes.
			if (Encoding.UTF8.GetByteCount(potentialDeviceName) > MaxByteCount)
			{
				potentialDeviceName = FormattableString.Invariant($"{spacer}{shortSuffix}");
				int suffixLength = Encoding.UTF8.GetByteCount(potentialDeviceName);
				firstNamePrefix = firstNamePrefix?.TruncateToMaxBytes(MaxByteCount - suffixLength, Encoding.UTF8);
				potentialDeviceName = FormattableString.Invariant($"{firstNamePrefix}{potentialDeviceName}");
			}

			return potentialDeviceName;
		}
	}
}
