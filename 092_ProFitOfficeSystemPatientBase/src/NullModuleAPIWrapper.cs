/*
 * Stands in for a module API that does nothing. Every property and every nullable or reference
 * result is null, and GetVersion returns an empty string. Void methods are empty, and each boolean
 * method returns false. Callers therefore see no patient, no user, no modules, and a failed
 * registration or launch, rather than an exception.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProFit.OfficeSystem.PatientBase
{
    public class NullModuleAPIWrapper : ProFit.OfficeSystem.PatientBase.Common.IModuleAPI
    {
        public ProFit.OfficeSystem.PatientBase.Common.IPatient CurrentPatient => null;

        public ProFit.OfficeSystem.PatientBase.Common.IUser CurrentUser => null;

        public ProFit.OfficeSystem.PatientBase.Common.IEventPublisher EventPublisher => null;

        public List<ProFit.OfficeSystem.PatientBase.Common.IModule> Modules => null;

        public void Connect(int moduleId, ProFit.OfficeSystem.PatientBase.Common.StartupOperation pbStartupOperation)
        {
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }

        public int? GetLaunchInfoModuleID() => null;

        public object GetLaunchInfoAction() => null;

        /// <summary>
        /// The out value is always null, so callers must test the false result before using it;
        /// SetPatientByInfo follows the same rule.
        /// </summary>
        public bool LaunchWithAction(string moduleName, out Action callback)
        {
            callback = null;
            return false;
        }

        public bool SetPatientByInfo(int[] patientInfo, out ProFit.OfficeSystem.PatientBase.Common.IPatient patient)
        {
            patient = null;
            return false;
        }

        public void Unregister(ManufacturerInfo info)
        {
        }

        public bool RegisterWithNoah(ManufacturerInfo info, bool requireArtwork, bool currentlyInstalling)
        {
            return false;
        }

        public string GetVersion() => string.Empty;

        public byte[] GetSetupData() => null;

        public void SetSetupData(XmlDocument preferencesDocument)
        {
        }
    }
}
