using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// One stored action (record) of a PatientBase patient: its data type, public and private data.
    /// </summary>
    public interface IPatientBaseAction
    {
        Guid Id { get; }
        Guid PatientId { get; }
        DateTime ActionGroup { get; set; }
        DateTime CreateDate { get; }
        IPatientBaseDataType DataType { get; set; }
        string Description { get; set; }
        DateTime LastModifiedDate { get; }
        int ModuleId { get; set; }
        string SerialNumber { get; set; }
        string Side { get; set; }
        string UserInitials { get; }

        byte[] GetPrivateData();
        byte[] GetPublicData();
        void SetPrivateData(byte[] data);
        void SetPublicData(byte[] data);
        void Save();
        void Delete();
    }
}
