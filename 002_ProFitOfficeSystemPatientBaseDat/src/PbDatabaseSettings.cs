/*
 * Holds one named setting with an optional string or integer value and a description.
 */
namespace ProFit.OfficeSystem.PatientBase.Data.Import;

public class PbDatabaseSettings : IPbDatabaseSetting
{
    public string SettingName   { get; set; }
    public string StringValue { get; set; }
    public int?   IntValue    { get; set; }
    public string Description { get; set; }
}
