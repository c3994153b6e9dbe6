using Microsoft.Win32;
using ProFit.Case;
using ProFit.Application.FittingLogicCore;
using ProFit.Model;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Tinnitus;
using ProFit.OfficeSystem;
using ProFit.Application.FittingLogicCore.AudibilityIndex;
using ProFit.Application.FittingLogicCore.AutoFit;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services;
using ProFit.Application.MVC.Managers;
using ProFit.Framework.Components.Xml;
using PRINOZO.VirtualFitting.HearingAid;
using CustomMessageBox;
using PRINOZO.App.HearingAid;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.FittingLogicCore.Mobile.AppServices;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;

namespace ProFit.Application.MVC.Controllers
{
    /// <summary>
    /// Reports whether a fitting is in progress.
    /// </summary>
    public interface IFittingController
    {
        bool IsInFitting { get; }
    }
}
