/*
 * Three outcomes: pass, fail, or no patient selected.
 */
namespace ProFit.OfficeSystem.Noah4
{
    enum ShowPatientBrowserReturn
    {
        Pass,
        Fail,
        NoPatientSelected
    };
}
