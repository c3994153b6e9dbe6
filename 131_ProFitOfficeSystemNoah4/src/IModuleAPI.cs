using System;
using System.Collections.Generic;

using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Interfaces;
using SharedLib.Models;

namespace ProFit.OfficeSystem.Noah4
{
    /// <summary>
    /// The module API of Noah 4 as the office system code uses it: connecting, the current patient
    /// and user, the installed modules, registration and new actions. Implemented over the module
    /// API proxy (Noah4ZendavexApi), over the Noah SDK (HimsaModuleAPIWrapper) and by a null API.
    /// </summary>
    public interface IModuleAPI : IDisposable
    {
        IPatient CurrentPatient { get; }
        IUser CurrentUser { get; }
        List<IModule> Modules { get; }
        bool ModulesCanSetPatient { get; }
        bool EditOldActionsAllowed { get; }
        bool IsNoahES { get; }

        void Connect(int moduleId);
        void Disconnect();
        int? GetLaunchInfoModuleID();
        object GetLaunchInfoAction();
        bool LaunchWithAction(string moduleName);
        void PutInfoByPatientID(string identification);
        int[] GetPatientIDsByInfo(string identifier);
        bool SetPatientByInfo(int[] patientInfo, out int patientId);
        void Unregister(IManufacturerInfo info);
        bool RegisterWithNoah(IManufacturerInfo info, bool requireArtwork);
        string GetVersion();
        int GetMaxFastDataSize();
        IAction CreateNewAction(ItemRecordType type);
        PatientSetup[] GetPatientsSetupEx();
        PatientSetup[] GetPatientSetupForCompanyModulesEx();
    }

    /// <summary>A Noah entity that may be unset (no patient selected, no user logged on).</summary>
    public interface INoah4Entity
    {
        bool IsSet();
    }

    public interface IPatient : INoah4Entity
    {
        int Id { get; }
        DateTime BirthDate { get; }
        DateTime CreateDate { get; }
        string FirstName { get; }
        string LastName { get; }
        short Gender { get; }
        string Email { get; }
        ISessions Sessions { get; }

        void SetSetupData(byte[] data);
        byte[] GetSetupData();
    }

    public interface IUser : INoah4Entity
    {
        string Name { get; }
        string Initials { get; }

        byte[] GetSetupData();
        void SetSetupData(byte[] data);
    }

    public interface ISessions : INoah4Entity
    {
        int Count { get; }
        ISession GetSession(int index);
    }

    public interface ISession : INoah4Entity
    {
        IActions Actions { get; }
        DateTime CreateDate { get; }
    }

    public interface IActions : INoah4Entity
    {
        int Count { get; }
        IAction GetAction(int index);
    }

    /// <summary>One stored action (record) of a session.</summary>
    public interface IAction
    {
        int Id { get; }
        int ModuleId { get; }
        DateTime CreateDate { get; }
        DateTime LastModifiedDate { get; }
        IDataType DataType { get; }
        string UserInitials { get; }
        DateTime ActionGroup { get; set; }
        bool Hidden { get; set; }
        string Description { get; set; }

        IAction ConvertData(short convertToFormat);
        byte[] GetPrivateData();
        void SetPrivateData(byte[] data);
        byte[] GetPublicData();
        void SetPublicData(byte[] data);
        void SetFastView(Noah4FastView fastView);
        void Save();
        void Delete();
    }

    public interface IDataType
    {
        short Code { get; set; }
        short Format { get; set; }
        short FormatExt { get; set; }
    }

    public interface IModule : INoah4Entity
    {
        int ModuleId { get; set; }
        string Name { get; set; }
        string Path { get; set; }
        string IMCServer { get; }
        List<IProtocol> Protocols { get; }
        void LaunchIMCModule(IIMCClient imcClient);
    }

    public interface IProtocol
    {
        short Number { get; }
    }

    /// <summary>The client side of an IMC (inter-module communication) session.</summary>
    public interface IIMCClient
    {
        IModule Module { get; }
        void DataReady(object data);
        void ServerReady(IIMCServerEx server);
    }

    /// <summary>A module that can be started as an IMC server and be sent commands.</summary>
    public interface IIMCServerEx
    {
        void CommandEx(int commandID, int info, ref object data, ref int result);
        void Stop();
        void LaunchIMCModule(IIMCClient imcClient);
    }

    /// <summary>The fast view an action shows in the office system's session list.</summary>
    public class Noah4FastView
    {
        public Noah4FastViewDataFormat Format { get; set; }
        public byte[] Data { get; set; }
    }

    public enum Noah4FastViewDataFormat
    {
        Unknown,
        BINARY,
        PNG,
        Other,
        WangSoundsView,
    }
}
