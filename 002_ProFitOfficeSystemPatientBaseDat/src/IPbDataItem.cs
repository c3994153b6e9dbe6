/*
 * Holds the id a record had in its source; the ProHear32 provider fills it from customer and
 * action ids.
 */
namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbDataItem
    {
        string SourceId { get; set; }
    }
}
