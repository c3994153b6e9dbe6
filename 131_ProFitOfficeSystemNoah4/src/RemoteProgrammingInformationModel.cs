/*
 * Versioned JSON model that carries a patient identifier, and its Version reports 1.
 */
using ProFit.Framework.Components.Json;

namespace ProFit.OfficeSystem.Noah4
{
    public class RemoteProgrammingInformationModel : VersionedJsonSerializable<RemoteProgrammingInformationModel>
    {
        public override int Version => 1;

        public string PatientIdentifier
        {
            get;
            set;
        }
    }
}
