/*
 * Value types that describe a marketed hearing aid. Receiver power levels and product tiers are
 * string-backed enumerations with fixed named instances. Matrix holds an output/gain pair that is
 * parsed from, and printed as, text such as "40/20". A flags enumeration lists allowed receiver
 * types. The types share no state; Matrix compares by value through its operators, Equals and
 * GetHashCode.
 */
using System;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public class ReceiverPowerLevel : StringEnumerationBase<ReceiverPowerLevel>
	{
		public ReceiverPowerLevel() { }
		public ReceiverPowerLevel(string receiverPowerLevel) : base(receiverPowerLevel) { }

		/// <summary>
		/// Maps a numeric power id to a named level; the guard is called with 1 as its limit before
		/// the switch. The ids are not in power order: 1 to 6 give L, M, P, UP, UP- and UP+, then 7
		/// gives M- and 8 gives L-. Ids of 9 or more fall out of the switch. Disconnected has no id
		/// and is never returned here.
		/// </summary>
		public static ReceiverPowerLevel FromPowerLevelId(int receiverPowerDigitalValue)
		{
			receiverPowerDigitalValue.ThrowIfLessThan(nameof(receiverPowerDigitalValue), 1);

			switch (receiverPowerDigitalValue)
			{
				case 1:
					return L;
				case 2:
					return M;
				case 3:
					return P;
				case 4:
					return Up;
				case 5:
					return UpMinus;
				case 6:
					return UpPlus;
				case 7:
					return MMinus;
				case 8:
					return LMinus;
			}

			// This is ok because this value isn't used by Piccolo and beyond.  This is used in Tesla.
			return null;
		}

		public static ReceiverPowerLevel Disconnected { get; } = new ReceiverPowerLevel("Disconnected");
		public static ReceiverPowerLevel LMinus { get; } = new ReceiverPowerLevel("L-");
		public static ReceiverPowerLevel L { get; } = new ReceiverPowerLevel("L");
		public static ReceiverPowerLevel MMinus { get; } = new ReceiverPowerLevel("M-");
		public static ReceiverPowerLevel M { get; } = new ReceiverPowerLevel("M");
		public static ReceiverPowerLevel P { get; } = new ReceiverPowerLevel("P");
		public static ReceiverPowerLevel UpMinus { get; } = new ReceiverPowerLevel("UP-");
		public static ReceiverPowerLevel Up { get; } = new ReceiverPowerLevel("UP");
		public static ReceiverPowerLevel UpPlus { get; } = new ReceiverPowerLevel("UP+");
	}

	/// <summary>
	/// Holds two integers, Output and Gain, written as "output/gain". Equality, hashing and both
	/// text forms read only these two fields.
	/// </summary>
	public class Matrix
	{
		#region Constructor
		public Matrix()
		{
		}

		/// <summary>
		/// The length test runs on the untrimmed input, so padding counts toward the
		/// three-character minimum. Splitting on '/' must give exactly two parts (upper bound 1):
		/// "40/20" sets Output 40 and Gain 20, while "400" or "40/20/5" throws. Each part goes
		/// through Convert.ToInt32 with the invariant culture, so a non-numeric part throws instead
		/// of defaulting.
		/// </summary>
		public Matrix(string matrix)
		{
			if (matrix == null)
				throw new ArgumentNullException(nameof(matrix));

			if (matrix.Length < 3)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
					"The length of the Matrix string '{0}' is too short.  Invalid Matrix", matrix));

			string trimmedMatrix = matrix.Trim();

			int part = 0;
			string[] parts = trimmedMatrix.Split('/');

			// Never seen a Matrix value (for volume) in more than 1 part.
			if (parts.GetUpperBound(0) != 1)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
					"The Matrix string '{0}' does not have the correct number of parts designated by the '/' character.  Invalid Matrix.  Only Output and Gain are supported.", matrix), nameof(matrix));

			// part counts 0 then 1, so the first piece goes to Output and the second to Gain.
			foreach (string p in parts)
			{
				switch (part)
				{
					case 0:
						Output = Convert.ToInt32(p, CultureInfo.InvariantCulture);
						break;
					case 1:
						Gain = Convert.ToInt32(p, CultureInfo.InvariantCulture);
						break;
				}
				part++;
			}
		}

		public Matrix(int output, int gain)
		{
			Output = output;
			Gain = gain;
		}
		#endregion

		#region Properties
		public int Output
		{
			get { return _output; }
			set { _output = value; }
		}

		private int _output;

		public int Gain
		{
			get { return _gain; }
			set { _gain = value; }
		}

		private int _gain;
		#endregion

		#region Public methods

		/// <summary>
		/// Only outputs from 10 to 99 get a leading zero. So 45/30 prints as "045/30", while 5/30
		/// and 120/30 print unchanged.
		/// </summary>
		public string ToStringWithLeadingZero()
		{
			if (_output >= 10 && _output < 100)
			{
				return "0" + ToString();
			}
			return ToString();
		}

		public override string ToString()
		{
			return _output.ToString() + "/" + _gain.ToString();
		}

		/// <summary>
		/// Compares by value. Null with null is equal, null with an instance is not, and two
		/// instances match when both Output and Gain match. The casts to object keep the null test
		/// from calling this operator again.
		/// </summary>
		public static bool operator ==(Matrix a, Matrix b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return ((a._gain == b._gain) &&
					(a._output == b._output));
		}

		public static bool operator !=(Matrix a, Matrix b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Requires the exact same runtime type, so a subclass instance never equals a Matrix even
		/// when the values match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != this.GetType())
				return false;

			return this == (Matrix)obj;
		}

		/// <summary>
		/// Multiplication binds tighter than XOR, so this is (Output*397) ^ Gain. For 40/20 that is
		/// 15880 ^ 20 = 15900. Matrices that are equal under == always get equal codes.
		/// </summary>
		public override int GetHashCode()
		{
			return _output * 397 ^ _gain;
		}
		#endregion
	}
	/// <summary>
	/// Each member is its own bit, so several types combine with |. For example, StockReceiver |
	/// CtOpen is 0x0011, and None (0) means no type.
	/// </summary>
	[Flags]
	public enum AllowedRicReceiverTypes
	{
		None = 0x0000,
		StockReceiver = 0x0001,
		CustomReceiver = 0x0002,
		CustomHealthableReceiver = 0x0004,
		StockWithMicReceiver = 0x0008,
		// Open receiver types that make open the default fit of a RIC.
		CtOpen = 0x0010,
		TotalOpenPC = 0x0020,

		// 062: receiver types of its product selection
		RIC = 0x0040,
		RIC_3 = 0x0080,
		SIRECT_3 = 0x0100,
	}

	/// <summary>
	/// Six fixed tiers, each created once as a static property.
	/// </summary>
	public class Tier : StringEnumerationBase<Tier>
	{
		public Tier() { }
		public Tier(string tier) : base(tier) { }

		public static Tier Flagship { get; } = new Tier("Flagship");
		public static Tier HighEnd { get; } = new Tier("HighEnd");
		public static Tier MidLevel { get; } = new Tier("MidLevel");
		public static Tier LowEnd { get; } = new Tier("LowEnd");
		public static Tier EntryLevel { get; } = new Tier("EntryLevel");
		public static Tier Economy { get; } = new Tier("Economy");
	}
}
