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
        CloudAuthenticationServiceCurrentUserChanged             = 1 << 0
    }
}
