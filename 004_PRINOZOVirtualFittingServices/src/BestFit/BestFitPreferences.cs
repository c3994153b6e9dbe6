/*
 * Holds two immutable fitting flags, both false in the shared Default instance, and compares
 * instances by value, so two separately built objects with the same flags are equal and hash
 * alike.
 */
namespace PRINOZO.VirtualFitting.Services.BestFit
{
	public class BestFitPreferences
	{
        public static BestFitPreferences Default { get; } = new BestFitPreferences();

		public BestFitPreferences(bool autoOnOffDefaultValue = false, bool moveChannelsBelowMaxStableGain = false)
		{
			AutoOnOffDefaultValue = autoOnOffDefaultValue;
			MoveChannelsBelowMaxStableGain = moveChannelsBelowMaxStableGain;
		}

		public bool MoveChannelsBelowMaxStableGain { get; }
		public bool AutoOnOffDefaultValue { get; }

		#region Equality
		/// <summary>
		/// Same reference, including both null, is equal; a null left side is unequal; otherwise
		/// Equals decides, and it returns false for a null right side because the cast yields null.
		/// </summary>
		public static bool operator ==(BestFitPreferences p1, BestFitPreferences p2)
		{
			if (ReferenceEquals(p1, p2))
				return true;

			if (ReferenceEquals(p1, null))
				return false;

			return p1.Equals(p2);
		}

		/// <summary>
		/// Handles the null cases itself and otherwise negates the == result, so the two operators
		/// always agree.
		/// </summary>
		public static bool operator !=(BestFitPreferences p1, BestFitPreferences p2)
		{
			if (ReferenceEquals(p1, p2))
				return false;

			if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null))
				return true;

			return !(p1 == p2);
		}

		public override bool Equals(object obj)
		{
			var other = obj as BestFitPreferences;
			return (other is object
					&& MoveChannelsBelowMaxStableGain == other.MoveChannelsBelowMaxStableGain
					&& AutoOnOffDefaultValue == other.AutoOnOffDefaultValue);
		}

		/// <summary>
		/// Mixes both flags into the hash, so instances that are equal under Equals always get the
		/// same hash code.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = -923884601;
			hashCode = hashCode * -1521134295 + MoveChannelsBelowMaxStableGain.GetHashCode();
			hashCode = hashCode * -1521134295 + AutoOnOffDefaultValue.GetHashCode();
			return hashCode;
		}
        #endregion
    }
}
