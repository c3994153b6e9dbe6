/*
 * Exposes a PatientBase module as IModule. With no module, the getters give 0 and empty strings
 * and IsSet is false. Setters write straight through, so they need a module.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using ProFit.OfficeSystem.PatientBase.Common;

	public class PatientBaseModuleWrapper : IModule
	{

		public PatientBaseModuleWrapper(IPatientBaseModule module)
		{
			_module = module;
		}

		public int ModuleId
		{
			get
			{
				return _module?.ModuleId ?? 0;
			}
			set
			{
				_module.ModuleId = value;
			}
		}

		public string Name
		{
			get
			{
				return _module == null ? "" : _module.Name;
			}
			set
			{
				_module.Name = value;
			}
		}

		public string Path
		{
			get
			{
				return _module == null ? "" : _module.Path;
			}
			set
			{
				_module.Path = value;
			}
		}

		public bool IsSet()
		{
			return _module != null;
		}

		private IPatientBaseModule _module;
	}
}
