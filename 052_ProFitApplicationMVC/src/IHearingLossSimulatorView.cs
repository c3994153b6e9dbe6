/*
 * Hearing loss simulator view whose single operation creates a print view.
 */
namespace ProFit.Application.MVC
{
    public interface IHearingLossSimulatorView
    {
        void CreatePrintView();
    }
}
