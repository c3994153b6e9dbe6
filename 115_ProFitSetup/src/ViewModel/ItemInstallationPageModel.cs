/*
 * Holds the Installs object passed to its constructor and exposes it read-only.
 */
using ProFit.Setup.InstallProcess;

namespace ProFit.Setup.ViewModel
{
    public class ItemInstallationPageModel : NotifyPropertyChanged
    {
        public Installs Installs { get;  }

        public ItemInstallationPageModel(Installs installs)
        {
            Installs = installs;
        }
    }
}
