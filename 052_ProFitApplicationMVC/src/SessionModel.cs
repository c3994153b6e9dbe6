/*
 * Sealed, with no members and only a private constructor, so no code outside the class can create
 * or subclass it.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC.Controllers;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.OfficeSystem;

namespace ProFit.Application.MVC
{
    public sealed class SessionModel
    {
        private SessionModel()
        {
        }

    }
}
