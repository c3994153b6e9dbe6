/*
 * Plain holder for a module's id, name and path, used to key setup-data calls.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using ProFit.OfficeSystem.PatientBase.Common;

	public class PatientBaseModule : IPatientBaseModule
	{
		#region Interface Properties
		public int ModuleId { get; set; }
		public string Name { get; set; }
		public string Path { get; set; } 
		#endregion
	}
}
