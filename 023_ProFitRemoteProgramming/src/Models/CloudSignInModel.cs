/*
 * Holds the sign-in form's e-mail, error text and temporary-error flag; each setter notifies only
 * when its value changes, with strings compared ordinally.
 */
using ProFit.RemoteProgramming.Interfaces.Models;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.RemoteProgramming.Models
{
    public class CloudSignInModel : BaseCloudModel, ICloudSignInModel
    {
        private string _email;

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        private string _error;

        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        private bool _isErrorTemporary;

        public bool IsErrorTemporary
        {
            get { return _isErrorTemporary; }
            // Uses the inherited SetProperty, because the string overload in BaseCloudModel
            // applies only to Email and Error.
            set { SetProperty(ref _isErrorTemporary, value); }
        }
    }
}
