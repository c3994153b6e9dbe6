using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// This interface provides an extension to the ICommand interface allowing 
    /// any ICommand to be called repeatedly.  The purpose being to allow for other
    /// facilities to notify a repeating command to behave in some special manner (such as fast forwarding animations.)
    /// </summary>
    public interface IRepeatCommand : ICommand
    {
        /// <summary>
        /// The token returned here marks one run of repeated executes and is passed to
        /// EndCommandSequence.
        /// </summary>
        object BeginCommandSequence();
        void EndCommandSequence(object transaction);
    }
}
