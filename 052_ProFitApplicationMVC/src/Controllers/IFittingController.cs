/*
 * Declares a one-member contract: the IsInFitting flag, which reports whether a fitting is in
 * progress.
 */
using Microsoft.Win32;
using ProFit.Application.FittingLogicCore;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.OfficeSystem;
using ProFit.Application.FittingLogicCore.AutoFit;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services;
using ProFit.Framework.Components.Xml;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.App.HearingAid;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;

namespace ProFit.Application.MVC.Controllers
{
    public interface IFittingController
    {
        /// <summary>
        /// Read-only here; the interface offers no way to set it, so its value comes from state the
        /// implementing class owns and changes.
        /// </summary>
        bool IsInFitting { get; }
    }
}
