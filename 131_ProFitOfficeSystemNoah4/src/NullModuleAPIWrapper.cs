/*
 * Stands in for the NOAH module API, and most members do nothing or return null, false, zero or an
 * empty string. Modules lists one module, which carries the standalone audiogram module name.
 * Launching that name while Noah4Root has a clientless audiogram provider passes the provider's
 * last raw NOAH data to the UI observer's standalone audiogram module. Any updated data is then
 * written back to the provider with its new format, and a print is requested when the module asks
 * for one.
 */
using System.Collections.Generic;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Interfaces;
using SharedLib.Models;

namespace ProFit.OfficeSystem.Noah4
{
    public class NullModuleAPIWrapper : IModuleAPI
    {
        public const string STANDALONE_AUDIOGRAM_MODULE_NAME = "Zenrovio.Inspire.AudiogramModule.noahaud";

        public IPatient CurrentPatient => null;
        public IUser CurrentUser => null;
        /// <summary>
        /// A new list holding a new module is built on every read, so changes made to a returned
        /// list are not seen by later reads.
        /// </summary>
        public List<IModule> Modules => new List<IModule>() { new NullOfficeSystemModule(589968, STANDALONE_AUDIOGRAM_MODULE_NAME) };

        public void Connect(int moduleId)
        {
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }

        public int? GetLaunchInfoModuleID()
        {
            return null;
        }

        public object GetLaunchInfoAction()
        {
            return null;
        }

        public bool LaunchWithAction(string moduleName)
        {
            // Any other module name, or a missing provider, skips the audiogram module and goes
            // straight to returning false.
            if (moduleName == STANDALONE_AUDIOGRAM_MODULE_NAME && Noah4Root.Instance.ClientlessAudiogramProvider != null)
            {
                byte[] updatedAudiogramData;
                bool didUpdateAudiogramData;
                OfficeSystemAudiogramFormat newFormat;
                bool printAudiogram;
                Noah4Root.Instance.UIObserver.LaunchStandaloneAudiogramModule(Noah4Root.Instance.ClientlessAudiogramProvider.LastUpdatedClientlessAudiogramRawNOAHData, out updatedAudiogramData, out didUpdateAudiogramData, out newFormat, out printAudiogram);

                // The returned bytes and format are handed back only when the module reports that
                // it changed them.
                if (didUpdateAudiogramData)
                {
                    Noah4Root.Instance.ClientlessAudiogramProvider.UpdateClientlessAudiogramViaNOAHCompliantData(newFormat, updatedAudiogramData);
                }

                if (printAudiogram)
                {
                    Noah4Root.Instance.UIObserver.PrintAudiogram();
                }
            }

            // False is returned even after the audiogram module has run.
            return false;
        }

        public void PutInfoByPatientID(string identification)
        {
        }

        public int[] GetPatientIDsByInfo(string identifier)
        {
            return null;
        }

        public bool SetPatientByInfo(int[] patientInfo, out int patientId)
        {
            // The out parameter has to be assigned before returning, so it is set to zero
            // alongside the failure result.
            patientId = 0;
            return false;
        }

        public void Unregister(IManufacturerInfo info)
        {
        }

        public bool RegisterWithNoah(IManufacturerInfo info, bool requireArtwork)
        {
            return false;
        }

        public string GetVersion()
        {
            return string.Empty;
        }

        public int GetMaxFastDataSize()
        {
            return 0;
        }

        public bool ModulesCanSetPatient => false;
        public bool EditOldActionsAllowed => false;

        public IAction CreateNewAction(ItemRecordType type)
        {
            return null;
        }

        public bool IsNoahES => false;

        public PatientSetup[] GetPatientsSetupEx()
        {
            return null;
        }

        public PatientSetup[] GetPatientSetupForCompanyModulesEx()
        {
            return null;
        }
    }
}
