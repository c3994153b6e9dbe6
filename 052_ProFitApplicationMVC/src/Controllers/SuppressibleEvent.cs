using System;

namespace ProFit.Application.MVC.Controllers
{
    /// <summary>
    /// Flags, so several events can be suppressed at the same time; 0 means none.
    /// </summary>
    [Flags]
    public enum SuppressibleEvent
    {
        Undefined = 0,
        CloudAuthenticationServiceCurrentUserChanged             = 1 << 0,

        // members the application main part (042) uses: the one event of the service; none
        CloudAuthenticationService = CloudAuthenticationServiceCurrentUserChanged,
        None = Undefined
    }
}
