/*
 * Adapts the PatientBase API to IModuleAPI, wrapping its patient, user, module, launch and
 * setup-data results in this program's interface types. The API sits in a static field set by
 * every constructor, so the static PatientBaseAPI property and every instance share the one most
 * recently supplied. Connection state is per instance. Until Connect returns, the patient, user,
 * module, launch and SetPatientByInfo members return empty wrappers, null, an empty list or false
 * instead of calling the API. GetVersion and the setup-data methods do not check that state.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.IO;
	using System.Reflection;

	using ProFit.OfficeSystem.PatientBase.Common;
	using ProFit.OfficeSystem.PatientBase.Data.Common;
    using ProFit.Framework.Components;

	public class PatientBaseOfficeSystemWrapper : IModuleAPI
	{
		#region Public Interface

		#region Methods
		public PatientBaseOfficeSystemWrapper(IPatientBaseAPI patientBaseAPI)
		{
			// Because the field is static, a second wrapper replaces the API that earlier
			// instances and PatientBaseAPI use.
			_patientBaseAPI = patientBaseAPI;
		}
		#endregion

		#region Accessors

		public static IPatientBaseAPI PatientBaseAPI => _patientBaseAPI;

        public string GetVersion()
		{
			try
			{
				// The version comes from the assembly metadata of a configuration DLL under the
				// 32-bit Program Files folder. ToString(4) gives all four parts,
				// major.minor.build.revision.
				var patientBaseConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Zenrovio\PatientBase\Zenrovio.PatientBase.Config.dll");
				if (File.Exists(patientBaseConfigPath))
				{
					return AssemblyName.GetAssemblyName(patientBaseConfigPath).Version.ToString(4);
				}
			}
			catch
			{
				// Suppress any exceptions. We tried our best.
			}

			// Reached when the file is absent or reading it failed.
			return "Unknown";
		}

		public IPatient CurrentPatient
		{
			get
			{
				// Returns a wrapper holding no patient rather than null, so callers test IsSet
				// instead of comparing with null.
				if (!_connected)
				{
					return new PatientBasePatientWrapper(null);
				}
				var patient = _patientBaseAPI.CurrentPatient;

				return new PatientBasePatientWrapper(patient);
			}
		}

		public IUser CurrentUser
		{
			get
			{
				if (!_connected)
				{
					return new PatientBaseUserWrapper(null);
				}
				var user = _patientBaseAPI.CurrentUser;

				return new PatientBaseUserWrapper(user);
			}
		}

		public List<IModule> Modules
		{
			get
			{
				// Each access builds a new list, and it is empty while disconnected.
				var modules = new List<IModule>();
				if (!_connected)
				{
					return modules;
				}
				foreach (var pbModule in _patientBaseAPI.Modules)
				{
					IModule module = new PatientBaseModuleWrapper(pbModule);
					modules.Add(module);
				}

				return modules;
			}
		}
		#endregion

		public void Connect(int moduleId, StartupOperation pbStartupOperation)
		{
			_patientBaseAPI.Connect(moduleId, pbStartupOperation);
			// The flag is set only after the API's Connect returns, so a throwing Connect leaves
			// it false.
			_connected = true;
		}

		public void Disconnect()
		{
			_patientBaseAPI.Disconnect();
			_connected = false;
		}

		public void Dispose()
		{
			_patientBaseAPI.Dispose();
		}


		public int? GetLaunchInfoModuleID()
		{
			if (!_connected)
			{
				return null;
			}

			// A missing launch info yields null, as in GetLaunchInfoAction.
			return _patientBaseAPI.GetLaunchInfo()?.ModuleId;
		}

		public object GetLaunchInfoAction()
		{
			if (!_connected)
			{
				return null;
			}

			var launchInfo = _patientBaseAPI.GetLaunchInfo();

			// A missing launch info and a launch info without an action both give null. Otherwise
			// a new action wrapper is returned.
			if (launchInfo?.Action == null)
			{
				return null;
			}

			return new PatientBaseActionWrapper(launchInfo.Action);
		}

		public bool LaunchWithAction(string moduleName, out Action callback)
		{
			callback = null;
			if (!_connected)
			{
				return false;
			}

			// Modules are matched by exact, case-sensitive name, and the first match is launched
			// with no action. True means a module was found, since the API's own launch result
			// isn't checked.
			foreach (var module in PatientBaseOfficeSystemWrapper.PatientBaseAPI.Modules)
			{
				if (module.Name != moduleName) continue;
				PatientBaseOfficeSystemWrapper.PatientBaseAPI.LaunchWithAction(module, (IPatientBaseAction)null, out callback);
				return true;
			}
			return false;
		}


		public bool SetPatientByInfo(int[] patientInfo, out IPatient patient)
		{
			if (!_connected)
			{
				patient = null;
				return false;
			}
			try
			{
				var result = _patientBaseAPI.SetPatientByInfo(patientInfo, out var pbPatient);
				// A null patient overrides the API's result with false, so a true result comes
				// with a non-null wrapper. Exceptions are logged and reported as false.
				if (pbPatient == null)
				{
					result = false;
					patient = null;
				}
				else
				{
					patient = new PatientBasePatientWrapper(pbPatient);
				}
				return result;
			}
			catch (Exception ex)
			{
				BasicLogManager.GetLogger(GetType()).Error("Exception setting patient info", ex);
				patient = null;
				return false;
			}
		}
		
		public byte[] GetSetupData()
		{
			// Setup data is keyed by a module object carrying only the launch module id. This
			// needs GetLaunchInfo to return non-null, and SetSetupData below uses the same key.
			return PatientBaseAPI.GetSetupData(new PatientBaseModule { ModuleId = PatientBaseAPI.GetLaunchInfo().ModuleId });
		}

		public void SetSetupData(XmlDocument preferencesDocument)
		{
			PatientBaseAPI.SetSetupData(new PatientBaseModule { ModuleId = PatientBaseAPI.GetLaunchInfo().ModuleId }, preferencesDocument);
		}

		#endregion

		/// <summary>
		/// An instance of the PatientBase API.
		/// </summary>
		private static IPatientBaseAPI _patientBaseAPI;

		/// <summary>
		/// True if the API connection to PatientBase is open, false when the connection is closed.
		/// </summary>
		private bool _connected;
	}
}
