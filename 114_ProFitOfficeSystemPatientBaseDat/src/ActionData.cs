/*
 * Packs one patient action into a DataContract record for serialization. The static Create copies
 * an IPatientBaseAction field by field, turning its public and private byte payloads into Base64
 * text and its data type into code, format and extended-format fields. Side starts as Binaural and
 * stays that way unless a caller sets it. Id, Location, LastModifiedBy and SerialNumber are not
 * filled by Create.
 */
namespace ProFit.OfficeSystem.PatientBase.Data
{
    using System;
    using System.Runtime.Serialization;
    using ProFit.Framework.Components;
    using ProFit.OfficeSystem.PatientBase.Common;
    using ProFit.OfficeSystem.PatientBase.Data.Common;
    using ProFit.OfficeSystem.Interface;

    [DataContract]
    public class ActionData : IActionData
    {
        public ActionData()
        {
            // Create never assigns Side, so every record it builds reports a binaural fitting
            // until the caller changes it.
            Side = FittingSide.Binaural;
        }

        public static ActionData Create(IPatientBaseAction patientBaseAction)
        {
            // Each payload getter is called once for the null check and again for the encoding. A
            // null payload becomes an empty string, not null. For example, bytes {1,2,3} become
            // "AQID".
            ActionData actionData = new ActionData
            {
                PublicData = patientBaseAction.GetPublicData() != null ? Convert.ToBase64String(patientBaseAction.GetPublicData()) : String.Empty,
                PrivateData = patientBaseAction.GetPrivateData() != null ? Convert.ToBase64String(patientBaseAction.GetPrivateData()) : String.Empty,
                ActionGroup = patientBaseAction.ActionGroup,
                Description = patientBaseAction.Description,
                LastModifiedDate = patientBaseAction.LastModifiedDate,
                ModuleId = patientBaseAction.ModuleId,
                DataTypeCode = (ItemRecordType)patientBaseAction.DataType.Code,
                DataTypeFormat = patientBaseAction.DataType.Format,
                DataTypeFormatExt = patientBaseAction.DataType.FormatExt,
                ClientId = patientBaseAction.PatientId
            };

            // The source Id is kept in OriginalId, not Id, and only when it is non-empty. With an
            // empty Guid, OriginalId keeps its default, which is also Guid.Empty.
            if (patientBaseAction.Id != Guid.Empty)
            {
                actionData.OriginalId = patientBaseAction.Id;
            }

            return actionData;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid ClientId { get; set; }

        [DataMember]
        public Guid Location { get; set; }

        [DataMember]
        public Guid OriginalId { get; set; }

        [DataMember]
        public ILastModifiedBy LastModifiedBy { get; set; }

        [DataMember]
        public DateTime LastModifiedDate { get; set; }

        [DataMember]
        public DateTime ActionGroup { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public int ModuleId { get; set; }

        [DataMember]
        public ItemRecordType DataTypeCode { get; set; }

        [DataMember]
        public int DataTypeFormat { get; set; }

        [DataMember]
        public int DataTypeFormatExt { get; set; }

        [DataMember]
        public String PublicData { get; set; }

        [DataMember]
        public String PrivateData { get; set; }

        [DataMember]
        public FittingSide Side { get; set; }

        [DataMember]
        public String SerialNumber { get; set; }
    }
}
