/*
 * Holds a patient identifier string in a settable property.
 */
namespace ProFit.OfficeSystem.Noah4
{
    public class Noah4PatientInfo
    {
        public string PatientIdentifier { get; set; }
    }
}
