/*
 * Gives cloud models change notification through the inherited base, and adds a string SetProperty
 * that compares values before storing and notifying.
 */
using ProFit.RemoteProgramming.Interfaces.Models;
using Zenrovio.Shared.Framework.MVVM;
using System.Runtime.CompilerServices;

namespace ProFit.RemoteProgramming.Models
{
    public abstract class BaseCloudModel : BaseNotifyPropertyChanged, IBaseCloudModel
    {
        protected bool SetProperty(
            ref string storage, string value, [CallerMemberName] string propertyName = null)
        {
            // The comparison is ordinal, so it is case-sensitive and treats null and empty as
            // different: going from null to string.Empty stores and notifies, while an equal value
            // returns false.
            if (string.Equals(storage, value, StringComparison.Ordinal))
            {
                return false;
            }

            storage = value;

            OnPropertyChanged(propertyName);

            return true;
        }
    }
}
