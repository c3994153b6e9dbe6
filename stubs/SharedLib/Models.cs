// Stand-in for the office system's module API shared library (its data contracts): the records
// the module API proxy exchanges as JSON with the fitting module, with the members the module's
// callers use. Not served by any registry; written from its callers.
using System;
using System.Collections.Generic;

namespace SharedLib.Models
{
    public enum ConnectRes
    {
        Success,
        AlreadyConnectedToNoah,
        Failed,
        ERRMODULENOTFOUND
    }

    public enum NotificationType
    {
        UserLogon,
        UserLogoff,
        PatientSwitch,
        PatientSwitched,
        NewSession,
        ActionEdited,
        EditFilmEnded,
        EditItemEnded,
        ProtocolAdded,
        SaveAll,
        ImcDataReady,
        ImcServerReady,
        // Notifications of the office system itself, as the Noah 4 root maps them.
        ClientAssociatedDataChanged,
        ClientChanged,
        ClientDetailsChanged,
        ClientSecuredDataChanged,
        ClientSessionListChanged,
        ClientUpdate,
        CloseCounsellingStatusView,
        CurrentActionChanged,
        CurrentPatientChanged,
        CurrentPatientCleared,
        Debug,
        Error,
        HearingDeviceChanged,
        Message,
        ModuleDisconnect,
        MustDisconnect,
        Notify,
        Warning
    }

    /// <summary>A notification or callback request the proxy broadcasts on its event hub.</summary>
    public class NotifyEventArgs : EventArgs
    {
        public NotificationType Notification { get; set; }
        /// <summary>Name of the callback the host asks the module to answer; empty for a notification.</summary>
        public string ICallbackHandlerRequest { get; set; }
        public int ActionId { get; set; }
        public int SessionId { get; set; }
        public int ManufacturerId { get; set; }
        public string CmdData { get; set; }
    }

    public class LaunchInfo
    {
        public int? ActionId { get; set; }
        public int? ArchivedActionId { get; set; }
        public DateTime? ActionGroup { get; set; }
        public int? ModuleId { get; set; }
        public bool Print { get; set; }
        public bool IsLauchedAsIMCServer { get; set; }
    }

    public class NoahProperties
    {
        public class NoahVersion
        {
            public int FileMajorPart { get; set; }
            public int FileMinorPart { get; set; }
            public int FileBuildPart { get; set; }
        }

        public NoahVersion ClientVersion { get; set; }
        public string ServerMachineName { get; set; }
        public int? MaxFastViewBlobSize { get; set; }
        public bool? ModulesCanSetPatient { get; set; }
    }

    public class User
    {
        public string Name { get; set; }
        public string Initials { get; set; }
    }

    public class Patient
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime BirthDate { get; set; }
        public DateTime CreateDate { get; set; }
        public short Gender { get; set; }
        public string Email { get; set; }
    }

    public class PatientSetup
    {
        public int PatientId { get; set; }
        public int ManufacturerId { get; set; }
        public int ModuleId { get; set; }
        public byte[] Setup { get; set; }
    }

    public class ManufacturerSetup
    {
        public int ManufacturerId { get; set; }
        public string Key { get; set; }
        public byte[] Data { get; set; }
    }

    public enum SwitchPatientRes
    {
        Success,
        Error
    }

    public class SetPatientByInfoResponse
    {
        public SwitchPatientRes Result { get; set; }
        public int PatientId { get; set; }
    }

    public class DataType
    {
        public short Code { get; set; }
        public short Format { get; set; }
        public short FormatExt { get; set; }
    }

    public class FastView
    {
        public short Format { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>A stored record of a session, as the host keeps it.</summary>
    public class Action
    {
        public int Id { get; set; }
        public int ModuleId { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime ActionGroup { get; set; }
        public DataType DataType { get; set; }
        public bool Hidden { get; set; }
        public string UserInitials { get; set; }
        public string Description { get; set; }
        public byte[] PrivateData { get; set; }
        public byte[] PublicData { get; set; }
        public FastView FastView { get; set; }
    }

    public class NewAction
    {
        public DateTime ActionGroup { get; set; }
        public DataType DataType { get; set; }
        public bool Hidden { get; set; }
        public string Description { get; set; }
        public byte[] PrivateData { get; set; }
        public byte[] PublicData { get; set; }
        public FastView FastView { get; set; }
    }

    public class Session
    {
        public int Id { get; set; }
        public DateTime CreateDate { get; set; }
        public List<Action> Actions { get; set; } = new List<Action>();
    }

    public class SessionFilter
    {
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
    }

    public class ModuleFilter
    {
        public List<int> ModuleIds { get; set; } = new List<int>();
    }

    public class ActionConverter
    {
        public int ManufacturerId { get; set; }
        public short FromFormat { get; set; }
        public short ToFormat { get; set; }
    }

    public class ActionCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Manufacturer
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ModuleCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Protocol
    {
        public short Number { get; set; }
    }

    public class Module
    {
        public int ModuleId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string IMCServer { get; set; }
        public List<Protocol> Protocols { get; set; } = new List<Protocol>();
    }

    /// <summary>An inter-module command and its reply; Data travels serialized (see IMCUtil).</summary>
    public class IMCServerCommand
    {
        public int CommandID { get; set; }
        public int Info { get; set; }
        public int Result { get; set; }
        public object Data { get; set; }
    }

    public class RegistrationData
    {
        public string ModuleName { get; set; }
        public int ModuleCategory { get; set; }
        public string ExePath { get; set; }
        public int ManufacturerId { get; set; }
        public int ManufacturerModuleId { get; set; }
        public string ButtonDLLPath { get; set; }
        public bool Show { get; set; }
        public string Version { get; set; }
        public List<Registration.DataType> ActionMake { get; set; }
        public List<Registration.DataType> ActionShow { get; set; }
        public List<Registration.ModuleAlias> ModuleAlias { get; set; }
    }
}

namespace SharedLib.Models.Registration
{
    public class DataType
    {
        public int DataTypeCode { get; set; }
        public int DataFmtStd { get; set; }
    }

    public class ModuleAlias
    {
        public int ManufacturerId { get; set; }
        public int ModuleId { get; set; }
    }
}
