/*
 * Exposes a stored action: read-only identity and audit fields, an editable group and description,
 * public and private data exchanged as byte arrays, and its own Save and Delete.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// One stored action as the module API hands it on.
    /// </summary>
    public interface IAction
    {
        Guid Id { get; }
        int ModuleId { get; }
        IDataType DataType { get; }
        DateTime CreateDate { get; }
        DateTime LastModifiedDate { get; }
        string UserInitials { get; }
        DateTime ActionGroup { get; set; }
        string Description { get; set; }

        byte[] GetPublicData();
        void SetPublicData(byte[] data);
        byte[] GetPrivateData();
        void SetPrivateData(byte[] data);
        void Save();
        void Delete();
    }
}
