/*
 * Carries one fitting preference as a DataContract: an id, a user id, a module id kept as a
 * string, and a string blob, all settable serializable properties.
 */
namespace ProFit.OfficeSystem.PatientBase.Data
{
    using System;
    using System.Runtime.Serialization;
    using ProFit.OfficeSystem.PatientBase.Data.Common;

    [DataContract]
    public class FittingPreference : IFittingPreference
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string ModuleId { get; set; }

        [DataMember]
        public string BlobData { get; set; }

        [DataMember]
        public Guid UserId { get; set; }
    }
}
