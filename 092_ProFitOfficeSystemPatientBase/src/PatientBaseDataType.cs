namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.OfficeSystem.PatientBase.Common;

	public class PatientBaseDataType : IPatientBaseDataType
	{
		#region Public Interface

		#region Methods

		/// <summary>
		/// Create an empty data type for a PatientBase action.
		/// </summary>
		/// <returns> A new empty data type object. </returns>
		public static IPatientBaseDataType CreateEmptyDataType()
		{
			return new PatientBaseDataType();
		}

		/// <summary>
		/// Create a data type for a PatientBase action.
		/// </summary>
		/// <param name="code"> The data type code.</param>
		/// <param name="format"> </param>
		/// <param name="formatExt"></param>
		/// <returns> </returns>
		public static IPatientBaseDataType CreateDataType(Int16 code, int format, int formatExt)
		{
			// Convert.ToByte throws OverflowException when format is outside 0..255, and
			// Convert.ToInt16 throws when formatExt is outside the Int16 range.
			return new PatientBaseDataType { Code = code, Format = Convert.ToByte(format), FormatExt = Convert.ToInt16(formatExt) };
		}
		#endregion

		#region Accessors
		public Int16 Code { set; get; }

		public Int16 Format { set; get; }

		public Int16 FormatExt { set; get; }
		#endregion

		#endregion
	}
}
