/*
 * A named setting read for import, with a string or nullable integer value and a description.
 */
namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbDatabaseSetting
    {
        string SettingName { get; set; }

        string StringValue { get; set; }

        int? IntValue { get; set; }

        string Description { get; set; }
    }
}
