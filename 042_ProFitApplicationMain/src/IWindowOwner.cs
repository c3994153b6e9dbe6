using System.Windows;

namespace ProFit.Application.Main
{
    /// <summary>
    /// This interface is a bit of a hack until we get a generic dialog service that is WPF compatible.
    /// While in the IDialogOwner pattern and using the OwnableTopLevelWindow/TopLevelContentControl combination,
    /// they can apply the WPF Window owner directly as does the dialog pattern that is in WPF now.
    /// </summary>
    public interface IWindowOwner
    {
        /// <summary>
        /// Given a Window object this method will call the 'Owner' property setter.
        /// </summary>
        void SetAsOwnerOfWindow(Window window);
    }
}
