namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.OfficeSystem.PatientBase.Common;

	/// <summary>
	/// Plain holder for the three file version parts reported through the API version interface;
	/// nothing here validates or derives them, so any value, including negative, is kept as set.
	/// </summary>
	public class PatientBaseVersion : IPatientBaseAPIVersion
	{
		#region Private Data

		/// <summary>
		/// The major part of the file version
		/// </summary>
		private Int32 m_FileMajorPart;

		/// <summary>
		/// The minor part of the file version
		/// </summary>
		private Int32 m_FileMinorPart;

		/// <summary>
		/// The build part of the file version
		/// </summary>
		private Int32 m_FileBuildPart;

		#endregion

		#region Public Interface

		#region Accessors


		public Int32 FileMajorPart
		{
			get
			{
				return m_FileMajorPart;
			}
			set
			{
				m_FileMajorPart = value;
			}
		}
		public Int32 FileMinorPart
		{
			get
			{
				return m_FileMinorPart;
			}
			set
			{
				m_FileMinorPart = value;
			}
		}
		public Int32 FileBuildPart
		{
			get
			{
				return m_FileBuildPart;
			}
			set
			{
				m_FileBuildPart = value;
			}
		}
		#endregion

		#endregion
	}
}
