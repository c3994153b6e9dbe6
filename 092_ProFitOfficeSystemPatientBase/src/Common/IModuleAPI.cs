using System;
using System.Collections.Generic;
using System.Xml;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The PatientBase API in the form of the office systems' module API: current patient and user, modules, launch and setup data.
    /// </summary>
    public interface IModuleAPI : IDisposable
    {
        IPatient CurrentPatient { get; }
        IUser CurrentUser { get; }
        List<IModule> Modules { get; }

        void Connect(int moduleId, StartupOperation pbStartupOperation);
        void Disconnect();
        int? GetLaunchInfoModuleID();
        object GetLaunchInfoAction();
        bool LaunchWithAction(string moduleName, out Action callback);
        bool SetPatientByInfo(int[] patientInfo, out IPatient patient);
        string GetVersion();
        byte[] GetSetupData();
        void SetSetupData(XmlDocument preferencesDocument);
    }
}
