/*
 * Describes a fitting model by side: which side is supported and which is current, an event for
 * side changes, and read-only pairs of fitting instruments for the supported and current sides.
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
using System;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;

namespace ProFit.Application.MVC.Controllers
{
    public interface IFittingModel
    {
        FittingSide SupportedSide { get; }
        FittingSide CurrentSide { get; }
        /// <summary>
        /// The handler is a plain EventHandler, so it carries no side data; subscribers must read
        /// CurrentSide themselves to learn the new side.
        /// </summary>
        event EventHandler SideChanged;
        IReadOnlyPair<IFittingInstrument> SupportedFittingInstruments { get; }
        IReadOnlyPair<IFittingInstrument> CurrentFittingInstruments { get; }
    }
}
