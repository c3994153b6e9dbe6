/*
 * Holds a patient's country code, phone number and trial period as mutable properties.
 */
namespace ProFit.RemoteProgramming.Data;

public class CloudPatientRemoteProgrammingTokenData
{
    public string CountryCode { get; set; }
    public string PhoneNumber { get; set; }
    public CloudPatientTrialPeriod TrialPeriod { get; set; }
}
