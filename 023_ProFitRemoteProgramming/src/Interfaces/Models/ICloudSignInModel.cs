/*
 * Holds the sign-in form's e-mail and error text, and whether the error is temporary.
 */
using System.ComponentModel;

namespace ProFit.RemoteProgramming.Interfaces.Models
{
    public interface ICloudSignInModel : IBaseCloudModel, INotifyPropertyChanged
    {
        string Email { get; set; }
        string Error { get; set; }
        bool IsErrorTemporary { get; set; }
    }
}
