/*
 * Classifies sides as mixed, single or none for the user control views.
 */
using System;

namespace ProFit.Application.FittingViews.UserControls
{
    public enum SideType
    {
        Mixed,
        Single,
        None
    }
}
